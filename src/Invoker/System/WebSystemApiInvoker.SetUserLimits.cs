/*
 * Applies permission changes to the Aps_Sys_UserLimit table for web system requests. Each method
 * turns the JSON request in Param into a model, builds SQL text, and runs it against the database
 * named by the model's ZTDBName. Three methods write: one sets chosen limits for a set of users,
 * one sets every limit in a PC or app group at once, and one replaces users' limits with copies of
 * another user's limits. The fourth method reads a user's level-4 PC and Global limits. Every
 * method logs exceptions and returns an ExecuteResult with an ERROR code instead of throwing.
 */
using Carpa.Dependency;
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Dto.Input.System.Web;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Invoker.Basic;
using Newtonsoft.Json;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Data.SqlClient;
namespace TelriDor.MiniAppService.Invoker.System
{
    public partial class WebSystemApiInvoker : BasicInvoker, IBasicInvoker
    {
        
        public ExecuteResult WebSetUserLimit()
        {
            try
            {
                var model = JsonConvert.DeserializeObject<WebSetUserLimitModel>(Param.ToString());
                string Sql = string.Empty;//执行语句
                var parameters = new Dictionary<string, object>(); //账号集合及权限参数
                parameters.Add("UserList", model.UserList);
                // Each limit gets its own numbered parameter. For example, entries (A, true) and
                // (B, false) give LimitID0=A and LimitID1=B and two UPDATE statements that set
                // LimitValue to 1 and 0. The statements are joined into one batch and share the
                // single UserList parameter.
                for (int i = 0; i < model.UserLimitList.Count; i++)
                {
                    int ILimitValue = 0;
                    if (model.UserLimitList[i].LimitVal)
                    {
                        ILimitValue = 1;
                    }
                    parameters.Add("LimitID" + i, model.UserLimitList[i].LimitID);
                    Sql += string.Format(@"UPDATE Aps_Sys_UserLimit SET LimitValue =" + ILimitValue + ",UpdateTime = GETDATE() WHERE LimitID =@LimitID" + i + " AND LoginID IN @UserList;");
                }
                using (var db = Manger.Resolve<IDbContextFactory>().CreateDbContext(model.ZTDBName))
                {
                    // Success needs at least one changed row. A batch that matches no rows, such
                    // as one with unknown LimitIDs or users, reports ERROR the same way an
                    // exception does.
                    if (db.Execute(Sql, parameters) > 0)
                    {
                        return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", "success");
                    }
                    else
                    {
                        return new ExecuteResult(ResCodeEnum.ERROR, "", "", "error");
                    }
                }

            }
            catch (Exception err)
            {
                // The exception detail goes only to the log; callers get the same generic error as
                // in the no-rows case.
                Logger.Error(err.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR, "", "", "error");
            }
        }
        public ExecuteResult WebSetAllUserLimit()
        {
            try
            {
                var model = JsonConvert.DeserializeObject<WebSetUserLimitModel>(Param.ToString());
                string Sql = string.Empty;//执行语句
                string LimitID = string.Empty;// 查询权限
                #region  账号短线模式可以根据工司类型设置不同权限
                // MiniAppTeam limits the update to LimitIDs containing APP_; any other Type, null
                // included, targets PC_ limits.
                if (model.Type == "MiniAppTeam")
                {
                    LimitID += " AND  LimitID LIKE '%APP_%'";
                }
                else 
                {
                    LimitID += " AND  LimitID LIKE '%PC_%'";   
                }
                #endregion
               
                var parameters = new Dictionary<string, object>();//账号集合
                parameters.Add("UserList", model.UserList);
                int ILimitValue = 0;
                // When IsAllLimit is true, every matching limit of the listed users is set to 1;
                // otherwise every matching limit is set to 0.
                if (model.IsAllLimit)
                {
                    ILimitValue = 1;
                }
                Sql += string.Format(@"UPDATE Aps_Sys_UserLimit SET LimitValue =" + ILimitValue + ",UpdateTime = GETDATE() WHERE LoginID IN @UserList "+ LimitID+" ;");
                using (var db = Manger.Resolve<IDbContextFactory>().CreateDbContext(model.ZTDBName))
                {
                    // As in WebSetUserLimit, zero affected rows is reported as ERROR.
                    if (db.Execute(Sql, parameters) > 0)
                    {
                        return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", "success");
                    }
                    else
                    {
                        return new ExecuteResult(ResCodeEnum.ERROR, "", "", "error");
                    }
                }
            }
            catch (Exception err)
            {
                Logger.Error(err.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR, "", "", "error");
            }
        }
        public ExecuteResult WebUserLimitCopy()
        {
            try
            {
                var model = JsonConvert.DeserializeObject<WebUserLimitCopyModel>(Param.ToString());
                string Sql = string.Empty;//执行语句
                string SumWhereSql = string.Empty;//执行查询限制
                // A Type other than these three leaves the filter empty. The delete and the copy
                // then cover all of a user's limits.
                if (model.Type == "MiniAppTeam") {
                    SumWhereSql = "AND (LimitID LIKE '%MiniApp_%' OR LimitID LIKE '%App_%')";
                }
                else if (model.Type == "ServerTeam")
                {
                    SumWhereSql = "AND (LimitID LIKE '%Server_%' OR LimitID LIKE '%PC_%')";
                }
                else if (model.Type == "GlobalTeam") {
                    SumWhereSql = "AND  LimitID LIKE '%Global_%' ";
                }

                var parameters = new Dictionary<string, object>();
                parameters.Add("CopyUserID", model.CopyUserID);
                // For each target user, the delete runs before the insert, so the copied rows
                // replace that user's existing limits in the group instead of adding duplicates.
                // The source user's rows are read with the same filter and stamped with the
                // current time.
                for (int i = 0; i < model.UserListID.Count; i++)
                {   
                    parameters.Add("UserID" + i, model.UserListID[i]);
                    Sql += string.Format(@"DELETE FROM Aps_Sys_UserLimit WHERE LoginID=@UserID" + i + " "+ SumWhereSql + ";\r\n                                         "+
                                         "INSERT INTO Aps_Sys_UserLimit(LoginID,LimitID,ParID,Level,SonNum,LimitName,LimitNameEn,LimitValue,SortNum,CreateTime,UpdateTime)\r\n                                         "+
                                         "SELECT @UserID" + i + ",LimitID,ParID,Level,SonNum,LimitName,LimitNameEn,LimitValue,SortNum,GETDATE(),GETDATE() FROM Aps_Sys_UserLimit WHERE LoginID =@CopyUserID " + SumWhereSql + " "); 
                }
                using (var db = Manger.Resolve<IDbContextFactory>().CreateDbContext(model.ZTDBName))
                {
                    if (db.Execute(Sql, parameters) > 0)
                    {
                        return new ExecuteResult(ResCodeEnum.SUCCESS, "", "",  "success");
                    }
                    else
                    {
                        return new ExecuteResult(ResCodeEnum.ERROR, "", "",  "error");
                    }
                }

            }
            catch (Exception err)
            {
                Logger.Error(err.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR, "", "",  "error");
            }
        }
       
        public ExecuteResult WebLimitShowAndHide()
        {
            try
            {
                //实体层
                var param = JsonConvert.DeserializeObject<WebGetUserLimitList>(Param.ToString());

                string Sql = string.Empty;
                List<WebBackUserLimitModel> ulist = new List<WebBackUserLimitModel>();
                using (var db = Manger.Resolve<IDbContextFactory>().CreateDbContext(param.ZTDBName))
                {   
                    // Returns only level-4 entries whose LimitID starts with PC_ or Global_, with
                    // their parent IDs and values.
                    Sql = string.Format(@"SELECT LoginID,LimitID,ParID,LimitValue FROM dbo.Aps_Sys_UserLimit WHERE LoginID =@LoginID AND Level='4'  AND (LimitID LIKE 'PC_%' OR LimitID LIKE 'Global_%')  ");
                    ulist = db.Query<WebBackUserLimitModel>(Sql, new { LoginID = param.LoginID }).ToList();
                    return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", ulist);
                }

            }
            catch (Exception err)
            {
                Logger.Error(err.ToString());
                // On failure an empty list is still returned as the data, so callers always
                // receive a list.
                List<WebBackUserLimitModel> ulist = new List<WebBackUserLimitModel>();
                return new ExecuteResult(ResCodeEnum.ERROR, "", "", ulist);
            }

        }
       
    }
}
