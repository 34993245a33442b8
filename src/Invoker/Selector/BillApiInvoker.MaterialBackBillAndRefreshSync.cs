/*
 * Saves a material-taking or material-return bill sent from the mini app, and refreshes a work
 * order's base data. SubmitMaterialBackBillData parses the JSON in Param and writes a header row
 * and its body rows under a fresh BillID inside one transaction. On an edit it first soft-deletes
 * the old header and removes the old bodies. After Commit it rebuilds the work order's BOM taken
 * or returned totals, pushes new bills to the ERP through a stored procedure, and writes an
 * operation log. WorkOrderRefreshSyncGraspData runs a material sync procedure, then a work-order
 * update procedure, and reports the result from the first row. Both methods return an
 * ExecuteResult and turn exceptions raised after parsing into ERROR results that carry the
 * exception message.
 */
using System;
using System.Data;
using System.Linq;
using Carpa.Dependency;
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Common;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Dto.Input.Basic;
using TelriDor.MiniAppService.Dto.Input.Bill;
using TelriDor.MiniAppService.Dto.Input.Selector;
using TelriDor.MiniAppService.Dto.Input.System;
using TelriDor.MiniAppService.Dto.Output.Bill;
using TelriDor.MiniAppService.Dto.Output.Selector;
using TelriDor.MiniAppService.Invoker.Basic;
using TelriDor.MiniAppService.Invoker.System;
using Newtonsoft.Json;

namespace TelriDor.MiniAppService.Invoker.Selector
{
    public partial class BillApiInvoker : BasicInvoker, IBasicInvoker
    {
        /// <summary>
        /// 提交领退料单
        /// </summary>
        /// <returns></returns>
        public ExecuteResult SubmitMaterialBackBillData()
        {
            // Param holds the request JSON. Parsing sits outside the try, so a malformed body
            // throws to the caller instead of becoming an ERROR result.
            SubmitMaterialBackBillDataReqModel objData = JsonConvert.DeserializeObject<SubmitMaterialBackBillDataReqModel>(
                Param.ToString());

            // resultdata is created up front so every return path, including the error paths, can
            // set resultmsg and hand back the same object.
            SubmitMaterialBackBillDataResModel resData = new SubmitMaterialBackBillDataResModel { resultdata = new Resultdata() };

            try
            {
                // One context serves the whole call, and the using block disposes it on every
                // return, including the early returns inside it.
                using (IDbContext dbContext = Manger.Resolve<IDbContextFactory>()
                    .CreateDbContext(ConnectionUtils.GetConnectionString(objData.dbname)))
                {
                    try
                    {
                        // The login must map to a non-deleted user with nonzero Erp_EID and
                        // Erp_DID. The error text asks for the handler and department links to be
                        // set in user management. COUNT is read as a string, so the test compares
                        // with "0".
                        if (dbContext.QuerySingle<string>(@"select COUNT(1) from Aps_Sys_User where Deleted=0 AND Erp_EID<>0 AND Erp_DID<>0 AND LoginID=@loginid", new { loginid = objData.loginid}) == "0")
                        {
                            // This return comes before any transaction starts, so nothing has been
                            // written.
                            return new ExecuteResult(ResCodeEnum.ERROR, "当前操作员的【经手人、部门】未全部设置关联信息，请前往后台，在用户管理中设置", "", resData);
                        }

                        // The transaction covers only the edit cleanup and the header and body
                        // inserts, and it ends at Commit.
                        IDbTransaction trans = dbContext.BeginTransaction();
                        // Every submission, an edit included, gets a new BillID made from the
                        // first 18 characters of a NEWID() string. An edit therefore replaces the
                        // old bill rather than updating it in place.
                        string billid = dbContext.ExecuteScalar<string>(@"SELECT  LEFT(CAST(NEWID() AS VARCHAR(50)),18)");

                        string sqlstr = string.Empty;

                        // With editbill "1", the previous header (billheaddata.billid) is
                        // soft-deleted with Deleted=1, while its body rows are hard-deleted.
                        if (objData.billheaddata.editbill == "1")
                        {
                            sqlstr = sqlstr + @"UPDATE dbo.Aps_Bill_MaterialBillIndex SET Deleted=1 WHERE BillID=@oldbillid;
                                                DELETE FROM dbo.Aps_Bill_MaterialBillBody WHERE BillID=@oldbillid;
";
                        }
                        // The header insert is appended to the same batch, so an edit's cleanup
                        // and the new header go through one Execute call under trans.
                        sqlstr = sqlstr + @"INSERT INTO dbo.Aps_Bill_MaterialBillIndex(BillID,BillType,WorkOrderBillID,CallBillID, BillCode,BillDate,
                                                                                            EditBill, EditBillID,KTypeID,ErpKID, WorkShopID,ErpWID,ApplyUserID,
                                                                                            ApplyDateTime, BillStatus, PTypeItems,BillBaseQty, CreateLoginID,CreateTime,Comment)
                                                   VALUES(@BillID,@BillType,@WorkOrderBillID,@CallBillID,@BillCode,@BillDate,
                                                        @EditBill,@EditBillID,@KTypeID,@ErpKID,@WorkShopID,@ErpWID,@ApplyUserID,
                                                        @ApplyDateTime,@BillStatus,@PTypeItems,@BillBaseQty,@CreateLoginID,GETDATE(),@Comment)";

                        // A blank billcode gets a fresh code from Utils.GetFormalBillCode for the
                        // bill type. A code that was supplied is reused as is.
                        string billcode = string.IsNullOrEmpty(objData.billheaddata.billcode) ? Utils.GetFormalBillCode(objData.dbname,objData.billheaddata.billtype) : objData.billheaddata.billcode;
                        // WorkOrderBillID is kept only when bybill is "1" and is "" otherwise.
                        // BillDate falls back to today as yyyy-MM-dd. BillStatus is fixed at 2 and
                        // PTypeItems at 0.
                        dbContext.Execute(sqlstr, new
                        {
                            oldbillid = objData.billheaddata.billid,
                            BillID = billid,
                            BillType = objData.billheaddata.billtype,
                            WorkOrderBillID = objData.billheaddata.bybill == "1" ? objData.billheaddata.workorderbillid : "",
                            CallBillID = objData.billheaddata.callbillid,
                            BillCode = billcode,
                            BillDate = string.IsNullOrEmpty(objData.billheaddata.billdate) ? DateTime.Now.ToString("yyyy-MM-dd") : objData.billheaddata.billdate,
                            EditBill = objData.billheaddata.editbill,
                            EditBillID = objData.billheaddata.editbillid,
                            KTypeID = objData.billheaddata.ktypeid,
                            ErpKID = objData.billheaddata.erpkid,
                            WorkShopID = objData.billheaddata.workshopid,
                            ErpWID = objData.billheaddata.erpwid,
                            ApplyUserID = objData.billheaddata.applyuserid,
                            ApplyDateTime = objData.billheaddata.applydatetime,
                            BillStatus = 2,
                            PTypeItems = 0,
                            BillBaseQty = objData.billbodydata.Sum((Func<SubmitMaterialBackBill_BodyData, decimal>)delegate(SubmitMaterialBackBill_BodyData o)
                            {
                                decimal result;
                                // A base quantity that is not a number counts as 0 toward
                                // BillBaseQty. For example, bodies "3", "2.5" and "x" give 5.5,
                                // while the body rows still store the raw text.
                                return (!decimal.TryParse(o.baseqty, out result)) ? 0 : result;
                            }),
                            CreateLoginID = objData.loginid,
                            Comment = objData.billheaddata.comment
                        },trans);

                        // On success the client receives the bill code in resultmsg. A failed ERP
                        // sync or a later exception overwrites it.
                        resData.resultdata.resultmsg = billcode;

                        //提交body表
                        if (objData.billbodydata != null && objData.billbodydata.Count > 0)
                        {
                            // Each body field passes through SqlParameterText, so a null value is
                            // stored as an empty string rather than as NULL.
                            string bodysqlstr = @"INSERT INTO dbo.Aps_Bill_MaterialBillBody(BillID ,CallDetailID,MaterialSource,MaterialDetailID,SortNum, PTypeID,FeedProcessID,GoodsNumber,ProduceDate,ValidDate,ErpItemID,BaseQty,CreateTime,Comment)
                                                             VALUES(@BillID,@CallDetailID,@MaterialSource,@MaterialDetailID,@SortNum,@PTypeID,@FeedProcessID,@GoodsNumber,@ProduceDate,@ValidDate,@ErpItemID,@BaseQty,GETDATE(),@Comment)";
                            // Bodies are inserted one statement per row, all under trans and all
                            // with the new BillID.
                            foreach (SubmitMaterialBackBill_BodyData b in objData.billbodydata)
                            {
                                dbContext.Execute(bodysqlstr, new
                                {
                                    BillID = billid,
                                    CallDetailID = SqlParameterText(b.calldetailid),
                                    MaterialSource = SqlParameterText(b.materialsource),
                                    MaterialDetailID = SqlParameterText(b.materialdetailid),
                                    SortNum = SqlParameterText(b.sortnum),
                                    PTypeID = SqlParameterText(b.ptypeid),
                                    FeedProcessID = SqlParameterText(b.feedprocessid),
                                    GoodsNumber = SqlParameterText(b.goodsnumber),
                                    ProduceDate = SqlParameterText(b.producedate),
                                    ValidDate = SqlParameterText(b.validdate),
                                    ErpItemID = SqlParameterText(b.erpitemid),
                                    BaseQty = SqlParameterText(b.baseqty),
                                    Comment = SqlParameterText(b.comment)
                                }, trans);
                            }
                        }

                        // From here on the bill is saved. The BOM rebuild, ERP sync and log below
                        // run without trans, so a failure there returns ERROR but cannot undo the
                        // committed bill.
                        dbContext.Commit();                    

                        if (objData.billheaddata.bybill == "1")
                        {
                            // Each BOM material's taken or returned quantity is rebuilt from
                            // scratch. It is the sum of all non-deleted body rows of this bill
                            // type for the work order, not an increment. BOM rows are matched by
                            // SysID = MaterialDetailID, and bodies with MaterialDetailID 0 or less
                            // are ignored. A BOM row with no matching bodies is set to 0.
                            if (objData.billheaddata.billtype== "MaterialBill")
                            {
                                // Worked example: earlier MaterialBill bodies of 3 and 2 for SysID
                                // 7, plus 4 in this bill, give MaterialBaseQty 9 for that BOM row.
                                // An edit's old bodies are already deleted, so they no longer
                                // count.
                                dbContext.Execute(@"update Aps_Bill_WorkOrderBomMaterials SET MaterialBaseQty=0 where BillID=@workorderbillid;
                                            update Aps_Bill_WorkOrderBomMaterials SET MaterialBaseQty=temp.MaterialBaseQty from 
                                            (
                                                select head.WorkOrderBillID,body.MaterialDetailID,SUM(body.BaseQty) as MaterialBaseQty 
                                                from Aps_Bill_MaterialBillBody body
                                                INNER JOIN Aps_Bill_MaterialBillIndex head ON body.BillID=head.BillID
                                                WHERE head.BillType='MaterialBill' AND head.WorkOrderBillID=@workorderbillid AND body.MaterialDetailID>0 AND body.Deleted='0'
                                                GROUP BY head.WorkOrderBillID,body.MaterialDetailID
                                            )temp where Aps_Bill_WorkOrderBomMaterials.BillID=@workorderbillid AND Aps_Bill_WorkOrderBomMaterials.SysID=temp.MaterialDetailID ;"
                                    , new { workorderbillid = objData.billheaddata.workorderbillid});
                            }
                            else if (objData.billheaddata.billtype == "MaterialBackBill")
                            {
                                // This is the same rebuild as for MaterialBill, but it fills
                                // MaterialBackBaseQty from MaterialBackBill rows. Any other
                                // billtype leaves the BOM untouched.
                                dbContext.Execute(@"update Aps_Bill_WorkOrderBomMaterials SET MaterialBackBaseQty=0 where BillID=@workorderbillid;
                                            update Aps_Bill_WorkOrderBomMaterials SET MaterialBackBaseQty=temp.MaterialBackBaseQty from 
                                            (
                                                select head.WorkOrderBillID,body.MaterialDetailID,SUM(body.BaseQty) as MaterialBackBaseQty 
                                                from Aps_Bill_MaterialBillBody body
                                                INNER JOIN Aps_Bill_MaterialBillIndex head ON body.BillID=head.BillID
                                                WHERE head.BillType='MaterialBackBill' AND head.WorkOrderBillID=@workorderbillid AND body.MaterialDetailID>0 AND body.Deleted='0'
                                                GROUP BY head.WorkOrderBillID,body.MaterialDetailID
                                            )temp where Aps_Bill_WorkOrderBomMaterials.BillID=@workorderbillid AND Aps_Bill_WorkOrderBomMaterials.SysID=temp.MaterialDetailID ;"
                                    , new { workorderbillid = objData.billheaddata.workorderbillid });
                            }
                        
                        }

                        DataTable dt;
                        // Only new bills (editbill "0") are pushed to the ERP. An edited bill is
                        // saved locally with no new sync.
                        if (objData.billheaddata.editbill == "0")
                        {
                            //同步领退料对应单据.到Erp
                            dt = dbContext.QueryDataTable(@"EXEC PR_Aps_SubmitErpMaterialBackBillData @billid", new {  billid },null, null, CommandType.Text, true);
                            if (dt.Rows.Count > 0)
                            {
                                // The procedure reports through its first row. ReturnValue "1"
                                // means success, and BillNumberId is then stored as ErpBillID with
                                // ErpBillStatus=1. If no rows come back, nothing changes and no
                                // error is set.
                                if (dt.Rows[0]["ReturnValue"].ToString()=="1")
                                {
                                    dbContext.Execute(@"update Aps_Bill_MaterialBillIndex set ErpBillStatus=1,ErpBillID=@erpbillid where BillID=@billid", new { billid, erpbillid = dt.Rows[0]["BillNumberId"].ToString() });
                                }
                                else
                                {
                                    // A failed sync does not throw. The call still returns
                                    // SUCCESS, but with resultcode CommonError and the procedure's
                                    // ErrorMsg in resultmsg, replacing the bill code.
                                    resData.resultdata.resultcode = "CommonError";
                                    resData.resultdata.resultmsg = "同步erp失败：" + dt.Rows[0]["ErrorMsg"].ToString();
                                }
                            }
                        }


                        string temporderbillcode = "";
                        // The work order's BillCode is looked up only for bills tied to a work
                        // order. Otherwise temporderbillcode stays empty and is logged that way as
                        // DataCode.
                        if (objData.billheaddata.bybill == "1")
                        {
                            temporderbillcode = dbContext.ExecuteScalar<string>(@"SELECT BillCode FROM dbo.Aps_Bill_WorkOrderIndex WHERE BillID = @WorkOrderBillID", new { WorkOrderBillID = objData.billheaddata.workorderbillid });
                        }
                        // memo becomes the log text. Edits name the submitted billcode, and new
                        // bills use temporderbillcode. Any billtype other than MaterialBill is
                        // worded as a return bill.
                        string memo = "";
                        //新增日志
                        if (objData.billheaddata.editbill == "1")
                        {
                            if (objData.billheaddata.billtype== "MaterialBill")
                            {
                                memo = "领料单【"+objData.billheaddata.billcode+"】已修改";
                            }
                            else
                            {
                                memo = "退料单【" + objData.billheaddata.billcode + "】已修改";
                            }
                        
                        }
                        else
                        {
                            if (objData.billheaddata.bybill == "1")
                            {
                                if (objData.billheaddata.billtype == "MaterialBill")
                                {
                                    memo = "工单【" + temporderbillcode + "】已领料";
                                }
                                else
                                {
                                    memo = "工单【" + temporderbillcode + "】已退料";
                                }                            
                            }
                            else
                            {
                                if (objData.billheaddata.billtype == "MaterialBill")
                                {
                                    memo = "新建领料单【" + temporderbillcode + "】成功";
                                }
                                else
                                {
                                    memo = "新建退料单【" + temporderbillcode + "】成功";
                                }
                            }
                        
                        }
                        // OperateType is "4" for an edit and "3" for a new bill. The entry is
                        // filed under ModuleType WorkOrder, with the work order as DataID when
                        // bybill is "1".
                        SubmitLogReqModel log = new SubmitLogReqModel
                        {
                            factoryappid = objData.factoryappid,
                            dbname = objData.dbname,
                            editionname = objData.editionname,
                            loginid = objData.loginid,
                            OperateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                            Platform = "MiniApp",
                            IP = "",
                            LogType = "0",
                            OperateType = objData.billheaddata.editbill == "1" ? "4" : "3",
                            ModuleType = "WorkOrder",
                            DataID = objData.billheaddata.bybill == "1" ? objData.billheaddata.workorderbillid : "",
                            DataCode = temporderbillcode,
                            Content = memo,
                            Comment = ""
                        };
                        // The log goes through the same context after the commit, so a logging
                        // failure lands in the catch below and yields ERROR even though the bill
                        // is saved.
                        SystemApiInvoker.SubmitLog(dbContext, log);                    
                    }
                    catch (Exception ex)
                    {
                        // Rollback runs only when HasBeginTransaction reports an open transaction.
                        // A failure before Commit therefore undoes the edit cleanup and the
                        // inserts.
                        if (dbContext.HasBeginTransaction())
                        {
                            dbContext.Rollback();
                        }
                        // resultmsg gets a fixed failure text, while the exception's own message
                        // becomes the ExecuteResult message.
                        resData.resultdata.resultmsg = "SubmitMaterialBackBillData提交领退料单失败";
                        return new ExecuteResult(ResCodeEnum.ERROR, ex.Message, "", resData);
                    }
                }

                // This is reached whenever the inner block finishes without throwing, including
                // when the ERP sync reported a failure.
                return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", resData);
            }
            catch (Exception ex)
            {
                // This catches failures outside the inner try, such as resolving the factory,
                // building the connection string or opening the context, and a null objData.
                return new ExecuteResult(ResCodeEnum.ERROR, ex.Message, "", resData);
            }
        }

        /// <summary>
        /// Converts any value to parameter text: null becomes "" and anything else becomes its
        /// ToString(). For example, null gives "" and a baseqty of "2.5" stays "2.5".
        /// </summary>
        private static string SqlParameterText(object value)
        {
            return value == null ? string.Empty : value.ToString();
        }



        /// <summary>
        /// 工单界面刷新时重新取此工单的相关基本数据
        /// 先同步物料信息（PR_Aps_PTypeInfoSync），再更新工单数据（PR_Aps_UpdateWorkOrderData）
        /// </summary>
        /// <returns></returns>
        public ExecuteResult WorkOrderRefreshSyncGraspData()
        {
            // Param carries the work order's billid. As above, parsing happens outside the try.
            WorkOrderRefreshSyncGraspDataReqModel objData = JsonConvert.DeserializeObject<WorkOrderRefreshSyncGraspDataReqModel>(
                Param.ToString());

            try
            {
                using (IDbContext dbContext = Manger.Resolve<IDbContextFactory>()
                    .CreateDbContext(ConnectionUtils.GetConnectionString(objData.dbname)))
                {
                    // The material sync runs before the work-order update, with FullDataDo set to
                    // "0", and its result is not checked.
                    SqlDbParameters dbParameters = new SqlDbParameters();
                    dbParameters.Add("@FullDataDo", "0");
                    string sqlstr = "EXEC dbo.PR_Aps_PTypeInfoSync @FullDataDo;";
                    dbContext.Execute(sqlstr, dbParameters);

                    // The result comes from the first row. ReturnCode "1" means success; otherwise
                    // ErrorMessage is returned. These column names differ from the ReturnValue and
                    // ErrorMsg read from the ERP submit procedure.
                    DataTable dt = dbContext.QueryDataTable(@"EXEC PR_Aps_UpdateWorkOrderData @BillID", new { BillID = objData.billid }, null, null, CommandType.Text, true);
                    if (dt.Rows.Count > 0)
                    {
                        if (dt.Rows[0]["ReturnCode"].ToString()=="1")
                        {
                            return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", "更新成功");
                        }
                        else
                        {
                           return new ExecuteResult(ResCodeEnum.ERROR, "工单更新失败：" + dt.Rows[0]["ErrorMessage"].ToString(), "", "error");
                        }
                    }                    
                }

                // This is reached when the update procedure returns no rows, giving ERROR with an
                // empty message and payload.
                return new ExecuteResult(ResCodeEnum.ERROR, "", "", "");
            }
            catch (Exception ex)
            {
                // Any database or procedure exception, including one from the material sync,
                // becomes ERROR with its message and an empty payload.
                return new ExecuteResult(ResCodeEnum.ERROR, ex.Message, "", "");
            }            
        }
    }
}
