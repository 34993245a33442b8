/*
 * Three web handlers each deserialize a JSON request from Param, open a database context for the
 * database named by ZTDBName, and wrap their result in an ExecuteResult. GetSSOAPISecretKey reads
 * the SSO API key from the config table. UpdateSSOAPISecretKey checks a new key's length and then
 * writes it to that table. WebGetUserList first syncs ERP data into Aps_Sys_User, then returns one
 * filtered, paged slice of users together with the total match count. Every exception is logged
 * and returned as an ERROR result instead of being thrown.
 */
using System;
using System.Data;
using System.Dynamic;
using Carpa.Dependency;
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Dto.Input;
using TelriDor.MiniAppService.Dto.Input.System.Web;
using TelriDor.MiniAppService.Dto.Output.System.Web;
using TelriDor.MiniAppService.Invoker.Basic;
using TelriDor.Web.FrameWorks;
using Newtonsoft.Json;

namespace TelriDor.MiniAppService.Invoker.System
{
    /// <summary>
    /// 系统API相关Web管理
    /// </summary>
    public partial class WebSystemApiInvoker : BasicInvoker, IBasicInvoker
    {
        #region 系统API相关Web管理
        /// <summary>
        /// 获取SSO访问API密钥
        /// </summary>
        /// <returns>返回结果</returns>
        public ExecuteResult GetSSOAPISecretKey()
        {
            try
            {
                // Only ZTDBName is read from the request, and it picks the database the connection
                // opens against.
                PubReqDataModel reqObj = JsonConvert.DeserializeObject<PubReqDataModel>(Param.ToString());
                // The expando lets the response carry a property named SSOAPISecretKey without a
                // dedicated output type.
                dynamic expando = new ExpandoObject(); //使用ExpandoOject类可以动态添加属性。
                using (var conn = IocInstance.Resolve<IDbContextFactory>().CreateDbContext(reqObj.ZTDBName))
                {
                    #region 获取密钥信息
                    var sqlStr = @"SELECT ConfigValue FROM dbo.Aps_Sys_ConfigData WHERE ConfigKey='SSOAPISecretKey'";
                    expando.SSOAPISecretKey = conn.ExecuteScalar<string>(sqlStr);
                    #endregion
                }
                return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", expando);
            }
            catch (Exception e)
            {
                // Bad JSON, a failed connection or a failed query all end here, and the caller
                // gets a bare ERROR result with no data.
                Logger.Error(e.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR);
            }
        }

        /// <summary>
        /// 更新SSO访问API密钥
        /// </summary>
        /// <returns>返回结果</returns>
        public ExecuteResult UpdateSSOAPISecretKey()
        {
            try
            {
                UpdateSSOAPISecretKeyReqModel reqObj = JsonConvert.DeserializeObject<UpdateSSOAPISecretKeyReqModel>(Param.ToString());
                // Empty input and wrong-length input get the same message. The length is measured
                // after Trim, so a 32-character key with spaces around it passes.
                if (!string.IsNullOrEmpty(reqObj.SSOAPISecretKey))
                {
                    if (reqObj.SSOAPISecretKey.Trim().Length != 32)
                    {
                        return new ExecuteResult(ResCodeEnum.ERROR, "保存密钥长度不符,请重新生成", "", "");
                    }
                }
                else
                {
                    return new ExecuteResult(ResCodeEnum.ERROR, "保存密钥长度不符,请重新生成", "", "");
                }
                using (var conn = IocInstance.Resolve<IDbContextFactory>().CreateDbContext(reqObj.ZTDBName))
                {
                    #region 保存信息
                    var sqlStr = @"UPDATE dbo.Aps_Sys_ConfigData SET ConfigValue=@ConfigValue WHERE ConfigKey='SSOAPISecretKey'";
                    // The trimmed value is stored, matching what the length check measured. The
                    // statement only changes an existing row with that key and inserts none.
                    var reval = conn.ExecuteScalar<string>(sqlStr, new { ConfigValue = reqObj.SSOAPISecretKey.Trim() });
                    #endregion
                }
                return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", "");
            }
            catch (Exception e)
            {
                Logger.Error(e.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR);
            }
        }
        #endregion
        #region web管理员管理
        /// <summary>
        /// web管理员列表
        /// </summary>
        /// <returns></returns>
        public ExecuteResult WebGetUserList()
        {
            try
            {
                WebGetUserListReqModel reqObj = JsonConvert.DeserializeObject<WebGetUserListReqModel>(Param.ToString());

                //同步ERP数据到【 Aps_Sys_User 】表
                SyncErpDataToUser(reqObj.ZTDBName);

                var resObj = new WebGetUserListResModel();
                var dtList = new DataTable[2];
                var dtUser = new DataTable();
                // filter holds the fixed IsStop condition and filter2 holds the parameterized
                // conditions. Both are appended after Deleted=0 in the WHERE clause.
                string totalCount = string.Empty, filter = string.Empty, filter2 = string.Empty;
                if (!string.IsNullOrEmpty(reqObj.Mobile))
                {
                    filter2 += " AND ASU.Mobile LIKE @Mobile ";
                }
                if (!string.IsNullOrEmpty(reqObj.OperatorID))
                {
                    filter2 += " AND ASU.Erp_UserID = @OperatorID ";
                }
                if (!string.IsNullOrEmpty(reqObj.Comment))
                {
                    filter2 += " AND ASU.Comment LIKE @Comment  ";
                }
                // Only the exact value "0" limits the list to non-stopped users. Null or any other
                // value returns stopped and active users alike.
                if (reqObj.IsStop == "0")
                {
                    filter += " AND ASU.IsStop = '0'";
                }
                using (var conn = Manger.Resolve<IDbContextFactory>().CreateDbContext(reqObj.ZTDBName))
                {
                    #region 获取用户列表
                    // All matches are numbered by SysID into a temp table. The first result set is
                    // their count and the second is one page. For example, Page 3 and PageSize 10
                    // give RowIndex 21 to 30.
                    var sqlStr = string.Format(@"SELECT ROW_NUMBER() OVER(ORDER BY ASU.SysID) AS RowIndex,ASU.LoginID AS UserID,ASU.UserName,ISNULL(Sl.EID ,0) AS OperatorID,ISNULL(e.FullName,'') AS OperatorName,ASU.VirtualUser AS Virtually,ASU.Comment,ASU.Mobile,ASU.PassWord,ASU.RealName,ASU.SysType,ASU.UserRole,ASU.Erp_UserID,ASU.Erp_EID,ASU.Erp_DID,ASU.Erp_WID,ASU.Erp_KID,ASU.IsStop,ASU.Deleted INTO #UserlistWeb " +
                                                 " FROM Aps_Sys_User ASU LEFT JOIN  Sys_Loginuser Sl ON ASU.Erp_UserID = Sl.EID LEFT JOIN dbo.Bas_Employee e ON e.EID = Sl.EID WHERE ASU.Deleted=0 {0}{1}" +
                                                 @"
                                          SELECT COUNT(*) total FROM #UserlistWeb  WHERE 1=1 ; SELECT * FROM #UserlistWeb WHERE 1=1 AND RowIndex BETWEEN '{2}' AND '{3}';DROP TABLE #UserlistWeb",
                        filter, filter2, ((reqObj.Page - 1) * reqObj.PageSize) + 1, (reqObj.Page * reqObj.PageSize));
                    // Mobile and Comment are wrapped in % for substring matching. All three
                    // parameters are passed even when their filter clause was not added.
                    dtList = conn.ExecuteProcedureEx(sqlStr, new { Mobile = "%" + reqObj.Mobile + "%", reqObj.OperatorID, Comment = "%" + reqObj.Comment + "%" }, commandType: CommandType.Text);
                    #endregion
                }
                if (dtList.Length != 0)
                {

                    // This reads the single COUNT row of the first result set.
                    totalCount = dtList[0].Rows[0][0].ToString();//获取总条数

                    dtUser = dtList[1];//获取列表


                }
                // If no tables come back, totalCount stays empty and dtUser is an empty table.
                return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", new { totalCount, dtUser });
            }
            catch (Exception e)
            {
                // The error response keeps the success shape, with count "0" and an empty table,
                // so callers can read the same fields.
                string totalCount = "0";
                DataTable dtUser = new DataTable();
                Logger.Error(e.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR, "", "", new { totalCount, dtUser });
            }
        }
        #endregion
    }
}
