// Calls the procedure once as another part of the application would, on the Default data store
// named by GX_CONNECTION_DEFAULT.
// Usage: dotnet run --project example -- MODE EMPRESAID THUMBPRINT ACTIVO EMPRESA FECHAFIN(yyyy-MM-dd)
using System;
using System.Globalization;
using GeneXus.Programs;

if (args.Length != 6)
{
   Console.Error.WriteLine("usage: MODE EMPRESAID THUMBPRINT ACTIVO EMPRESA FECHAFIN(yyyy-MM-dd)");
   return 2;
}
DateTime fechaFin = DateTime.ParseExact(args[5], "yyyy-MM-dd", CultureInfo.InvariantCulture);
new prcupdcertificadoelectronico().execute(args[0], long.Parse(args[1]), args[2], short.Parse(args[3]), short.Parse(args[4]), fechaFin);
Console.WriteLine("Ran prcupdcertificadoelectronico.execute(" + string.Join(", ", args) + ") and committed.");
return 0;
