/*
 * Two read endpoints of the partial BillApiInvoker class that serve report-work bill data. Each
 * one parses the JSON in Param into a request model and opens a database context on the connection
 * string resolved from the request's dbname. It then runs its query and wraps the filled response
 * model in an ExecuteResult with SUCCESS. Any exception, including the ones these methods throw
 * themselves, is logged and returned as an ERROR result whose message is the exception text. The
 * result model that goes with it may be only partly filled.
 */
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Dto.Input.Bill;
using TelriDor.MiniAppService.Dto.Output.Bill;
using TelriDor.MiniAppService.Invoker.Basic;
using NPOI.SS.Formula.Functions;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Security.Policy;
using System.Web;

namespace TelriDor.MiniAppService.Invoker.Selector
{
    public partial class BillApiInvoker : Basic.BasicInvoker, IBasicInvoker
    {
        #region  报工管理

        /// <summary>
        /// Returns the user-defined field values of one report-work bill, each paired with the
        /// field type taken from the report-work user-defined configuration. If the bill is flagged
        /// as deleted, it returns an ERROR result instead.
        /// </summary>
        public ExecuteResult GetReportWorkUserDefinedData()
        {
            var result = new GetReportWorkUserDefinedDataResModel();
            try
            {
                // The request supplies billid and dbname. billid is bound as the @billid parameter
                // rather than spliced into the SQL text.
                GetReportWorkUserDefinedDataReqModel data = JsonConvert.DeserializeObject<GetReportWorkUserDefinedDataReqModel>(Param.ToString());
                SqlDbParameters dbpars = new SqlDbParameters();
                dbpars.Add("@billid", data.billid);


                // The inner join keeps only stored values whose UserDefinedID still has a matching
                // configuration row, so values with no config entry are left out.
                string strSql = @"SELECT defined.UserDefinedID as userdefinedid,config.UserDefinedType as userdefinedtype,defined.UserDefinedValue as userdefinedvalue FROM Aps_Bill_ReportWorkBillUserDefinedData  defined
                                INNER JOIN Aps_Sys_UserDefinedConfig_ReportWork config ON defined.UserDefinedID=config.UserDefinedID
                                where defined.BillID =@billid";

                using (var db = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(data.dbname)))
                {
                    // Deleted is cast to a one-character string so the flag can be compared with
                    // the literal "1" below.
                    var deleted = db.QuerySingle<string>(@"select  CAST(Deleted as VARCHAR(1)) from Aps_Bill_ReportWorkBillData where BillID=@billid", new { billid = data.billid });
                    // Only a flag of exactly "1" blocks the read; any other value goes on to load
                    // the user-defined data.
                    if (deleted == "1")
                    {
                        return new ExecuteResult(ResCodeEnum.ERROR, "报工数据已不存在；", "", result);
                    }
                    db.QueryDataTable(strSql, dbpars);
                    var list = CustomDapperExtensions.Query<Dto.Input.Basic.Userdefineddata>(db, strSql, dbpars).ToList();
                    // When no rows match, userdefineddatalist keeps whatever default the response
                    // model gives it.
                    if (list.Count > 0)
                    {
                        result.userdefineddatalist = list;
                    }
                }

                return new ExecuteResult(ResCodeEnum.SUCCESS, "成功", "", result);
            }
            catch (Exception e)
            {
                Logger.Error("指尖工厂接口：GetReportWorkUserDefinedData ,错误内容:" + e.Message);
                // The error result still carries the result object, so callers receive the same
                // response shape on failure.
                return new ExecuteResult(ResCodeEnum.ERROR, e.Message, "", result);
            }
        }


        /// <summary>
        /// Returns one page of non-deleted report-work bills belonging to a task bill, newest
        /// createtime first. Each bill carries the process code and name, the unit name and the
        /// user names resolved through joins.
        /// </summary>
        public ExecuteResult GetReportWorkDataByTaskBill()
        {
            var result = new GetReportWorkDataByTaskBillResModel();
            try
            {
                GetReportWorkDataByTaskBillReqModel reqData = JsonConvert.DeserializeObject<GetReportWorkDataByTaskBillReqModel>(Param.ToString());
                string WhereSql = string.Empty;
                string orderbyStr = "order by rebd.createtime desc";
                // Page bounds come from 1-based paging. For example, pagesize 20 and pagenum 3
                // give endindex 60 and startindex 40. If either value is not numeric, int.Parse
                // throws and the catch turns that into an ERROR result.
                int endindex = int.Parse(reqData.pagesize) * int.Parse(reqData.pagenum);
                int startindex = (int.Parse(reqData.pagesize) * (int.Parse(reqData.pagenum) - 1));
                // A missing task bill id is reported by throwing, which reaches the catch block
                // and becomes an ERROR result with this message.
                if (string.IsNullOrEmpty(reqData.taskbillid))
                {
                    throw new Exception("任务单据ID不能为空");
                }
                // The task bill id is bound as @taskbillid rather than concatenated into the SQL;
                // only the paging numbers and fixed strings are formatted in.
                WhereSql += " AND rebd.taskbillid=@taskbillid ";
                // The inner query numbers rows by createtime desc and takes the top endindex rows.
                // The outer filter rownumber > startindex then keeps the page, for example rows 41
                // to 60. Bills with no matching process, unit, production user or creator are
                // dropped by the inner joins, while the left join keeps bills with no updater.
                var strSql = string.Format(@"select * 
                                    from (
                                        SELECT top {0} row_number() over({1}) as rownumber,rebd.billid,rebd.billcode,rebd.billdate,rebd.workorderbillid,rebd.taskbillid,rebd.taskprocessid,abp.processcode as taskprocesscode,abp.processname as taskprocessname,
	                                    rebd.productionuserid,rasu.username as productionusername,rebd.reportworkbegintime,rebd.reportworkendtime,rebd.ptypeunitid,abu.unitname as ptypeunitname,
                                        rebd.goodunitqty,rebd.goodbaseqty,rebd.defectsunitqty,rebd.defectsbaseqty,rebd.billaudit,rebd.createloginid,casu.username as createloginname,rebd.createtime, rebd.updateloginid,uasu.username as updateloginname, rebd.updatetime, rebd.comment 
                                        FROM Aps_Bill_ReportWorkBillData rebd
                                        INNER JOIN Aps_Bas_Process abp ON rebd.taskprocessid=abp.processid
                                        INNER JOIN Aps_Bas_Unit abu ON rebd.ptypeunitid=abu.unitid
                                        INNER JOIN Aps_Sys_User rasu on rebd.productionuserid=rasu.loginid
                                        INNER JOIN Aps_Sys_User casu on rebd.createloginid=casu.loginid
                                        LEFT JOIN Aps_Sys_User uasu on rebd.updateloginid=uasu.loginid
                                        WHERE rebd.Deleted=0  {2}
                                    ) temp_row
                                    where rownumber>{3};", endindex, orderbyStr, WhereSql, startindex);
                using (var db = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(reqData.dbname)))
                {
                    DataTable dataTable = db.QueryDataTable(strSql, new { taskbillid = reqData.taskbillid });
                    List<ReturnReportWorkDataByTaskBill> returnData = new List<ReturnReportWorkDataByTaskBill>();

                    if (dataTable.Rows.Count > 0)
                    {
                        // Every column is copied as a string; database nulls become empty strings,
                        // and dates and numbers use the current culture's default format.
                        foreach (DataRow item in dataTable.Rows)
                        {
                            var taskBillData = new ReturnReportWorkDataByTaskBill()
                            {
                                billid = item["billid"].ToString(),
                                billcode = item["billcode"].ToString(),
                                billdate = item["billdate"].ToString(),
                                workorderbillid = item["workorderbillid"].ToString(),
                                taskbillid = item["taskbillid"].ToString(),
                                taskprocessid = item["taskprocessid"].ToString(),
                                taskprocesscode = item["taskprocesscode"].ToString(),
                                taskprocessname = item["taskprocessname"].ToString(),
                                productionuserid = item["productionuserid"].ToString(),
                                productionusername = item["productionusername"].ToString(),
                                reportworkbegintime = item["reportworkbegintime"].ToString(),
                                reportworkendtime = item["reportworkendtime"].ToString(),
                                ptypeunitid = item["ptypeunitid"].ToString(),
                                ptypeunitname = item["ptypeunitname"].ToString(),
                                goodunitqty = item["goodunitqty"].ToString(),
                                goodbaseqty = item["goodbaseqty"].ToString(),
                                defectsunitqty = item["defectsunitqty"].ToString(),
                                defectsbaseqty = item["defectsbaseqty"].ToString(),
                                billaudit = item["billaudit"].ToString(),
                                createloginid = item["createloginid"].ToString(),
                                createloginname = item["createloginname"].ToString(),
                                createtime = item["createtime"].ToString(),
                                updateloginid = item["updateloginid"].ToString(),
                                updateloginname = item["updateloginname"].ToString(),
                                updatetime = item["updatetime"].ToString(),
                                comment = item["comment"].ToString(),
                            };

                            returnData.Add(taskBillData);
                        }
                    }

                    // billdatalist is always assigned, so an empty page yields an empty list
                    // rather than leaving the field unset.
                    result.billdatalist = returnData;
                }

                return new ExecuteResult(ResCodeEnum.SUCCESS, "成功", "", result);
            }
            catch (Exception e)
            {
                // Only the exception message is logged, not the stack trace or the request
                // payload.
                Logger.Error("指尖工厂接口：GetReportWorkDataByTaskBill ,错误内容:" + e.Message);
                return new ExecuteResult(ResCodeEnum.ERROR, e.Message, "", result);
            }
        }
        #endregion
    }
}
