/*
 * Deletes or updates a single CertificadosElectronicos row identified by company id and
 * certificate thumbprint. execute runs the work on the caller's thread and context, while
 * executeSubmit hands a separately built instance to the thread pool. executePrivate branches on
 * the mode: "DLT" issues a direct DELETE, and any other mode reads the matching row and, if one
 * exists, rewrites its active flag, company flag and end date. The nested helper class holds the
 * SQL statements and binds parameters and result columns by cursor index. cleanup commits the work
 * and closes connections only when the instance created its own context.
 */
using GeneXus.Utils;
using GeneXus.Resources;
using GeneXus.Procedure;
using GeneXus.Application;
using GeneXus.Data;
using GeneXus.Data.NTier;
using System;
using System.Data;
using System.Threading;
namespace GeneXus.Programs {
   public class prcupdcertificadoelectronico : GXProcedure
   {
      /// <summary>
      /// Standalone entry: builds its own context and data stores, and sets IsMain so cleanup also
      /// closes the connections it opened.
      /// </summary>
      public prcupdcertificadoelectronico( )
      {
         context = new GeneXus.Application.GxContext();
         DataStoreUtil.LoadDataStores( context);
         dsDefault = context.GetDataStore("Default");
         IsMain = true;
         context.SetDefaultTheme("Classic");
      }

      /// <summary>
      /// Used when called from other code: shares the caller's context, and IsMain stays false so
      /// the caller's connections remain open after cleanup.
      /// </summary>
      public prcupdcertificadoelectronico( IGxContext context )
      {
         this.context = context;
         IsMain = false;
         dsDefault = context.GetDataStore("Default");
      }

      public void release( )
      {
      }

      /// <summary>
      /// Arguments are copied into fields before initialize, but initialize only resets row fields
      /// and buffers, so the inputs survive; initialize must run before executePrivate because it
      /// creates pr_default.
      /// </summary>
      public void execute( string aP0_Modo ,
                           long aP1_EmpresaId ,
                           string aP2_CertificadoThumbPrint ,
                           short aP3_CertificadoActivo ,
                           short aP4_CertificadoEmpresa ,
                           DateTime aP5_CertificadoFechaFin )
      {
         this.AV14Modo = aP0_Modo;
         this.AV11EmpresaId = aP1_EmpresaId;
         this.AV10CertificadoThumbPrint = aP2_CertificadoThumbPrint;
         this.AV8CertificadoActivo = aP3_CertificadoActivo;
         this.AV9CertificadoEmpresa = aP4_CertificadoEmpresa;
         this.AV12CertificadoFechaFin = aP5_CertificadoFechaFin;
         initialize();
         executePrivate();
      }

      /// <summary>
      /// A new instance carries the arguments so the background run does not share this object's
      /// fields; the method returns before any database work happens, so the caller gets no result
      /// or exception from it.
      /// </summary>
      public void executeSubmit( string aP0_Modo ,
                                 long aP1_EmpresaId ,
                                 string aP2_CertificadoThumbPrint ,
                                 short aP3_CertificadoActivo ,
                                 short aP4_CertificadoEmpresa ,
                                 DateTime aP5_CertificadoFechaFin )
      {
         prcupdcertificadoelectronico objprcupdcertificadoelectronico;
         objprcupdcertificadoelectronico = new prcupdcertificadoelectronico();
         objprcupdcertificadoelectronico.AV14Modo = aP0_Modo;
         objprcupdcertificadoelectronico.AV11EmpresaId = aP1_EmpresaId;
         objprcupdcertificadoelectronico.AV10CertificadoThumbPrint = aP2_CertificadoThumbPrint;
         objprcupdcertificadoelectronico.AV8CertificadoActivo = aP3_CertificadoActivo;
         objprcupdcertificadoelectronico.AV9CertificadoEmpresa = aP4_CertificadoEmpresa;
         objprcupdcertificadoelectronico.AV12CertificadoFechaFin = aP5_CertificadoFechaFin;
         objprcupdcertificadoelectronico.context.SetSubmitInitialConfig(context);
         objprcupdcertificadoelectronico.initialize();
         ThreadPool.QueueUserWorkItem( new WaitCallback(executePrivateCatch),objprcupdcertificadoelectronico);
      }

      /// <summary>
      /// Thread-pool callback: any exception is written to the event log under "Design" and then
      /// rethrown.
      /// </summary>
      private void executePrivateCatch( Object stateInfo )
      {
         try
         {
            ((prcupdcertificadoelectronico)stateInfo).executePrivate();
         }
         catch ( Exception e )
         {
            GXUtil.SaveToEventLog("Design", e);
            throw;
         }
      }

      void executePrivate( )
      {
         // Only a mode equal to "DLT" deletes; every other value, including an empty one, falls
         // through to the update path.
         if ( StringUtil.StrCmp(AV14Modo, "DLT") == 0 )
         {
            /* Optimized DELETE. */
            /* Using cursor P008G2 */
            pr_default.execute(0, new Object[] {AV11EmpresaId, AV10CertificadoThumbPrint});
            // The delete returns no rows, so the cursor is closed straight away; deleting a row
            // that does not exist is not reported.
            pr_default.close(0);
            // Marks the table as changed so the smart cache treats cached query results for it as
            // stale.
            dsDefault.SmartCacheProvider.SetUpdated("CertificadosElectronicos") ;
            /* End optimized DELETE. */
         }
         else
         {
            /* Using cursor P008G3 */
            pr_default.execute(1, new Object[] {AV11EmpresaId, AV10CertificadoThumbPrint});
            // Status 101 means the SELECT returned no row, in which case nothing is updated and no
            // error is raised; with TOP 1 and the break below, the body runs at most once.
            while ( (pr_default.getStatus(1) != 101) )
            {
               // Loads the fetched row from the one-element buffers that getResults fills.
               A354CertificadoThumbPrint = P008G3_A354CertificadoThumbPrint[0];
               A1EmpresaId = P008G3_A1EmpresaId[0];
               A348CertificadoActivo = P008G3_A348CertificadoActivo[0];
               A488CertificadoEmpresa = P008G3_A488CertificadoEmpresa[0];
               n488CertificadoEmpresa = P008G3_n488CertificadoEmpresa[0];
               A347CertificadoFechaFin = P008G3_A347CertificadoFechaFin[0];
               A346CertificadoFechaInicio = P008G3_A346CertificadoFechaInicio[0];
               // Only these three columns take the new values; the row's key and its start date
               // are kept as read.
               A348CertificadoActivo = AV8CertificadoActivo;
               A488CertificadoEmpresa = AV9CertificadoEmpresa;
               // Clearing the null indicator makes cursor 3 write the company flag as a value
               // rather than NULL.
               n488CertificadoEmpresa = false;
               A347CertificadoFechaFin = AV12CertificadoFechaFin;
               AV13CertificadoFechaInicio = A346CertificadoFechaInicio;
               /* Optimized UPDATE. */
               /* Using cursor P008G5 */
               pr_default.execute(3, new Object[] {A348CertificadoActivo, n488CertificadoEmpresa, A488CertificadoEmpresa, A347CertificadoFechaFin, A1EmpresaId, A354CertificadoThumbPrint});
               // The UPDATE cursor is closed right after running, before the cache is flagged as
               // changed.
               pr_default.close(3);
               dsDefault.SmartCacheProvider.SetUpdated("CertificadosElectronicos") ;
               /* End optimized UPDATE. */
               /* Exiting from a For First loop. */
               if (true) break;
            }
            // Closes the SELECT cursor on both outcomes, whether a row was found and updated or
            // not.
            pr_default.close(1);
         }
         // Reached by both branches, so the commit below covers either the delete or the update.
         cleanup();
      }

      public void cleanup( )
      {
         // Neither branch commits by itself; the delete or update is committed only at this point.
         context.CommitDataStores("prcUPDCertificadoElectronico");
         CloseOpenCursors();
         // Only an instance that built its own context closes connections; a shared context is
         // left for the caller.
         if ( IsMain )
         {
            context.CloseConnections();
         }
         exitApplication();
      }

      protected void CloseOpenCursors( )
      {
      }

      /// <summary>
      /// Resets the row fields and buffers, then wires each cursor index to its buffers.
      /// </summary>
      public override void initialize( )
      {
         A354CertificadoThumbPrint = "";
         P008G3_A354CertificadoThumbPrint = new string[] {""} ;
         P008G3_A1EmpresaId = new long[1] ;
         P008G3_A348CertificadoActivo = new short[1] ;
         P008G3_A488CertificadoEmpresa = new short[1] ;
         P008G3_n488CertificadoEmpresa = new bool[] {false} ;
         P008G3_A347CertificadoFechaFin = new DateTime[] {DateTime.MinValue} ;
         P008G3_A346CertificadoFechaInicio = new DateTime[] {DateTime.MinValue} ;
         A347CertificadoFechaFin = DateTime.MinValue;
         A346CertificadoFechaInicio = DateTime.MinValue;
         AV13CertificadoFechaInicio = DateTime.MinValue;
         // Slot order matches cursor indexes 0 to 3; only slot 1 has buffers because only the
         // SELECT returns rows, and their order must match the buf indexes written in getResults.
         pr_default = new DataStoreProvider(context, new prcupdcertificadoelectronico__default(),
            new Object[][] {
                new Object[] {
               }
               , new Object[] {
               P008G3_A354CertificadoThumbPrint, P008G3_A1EmpresaId, P008G3_A348CertificadoActivo, P008G3_A488CertificadoEmpresa, P008G3_n488CertificadoEmpresa, P008G3_A347CertificadoFechaFin, P008G3_A346CertificadoFechaInicio
               }
               , new Object[] {
               }
               , new Object[] {
               }
            }
         );
         /* GeneXus formulas. */
         context.Gx_err = 0;
      }

      /// <summary>
      /// Fields prefixed AV hold the procedure's inputs, and fields prefixed A hold the current
      /// row's column values.
      /// </summary>
      private short AV8CertificadoActivo ;
      private short AV9CertificadoEmpresa ;
      private short A348CertificadoActivo ;
      private short A488CertificadoEmpresa ;
      private long AV11EmpresaId ;
      private long A1EmpresaId ;
      private string AV14Modo ;
      private DateTime AV12CertificadoFechaFin ;
      private DateTime A347CertificadoFechaFin ;
      private DateTime A346CertificadoFechaInicio ;
      private DateTime AV13CertificadoFechaInicio ;
      /// <summary>
      /// True means CertificadoEmpresa is NULL, both as read from the row and as sent to the
      /// UPDATE.
      /// </summary>
      private bool n488CertificadoEmpresa ;
      private string AV10CertificadoThumbPrint ;
      private string A354CertificadoThumbPrint ;
      private IGxDataStore dsDefault ;
      private IDataStoreProvider pr_default ;
      /// <summary>
      /// One-element arrays that receive the SELECT row; index 0 is the only slot used.
      /// </summary>
      private string[] P008G3_A354CertificadoThumbPrint ;
      private long[] P008G3_A1EmpresaId ;
      private short[] P008G3_A348CertificadoActivo ;
      private short[] P008G3_A488CertificadoEmpresa ;
      private bool[] P008G3_n488CertificadoEmpresa ;
      private DateTime[] P008G3_A347CertificadoFechaFin ;
      private DateTime[] P008G3_A346CertificadoFechaInicio ;
   }

   /// <summary>
   /// Supplies the cursor list, SQL text and parameter and result mapping for the procedure above.
   /// </summary>
   public class prcupdcertificadoelectronico__default : DataStoreHelperBase, IDataStoreHelper
   {
      /// <summary>
      /// Array positions are the cursor numbers passed to pr_default.execute and close; position 1
      /// is a ForEachCursor because it yields rows, the others run statements without results.
      /// </summary>
      public ICursor[] getCursors( )
      {
         cursorDefinitions();
         return new Cursor[] {
          new UpdateCursor(def[0])
         ,new ForEachCursor(def[1])
         ,new UpdateCursor(def[2])
         ,new UpdateCursor(def[3])
         };
      }

      /// <summary>
      /// Static, so the definitions are built on the first getCursors call and reused by later
      /// instances.
      /// </summary>
      private static CursorDef[] def;
      private void cursorDefinitions( )
      {
         if ( def == null )
         {
            Object[] prmP008G2;
            prmP008G2 = new Object[] {
            new ParDef("EmpresaId",GXType.Int64,10,0) ,
            new ParDef("CertificadoThumbPrint",GXType.VarChar,200,0)
            };
            Object[] prmP008G3;
            prmP008G3 = new Object[] {
            new ParDef("EmpresaId",GXType.Int64,10,0) ,
            new ParDef("CertificadoThumbPrint",GXType.VarChar,200,0)
            };
            Object[] prmP008G4;
            prmP008G4 = new Object[] {
            new ParDef("EmpresaId",GXType.Int64,10,0) ,
            new ParDef("CertificadoThumbPrint",GXType.VarChar,200,0)
            };
            Object[] prmP008G5;
            prmP008G5 = new Object[] {
            new ParDef("CertificadoActivo",GXType.Int16,2,0) ,
            new ParDef("CertificadoEmpresa",GXType.Int16,1,0) ,
            new ParDef("CertificadoFechaFin",GXType.Date,8,0) ,
            new ParDef("EmpresaId",GXType.Int64,10,0) ,
            new ParDef("CertificadoThumbPrint",GXType.VarChar,200,0)
            };
            // SQL Server syntax: the DELETE asks for row locks, and the SELECT reads with NOLOCK,
            // taking no shared locks and possibly seeing uncommitted data.
            def= new CursorDef[] {
                new CursorDef("P008G2", "DELETE FROM [CertificadosElectronicos]  WITH (ROWLOCK) WHERE ([EmpresaId] = @EmpresaId) AND ([CertificadoThumbPrint] = @CertificadoThumbPrint)", GxErrorMask.GX_NOMASK,prmP008G2)
               ,new CursorDef("P008G3", "SELECT TOP 1 [CertificadoThumbPrint], [EmpresaId], [CertificadoActivo], [CertificadoEmpresa], [CertificadoFechaFin], [CertificadoFechaInicio] FROM [CertificadosElectronicos] WITH (NOLOCK) WHERE [EmpresaId] = @EmpresaId AND [CertificadoThumbPrint] = @CertificadoThumbPrint ORDER BY [EmpresaId], [CertificadoThumbPrint] ",true, GxErrorMask.GX_NOMASK, false, this,prmP008G3,1,0,true,true)
               ,new CursorDef("P008G4", "UPDATE [CertificadosElectronicos] SET [CertificadoActivo]=0  WHERE ([EmpresaId] = @EmpresaId) AND ([CertificadoThumbPrint] = @CertificadoThumbPrint)", GxErrorMask.GX_NOMASK,prmP008G4)
               ,new CursorDef("P008G5", "UPDATE [CertificadosElectronicos] SET [CertificadoActivo]=@CertificadoActivo, [CertificadoEmpresa]=@CertificadoEmpresa, [CertificadoFechaFin]=@CertificadoFechaFin  WHERE ([EmpresaId] = @EmpresaId) AND ([CertificadoThumbPrint] = @CertificadoThumbPrint)", GxErrorMask.GX_NOMASK,prmP008G5)
             };
         }
      }

      /// <summary>
      /// Handles only cursor 1; SQL column ordinals start at 1, and buf[4] holds wasNull for column
      /// 4, so columns 5 and 6 land in buf[5] and buf[6].
      /// </summary>
      public void getResults( int cursor ,
                              IFieldGetter rslt ,
                              Object[] buf )
      {
         switch ( cursor )
         {
               case 1 :
                  ((string[]) buf[0])[0] = rslt.getString(1, 200);
                  ((long[]) buf[1])[0] = rslt.getLong(2);
                  ((short[]) buf[2])[0] = rslt.getShort(3);
                  ((short[]) buf[3])[0] = rslt.getShort(4);
                  ((bool[]) buf[4])[0] = rslt.wasNull(4);
                  ((DateTime[]) buf[5])[0] = rslt.getGXDate(5);
                  ((DateTime[]) buf[6])[0] = rslt.getGXDate(6);
                  break;
         }
      }

      public override void setParameters( int cursor ,
                                          IFieldSetter stmt ,
                                          Object[] parms )
      {
         // Positions passed to SetParameter follow the order of the @ placeholders in each
         // statement's SQL text.
         switch ( cursor )
         {
               case 0 :
                  stmt.SetParameter(1, (long)parms[0]);
                  stmt.SetParameter(2, (string)parms[1]);
                  break;
               case 1 :
                  stmt.SetParameter(1, (long)parms[0]);
                  stmt.SetParameter(2, (string)parms[1]);
                  break;
               case 2 :
                  stmt.SetParameter(1, (long)parms[0]);
                  stmt.SetParameter(2, (string)parms[1]);
                  break;
               // parms has six entries for five placeholders because parms[1] is the null
               // indicator; for example parms {1, false, 2, date, 5, "X"} binds 1, 2, date, 5 and
               // "X" in that order.
               case 3 :
                  stmt.SetParameter(1, (short)parms[0]);
                  // When the indicator is true, parameter 2 is bound as a SmallInt NULL and
                  // parms[2] is ignored.
                  if ( (bool)parms[1] )
                  {
                     stmt.setNull( 2 , SqlDbType.SmallInt );
                  }
                  else
                  {
                     stmt.SetParameter(2, (short)parms[2]);
                  }
                  stmt.SetParameter(3, (DateTime)parms[3]);
                  stmt.SetParameter(4, (long)parms[4]);
                  stmt.SetParameter(5, (string)parms[5]);
                  break;
         }
      }

   }

}
