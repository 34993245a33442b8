/*
 * Returns the work-order progress screen. It reads the request Param into a filter model and turns
 * the state, priority and creation-time filters into parameterized SQL. One batch then returns the
 * matching work orders and the user-defined field configuration. For each work order, two more
 * queries load the per-process completion ratios and the custom field values. The result holds the
 * mapped list plus the raw configuration table; on any exception the error is logged and an error
 * result with an empty list is returned.
 */
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Dto.Input.System.Web;
using TelriDor.MiniAppService.Invoker.Basic;
using Newtonsoft.Json;
using NPOI.SS.Formula.Functions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;

namespace TelriDor.MiniAppService.Invoker.System
{
    ///<summary>
    /// APS系统 Api实现
    ///</summary>
    public partial class WebSystemApiInvoker : BasicInvoker, IBasicInvoker
    {
        #region "Web - WebSystemApi"
        /// <summary>
        /// Web-工序工作任务相关界面接口
        ///</summary>
        /// <returns></returns>
        public ExecuteResult WebWorkProgressScreenList()
        {
            try
            {
                // A request without a WorkState or BillPriority list leaves that property null, so
                // its Count below throws and the method ends in the catch's error result.
                WebWorkProgressModel model = JsonConvert.DeserializeObject<WebWorkProgressModel>(Param.ToString());

                string whereString = string.Empty;
                string whereSql = string.Empty;

                string workSql = "";
                string priority = "";

                // Filter values are only ever bound through this dictionary; the SQL text receives
                // only the generated parameter names, never the values.
                var sqlParams = new Dictionary<string, object>();

                if (model.WorkState.Count > 0)
                {
                    var stateNames = new List<string>();
                    foreach (var state in model.WorkState)
                    {
                        // Names are numbered by list position, so states [1, 2] give @WorkState0
                        // and @WorkState1 and the clause "AND ABWOI.BillState IN
                        // (@WorkState0,@WorkState1)"; an empty list adds no clause and every state
                        // matches.
                        string name = "@WorkState" + stateNames.Count;
                        stateNames.Add(name);
                        sqlParams[name] = state;
                    }
                    workSql = string.Join(",", stateNames);

                    whereSql = whereSql + " AND ABWOI.BillState IN (" + workSql + ")";
                }
                if (model.BillPriority.Count > 0)
                {
                    var priorityNames = new List<string>();
                    foreach (var item in model.BillPriority)
                    {
                        // The separate @BillPriority prefix keeps these keys from colliding with
                        // the state parameters in the shared dictionary.
                        string name = "@BillPriority" + priorityNames.Count;
                        priorityNames.Add(name);
                        sqlParams[name] = item;
                    }
                    priority = string.Join(",", priorityNames);

                    whereSql = whereSql + " AND ABWOI.BillPriority IN (" + priority + ")";
                }
                // The creation-time range applies only when both ends are given; a lone Begin or
                // End is ignored.
                if (!string.IsNullOrEmpty(model.Begin) && !string.IsNullOrEmpty(model.End))
                {
                    sqlParams["@Begin"] = model.Begin;
                    sqlParams["@End"] = model.End;

                    // CreateTime is turned into style-120 text (yyyy-mm-dd hh:mi:ss) and compared
                    // as a string, so Begin and End must use that layout. An End holding only the
                    // day part sorts before any time on that day, so that day's orders fall
                    // outside the range.
                    whereSql = whereSql + " AND CONVERT(NVARCHAR(50),ABWOI.CreateTime,120)  BETWEEN @Begin AND @End";
                }



                // The context targets the database named by ZTDBName and is disposed when the
                // using block exits, including after the return inside it.
                using (var context = Manger.Resolve<IDbContextFactory>().CreateDbContext(model.ZTDBName))
                {
                    #region SQL

                    // The batch has two statements. The first returns non-deleted orders, filtered
                    // and grouped so quantities are summed per bill, ordered by priority
                    // descending and then newest first. The second returns the user-defined field
                    // configuration. "WHERE 1=1" lets every appended clause begin with AND.
                    whereString = string.Format(@"SELECT ABWOI.BillID,ABWOI.BillCode,ABWOI.BillState,ABWOI.BillPriority,p.PTypeCode,P.PTypeName,p.Standard,p.Type,REPLACE(Item.FullName,'я','/') AS ItemFullName,ABWOI.ValidDate,ABWOI.ProduceDate,dbo.FN_Aps_NumberClearZero(SUM(ABWOI.PlanBaseQty)) PlanBaseQty,dbo.FN_Aps_NumberClearZero(SUM(ABWOI.GoodBaseQty)) GoodBaseQty,CONVERT(NVARCHAR(16),ABWOI.PlanBeginTime,120) PlanBeginTime,CONVERT(NVARCHAR(16),ABWOI.PlanEndTime,120) PlanEndTime,CONVERT(NVARCHAR(16),ABWOI.RealityBeginTime,120) RealityBeginTime,CONVERT(NVARCHAR(16),ABWOI.RealityEndTime,120) RealityEndTime,ABWOI.Comment
                                        FROM Aps_Bill_WorkOrderIndex ABWOI
                                        INNER JOIN Aps_Bas_PType P ON p.PTypeID = ABWOI.ProductPTypeID
                                        LEFT JOIN Bas_PType_Item Item ON Item.ItemID = ABWOI.ErpItemID
                                        WHERE 1=1 AND ABWOI.Deleted='0'  " + whereSql + @"
                                        GROUP BY ABWOI.BillID,ABWOI.BillCode,ABWOI.BillState,ABWOI.BillPriority,ABWOI.CreateTime,p.PTypeCode,P.PTypeName,p.Standard,p.Type,Item.FullName,ABWOI.ValidDate,ABWOI.ProduceDate,ABWOI.PlanBeginTime,ABWOI.PlanEndTime,ABWOI.RealityBeginTime,ABWOI.RealityEndTime,ABWOI.Comment
                                        ORDER BY ABWOI.BillPriority DESC,ABWOI.CreateTime DESC
						
										
                                        SELECT UserDefinedID,UserDefinedName,UserDefinedType  FROM dbo.Aps_Sys_UserDefinedConfig_WorkOrder;");

                    #endregion


                    DataTable dt = new DataTable();

               
                    // Result set indexes follow statement order: [0] holds the work orders and [1]
                    // the field configuration, so reordering the batch breaks the lookups below.
                    DataTable[] tableList = context.ExecuteProcedureEx(whereString, sqlParams);


                    // The empty table created above is replaced; the configuration table is
                    // returned as-is.
                    dt = tableList[1];

                    var list = new List<BackWorkProgressScreen>();

                    for (int i = 0; i < tableList[0].Rows.Count; i++)
                    {
                        BackWorkProgressScreen Msg = new BackWorkProgressScreen();

                        // A NULL column comes back as DBNull, whose ToString gives an empty
                        // string, so missing values map to "" rather than null.
                        Msg.BillID = tableList[0].Rows[i]["BillID"].ToString();
                        Msg.BillCode = tableList[0].Rows[i]["BillCode"].ToString();
                        Msg.BillState = tableList[0].Rows[i]["BillState"].ToString();
                        Msg.BillPriority = tableList[0].Rows[i]["BillPriority"].ToString();
                        Msg.PTypeCode = tableList[0].Rows[i]["PTypeCode"].ToString();
                        Msg.PTypeName = tableList[0].Rows[i]["PTypeName"].ToString();
                        Msg.Standard = tableList[0].Rows[i]["Standard"].ToString();
                        Msg.Type = tableList[0].Rows[i]["Type"].ToString();
                        Msg.ErpItem = tableList[0].Rows[i]["ItemFullName"].ToString();
                        Msg.ValidDate = tableList[0].Rows[i]["ValidDate"].ToString();
                        Msg.ProduceDate = tableList[0].Rows[i]["ProduceDate"].ToString();
                        Msg.PlanBaseQty = tableList[0].Rows[i]["PlanBaseQty"].ToString();
                        Msg.GoodBaseQty = tableList[0].Rows[i]["GoodBaseQty"].ToString();
                        Msg.PlanBeginTime = tableList[0].Rows[i]["PlanBeginTime"].ToString();
                        Msg.PlanEndTime = tableList[0].Rows[i]["PlanEndTime"].ToString();
                        Msg.RealityBeginTime = tableList[0].Rows[i]["RealityBeginTime"].ToString();
                        Msg.RealityEndTime = tableList[0].Rows[i]["RealityEndTime"].ToString();
                        // Per process of this order, CompleteRatio is the summed CompleteBaseQty
                        // over the summed task PlanBaseQty times 100; for example, 30 of 120 gives
                        // 25. Rows follow the process body's SortNum. This query and the next run
                        // once per order, so N orders cost 2N extra round trips.
                        Msg.TaskSpeedList = context.Query<BackWorkProgressTaskSpeed>(@"SELECT body.BillID as WorkOrderBillID,body.DetailID,task.TaskProcessID,p.ProcessCode AS ProcessCode,p.ProcessName AS ProcessName,
                                                                        dbo.FN_Aps_NumberClearZero(CAST((SUM(CompleteBaseQty)/SUM(task.PlanBaseQty))*100 AS VARCHAR(100))) AS CompleteRatio
                                                                        FROM dbo.Aps_Bill_WorkOrderProcessBody body
                                                                        INNER JOIN Aps_Bill_TaskIndex task ON task.WorkOrderDetailID=body.DetailID AND task.WorkOrderBillID = body.BillID AND task.Deleted='0'
                                                                        INNER JOIN dbo.Aps_Bas_Process p ON task.TaskProcessID = p.ProcessID 
                                                                        WHERE body.BillID=@BillID GROUP BY body.BillID,body.DetailID,task.TaskProcessID,p.ProcessCode,p.ProcessName,body.SortNum  ORDER BY body.SortNum", new { BillID = tableList[0].Rows[i]["BillID"].ToString() }, null, true).ToList();

                        // Joins the stored values to their configuration; MAX keeps a single value
                        // per field when a bill has several rows for it.
                        Msg.CustomFields = context.Query<BackWorkProgressCustomFields>(@"SELECT A.BillID as WorkOrderBillID,B.UserDefinedID,B.UserDefinedName,B.UserDefinedType,MAX(A.UserDefinedValue) UserDefinedValue FROM Aps_Bill_WorkOrderUserDefinedData A 
                                                                                        INNER JOIN Aps_Sys_UserDefinedConfig_WorkOrder B ON a.UserDefinedID = B.UserDefinedID WHERE A.BillID =@BillID  GROUP BY a.BillID,b.UserDefinedID,B.UserDefinedName,B.UserDefinedType ", new { BillID = tableList[0].Rows[i]["BillID"].ToString() }, null, true).ToList();




                        list.Add(Msg);
                    }

                    #region 返回模型定义

                    // ResultList carries the mapped orders and ResultDt the configuration table,
                    // so a client can lay out custom columns even when no order matches.
                    return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", new { ResultList = list, ResultDt = dt });

                    #endregion

                }
            }
            catch (Exception e)
            {
                // On failure the payload is an empty list of another model type with no message;
                // the full exception text goes only to the log.
                var wx = new List<BackWorkBillListModel>();
                Logger.Error(e.ToString());
                return new ExecuteResult(ResCodeEnum.ERROR, "", "", wx);
            }
        }


        #endregion
    }
}
