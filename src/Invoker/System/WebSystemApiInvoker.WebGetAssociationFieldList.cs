/*
 * Returns the association fields a user can pick for a bill type and field location, as a
 * label/value list wrapped in an ExecuteResult. The request JSON in Param chooses a bill type code
 * and a DetailPart (0 for head, 1 for body). For the built-in head location, a fixed list is built
 * in code. Otherwise the displayed user-defined columns are read from the database named by
 * ZTDBName. Failures are logged and returned as an error result.
 */
using Carpa;
using Carpa.Dependency;
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Dto.Input;
using TelriDor.MiniAppService.Dto.Input.System.Web;
using TelriDor.MiniAppService.Invoker.Basic;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;

namespace TelriDor.MiniAppService.Invoker.System
{
    /// <summary>
    /// web系统接口调用类
    /// </summary>
    public partial class WebSystemApiInvoker : BasicInvoker, IBasicInvoker
    {
        /// <summary>
        /// 获取列配置接口
        /// </summary>
        /// <returns></returns>
        public ExecuteResult WebGetAssociationFieldList()
        {
            // Declared outside the try so the catch can still return it. When the database step is
            // what failed, it is still empty.
            var list = new List<WebResAssociationField>();
            try
            {
                var webInput = JsonConvert.DeserializeObject<WebGetAssociationField>(Param.ToString());
                var dt = new DataTable();
                var sql = string.Empty;
                // Both default to 0, so an unrecognised AssociationObject still queries with
                // BillType 0 unless the location is HeadOther.
                int BillType = 0;
                int DetailPart = 0;
                #region 获取列表结构
                // Matching is exact and case-sensitive. For example, "saleorder" falls through
                // every branch.
                if (webInput.AssociationObject == "SaleOrder")//关联对象为销售订单
                {
                    BillType = 300;
                    if (webInput.AssociationBillFieldLocation == "HeadUserDefined")
                    {
                        DetailPart = 0;
                    }
                    else if (webInput.AssociationBillFieldLocation == "HeadOther")
                    {
                        // HeadOther entries carry the bill-head column name as value. They skip
                        // the database query below, so these fixed entries are the whole result.
                        list.Add(new WebResAssociationField
                        {
                            label = "往来单位",
                            value = "DealBID",
                        });
                    }
                    else if (webInput.AssociationBillFieldLocation == "BodyUserDefined")
                    {
                        DetailPart = 1;
                    }

                }
                else if (webInput.AssociationObject == "ManufactureTaskBill")//制造任务单
                {
                    BillType = 701;
                    if (webInput.AssociationBillFieldLocation == "HeadUserDefined")
                    {
                        DetailPart = 0;
                    }
                    else if (webInput.AssociationBillFieldLocation == "HeadOther")
                    {
                        // A manufacture task bill exposes seven built-in head fields, in this
                        // display order.
                        list.Add(new WebResAssociationField
                        {
                            label = "录单日期",
                            value = "BillDate",
                        });
                        list.Add(new WebResAssociationField
                        {
                            label = "单据编号",
                            value = "Billcode",
                        });
                        list.Add(new WebResAssociationField
                        {
                            label = "生产车间",
                            value = "WID",
                        });
                        list.Add(new WebResAssociationField
                        {
                            label = "负责人",
                            value = "EID",
                        });
                        list.Add(new WebResAssociationField
                        {
                            label = "部门",
                            value = "DID",
                        });
                        list.Add(new WebResAssociationField
                        {
                            label = "摘要",
                            value = "Comment",
                        });
                        list.Add(new WebResAssociationField
                        {
                            label = "说明",
                            value = "Explain",
                        });
                    }
                    else if (webInput.AssociationBillFieldLocation == "BodyUserDefined")
                    {
                        DetailPart = 1;
                    }

                }
                else if (webInput.AssociationObject == "SaleBill")//关联对象为销售单
                {
                    BillType = 11;
                    if (webInput.AssociationBillFieldLocation == "HeadUserDefined")
                    {
                        DetailPart = 0;
                    }
                    else if (webInput.AssociationBillFieldLocation == "HeadOther")
                    {
                        list.Add(new WebResAssociationField
                        {
                            label = "往来单位",
                            value = "DealBID",

                        });
                    }
                    else if (webInput.AssociationBillFieldLocation == "BodyUserDefined")
                    {
                        DetailPart = 1;
                    }

                }
                // Picks the displayed user-defined columns from every config module registered for
                // the bill type, limited to the head or body part. The aliases label and value let
                // rows map onto the same properties as the fixed entries.
                sql = @"select ud.DisplayName as label,udn.UserDefineColumnName as value from Sys_Column_UserDefine ud
                            INNER JOIN Sys_Column_UserDefineDisplayName udn ON ud.ColumnID=udn.ColumnID
                            where ud.ConfigModuleID IN(SELECT ConfigModuleID FROM Sys_Column_ConfigMoudle WHERE BillType=@BillType) and ud.DetailPart=@DetailPart and ud.IsDisplay =1";  //配置列
                // Runs for HeadUserDefined, BodyUserDefined and any unrecognised location. An
                // unrecognised location keeps DetailPart 0, so it returns head columns.
                if (webInput.AssociationBillFieldLocation != "HeadOther") //非内置表头字段
                {
                    // The context is disposed as soon as the query has been read into the list.
                    using (var dbContext = Manger.Resolve<IDbContextFactory>().CreateDbContext(webInput.ZTDBName))
                    {
                        // The anonymous object's properties bind to @BillType and @DetailPart. The
                        // assignment replaces the list outright.
                        list = dbContext.Query<WebResAssociationField>(sql, new { BillType = BillType, DetailPart = DetailPart }).ToList();
                    }
                }
                #endregion
                // An empty list still counts as success. For example, an unknown object with
                // HeadOther returns no fields.
                return
                     new ExecuteResult(ResCodeEnum.SUCCESS, "", "", list);
            }
            catch (Exception ex)
            {
                // The full exception text goes only to the log. The caller gets just the ERROR
                // code with empty messages.
                Logger.Error(ex.ToString());
                return
                     new ExecuteResult(ResCodeEnum.ERROR, "", "", list);
            }
        }
    }
}
