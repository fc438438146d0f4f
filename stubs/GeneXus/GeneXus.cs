// Our own small replacement of the runtime library that src/ imports (no registry serves it),
// written from the procedure's calls only. SQLite (Microsoft.Data.Sqlite) stands in for SQL Server.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using GeneXus.Application;
using GeneXus.Data;
using Microsoft.Data.Sqlite;

namespace GeneXus.Resources
{
   // The procedure imports this namespace and calls nothing in it; a namespace exists for the
   // compiler only where a public type is declared in it.
   public static class NamespaceMarker
   {
   }
}

namespace GeneXus.Utils
{
   public static class StringUtil
   {
      public static int StrCmp(string a, string b)
      {
         return string.CompareOrdinal(a, b);
      }
   }

   public static class GXUtil
   {
      // This machine has no Windows event log: the entry goes to standard error.
      public static void SaveToEventLog(string source, Exception e)
      {
         Console.Error.WriteLine(source + ": " + e);
      }
   }
}

namespace GeneXus.Procedure
{
   public abstract class GXProcedure
   {
      protected IGxContext context;
      protected bool IsMain;

      public abstract void initialize();

      // The procedure is called by other parts of the program, which go on after it.
      protected void exitApplication()
      {
      }
   }
}

namespace GeneXus.Application
{
   public interface IGxContext
   {
      int Gx_err { get; set; }
      IGxDataStore GetDataStore(string id);
      void SetDefaultTheme(string name);
      void SetSubmitInitialConfig(IGxContext caller);
      void CommitDataStores(string callerName);
      void CloseConnections();
   }

   public class GxContext : IGxContext
   {
      internal readonly Dictionary<string, GxDataStore> DataStores = new Dictionary<string, GxDataStore>();
      internal string DefaultTheme;

      public int Gx_err { get; set; }

      public IGxDataStore GetDataStore(string id)
      {
         return DataStores[id];
      }

      public void SetDefaultTheme(string name)
      {
         DefaultTheme = name;
      }

      // The data stores keep their objects (a procedure holds them already) and take the caller's
      // settings, so a submitted run works on the caller's database.
      public void SetSubmitInitialConfig(IGxContext caller)
      {
         foreach (KeyValuePair<string, GxDataStore> store in ((GxContext)caller).DataStores)
         {
            DataStores[store.Key].ConnectionString = store.Value.ConnectionString;
         }
      }

      public void CommitDataStores(string callerName)
      {
         foreach (GxDataStore store in DataStores.Values)
         {
            store.Commit();
         }
      }

      public void CloseConnections()
      {
         foreach (GxDataStore store in DataStores.Values)
         {
            store.Close();
         }
      }
   }
}

namespace GeneXus.Data
{
   public enum GXType
   {
      Int16,
      Int64,
      VarChar,
      Date
   }

   public class SmartCacheProvider
   {
      private readonly ConcurrentDictionary<string, DateTime> updated = new ConcurrentDictionary<string, DateTime>();

      public void SetUpdated(string table)
      {
         updated[table] = DateTime.UtcNow;
      }
   }

   public interface IGxDataStore
   {
      SmartCacheProvider SmartCacheProvider { get; }
   }

   public static class DataStoreUtil
   {
      public static void LoadDataStores(IGxContext context)
      {
         ((GxContext)context).DataStores["Default"] = new GxDataStore
         {
            ConnectionString = Environment.GetEnvironmentVariable("GX_CONNECTION_DEFAULT") ?? "Data Source=Default.db"
         };
      }
   }

   // One SQLite connection, opened on first use; all work runs in one transaction until Commit.
   internal class GxDataStore : IGxDataStore
   {
      internal string ConnectionString;
      private SqliteConnection connection;
      private SqliteTransaction transaction;

      public SmartCacheProvider SmartCacheProvider { get; } = new SmartCacheProvider();

      internal SqliteCommand CreateCommand(string sql)
      {
         if (connection == null)
         {
            connection = new SqliteConnection(ConnectionString);
            connection.Open();
         }
         transaction ??= connection.BeginTransaction();
         SqliteCommand command = connection.CreateCommand();
         command.Transaction = transaction;
         command.CommandText = sql;
         return command;
      }

      internal void Commit()
      {
         transaction?.Commit();
         transaction = null;
      }

      // What was not committed is rolled back when the transaction is disposed.
      internal void Close()
      {
         transaction?.Dispose();
         transaction = null;
         connection?.Dispose();
         connection = null;
      }
   }
}

namespace GeneXus.Data.NTier
{
   public enum GxErrorMask
   {
      GX_NOMASK
   }

   public class ParDef
   {
      internal readonly string Name;
      internal readonly GXType Type;

      public ParDef(string name, GXType type, int length, int decimals)
      {
         Name = name;
         Type = type;
      }
   }

   public class CursorDef
   {
      internal readonly string Statement;
      internal readonly Object[] ParDefs;

      public CursorDef(string name, string statement, GxErrorMask errorMask, Object[] parDefs)
      {
         Statement = statement;
         ParDefs = parDefs;
      }

      // The form of a query cursor; the replacement uses only the statement and its parameters.
      public CursorDef(string name, string statement, bool flag1, GxErrorMask errorMask, bool flag2,
         IDataStoreHelper helper, Object[] parDefs, int number1, int number2, bool flag3, bool flag4)
         : this(name, statement, errorMask, parDefs)
      {
      }
   }

   public interface ICursor
   {
   }

   public abstract class Cursor : ICursor
   {
      internal readonly CursorDef Def;

      protected Cursor(CursorDef def)
      {
         Def = def;
      }
   }

   public class UpdateCursor : Cursor
   {
      public UpdateCursor(CursorDef def) : base(def)
      {
      }
   }

   public class ForEachCursor : Cursor
   {
      public ForEachCursor(CursorDef def) : base(def)
      {
      }
   }

   public interface IFieldGetter
   {
      string getString(int column, int length);
      long getLong(int column);
      short getShort(int column);
      bool wasNull(int column);
      DateTime getGXDate(int column);
   }

   public interface IFieldSetter
   {
      void SetParameter(int position, Object value);
      void setNull(int position, SqlDbType type);
   }

   public interface IDataStoreHelper
   {
      ICursor[] getCursors();
      void getResults(int cursor, IFieldGetter rslt, Object[] buf);
      void setParameters(int cursor, IFieldSetter stmt, Object[] parms);
   }

   public abstract class DataStoreHelperBase
   {
      // A helper whose cursors take no parameters binds nothing.
      public virtual void setParameters(int cursor, IFieldSetter stmt, Object[] parms)
      {
      }
   }

   public interface IDataStoreProvider
   {
      void execute(int cursor, Object[] parms);
      int getStatus(int cursor);
      void close(int cursor);
   }

   public class DataStoreProvider : IDataStoreProvider
   {
      private readonly GxDataStore dataStore;
      private readonly IDataStoreHelper helper;
      private readonly Object[][] buffers;
      private readonly ICursor[] cursors;
      private readonly SqliteCommand[] commands;
      private readonly SqliteDataReader[] readers;
      private readonly int[] status;

      public DataStoreProvider(IGxContext context, IDataStoreHelper helper, Object[][] buffers)
      {
         dataStore = (GxDataStore)context.GetDataStore("Default");
         this.helper = helper;
         this.buffers = buffers;
         cursors = helper.getCursors();
         commands = new SqliteCommand[cursors.Length];
         readers = new SqliteDataReader[cursors.Length];
         status = new int[cursors.Length];
      }

      public void execute(int cursor, Object[] parms)
      {
         CursorDef def = ((Cursor)cursors[cursor]).Def;
         close(cursor);
         SqliteCommand command = dataStore.CreateCommand(ToSqlite(def.Statement));
         helper.setParameters(cursor, new FieldSetter(command, def.ParDefs), parms);
         commands[cursor] = command;
         if (cursors[cursor] is ForEachCursor)
         {
            readers[cursor] = command.ExecuteReader();
            status[cursor] = readers[cursor].Read() ? 0 : 101;
            if (status[cursor] == 0)
            {
               helper.getResults(cursor, new FieldGetter(readers[cursor]), buffers[cursor]);
            }
         }
         else
         {
            command.ExecuteNonQuery();
            status[cursor] = 0;
         }
      }

      public int getStatus(int cursor)
      {
         return status[cursor];
      }

      public void close(int cursor)
      {
         readers[cursor]?.Dispose();
         readers[cursor] = null;
         commands[cursor]?.Dispose();
         commands[cursor] = null;
      }

      // SQL Server text for SQLite: table hints go, and SELECT TOP n becomes SELECT ... LIMIT n.
      internal static string ToSqlite(string statement)
      {
         string sql = Regex.Replace(statement, @"\s*WITH \((NOLOCK|ROWLOCK)\)", "").Trim();
         return Regex.Replace(sql, @"^SELECT TOP (\d+) (.*)$", "SELECT $2 LIMIT $1", RegexOptions.Singleline);
      }

      private class FieldSetter : IFieldSetter
      {
         private readonly SqliteCommand command;
         private readonly Object[] parDefs;

         internal FieldSetter(SqliteCommand command, Object[] parDefs)
         {
            this.command = command;
            this.parDefs = parDefs;
         }

         // Position n binds the n-th ParDef's parameter; a Date parameter holds the date alone.
         public void SetParameter(int position, Object value)
         {
            ParDef par = (ParDef)parDefs[position - 1];
            if (par.Type == GXType.Date)
            {
               value = ((DateTime)value).ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
            }
            command.Parameters.AddWithValue("@" + par.Name, value);
         }

         public void setNull(int position, SqlDbType type)
         {
            command.Parameters.AddWithValue("@" + ((ParDef)parDefs[position - 1]).Name, DBNull.Value);
         }
      }

      private class FieldGetter : IFieldGetter
      {
         private readonly SqliteDataReader reader;

         internal FieldGetter(SqliteDataReader reader)
         {
            this.reader = reader;
         }

         public string getString(int column, int length)
         {
            return wasNull(column) ? "" : reader.GetString(column - 1);
         }

         public long getLong(int column)
         {
            return wasNull(column) ? 0 : reader.GetInt64(column - 1);
         }

         public short getShort(int column)
         {
            return wasNull(column) ? (short)0 : reader.GetInt16(column - 1);
         }

         public bool wasNull(int column)
         {
            return reader.IsDBNull(column - 1);
         }

         public DateTime getGXDate(int column)
         {
            return wasNull(column) ? DateTime.MinValue : reader.GetDateTime(column - 1).Date;
         }
      }
   }
}
