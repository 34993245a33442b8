/*
 * Reads the sub-version and product-line settings from Sys_Sysdata and returns them under the keys
 * "prover" and "protag". The lookup runs only when the edition name starts with "TTER"; any other
 * edition gets an empty dictionary. The "Proinfo" value "3" maps to "s3" and "1" maps to "s1", and
 * any other value maps to the non-S1/S3 label.
 */
namespace TelriDor.MiniAppService.Common
{
    using System;
    using System.Collections.Generic;
    using System.Data;

    using TelriDor.DbConnection;

    /// <summary>
    /// TTERP版本判断
    /// </summary>
    public class TTERPVersion
    {
        /// <summary>
        /// 获取版本信息(protag\prover)
        /// </summary>
        /// <param name="db"></param>
        /// <param name="editionName"></param>
        /// <returns></returns>
        public static Dictionary<string, string> CheckedVersion(IDbContext db, string editionName)
        {
            string prover = string.Empty;//子版本
            string pro = string.Empty;//PROINFO
            string protag = string.Empty;
            Dictionary<string, string> result = new Dictionary<string, string>();
            // A null editionName throws here, because StartsWith is called on it.
            if (editionName.StartsWith("TTER"))
            {
                // UNION ALL puts the 'version' rows before the 'Proinfo' rows, and an empty
                // SubValue comes back as '0'.
                string strSql = @" 
                                SELECT SubNo,SubName,CASE WHEN SubValue='' THEN '0' ELSE SubValue END SubValue,SubComment FROM dbo.Sys_Sysdata WHERE SubName = 'version'   
                                UNION ALL      
                                SELECT SubNo,SubName,CASE WHEN SubValue='' THEN '0' ELSE SubValue END SubValue,SubComment FROM dbo.Sys_Sysdata WHERE SubName = 'Proinfo' ";

                DataTable dt = db.QueryDataTable(strSql);
                if (dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        // Values are taken by position: row 0 is read as the version and row 1 as
                        // Proinfo. This relies on exactly one row for each setting.
                        if (i == 0)
                        {
                            prover = dt.Rows[i]["SubValue"].ToString();
                        }
                        if (i == 1)
                        {
                            pro = dt.Rows[i]["SubValue"].ToString();
                        }
                    }
                }

                // If Proinfo is missing or empty, pro stays "" or becomes "0", and both of those
                // fall to the final else branch.
                if (pro == "3")
                {
                    protag = "s3";
                }
                else if (pro == "1")
                {
                    protag = "s1";
                }
                else
                {
                    protag = "非S1,S3版本";
                }
                result.Add("prover", prover);
                result.Add("protag", protag);
            }

            return result;
        }
    }
}
