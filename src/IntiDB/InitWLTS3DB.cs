/*
 * Applies the SQL setup scripts embedded in the assembly, then writes the current version and date
 * into the config table. Each script is split into batches on GO separators and run inside its own
 * transaction, so a failure rolls back only that script. A failure is logged and stops the scripts
 * after it; the version update is a separate step that follows.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Carpa.Dependency;
using TelriDor.DbConnection;
using TelriDor.Web.FrameWorks;
namespace TelriDor.MiniAppService.IntiDB
{
    public class InitWLTS3DB
    {
        public static ILogger Logger { get; set; }
        protected static IIocManager Manger = IocManager.Instance;
        /// <summary>
        /// Uses the registered ILogger when there is one, otherwise a NullLogger, so callers can
        /// log without a null check.
        /// </summary>
        private static ILogger GetLog()
        {
            if (Manger.IsRegistered<ILogger>())
            {
                return Manger.Resolve<ILogger>();

            }

            return new NullLogger();
        }
        public static void InitS3DBStart(string DBName)
        {

           

            try
            {
                String INIT_ALL_SCRIPT1_END = ".IntiDB.NewInstall_Script.sql";//创建表信息
                String INIT_ALL_SCRIPT2_END = ".IntiDB.NewInstall_ScriptUpgrade.sql";//修改表信息和插入数据
                String INIT_ALL_SCRIPT3_END = ".IntiDB.Initialize_Script.sql";
                String LOT_INIT_SCRIPT2_END = ".IntiDB.Initialize_Script2.sql";
                String INIT_SProcedure_SCRIPT_END = ".IntiDB.Initialize_SqlProcedure.sql";

                var Asmb = Assembly.GetExecutingAssembly();

                // Scripts run strictly in this array order, each in a separate transaction.
                string[] arrScript2 = { INIT_ALL_SCRIPT1_END, INIT_ALL_SCRIPT2_END, INIT_ALL_SCRIPT3_END, LOT_INIT_SCRIPT2_END, INIT_SProcedure_SCRIPT_END };
                for (int i = 0; i < arrScript2.Length; i++)
                {
                    InitData(DBName, Asmb, arrScript2[i]);
                }

            }
            catch (Exception ex)
            {
                GetLog().Error(ex.ToString());
            }

            //更新系统版本号
            using (var context = Manger.Resolve<IDbContextFactory>().CreateDbContext(DBName))
            {
                context.Execute(@"UPDATE dbo.Aps_Sys_ConfigData SET ConfigValue=@WLT_Version WHERE ConfigKey='ServerVersion';
                            UPDATE dbo.Aps_Sys_ConfigData SET ConfigValue=@WLT_ScriptEditTime WHERE ConfigKey='ServerVersionDate';",
                new { WLT_Version = "V2.1.1.0", WLT_ScriptEditTime = "2025-06-19" });
            }
        }



        private static void InitData(string DBName, Assembly Asmb, string strName)
        {
            using (IDbContext context = Manger.Resolve<IDbContextFactory>().CreateDbContext(DBName))
            {
                try
                {
                    var trans = context.BeginTransaction();
                    // The resource name is the assembly's short name followed by the suffix, e.g.
                    // an assembly named Foo yields "Foo.IntiDB.Initialize_Script.sql".
                    using (Stream _script1 = Asmb.GetManifestResourceStream(Asmb.GetName().Name + strName))
                    {
                        byte[] init_all_data1 = new byte[_script1.Length];
                        _script1.Read(init_all_data1, 0, (int)_script1.Length);

                        string strCMD = Encoding.Default.GetString(init_all_data1);
                        // Splits on GO with whitespace on both sides, case-sensitively: "A\nGO\nB"
                        // gives "A" and "B", while a lower-case go, or a GO at the very start or
                        // end of the text, is not a separator; blank pieces are skipped.
                        foreach (String script1 in Regex.Split(strCMD, @"\sGO\s"))
                        {
                            if (script1.Trim().Length != 0)
                            {
                                context.Execute(script1.ToString(), null, trans);
                            }
                        }
                    }
                    context.Commit();

                }
                catch (Exception e)
                {
                    // Rolls back only when a transaction was begun, then rethrows so InitS3DBStart
                    // logs it and stops.
                    if (context.HasBeginTransaction())
                    {
                        context.Rollback();
                    }
                    throw e;
                }
            }
        }

    }


}
