/*
 * Helpers for permission queries and registration codes. They read comma-separated ID lists from
 * named databases, build SQL WHERE fragments from such lists, derive a code from the DogNumber
 * returned by S3DogInfo or from the company GUID, and post JSON to a remote endpoint that answers
 * in XML. ID inputs are checked against IdListPattern before they are placed into SQL text, and
 * WebResResult is the JSON shape of a web response.
 */
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Common;
using TelriDor.Web.FrameWorks;
using NPOI.HSSF.Util;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace TelriDor.MiniAppService.UIPage.Other
{

    public class UtilityClass
    {
        /// <summary>
        /// Accepts a comma-separated list of word characters and single quotes with optional
        /// spaces, such as "1, 2,'a'", and also the empty string; "1;2" or "1 OR 2" is rejected.
        /// </summary>
        private static readonly Regex IdListPattern = new Regex(@"^\s*[\w']*(\s*,\s*[\w']*)*\s*$");

        /// <summary>
        /// 获取权限和租户权限ID
        /// 权限ID以逗号分隔隔开
        /// </summary>
        /// <param name="ZTDBName"></param>
        /// <param name="Table"></param>
        /// <param name="TypeID"></param>
        /// <param name="Field"></param>
        /// <returns></returns>
        public string GetIDs(string ZTDBName, string Table, string TypeID, string Field)
        {
            TelriDor.DbConnection.IDbContextFactory idbContextFacotry = TelriDor.Web.FrameWorks.IocInstance.Resolve<TelriDor.DbConnection.IDbContextFactory>();
            string strSql = string.Empty;
            string strWhere = string.Empty;
            string allId = string.Empty;
            using (IDbContext context = idbContextFacotry.CreateDbContext(ZTDBName))
            {
                // The BID query is built only for the Bas_BType table and a TypeID that fits the
                // pattern.
                if (Table == "Bas_BType" && IdListPattern.IsMatch(TypeID ?? ""))
                {
                    strSql = string.Format(@"  SELECT typeId
                                                FROM    dbo.Bas_BType
                                                WHERE   BID IN({0});", TypeID);
                }
                DataTable dt = context.QueryDataTable(strSql);
                // Field is spliced into the SQL as a column name, so it must be a single run of
                // letters, digits or underscores.
                if (dt.Rows.Count > 0 && Regex.IsMatch(Field ?? "", @"^\w+$"))
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        // For each typeId, collects Field from every row whose typeId starts with
                        // it; FOR XML PATH concatenates ",v1,v2" and STUFF removes the first
                        // comma.
                        strWhere = string.Format(@" SELECT  STUFF(( SELECT  ',' + CAST(" + Field + @" AS VARCHAR(100))
                                                                FROM    dbo.Bas_BType (NOLOCK)
                                                                WHERE   typeId LIKE '{0}%'
                                                              FOR
                                                                XML PATH('') ), 1, 1, '') AS ID;", dt.Rows[i]["typeId"].ToString().Replace("'", "''"));
                        string Id = context.ExecuteSingle<string>(strWhere);
                        // Each batch is followed by a comma, and the last comma is trimmed on
                        // return: batches "5,6" and "7" give "5,6,7".
                        allId += string.IsNullOrEmpty(Id) ? "" : Id + ",";
                    }

                }
            }
            return allId.Trim().TrimEnd(',');
        }


        /// <summary>
        /// 查询门店类型ID，新增员工权限错误修改（解决给经销商/门店员工分配权限的时候部分员工类型权限没有保存问题，修改为查到的员工类型权限一律包含父级权限的问题）
        /// </summary>
        /// <param name="ZTDBName"></param>
        /// <param name="ID"></param>
        /// <returns></returns>
        public string GetTypeIDs(string ZTDBName, string ID)
        {
            try
            {
                // Returns "" when ID is empty or not a valid list, and also when anything in the
                // query throws.
                if (!string.IsNullOrEmpty(ID) && IdListPattern.IsMatch(ID))
                {
                    TelriDor.DbConnection.IDbContextFactory idbContextFacotry = TelriDor.Web.FrameWorks.IocInstance.Resolve<TelriDor.DbConnection.IDbContextFactory>();
                    using (IDbContext context = idbContextFacotry.CreateDbContext(ZTDBName))
                    {
                        // Yields the Typeid of each listed employee as one comma-joined string,
                        // e.g. two employees with Typeids 01 and 0102 give "01,0102".
                        string strSql = string.Format(@"    SELECT	STUFF(( SELECT	',' + CAST(Typeid AS VARCHAR(100))
							                                FROM	dbo.Bas_Employee (NOLOCK)
							                                WHERE	EID IN (" + ID + @")
							                                FOR
							                                XML	PATH('')
							                                ), 1, 1, '') AS ID; ");

                        return context.ExecuteSingle<string>(strSql).Trim().TrimEnd(',');
                    }
                }
                else
                {
                    return "";
                }
            }
            catch (Exception)
            {
                return "";
            }
        }
        /// <summary>
        /// 根据ID对应值，以及是否模糊查询生成查询相应权限
        /// </summary>
        /// <param name="isLike"></param>
        /// <param name="type"></param>
        /// <param name="columnName"></param>
        /// <param name="str"></param>
        /// <returns></returns>
        public string GetWhereInfo(bool isLike, string type, string columnName, string str)
        {
            string whereInfo = "";
            if (!string.IsNullOrWhiteSpace(str))
            {
                if (isLike)
                {
                    // Example: type "AND", column "c", str "01,02" gives "AND (  c LIKE '01%' OR c
                    // LIKE '02%' ) "; blank entries are skipped and single quotes are doubled.
                    string[] strTmp = str.Split(',');
                    whereInfo = type + " ( ";
                    foreach (string tmpStr in strTmp)
                    {
                        if (!string.IsNullOrWhiteSpace(tmpStr))
                        {
                            whereInfo += " " + columnName + " LIKE '" + tmpStr.Replace("'", "''") + "%' OR";
                        }
                    }
                    // TrimEnd strips the trailing "OR" of the last term and stops at the space
                    // before it, which stays inside the parentheses.
                    whereInfo = whereInfo.TrimEnd('O', 'R') + ") ";
                }
                else
                {
                    // Exact-match branch: str "01,02" with type "AND" and column "c" becomes "AND
                    // c IN ('01','02')", each comma-separated item turning into one quoted value.
                    whereInfo = type + " " + columnName + " IN ('" + str.Replace("'", "''").Replace(",", "','") + "')";
                }
            }
            return whereInfo;
        }

        /// <summary>
        /// 获取圆珠ERP版套瓷系统版本
        /// </summary>
        /// <returns></returns>
        public string GetWLTVersion()
        {
            TelriDor.DbConnection.IDbContextFactory idbContextFacotry = TelriDor.Web.FrameWorks.IocInstance.Resolve<TelriDor.DbConnection.IDbContextFactory>();
            using (IDbContext context = idbContextFacotry.Create())
            {
                // Reads WLT_Version from Sys_SysData on the default context; with no row, the
                // fixed default below is returned.
                string strSql = string.Format(@" SELECT ISNULL(SubValue,'') SubValue  FROM Sys_SysData WHERE SubName='WLT_Version' ");

                System.Data.DataTable dt = context.QueryDataTable(strSql);
                string WLTVersion = "V3.0.0";
                if (dt.Rows.Count > 0)
                {
                    WLTVersion = dt.Rows[0]["SubValue"].ToString();
                }
                return WLTVersion;
            }
        }

        /// <summary>
        /// 获取授权账套  get method
        /// </summary>
        /// <returns></returns>
        public string GetDogNo(long companyID)
        {
            // Returns the dog number from S3DogInfo for the company, or "" when that number is
            // null or empty.
            DogInfoWithProduct dogInfo = new S3DogInfo().GetS3GogInfo(companyID);
            string resultStr = "";
            if (!string.IsNullOrEmpty(dogInfo.DogNumber))
            {
                resultStr = dogInfo.DogNumber;
            }
            return resultStr;
        }

        /// <summary>
        /// MD5加密 和web项目中统一放Client_Gb.CodeNumber字段
        /// </summary>
        /// <returns></returns>
        public string GetCodeNumber(long companyID)
        {
            //系统配置的授权文件
            string strCodeNumber = GetDogNo(companyID);

            //没有授权文件，但是有员工信息
            if (string.IsNullOrEmpty(strCodeNumber))
            {
                // Without a dog number, the code comes from the CompanyGUID config value in the
                // master database; with one, from a fixed prefix plus the number; both go through
                // DES.MD5Encrypt.
                string str_CompanyGUID = "";
                IDbContextFactory idbContextFacotry = IocInstance.Resolve<IDbContextFactory>();
                using (IDbContext context = idbContextFacotry.CreateFxMaster())
                {
                    string query = string.Format($@"
                        SELECT ISNULL(ConfigValue,'') ConfigValue FROM Wlt_Sys_SysConfig WHERE CoID='MainCompany' AND ConfigKey='CompanyGUID'
                    ");

                    str_CompanyGUID = context.ExecuteSingle<string>(query);
                }
                return DES.MD5Encrypt(str_CompanyGUID);
            }
            else
            {
                return DES.MD5Encrypt("WLTS3X3_" + strCodeNumber);
            }
        }


        /// <summary>
        /// 获取加密算法
        /// </summary>
        /// <param name="companyID"></param>
        public string GetCodeNumberForRegister(long companyID)
        {
            //系统配置的授权文件
            string strCodeNumber = GetDogNo(companyID);

            // Unlike GetCodeNumber there is no fallback: an empty dog number still yields
            // DES.MD5Encrypt of the prefix alone.
            return DES.MD5Encrypt("WLTS3X3_" + strCodeNumber);
        }


        /// <summary>
        /// 采用POST请求方式向uri发送数据
        /// </summary>
        /// <param name="strURL"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public string HttpPost(string strURL, PostData data)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(strURL);
                request.Method = "POST";
                // The body is one form field named BelratorValue whose value is the JSON of data,
                // encoded as UTF-8; ContentLength is set to that byte count before the request
                // stream is opened.
                string strUTF8 = "BelratorValue=";
                byte[] b_t = Encoding.UTF8.GetBytes(strUTF8 + JsonConvert.SerializeObject(data));
                request.ContentLength = b_t.Length;
                request.ContentType = "application/x-www-form-urlencoded";
                using (var reqStream = request.GetRequestStream())
                {
                    reqStream.Write(b_t, 0, b_t.Length);
                    reqStream.Close();
                }
                using (StreamReader sr = new StreamReader(request.GetResponse().GetResponseStream()))
                {
                    XmlTextReader Reader = new XmlTextReader(sr);
                    // DTD processing is ignored and no resolver is set, so external references in
                    // the response are not fetched while reading.
                    Reader.DtdProcessing = DtdProcessing.Ignore;
                    Reader.XmlResolver = null;
                    Reader.MoveToContent();
                    // Returns the inner XML of the root element, with &lt; and &gt; turned back
                    // into angle brackets.
                    string res = Reader.ReadInnerXml().Replace("&lt;", "<").Replace("&gt;", ">");
                    return res;
                }
            }
            catch (Exception ex)
            {
                // Any failure in sending or reading, including an error HTTP status thrown by
                // GetResponse, lands here, and the method returns "".
                string str = ex.Message;
            }
            return "";
        }
        /// <summary>  
        /// 提交方法数据  
        /// </summary>  
        public class PostData
        {
            /// <summary>
            /// 提交方法名
            /// </summary>
            public string Method { get; set; }
            /// <summary>
            /// 当前时间
            /// </summary>
            public string Date { get; set; }
            /// <summary>
            /// 端口授权码
            /// </summary>
            public string Token { get; set; }
            /// <summary>
            /// 请求数据
            /// </summary>
            public Dictionary<string, Object> ReqData { get; set; }
        }


    }

    /// <summary>
    /// WebRes请求返回类
    /// </summary>
    [Serializable]
    public class WebResResult
    {
        /// <summary>
        /// New instances start with ErrorCode 1, an empty Data object, no error text and a Total of
        /// 0.
        /// </summary>
        public WebResResult()
        {
            this.ErrorCode = 1;
            this.Data = new object();
            this.Error = "";
            this.Total = 0;
        }
        /// <summary>
        /// The JsonProperty names make Newtonsoft.Json write and read these fields in lower case,
        /// e.g. "errorcode".
        /// </summary>
        [JsonProperty(PropertyName = "errorcode")]
        public int ErrorCode { get; set; }

        [JsonProperty(PropertyName = "data")]
        public Object Data { get; set; }

        [JsonProperty(PropertyName = "error")]
        public string Error { get; set; }

        [JsonProperty(PropertyName = "total")]
        public int Total { get; set; }
    }

}
