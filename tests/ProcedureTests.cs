/*
 * Each test builds its own SQLite file from the schema script plus four rows and points
 * GX_CONNECTION_DEFAULT at it. It then runs prcupdcertificadoelectronico directly, through
 * executeSubmit, or inside a context the test loads, and compares the whole table, read back over
 * a separate connection, with the expected rows. Because Rows uses its own connection, a change is
 * only seen there once the procedure has committed it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using GeneXus.Application;
using GeneXus.Data;
using GeneXus.Programs;
using Microsoft.Data.Sqlite;
using Xunit;

// The setting GX_CONNECTION_DEFAULT is process-wide: all tests stay in this one class, which xunit
// runs one test at a time.
public class ProcedureTests
{
   /// <summary>
   /// The FechaFin passed on every call; an updated row shows it as 2027-06-30 in its last column.
   /// </summary>
   private static readonly DateTime End = new DateTime(2027, 6, 30);

   // A new database from src/CertificadosElectronicos.sql with four rows; the setting points at it.
   private static string NewDatabase()
   {
      // The Guid gives each test its own file, so no test sees another's rows; the file is not
      // deleted afterwards.
      string path = Path.Combine(Path.GetTempPath(), "certs-" + Guid.NewGuid() + ".db");
      Run(path, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "CertificadosElectronicos.sql")) +
         "INSERT INTO CertificadosElectronicos VALUES (1, 'AA', 1, NULL, '2025-01-01', '2026-01-01');" +
         "INSERT INTO CertificadosElectronicos VALUES (1, 'BB', 1, 0, '2025-02-01', '2026-02-01');" +
         "INSERT INTO CertificadosElectronicos VALUES (2, 'AA', 1, 0, '2025-03-01', '2026-03-01');" +
         "INSERT INTO CertificadosElectronicos VALUES (2, 'CC', 1, 0, '2025-04-01', '2026-04-01');");
      Environment.SetEnvironmentVariable("GX_CONNECTION_DEFAULT", "Data Source=" + path);
      return path;
   }

   private static void Run(string path, string sql)
   {
      // With Pooling=False no pooled connection stays open on the file once the using block ends.
      using var connection = new SqliteConnection("Data Source=" + path + ";Pooling=False");
      connection.Open();
      using var command = connection.CreateCommand();
      command.CommandText = sql;
      command.ExecuteNonQuery();
   }

   // The table as "EmpresaId ThumbPrint Activo Empresa FechaInicio FechaFin" lines, read from a
   // separate connection.
   private static List<string> Rows(string path)
   {
      var rows = new List<string>();
      using var connection = new SqliteConnection("Data Source=" + path + ";Pooling=False");
      connection.Open();
      using var command = connection.CreateCommand();
      command.CommandText = "SELECT EmpresaId, CertificadoThumbPrint, CertificadoActivo, " +
         "IFNULL(CertificadoEmpresa, 'NULL'), CertificadoFechaInicio, CertificadoFechaFin " +
         "FROM CertificadosElectronicos ORDER BY EmpresaId, CertificadoThumbPrint";
      using var reader = command.ExecuteReader();
      while (reader.Read())
      {
         // GetValue returns the stored values as they are, so the dates inserted as text read back
         // as text such as 2025-01-01.
         rows.Add(string.Join(" ", reader.GetValue(0), reader.GetValue(1), reader.GetValue(2),
            reader.GetValue(3), reader.GetValue(4), reader.GetValue(5)));
      }
      return rows;
   }

   /// <summary>
   /// The rows in the order Rows returns them, sorted by EmpresaId and then ThumbPrint, which here
   /// is also the order of the inserts.
   /// </summary>
   private static readonly string[] Initial =
   {
      "1 AA 1 NULL 2025-01-01 2026-01-01",
      "1 BB 1 0 2025-02-01 2026-02-01",
      "2 AA 1 0 2025-03-01 2026-03-01",
      "2 CC 1 0 2025-04-01 2026-04-01"
   };

   [Fact]
   public void DeleteRemovesOnlyTheMatchingCertificate()
   {
      string db = NewDatabase();
      // Only (1, AA) goes; the AA row of EmpresaId 2 stays, so the delete matches both key
      // columns.
      new prcupdcertificadoelectronico().execute("DLT", 1, "AA", 0, 0, End);
      Assert.Equal(new[] { Initial[1], Initial[2], Initial[3] }, Rows(db));
   }

   [Fact]
   public void UpdateSetsActivoEmpresaAndFechaFinOfTheMatchingRow()
   {
      string db = NewDatabase();
      // Activo becomes 0, the NULL Empresa becomes 3 and FechaFin becomes End, while FechaInicio
      // keeps its value.
      new prcupdcertificadoelectronico().execute("UPD", 1, "AA", 0, 3, End);
      Assert.Equal(new[] { "1 AA 0 3 2025-01-01 2027-06-30", Initial[1], Initial[2], Initial[3] }, Rows(db));
   }

   [Fact]
   public void SubmitReturnsAndThenUpdatesTheCallersDatabase()
   {
      string db = NewDatabase();
      var caller = new prcupdcertificadoelectronico();
      // The new instance takes its data store settings from the caller, not from the setting.
      string other = NewDatabase();
      caller.executeSubmit("UPD", 2, "CC", 0, 5, End);
      var wait = Stopwatch.StartNew();
      // executeSubmit returns before the update is done, so this polls every 50 ms for up to 5
      // seconds until row 3 changes; on a timeout the assertion below fails.
      while (Rows(db)[3] == Initial[3] && wait.Elapsed < TimeSpan.FromSeconds(5))
      {
         Thread.Sleep(50);
      }
      Assert.Equal(new[] { Initial[0], Initial[1], Initial[2], "2 CC 0 5 2025-04-01 2027-06-30" }, Rows(db));
      // The database named by the current setting is untouched.
      Assert.Equal(Initial, Rows(other));
   }

   [Fact]
   public void CallsInsideACallersContextAreCommittedInIt()
   {
      string db = NewDatabase();
      // Both calls below share this one context and its Default store.
      IGxContext context = new GxContext();
      DataStoreUtil.LoadDataStores(context);
      new prcupdcertificadoelectronico(context).execute("UPD", 2, "AA", 0, 1, End);
      new prcupdcertificadoelectronico(context).execute("DLT", 1, "BB", 0, 0, End);
      // Both changes are already visible over a separate connection before CloseConnections, so
      // each call committed its own work in the shared store.
      Assert.Equal(new[] { Initial[0], "2 AA 0 1 2025-03-01 2027-06-30", Initial[3] }, Rows(db));
      context.CloseConnections();
   }

   [Fact]
   public void ModeOtherThanExactlyDltUpdatesAndDeletesNothing()
   {
      string db = NewDatabase();
      // StrCmp is ordinal, so lowercase dlt is not DLT and the call updates row (1, BB) to Activo
      // 2 and Empresa 4.
      new prcupdcertificadoelectronico().execute("dlt", 1, "BB", 2, 4, End);
      Assert.Equal(new[] { Initial[0], "1 BB 2 4 2025-02-01 2027-06-30", Initial[2], Initial[3] }, Rows(db));
   }

   [Fact]
   public void NoMatchingRowChangesNothingAndThrowsNothing()
   {
      string db = NewDatabase();
      // No row has key (3, AA) or (1, CC): the update and the delete each match nothing and raise
      // no error.
      new prcupdcertificadoelectronico().execute("UPD", 3, "AA", 0, 0, End);
      new prcupdcertificadoelectronico().execute("DLT", 1, "CC", 0, 0, End);
      Assert.Equal(Initial, Rows(db));
   }
}
