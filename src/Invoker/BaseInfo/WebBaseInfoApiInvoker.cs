/*
 * Routes a named web request to one of two handlers that read production-process base data from a
 * database chosen per request. Invoke lowercases the method name and dispatches. Each handler
 * deserializes the shared Param, opens a context for the request's ZTDBName through the factory
 * resolved from Manger, runs its query with Dapper and wraps the rows in an ExecuteResult. One
 * lists the users allowed to report work on a process, with the SysType 1 user first; the other
 * gathers every active wage setting that applies to a process and product type.
 */
using Carpa.Dependency;
using Dapper;
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Dto.Input.BaseInfo.Web;
using TelriDor.MiniAppService.Dto.Input.System.Web;
using TelriDor.MiniAppService.Dto.Output.BaseInfo;
using TelriDor.MiniAppService.Invoker.Basic;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TelriDor.MiniAppService.Invoker.BaseInfo
{
    public class WebBaseInfoApiInvoker : BasicInvoker, IBasicInvoker
    {
        public WebBaseInfoApiInvoker(Type serviceType, string methodName, object param) : base(serviceType, methodName, param)
        {

        }

        public ExecuteResult Invoke()
        {
            // Starts as an error so that a method name matching neither case returns ERROR
            // unchanged.
            var executeResult = new ExecuteResult(ResCodeEnum.ERROR);
            // Matching is case-insensitive, so new case labels must be written all lowercase.
            switch (MethodName.ToLower())
            {
                case "webgetprocessreportworkscope":
                    executeResult = WebGetProcessReportWorkScope();
                    break;
                case "webgetproductprocesswageconfig":
                    executeResult = WebGetProductProcessWageConfig();
                    break;
                default:
                    break;
            }

            return executeResult;
        }

        /// <summary>
        /// 获取报工人员列表
        /// </summary>
        /// <returns></returns>
        public ExecuteResult WebGetProcessReportWorkScope()
        {
            try
            {
                // Param is turned back into JSON text and deserialized; ZTDBName selects the
                // database and ProcessId filters both queries.
                var reqdata = JsonConvert.DeserializeObject<WebGetProcessReportWorkScopeModel>(Param.ToString());
                var resdata = new List<GetProcessReportWorkScopeResModel>();
                var sql = @"select abprws.processid,abprws.loginid,asu.UserName as loginname,abprws.comment from Aps_Bas_ProcessReportWorkScope abprws
                                inner join Aps_Sys_User asu on abprws.LoginID=asu.LoginID
                                where abprws.processid=@ProcessID";
                using (IDbContext dbContext = Manger.Resolve<IDbContextFactory>().CreateDbContext(reqdata.ZTDBName))
                {
                    // The inner join drops assigned logins that have no row in Aps_Sys_User.
                    var list = dbContext.Query<GetProcessReportWorkScopeResModel>(sql, new { ProcessID = @reqdata.ProcessId }).ToList();
                    // The first user with SysType 1 is labelled with the requested process id, so
                    // it looks like an assigned row even when it was never assigned.
                    var adminuser = dbContext.QueryFirstOrDefault<GetProcessReportWorkScopeResModel>("select @ProcessID as processid,LoginID as loginid,UserName as loginname,Comment as comment from Aps_Sys_User where SysType=1", new { ProcessID = @reqdata.ProcessId });

                    // Either way the SysType 1 user ends up first and appears once: its existing
                    // entry is removed and it is reinserted at index 0, or it becomes the only
                    // entry. Example: assigned [B, A] with A as that user gives [A, B].
                    if (list.Count > 0)
                    {
                        if (list.Exists(x => x.loginid == adminuser.loginid))
                        {
                            list.Remove(list.Find(x => x.loginid == adminuser.loginid));
                        }
                        list.Insert(0, adminuser);
                        resdata = list;
                    }
                    else
                    {
                        resdata.Add(adminuser);
                    }
                }
                return new ExecuteResult(ResCodeEnum.SUCCESS, "成功", "", resdata);
            }
            catch (Exception ex)
            {
                // Only the message is logged; the caller gets a bare ERROR with no detail.
                Logger.Error($"指尖工厂接口：WebGetProcessReportWorkScope ,错误内容:" + ex.Message);
                return new ExecuteResult(ResCodeEnum.ERROR);
            }
        }

        /// <summary>
        /// 工序获取工价配置
        /// </summary>
        /// <returns></returns>
        public ExecuteResult WebGetProductProcessWageConfig()
        {
            try
            {
                var reqdata = JsonConvert.DeserializeObject<WebGetProductProcessWageConfigReqModel>(Param.ToString());
                var resdata = new GetProductProcessWageConfigResModel();
                // Each branch widens the match: type 1 needs both the process and the product
                // type, type 2 only the process, type 3 only the product type, and type 4 matches
                // any; all require IsStop '0'. Prices are cast to text and passed through
                // FN_Aps_NumberClearZero, so WagesPrice comes back as a string.
                var sql = " SELECT WagesType,PTypeID,ProcessID,UnitID,WagePricingWay,dbo.FN_Aps_NumberClearZero(CAST(WagesPrice AS VARCHAR(100))) AS WagesPrice  FROM Aps_Bas_WagesConfig " +
                                        @"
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
                using (IDbContext dbContext = Manger.Resolve<IDbContextFactory>().CreateDbContext(reqdata.ZTDBName))
                {
                    // The last two branches add type 5 rows from the process itself, with empty
                    // PTypeID and UnitID. Example: a process priced 'ByTime' yields (ByTime,
                    // WageByHourly) and (ByThePiece, WageByBaseUnit); any other pricing way yields
                    // (that way, WageByBaseUnit) and (ByTime, WageByHourly).
                    resdata.wageconfiglist = dbContext.Query<WageConfigListResModel>(sql, new { PTypeID = @reqdata.ptypeid, ProcessID = @reqdata.processid }).ToList();
                }
                // Success is returned even when nothing matches, with an empty wageconfiglist.
                return new ExecuteResult(ResCodeEnum.SUCCESS, "成功", "", resdata);
            }
            catch (Exception ex)
            {
                Logger.Error($"指尖工厂接口：GetProductProcessWageConfig ,错误内容:" + ex.Message);
                return new ExecuteResult(ResCodeEnum.ERROR);
            }
        }
    }
}
