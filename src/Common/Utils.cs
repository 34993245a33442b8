/*
 * Static helpers for a mini-app service built over an ERP database. The bill-number helpers build
 * a number in C# from configuration rows and a per-type seed row, or get it from the
 * PR_Aps_GetBillCode procedure. The picture helpers copy product pictures stored as database blobs
 * into files under the application base directory, record each copied file in Aps_Bas_PTypeImage,
 * and later turn those records into full URLs. Other members hold a two-key dictionary, call a
 * task and work-order check procedure, map a time accuracy to a string length, and choose a wage
 * price.
 */
using Carpa.Dependency;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Web;
using Carpa;
using System.Linq;
using TelriDor.MiniAppService.Dto.Output.BaseInfo;
using TelriDor.DbConnection;
using TelriDor.Web.Core;
using System.Web.UI.WebControls.WebParts;
using System.Text.RegularExpressions;

namespace TelriDor.MiniAppService.Common
{
    /// <summary>
    /// Holds only static members plus the nested MultiDictionary type, so it keeps no state between
    /// calls; every database helper either takes an open IDbContext or opens and disposes its own
    /// context from a database name.
    /// </summary>
    public class Utils
    {
        /// <summary>
        /// Builds a bill number of the form prefix, separator, timestamp, separator, zero-padded
        /// sequence. Example: prefix "PO", separator "-", accuracy "Day", date separator "-",
        /// number length 4 and stored seed 7 give "PO-yyyy-MM-dd-0008", with the current date
        /// filled in.
        /// </summary>
        public static string GetBillCode(IDbContext db, string billtype, string workmode)
        {
            var FormalNo = string.Empty;
            string strSql = "SELECT BillType,Code_Prefix,Code_Separator FROM Aps_Sys_BillName WHERE BillType  = @billtype";
            var dtBillName = db.QueryDataTable(strSql, new { billtype = billtype });
            // Reads Rows[0] without a check, so a billtype with no row in Aps_Sys_BillName throws
            // instead of returning a code.
            string sPrefix = dtBillName.Rows[0]["code_prefix"].ToString();
            string sSeparator = dtBillName.Rows[0]["code_separator"].ToString();
            // The five configuration values are global rather than per bill type, so every bill
            // type shares the same date layout, number length and reset rule.
            strSql = "SELECT ConfigValue  FROM Aps_Model_ConfigData WHERE ConfigKey = 'BillCode_DateAccuracy'";
            string sDateAccuracy = db.QuerySingle<string>(strSql);
            strSql = "SELECT ConfigValue  FROM Aps_Model_ConfigData WHERE ConfigKey = 'BillCode_DateSeparator'";
            string sDateSeparator = db.QuerySingle<string>(strSql);
            strSql = "SELECT ConfigValue  FROM Aps_Model_ConfigData WHERE ConfigKey = 'BillCode_TimeSeparator'";
            string sTimeSeparator = db.QuerySingle<string>(strSql);
            strSql = "SELECT ConfigValue  FROM Aps_Model_ConfigData WHERE ConfigKey = 'BillCode_NumberLength'";
            var iNumberLength = db.QuerySingle<int>(strSql);
            strSql = "SELECT ConfigValue  FROM Aps_Model_ConfigData WHERE ConfigKey = 'BillCode_NumberIncreaseRule'";
            var sNumberRule = db.QuerySingle<string>(strSql);
            var dSeparator = string.Empty;
            // "Nothing" and any value not listed leave the separator empty. In .NET custom date
            // formats "/" is the culture's date separator, so the "/" choice may print a different
            // character, and it has the same effect when used as the time separator.
            switch (sDateSeparator)
            {
                case "Nothing":
                    dSeparator = "";
                    break;
                case "-":
                    dSeparator = "-";
                    break;
                case "/":
                    dSeparator = "/";
                    break;
            }

            var tSeparator = string.Empty;
            switch (sTimeSeparator)
            {
                case "Nothing":
                    tSeparator = "";
                    break;
                case "-":
                    tSeparator = "-";
                    break;
                case "/":
                    tSeparator = "/";
                    break;
            }

            // The increase rule decides how often numbering restarts. "Year", "Month" and "Day"
            // give the seed key a flow date at that granularity. Any other value leaves sFormat
            // empty, so a single seed row with an empty FlowDate serves all dates and the sequence
            // never restarts.
            var sFormat = string.Empty;
            switch (sNumberRule)
            {
                case "Year":
                    sFormat = "yyyy";
                    break;
                case "Month":
                    sFormat = "yyyy-MM";
                    break;
                case "Day":
                    sFormat = "yyyy-MM-dd";
                    break;
            }
            var BillCode = string.Empty;
            // With an accuracy value outside these four cases the timestamp stays empty, and the
            // result becomes prefix, separator, separator, sequence.
            switch (sDateAccuracy)
            {
                case "Day":
                    BillCode = DateTime.Now.ToString("yyyy" + dSeparator + "MM" + dSeparator + "dd");
                    break;
                case "Hour":
                    BillCode = DateTime.Now.ToString("yyyy" + dSeparator + "MM" + dSeparator + "dd") + sSeparator + DateTime.Now.ToString("HH");
                    break;
                case "Minute":
                    BillCode = DateTime.Now.ToString("yyyy" + dSeparator + "MM" + dSeparator + "dd") + sSeparator + DateTime.Now.ToString("HH" + tSeparator + "mm");
                    break;
                case "Second":
                    BillCode = DateTime.Now.ToString("yyyy" + dSeparator + "MM" + dSeparator + "dd") + sSeparator + DateTime.Now.ToString("HH" + tSeparator + "mm" + tSeparator + "ss");
                    break;
            }

            //先取
            strSql = "SELECT Seed  FROM Aps_Sys_BillCode_Seed WHERE BillType = @billtype and FlowDate = @flowdate";
            // Must use the same format in the read and in the update or insert below, so that both
            // address the same seed row.
            string sFlowDate = string.IsNullOrEmpty(sFormat) ? "" : DateTime.Now.ToString(sFormat);
            int iSeed = db.ExecuteScalar<int>(strSql, new { billtype = billtype, flowdate = sFlowDate });
            // "D" + length pads the next sequence value with zeros. For example, 8 with length 4
            // becomes "0008". A value that already has more digits than the length is not
            // shortened.
            string Seed = string.Format("{0:D" + iNumberLength.ToString() + "}", iSeed + 1);
            // Mode "1" only previews the next number, so repeated calls return the same code until
            // a mode "2" call stores the new seed. Any other mode value also stores nothing.
            if (workmode == "1")
            {
                //临时号只保存取到的 不用保存+1后的
            }
            else if (workmode == "2")
            {
                //正式保存+1后的
                string sedsql = "UPDATE Aps_Sys_BillCode_Seed SET Seed = @Seed WHERE BillType = @billtype and FlowDate = @flowdate";
                // Tries the update first and inserts a row only when none matched. This creates
                // the seed row the first time a bill type is numbered within a flow-date period.
                if (db.Execute(sedsql, new { Seed = iSeed + 1, billtype = billtype, flowdate = sFlowDate }) == 0)
                    db.Execute("INSERT INTO Aps_Sys_BillCode_Seed (BillType, FlowDate, Seed) VALUES (@billtype, @flowdate, @Seed)", new { Seed = iSeed + 1, billtype = billtype, flowdate = sFlowDate });
            }
            // The prefix separator from Aps_Sys_BillName is used both between the prefix and the
            // timestamp and between the timestamp and the sequence.
            return sPrefix + sSeparator + BillCode + sSeparator + Seed;
        }

        public static string GetBillCodeByPR(IDbContext db, string billtype, string workmode)
        {
            string result = string.Empty;
            SqlDbParameters parameters = new SqlDbParameters();
            parameters.Add("@BillType", billtype);
            parameters.Add("@WorkType", workmode);
            // Declared as an output parameter so that its value can be read back from the
            // parameter collection after Execute returns.
            parameters.Add("@BillCode", string.Empty, DbType.String, ParameterDirection.Output);
            var strSQL = @"EXEC PR_Aps_GetBillCode @BillType,@WorkType,@billcode OUTPUT ;";
            db.Execute(strSQL, parameters);
            result = parameters.Get<string>("@BillCode");
            return result;
        }
        /// <summary>
        /// Same procedure call as the overload above, but run on the caller's transaction. Seed
        /// changes made by the procedure therefore commit or roll back together with the caller's
        /// work.
        /// </summary>
        public static string GetBillCodeByPR(IDbContext db, IDbTransaction tran, string billtype, string workmode)
        {
            string result = string.Empty;
            SqlDbParameters parameters = new SqlDbParameters();
            parameters.Add("@BillType", billtype);
            parameters.Add("@WorkType", workmode);
            parameters.Add("@BillCode", string.Empty, DbType.String, ParameterDirection.Output);
            var strSQL = @"EXEC PR_Aps_GetBillCode @BillType,@WorkType,@billcode OUTPUT ;";
            db.Execute(strSQL, parameters, tran);
            result = parameters.Get<string>("@BillCode");
            return result;
        }
        /// <summary>
        ///  根据C8数据库名生成新单号
        /// </summary>
        /// <param name="dbname"></param>
        /// <param name="billtype"></param>
        /// <returns></returns>
        public static string GetFormalBillCode(string dbname, string billtype)
        {
            // Opens a context on the connection string resolved for dbname, fixes the work type to
            // "2", and disposes the context before returning the generated code.
            string result = string.Empty;
            var connectionString = ConnectionUtils.GetConnectionString(dbname);
            using (var db = IocManager.Instance.Resolve<IDbContextFactory>().CreateDbContext(connectionString))
            {
                SqlDbParameters parameters = new SqlDbParameters();
                parameters.Add("@BillType", billtype);
                parameters.Add("@WorkType", "2");
                parameters.Add("@BillCode", string.Empty, DbType.String, ParameterDirection.Output);
                //OUTPUT 关键字将@BillCode 参数声明为输出参数
                var strSQL = @"EXEC PR_Aps_GetBillCode @BillType,@WorkType,@billcode OUTPUT;";
                db.Execute(strSQL, parameters);
                result = parameters.Get<string>("@BillCode");
            }
            return result;
        }

        /// <summary>
        /// A two-level map in which the outer key selects an inner dictionary and the inner key
        /// selects the value. Inner dictionaries are created on the first Set for an outer key and
        /// are never removed.
        /// </summary>
        public class MultiDictionary<Key1, Key2, Value>
        {
            private Dictionary<Key1, Dictionary<Key2, Value>> mDict1 = new Dictionary<Key1, Dictionary<Key2, Value>>();

            /// <summary>
            /// Overwrites any value already stored under the same pair of keys, so a duplicate Set
            /// replaces the earlier value instead of throwing.
            /// </summary>
            public void Set(Key1 key1, Key2 key2, Value value)
            {
                Dictionary<Key2, Value> dict2;
                if (mDict1.ContainsKey(key1))
                {
                    dict2 = mDict1[key1];
                    if (dict2.ContainsKey(key2))
                    {
                        dict2[key2] = value;
                    }
                    else
                    {
                        dict2.Add(key2, value);
                    }
                }
                else
                {
                    dict2 = new Dictionary<Key2, Value>();
                    dict2.Add(key2, value);
                    mDict1.Add(key1, dict2);
                }
            }

            /// <summary>
            /// Returns defaultValue when either key is missing, so a stored default(Value) cannot
            /// be told apart from an absent entry. A null key1 throws, as Dictionary keys do.
            /// </summary>
            public Value Get(Key1 key1, Key2 key2, Value defaultValue = default(Value))
            {
                if (mDict1.ContainsKey(key1))
                {
                    var dict2 = mDict1[key1];
                    if (dict2.ContainsKey(key2))
                    {
                        return dict2[key2];
                    }
                }
                return defaultValue;
            }
        }
        /// <summary>
        /// Runs PR_Aps_CheckTaskWorkOrder with the three bill ids as named arguments. The method
        /// returns nothing, so errors raised during the call reach the caller as exceptions.
        /// </summary>
        public static void CheckTaskWorkOrder(IDbContext db, string WorkOrderBillId, string TaskBillId, string ReportWorkBillId)
        {
            try
            {
                SqlDbParameters parameters = new SqlDbParameters();
                parameters.Add("@WorkOrderBillId", WorkOrderBillId);
                parameters.Add("@TaskBillId", TaskBillId);
                parameters.Add("@ReportWorkBillId", ReportWorkBillId);
                var strSQL = @"EXEC PR_Aps_CheckTaskWorkOrder 
                                           @WorkOrderBillId=@WorkOrderBillId, 
                                           @TaskBillId = @TaskBillId,
                                           @ReportWorkBillId = @ReportWorkBillId";
                db.Execute(strSQL, parameters);
            }
            catch (System.Exception ex)
            {
                // A bare throw rethrows with the original stack trace, so the try/catch does not
                // change what the caller receives.
                throw;
            }
        }

        #region 图片同步保存
        /// <summary>
        /// Returns the item's full name with every 'я' replaced by a space. The result is "" when
        /// no row is found, when the name is null or empty, or when the query throws.
        /// </summary>
        public static string GetErpItemName(IDbContext db, string erpitemid)
        {
            string result = string.Empty;
            try
            {
                string strSql = "SELECT REPLACE(FullName, 'я', ' ') FROM Bas_PType_Item WHERE ItemID=@ItemID";
                result = db.ExecuteScalar<string>(strSql, new { ItemID = erpitemid });
                return string.IsNullOrEmpty(result) ? "" : result;
            }
            catch (Exception ex)
            {
                return "";
            }
        }
        /// <summary>
        /// Writes the decoded image to BaseDirectory/relativePath/filename and reports success as a
        /// bool rather than an exception.
        /// </summary>
        static public bool SaveImageDataToFile(byte[] imageData, string relativePath, string filename)
        {
            try
            {
                // The folder is created first because Image.Save does not create missing
                // directories.
                string imageFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, relativePath);
                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, relativePath, filename);

                if (!Directory.Exists(imageFolder))
                {
                    Directory.CreateDirectory(imageFolder);
                }

                using (var ms = new MemoryStream(imageData))
                {
                    // Decoding through Image.FromStream means only bytes that System.Drawing can
                    // read as an image are saved. Other data throws inside the try, and the method
                    // returns false.
                    using (var image = Image.FromStream(ms))
                    {
                        image.Save(path);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }

        }

        /// <summary>
        /// Copies every database-stored picture (StorageType 0) that has no Aps_Bas_PTypeImage
        /// record yet to disk, then records it. Pictures already recorded are excluded by the LEFT
        /// JOIN ... IS NULL test, so a second call does not copy them again.
        /// </summary>
        static public bool SaveImageByDB(string dbname, List<string> ptypeids)
        {
            string wherestr = string.Empty;
            // A null or empty list adds no filter, so every unsynced picture for every product is
            // processed.
            if (ptypeids != null && ptypeids.Count > 0)
            {
                wherestr += $" AND P.PTypeID IN (@ptypeids)";
            }
            // PicFileUrl here is a folder path relative to the base directory, built from the
            // folder key and picture table name. The file name is appended only when the record is
            // inserted.
            string sql = @"select P.PTypeID,Pic.PicID,PicT.TableName,'MinAppUserData/'+PicF.FolderKey+'Image/'+PicT.TableName as PicFileUrl,Pic.FileName as FileName from Bas_PType_Picture PPic
                        INNER JOIN Bas_Picture Pic ON PPic.PicID=Pic.PicID
                        INNER JOIN Bas_PictureTable PicT ON Pic.TableID=PicT.TableId
                        INNER JOIN Bas_PictureFolder PicF ON Pic.FolderID=PicF.FolderID
                        INNER JOIN Aps_Bas_PType P ON PPic.PID=P.ErpPID
                        LEFT JOIN Aps_Bas_PTypeImage aPimg ON P.PTypeID=aPimg.PTypeID and Pic.PicID=aPimg.PicID
                        WHERE Pic.StorageType=0 AND aPimg.PicFileUrl IS NULL " + wherestr;
            var connectionString = ConnectionUtils.GetConnectionString(dbname);
            using (var db = IocManager.Instance.Resolve<IDbContextFactory>().CreateDbContext(connectionString))
            {
                var dt = db.QueryDataTable(sql, new { ptypeids });
                foreach (DataRow dr in dt.Rows)
                {
                    var ptypeid = dr["ptypeid"].ToString();
                    var tablename = dr["tablename"].ToString();
                    var picid = dr["picid"].ToString();
                    var filename = dr["filename"].ToString();
                    var picfileurl = dr["picfileurl"].ToString();

                    // The picture table name is read from data and concatenated into the next
                    // query. Names holding anything other than letters, digits, underscores, dots
                    // or brackets are skipped.
                    if (!Regex.IsMatch(tablename, @"^[A-Za-z0-9_\.\[\]]+$"))
                    {
                        continue;
                    }
                    string sql2 = @"select Pic from " + tablename + " where picid=@picid";
                    var Pic = db.ExecuteScalar<byte[]>(sql2, new { picid });
                    // A row whose blob is null or empty is skipped without a record, so the next
                    // call picks it up again.
                    if (Pic != null && Pic.Length > 0)
                    {
                        var isSuccess = SaveImageDataToFile(Pic, picfileurl, filename);
                        if (isSuccess)
                        {//保存图片信息
                            // Written only after the file is saved. A failed save leaves no
                            // record, and that picture is retried on the next call.
                            var isql = @"insert into Aps_Bas_PTypeImage(PTypeID,PicID,TableFolderName,PicFileUrl,CreateTime) values(@PTypeID,@PicID,@TableFolderName,@PicFileUrl,GETDATE());";
                            db.Execute(isql, new
                            {
                                PTypeID = ptypeid,
                                PicID = picid,
                                TableFolderName = tablename,
                                PicFileUrl = picfileurl + "/" + filename
                            });
                        }

                    }
                }
            }
            // Returns true even when rows were skipped or files failed to save.
            return true;
        }

        /// <summary>
        /// 获取图片
        /// </summary>
        /// <param name="dbname"></param>
        /// <param name="ptypeids"></param>
        /// <returns></returns>
        static public Dictionary<string, string> GetPTypeImage(string dbname, List<string> ptypeids)
        {
            // Maps each requested product id to the URL of its default picture (IsDefault=1).
            // Products with no matching row are absent from the result rather than present with an
            // empty value.
            Dictionary<string, string> images = new Dictionary<string, string>();
            // StorageType 1 uses the picture's own FilePath and StorageType 0 uses the path
            // recorded by SaveImageByDB. The INNER JOIN on Aps_Bas_PTypeImage means that only
            // pictures with such a record appear, whatever their storage type.
            string sql = @"select P.PTypeID,CASE WHEN Pic.StorageType=1 THEN Pic.FilePath
			                               WHEN Pic.StorageType=0 THEN aPimg.PicFileUrl END AS productimgsmallurl 
                            from Bas_PType_Picture PPic
                            INNER JOIN Bas_Picture Pic ON PPic.PicID=Pic.PicID
                            INNER JOIN Aps_Bas_PType P ON PPic.PID=P.ErpPID
                            INNER JOIN Aps_Bas_PTypeImage aPimg ON P.PTypeID=aPimg.PTypeID and Pic.PicID=aPimg.PicID
                            WHERE PPic.IsDefault=1 AND  P.PTypeID IN (@ptypeids);";
            var connectionString = ConnectionUtils.GetConnectionString(dbname);
            using (var db = IocManager.Instance.Resolve<IDbContextFactory>().CreateDbContext(connectionString))
            {
                var dt = db.QueryDataTable(sql, new { ptypeids });
                if (dt != null && dt.Rows.Count > 0)
                {
                    // The server URL is read once and only when rows exist. TOP 1 with no ORDER BY
                    // takes whichever configuration row the server returns first.
                    var url = db.QuerySingle<string>("select TOP 1 ServerUrl from Aps_Sys_ServerConfig ");
                    foreach (DataRow dr in dt.Rows)
                    {
                        // Dictionary.Add throws if two rows share a PTypeID, for example when a
                        // product has more than one default picture. A NULL image path becomes "",
                        // which leaves just url + "/".
                        images.Add(dr["ptypeid"].ToString(), url + "/" + dr["productimgsmallurl"].ToString());
                    }
                }
            }
            return images;
        }
        #endregion
        /// <summary>
        /// Returns the length as a string. The values equal the character counts of "yyyy-MM-dd"
        /// (10), then adding " HH" (13), ":mm" (16) and ":ss" (19). Matching ignores case, any
        /// other value gives "19", and a null argument throws at ToLower.
        /// </summary>
        public static string GetLengthByCompareaccuracy(string compareaccuracy)
        {
            var iLength = "19";
            switch (compareaccuracy.ToLower())
            {
                case "day":
                    iLength = "10";
                    break;
                case "hour":
                    iLength = "13";
                    break;
                case "minute":
                    iLength = "16";
                    break;
                case "second":
                    iLength = "19";
                    break;
            }
            return iLength;
        }
        /// <summary>
        /// 获取任务报工价
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ptypeid"></param>
        /// <param name="unitid"></param>
        /// <param name="processid"></param>
        /// <param name="wagepricingway"></param>
        /// <returns></returns>
        public static string GetTaskReportPrice(IDbContext db, IDbTransaction tran, string ptypeid, string unitid, string processid, string wagepricingway)
        {
            // Returns "0" when no candidate row matches, so the caller gets a price string in
            // every case where the query succeeds.
            string result = "0";
            try
            {
                string r_sql = "";
                // Collects candidate wage rows at several levels: 1 process plus product, 2
                // process only, 3 product only, 4 global, and 5 the process's own defaults. Only
                // rows that are not stopped (IsStop='0') are included.
                r_sql = @"SELECT WagesType,PTypeID,ProcessID,UnitID,WagePricingWay,dbo.FN_Aps_NumberClearZero(CAST(WagesPrice AS VARCHAR(100))) AS WagesPrice  FROM Aps_Bas_WagesConfig 
                                        WHERE  ProcessID = @ProcessID  AND PTypeID=@PTypeID AND WagesType='1' and IsStop='0'
                                        UNION ALL 
                                        SELECT WagesType,PTypeID,ProcessID,UnitID,WagePricingWay,dbo.FN_Aps_NumberClearZero(CAST(WagesPrice AS VARCHAR(100))) AS WagesPrice  FROM Aps_Bas_WagesConfig 
                                        WHERE  ProcessID = @ProcessID  AND WagesType='2' and IsStop='0'
                                        UNION ALL 
                                        SELECT WagesType,PTypeID,ProcessID,UnitID,WagePricingWay,dbo.FN_Aps_NumberClearZero(CAST(WagesPrice AS VARCHAR(100))) AS WagesPrice  FROM Aps_Bas_WagesConfig 
                                        WHERE  PTypeID=@PTypeID AND WagesType='3' and IsStop='0'
                                        UNION ALL 
                                        SELECT WagesType,PTypeID,ProcessID,UnitID,WagePricingWay,dbo.FN_Aps_NumberClearZero(CAST(WagesPrice AS VARCHAR(100))) AS WagesPrice  FROM Aps_Bas_WagesConfig 
                                        WHERE  WagesType='4' and IsStop='0'
                                        Union all
                                        SELECT 5 AS WagesType,'' AS PTypeID,ProcessID,'' AS UnitID,WagePricingWay,
                                        CASE WHEN WagePricingWay='ByTime' THEN  dbo.FN_Aps_NumberClearZero(CAST(WageByHourly AS VARCHAR(100)))
                                        ELSE dbo.FN_Aps_NumberClearZero(CAST(WageByBaseUnit AS VARCHAR(100))) END AS WagesPrice FROM dbo.Aps_Bas_Process 
                                        WHERE ProcessID = @ProcessID 
                                        Union all
                                        SELECT 5 AS WagesType,'' AS PTypeID,ProcessID,'' AS UnitID,CASE WHEN WagePricingWay='ByTime' THEN  'ByThePiece' ELSE 'ByTime' END AS WagePricingWay,
                                        CASE WHEN WagePricingWay='ByTime' THEN  dbo.FN_Aps_NumberClearZero(CAST(WageByBaseUnit AS VARCHAR(100)))
                                        ELSE dbo.FN_Aps_NumberClearZero(CAST(WageByHourly AS VARCHAR(100))) END AS WagesPrice FROM dbo.Aps_Bas_Process 
                                        WHERE ProcessID = @ProcessID";
                // The query runs inside the caller's transaction, so it sees rows that transaction
                // has not yet committed.
                var wagelist = db.Query<WageConfigListResModel>(r_sql, new { PTypeID = ptypeid, ProcessID = processid }, tran).ToList();
                // Takes the first row, in the order the query returns them, that passes its type's
                // test, and stops there. Type 1 checks product, process, unit and pricing way;
                // type 2 checks process and pricing way; type 3 checks product, unit and pricing
                // way; type 4 checks only pricing way; type 5 checks process and pricing way.
                foreach (var item in wagelist)
                {
                    if (item.wagestype == "1" && item.ptypeid == ptypeid && item.processid == processid && item.unitid == unitid && item.wagepricingway == wagepricingway)
                    {
                        result = item.wagesprice;
                        break;
                    }
                    else if (item.wagestype == "2" && item.processid == processid && item.wagepricingway == wagepricingway)
                    {
                        result = item.wagesprice;
                        break;
                    }
                    else if (item.wagestype == "3" && item.ptypeid == ptypeid && item.unitid == unitid && item.wagepricingway == wagepricingway)
                    {
                        result = item.wagesprice;
                        break;
                    }
                    else if (item.wagestype == "4" && item.wagepricingway == wagepricingway)
                    {
                        result = item.wagesprice;
                        break;
                    }
                    else if (item.wagestype == "5" && item.processid == processid && item.wagepricingway == wagepricingway)
                    {
                        result = item.wagesprice;
                        break;
                    }

                }
            }
            catch (Exception ex)
            {
                // Rethrows unchanged, so query errors reach the caller, who owns the transaction.
                throw;
            }
            return result;
        }
    }
}
