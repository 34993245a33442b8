/*
 * Turns a finished work order into a completion-receipt record and hands it to a stored procedure
 * that creates the ERP bill. The request JSON is read first. Then, on a connection for the
 * requested database, the method checks that the work order, the operator's links, the product
 * type and a positive good quantity all exist. It inserts a row into
 * Aps_Bill_ErpGenerateCompletionBill, runs PR_Aps_SubmitCompletionBill, and writes the procedure's
 * outcome back to that row by its SysID. On success it also logs the operation, and exceptions
 * thrown inside the try become ERROR results.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using Carpa.Dependency;
using TelriDor.MiniAppService.Invoker.Basic;
using TelriDor.MiniAppService.Invoker.System;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Dto.Input.System;
using TelriDor.MiniAppService.Dto.Output.System;
using TelriDor.DbConnection;
using Newtonsoft.Json;
using TelriDor.MiniAppService.Dto.Input.Bill;
using TelriDor.MiniAppService.Dto.Output.Bill;

namespace TelriDor.MiniAppService.Invoker.Selector
{
    /// <summary>
    /// 工单生单接口调用处理类
    /// </summary>
    public partial class BillApiInvoker : BasicInvoker, IBasicInvoker
    {
        /// <summary>
        /// 生成完工入库
        /// </summary>
        /// <returns></returns>
        public ExecuteResult SubmitGenerateGraspCompletionBill()
        {
            // Deserialization runs before the try, so malformed JSON leaves the method as an
            // exception instead of an ERROR result.
            SubmitGenerateGraspCompletionBillReqModel reqModel = JsonConvert.DeserializeObject<SubmitGenerateGraspCompletionBillReqModel>(this.Param.ToString());
            SubmitGenerateGraspCompletionBillResModel resModel = new SubmitGenerateGraspCompletionBillResModel();
            try
            {
                // The connection string is picked per request from dbname, and the using block
                // disposes the context on every return path, early returns included.
                using (var db = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(reqModel.dbname)))
                {
                    // The cast yields a one-character text of the Deleted flag, and only the value
                    // "1" stops the method here.
                    string deleted = db.QuerySingle<string>("select  CAST(Deleted as VARCHAR(1)) from Aps_Bill_WorkOrderIndex where BillID=@billid", new { billid = reqModel.billid });
                    if (deleted == "1")
                    {
                        // The response model is still empty at this point, as it is on every
                        // failure path.
                        return new ExecuteResult(ResCodeEnum.ERROR, "工单已不存在", "", resModel);
                    }
                    // All three joins are inner joins, and the workshop and stock must not be
                    // deleted, so any missing or deleted link produces no row at all.
                    string sql_selectuser = @"select u.LoginID,e.EID ,w.WID,k.KID from Aps_Sys_User u
                                        INNER JOIN  Sys_Loginuser e ON e.EID = u.erp_userid 
                                        INNER JOIN Bas_Workshop w ON w.WID = u.Erp_WID and w.Deleted = 0
                                        INNER JOIN Bas_Stock k ON k.KID = u.Erp_KID and k.Deleted = 0
                                        where u.LoginID = @loginid";
                    // The row is only tested for existence; none of its columns are used later.
                    var loginUser = db.QueryFirstOrDefault(sql_selectuser, new { loginid = reqModel.loginid });
                    if (loginUser == null)
                    {
                        return new ExecuteResult(ResCodeEnum.ERROR, "失败:当前登录操作员的【操作员、仓库、车间】未全部设置关联信息，请前往后台系统设置完整", "", resModel);
                    }
                    // ISNULL turns a missing ERP type id into an empty string, so the single
                    // IsNullOrEmpty check below covers both cases.
                    string sql_selectproductPType = @" SELECT  ISNULL(erpp.typeId,'') from Aps_Bill_WorkOrderIndex woi
                                         INNER JOIN Aps_Bas_PType p ON woi.ProductPTypeID = p.PTypeID
                                         INNER JOIN  Bas_PType erpp ON p.ErpPID =  erpp.PID
                                         WHERE woi.BillID = @billid";
                    string erp_ptypeid = db.QuerySingle<string>(sql_selectproductPType, new { billid = reqModel.billid });
                    if (string.IsNullOrEmpty(erp_ptypeid))
                    {
                        // Thrown exceptions are caught at the end of the method, and their message
                        // becomes the ERROR text.
                        throw new Exception("产成品已不存在，不允许完工入库");
                    }
                    string sql_getgoodbaseqty = @"select  GoodBaseQty from Aps_Bill_WorkOrderIndex where BillID=@billid";
                    // A nullable result tells "no such work order" (null) apart from a zero
                    // quantity.
                    decimal? goodbaseqty_current = db.ExecuteScalar<decimal?>(sql_getgoodbaseqty, new { billid = reqModel.billid });
                    // The non-positive case is checked before the null case, and both end in a
                    // thrown exception.
                    if (goodbaseqty_current != null && goodbaseqty_current <= 0)
                    {
                        throw new Exception("必须最后一道工序报工后，才能进行完工入库,当前工单最后一道工序报工的完成良品数量为0");
                    }
                    if (goodbaseqty_current == null)
                    {
                        throw new Exception("当前工单不存在");
                    }
                    // When the config row is absent the result is null, which falls through to the
                    // good-quantity-only branch, and the "true" comparison ignores case.
                    string sql_IsIncludeDefectsQty = db.ExecuteScalar<string>("SELECT ConfigValue from  Aps_Sys_ConfigData WHERE ConfigKey='GenerateCompletionBillIncludeDefectsQty';");
                    string baseqty = "0";
                    string IsIncludeDefectsQtyBit = "0";
                    //配置：是否包含不良品入账
                    if (sql_IsIncludeDefectsQty != null && sql_IsIncludeDefectsQty.ToLower() == "true")
                    {
                        // The flag is stored on the inserted row so the row records which rule
                        // produced BaseQty.
                        IsIncludeDefectsQtyBit = "1";
                        // A blank quantity counts as 0 here, as in the insert below.
                        decimal totalqty = decimal.Parse(string.IsNullOrEmpty(reqModel.goodbaseqty) ? "0" : reqModel.goodbaseqty) + decimal.Parse(string.IsNullOrEmpty(reqModel.defectsbaseqty) ? "0" : reqModel.defectsbaseqty);
                        // For example, goodbaseqty "8" and defectsbaseqty "2" give BaseQty "10"; a
                        // non-numeric value makes decimal.Parse throw, which the catch turns into
                        // an ERROR result.
                        baseqty = totalqty.ToString();
                    }
                    else
                    {
                        // The raw string can be empty here, and the insert parameters then replace
                        // it with "0".
                        baseqty = reqModel.goodbaseqty;
                    }
                    // INSERT...SELECT copies product, batch, dates, ERP item and code from the
                    // work order row, starts BillStatus at 1 and ErpBillID at 0, and stores the
                    // creation time as text. The trailing SELECT returns the new row's identity.
                    string sql_insert = @"INSERT INTO dbo.Aps_Bill_ErpGenerateCompletionBill
                                            (CreateTime,CreateLoginID,BillID,ProductPTypeID,GoodsNumber,ProduceDate,ValidDate,ErpItemID,
                                            BaseQty,BillStatus,ErpBillID,ErpBillCode,Deleted,Comment,GoodBaseQty,DefectsBaseQty,GenerateCompletionBillIncludeDefectsQty,WagesTotal,GenerateBillErrorMsg,GenerateBillTime)
                                            SELECT
	                                            GETDATE(),--CreateTime, datetime
	                                            @loginid,--CreateLoginID, varchar(50)
	                                            @billid,--BillID, varchar(50)
	                                            woi.ProductPTypeID,--ProductPTypeID, varchar(50)
	                                            woi.GoodsNumber,--GoodsNumber, varchar(100)
	                                            woi.ProduceDate,--ProduceDate, varchar(50)
	                                            woi.ValidDate,--ValidDate, varchar(50)
	                                            woi.ErpItemID,--ErpItemID, bigint
	                                            @BaseQty,--BaseQty, numeric(22,8)
	                                            1,--BillStatus, int
	                                            0,--ErpBillID, bigint
	                                            woi.BillCode,--ErpBillCode, varchar(50)
	                                            0,--Deleted, bit
	                                            '',--Comment, nvarchar(1000)
	                                            @goodbaseqty,--GoodBaseQty, numeric(22,8)
	                                            @defectsbaseqty,--DefectsBaseQty, numeric(22,8)
	                                            @IsIncludeDefectsQtyBit,--GenerateCompletionBillIncludeDefectsQty BIT NOT NULL DEFAULT 0,--生单是的后台配置：不良品是否转完工入库（废品）
	                                            @wagestotal,--WagesTotal, 【已转ERP】完工入库，工资金额（默认值：0）
                                                '',
                                                CONVERT(varchar(30), GETDATE(), 21)
                                            FROM Aps_Bill_WorkOrderIndex woi WHERE woi.BillID=@billid
                                            SELECT SCOPE_IDENTITY() as SysID";
                    // The returned SysID is kept as a string and is the only key used by both
                    // status updates below; quantities go in as strings and are converted by SQL
                    // Server to the numeric columns.
                    string currentSysid = db.ExecuteScalar<string>(sql_insert,
                        new
                        {
                            loginid = reqModel.loginid,
                            billid = reqModel.billid,
                            BaseQty = string.IsNullOrEmpty(baseqty) ? "0" : baseqty,
                            goodbaseqty = string.IsNullOrEmpty(reqModel.goodbaseqty) ? "0" : reqModel.goodbaseqty,
                            defectsbaseqty = string.IsNullOrEmpty(reqModel.defectsbaseqty) ? "0" : reqModel.defectsbaseqty,
                            IsIncludeDefectsQtyBit = IsIncludeDefectsQtyBit,
                            wagestotal = reqModel.wagestotal
                        });
                    // Unlike the insert, the procedure receives parsed decimals, so every blank
                    // quantity and wage amount becomes 0.
                    SqlDbParameters param = new SqlDbParameters();
                    param.Add("@billid", reqModel.billid);
                    // Blank quantities are sent to the procedure as 0. The insert above does the
                    // same.
                    param.Add("@goodbaseqty", string.IsNullOrEmpty(reqModel.goodbaseqty) ? 0 : decimal.Parse(reqModel.goodbaseqty));
                    param.Add("@defectsbaseqty", string.IsNullOrEmpty(reqModel.defectsbaseqty) ? 0 : decimal.Parse(reqModel.defectsbaseqty));
                    param.Add("@wagestotal", string.IsNullOrEmpty(reqModel.wagestotal) ? 0 : decimal.Parse(reqModel.wagestotal));
                    param.Add("@loginid", reqModel.loginid);
                    // Parameters are bound by name, so their order in the EXEC text does not
                    // matter.
                    string cmd = "EXEC PR_Aps_SubmitCompletionBill @billid=@billid,@goodbaseqty = @goodbaseqty,@defectsbaseqty=@defectsbaseqty,@wagestotal=@wagestotal,@loginid=@loginid";
                    DataTable dt = db.QueryDataTable(cmd,
                        param, null, null, CommandType.Text, true);
                    // Only the first row of the procedure's result is read, through its
                    // returnvalue, erpbillid and errormsg columns.
                    if (dt.Rows.Count > 0)
                    {
                        //1成功，其他都为失败
                        if (dt.Rows[0]["returnvalue"].ToString() == "1")
                        {
                            // The ERP bill id is used to look up the human-readable bill code in
                            // Bill_SelfMadeIndex.
                            string erp_currentBillId = dt.Rows[0]["erpbillid"].ToString();
                            string erp_currentBillCode = db.ExecuteScalar<string>(@"select BillCode from Bill_SelfMadeIndex where BillNumberId=@erpbillid", new { erpbillid = erp_currentBillId });
                            //回写细表状态
                            string update_sql = "Update Aps_Bill_ErpGenerateCompletionBill set BillStatus=1,ErpBillID=@ErpBillID,GenerateBillErrorMsg='' where SysID=@SysID";
                            // The inserted row gets the ERP bill id and its error text is cleared,
                            // with BillStatus left at 1.
                            db.Execute(update_sql, new { ErpBillID = erp_currentBillId, SysID = currentSysid });
                            // The ERP id and code are returned to the caller only on this path.
                            resModel.generatebilldata.erpbillid = erp_currentBillId;
                            resModel.generatebilldata.erpbillcode = erp_currentBillCode;
                            //写操作记录
                            SubmitLogReqModel userLogModel = new SubmitLogReqModel
                            {
                                factoryappid = reqModel.factoryappid,
                                dbname = reqModel.dbname,
                                editionname = reqModel.editionname,
                                loginid = reqModel.loginid,
                                OperateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                                Platform = "MiniApp",
                                IP = "",
                                LogType = "0",
                                OperateType = "6",
                                ModuleType = "WorkOrder",
                                DataID = reqModel.billid,
                                DataCode = erp_currentBillCode,
                                Content = "工单【" + erp_currentBillCode + "】中产品完工入库",
                                Comment = ""
                            };
                            // The log is written through the same database context, as operate
                            // type "6" in the WorkOrder module, with the ERP bill code in its
                            // text.
                            SystemApiInvoker.SubmitLog(db, userLogModel);
                            return new ExecuteResult(ResCodeEnum.SUCCESS, "成功", "", resModel);
                        }
                        else
                        {
                            // Any return value other than "1" is treated as failure, and the
                            // procedure's errormsg is reported.
                            string sb_ErrorMsg = dt.Rows[0]["errormsg"].ToString();
                            //回写细表状态
                            string update_sql = "Update Aps_Bill_ErpGenerateCompletionBill set BillStatus=0,GenerateBillTime='',GenerateBillErrorMsg=@ErrorMsg where SysID=@SysID";
                            // Failure resets BillStatus to 0, blanks GenerateBillTime and stores
                            // the message, so the row stays as a record of the failed attempt.
                            db.Execute(update_sql, new { ErrorMsg = sb_ErrorMsg, SysID = currentSysid });
                            return new ExecuteResult(ResCodeEnum.ERROR, "失败:" + sb_ErrorMsg, "", resModel);

                        }
                    }
                    // If the procedure returns no rows, the result is SUCCESS with an empty
                    // message and no ERP ids, and the inserted row keeps its initial values.
                    return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", resModel);
                }
            }
            catch (Exception ex)
            {
                // The caught exception's message becomes the error text, paired with a response
                // model that holds no ERP bill data.
                return new ExecuteResult(ResCodeEnum.ERROR, ex.Message, "", resModel);
            }
        }
    }
}
