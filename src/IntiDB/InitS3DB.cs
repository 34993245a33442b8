/*
 * Decides at startup whether a database needs its setup scripts. It reads the stored server
 * version and version date, and runs the full script set when no rows come back or either value
 * differs from the one fixed in code.
 */
using System;
using System.Data;
using TelriDor.DbConnection;
using TelriDor.Web.FrameWorks;

namespace TelriDor.MiniAppService.IntiDB
{
    public class InitS3DB
    {
        /// <summary>
        /// S3初始化数据库
        /// </summary>
        /// <param name="dnName"></param>

        public void InitS3DBWeb(string dnName)
        {
            string VersionOld = string.Empty;

            string DateEditOld = string.Empty;
            using (IDbContext context = IocInstance.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(dnName)))
            {
                // The IF guard skips the SELECT when the config table does not exist.
                string sql = string.Format(@"IF EXISTS(SELECT 1 FROM sysobjects WHERE [type]='U' AND id=OBJECT_ID('Aps_Sys_ConfigData'))
                                                BEGIN
                                                SELECT ConfigValue FROM dbo.Aps_Sys_ConfigData WHERE ConfigKey='ServerVersion'
                                                UNION ALL 
                                                SELECT ConfigValue FROM dbo.Aps_Sys_ConfigData WHERE ConfigKey='ServerVersionDate';
                                                END");
                DataTable dtVersion = context.QueryDataTable(sql);
                if (dtVersion.Rows.Count > 0)
                {
                    // Row 0 is taken as the version and row 1 as the date, following the UNION ALL
                    // order; a missing second row counts as an empty date.
                    VersionOld = dtVersion.Rows[0][0].ToString().Trim().ToLower();
                    DateEditOld = dtVersion.Rows.Count > 1 ? dtVersion.Rows[1][0].ToString().Trim().ToLower() : string.Empty;
                    // Both sides are lower-cased, so a stored value differing only in letter case
                    // still matches; a mismatch in either value reruns the scripts.
                    if ("V2.1.1.0".ToLower() != VersionOld || "2025-06-19".ToLower() != DateEditOld)
                    {
                        //更新数据库
                        InitWLTS3DB.InitS3DBStart(ConnectionUtils.GetConnectionString(dnName));
                    }
                   
                }
                else
                {
                    InitWLTS3DB.InitS3DBStart(ConnectionUtils.GetConnectionString(dnName));
                }
            }
        }
    }
}
