/*
 * Exposes work-order, task-bill and material-bill operations of the lightweight API as typed
 * methods, each keyed by a configuration entry named ActionId_ followed by the method name. Each
 * typed method rejects a null request with a failed model, reads its action id from
 * AppSetting.Options, and passes the id and the untouched request to the private
 * GetModelResultByActionId. That helper calls WxHelper.ExecApi and returns its
 * CarpaMiniAppApiModel as received. When ExecApi throws, the helper logs the exception, reports it
 * through MyHelper.MyMessageBox and returns a failed model that carries the exception message, so
 * callers branch on IsSuccess and Msg. One overload of SubmitWorkOrderBomMaterials instead reads
 * its request from Param as JSON and wraps the outcome in a Dto.ExecuteResult.
 */
using FendeLin.SDK.Configs;
using FendeLin.SDK.Helpers.WxHelper;
using FendeLin.SDK.Models.CarpaApi;
using TelriDor.MiniAppService.Dto.Input.Bill;
using TelriDor.MiniAppService.Invoker.Basic;
using TelriDor.MiniAppService.Invoker.Selector;
using Newtonsoft.Json;
using System;
namespace TelriDor.MiniAppService.Invoker.Selector
{
    /// <summary>
    /// 工单/任务单接口调用类
    /// </summary>
    public partial class BillApiInvoker : BasicInvoker, IBasicInvoker
    {
        #region 工单/任务单接口相关函数

        #region 调用轻量化接口，根据工单ID和任务单类型获取下属任务单
        /// <summary>
        /// 调用轻量化接口，根据工单ID和任务单类型获取下属任务单，返回执行结果对象
        /// </summary>
        /// <param name="getTaskBillByWorkOrderReqModel"></param>
        /// <returns></returns>
        public CarpaMiniAppApiModel GetTaskBillByWorkOrder(GetTaskBillByWorkOrderReqModel getTaskBillByWorkOrderReqModel)
        {
            // The model is created first so that the null branch has something to return. On the
            // normal path the helper's result replaces it, so its default values never reach the
            // caller there.
            CarpaMiniAppApiModel modelResult = new CarpaMiniAppApiModel();
            // A null request is answered without reading configuration or calling the API.
            // IsSuccess is forced to false and a fixed message is shown, but Msg on the returned
            // model keeps whatever the constructor gave it.
            if (getTaskBillByWorkOrderReqModel == null)
            {
                modelResult.IsSuccess = false;
                Web.FrameWorks.MyHelper.MyMessageBox("空请求模型", "无效请求", "error");
                return modelResult;
            }

            // The key must exist in AppSetting.Options. The lookup is outside any try block here,
            // so whatever the indexer does for a missing key reaches the caller instead of
            // becoming a failed model.
            string actionId = AppSetting.Options["ActionId_GetTaskBillByWorkOrder"];
            // Exceptions from the remote call are caught inside the helper and returned as a model
            // with IsSuccess false. Callers of this method therefore check IsSuccess rather than
            // catching exceptions.
            modelResult = GetModelResultByActionId(actionId, getTaskBillByWorkOrderReqModel);
            return modelResult;
        }
        #endregion

        #region 获取任务单列表（所有）API

        /// <summary>
        /// 调用轻量化接口： 获取任务单列表  CarpaMiniAppApiModel
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public CarpaMiniAppApiModel GetTaskBillList(GetTaskBillListReqModel req)
        {
            CarpaMiniAppApiModel modelResult = new CarpaMiniAppApiModel();
            if (req == null)
            {
                modelResult.IsSuccess = false;
                Web.FrameWorks.MyHelper.MyMessageBox("空请求模型", "无效请求", "error");
                return modelResult;
            }

            // The request is forwarded unchanged and no field is validated or given a default
            // here. Any field the endpoint requires must be set by the caller.
            string actionId = AppSetting.Options["ActionId_GetTaskBillList"];
            modelResult = GetModelResultByActionId(actionId, req);
            return modelResult;
        }

        #endregion

        #region  获取待报工/暂存的工序（获取任务单数据）API

        /// <summary>
        /// 调用轻量化接口： 获取待报工/暂存的工序（获取任务单数据） CarpaMiniAppApiModel
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>        
        public CarpaMiniAppApiModel GetTaskBillData(GetTaskBillDataReqModel req)
        {
            CarpaMiniAppApiModel modelResult = new CarpaMiniAppApiModel();
            if (req == null)
            {
                modelResult.IsSuccess = false;
                Web.FrameWorks.MyHelper.MyMessageBox("空请求模型", "无效请求", "error");
                return modelResult;
            }

            // Apart from the null check, nothing guards the request. Empty or unset filter fields
            // reach the endpoint under ActionId_GetTaskBillData exactly as the caller left them.
            string actionId = AppSetting.Options["ActionId_GetTaskBillData"];
            modelResult = GetModelResultByActionId(actionId, req);
            return modelResult;
        }

        #endregion

        #region 提交(编辑)任务单业务数据 API
        /// <summary>
        /// 调用轻量化接口： 提交(编辑)任务单业务数据 CarpaMiniAppApiModel
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>        
        public CarpaMiniAppApiModel SubmitEditTaskBillData(SubmitEditTaskBillDataReqModel req)
        {
            CarpaMiniAppApiModel modelResult = new CarpaMiniAppApiModel();
            if (req == null)
            {
                modelResult.IsSuccess = false;
                Web.FrameWorks.MyHelper.MyMessageBox("空请求模型", "无效请求", "error");
                return modelResult;
            }

            // A submit is attempted at most once per call. There is no retry, and a failed model
            // from the helper is returned as is, so repeating the operation is up to the caller.
            string actionId = AppSetting.Options["ActionId_SubmitEditTaskBillData"];
            modelResult = GetModelResultByActionId(actionId, req);
            return modelResult;
        }

        #endregion

        #region 提交任务单业务操作  API
        /// <summary>
        /// 调用轻量化接口： 提交任务单业务操作 CarpaMiniAppApiModel
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>        
        public CarpaMiniAppApiModel SubmitTaskBillOperate(SubmitTaskBillOperateReqModel req)
        {
            CarpaMiniAppApiModel modelResult = new CarpaMiniAppApiModel();
            if (req == null)
            {
                modelResult.IsSuccess = false;
                Web.FrameWorks.MyHelper.MyMessageBox("空请求模型", "无效请求", "error");
                return modelResult;
            }

            // This is the single-bill operation. BatchSubmitTaskBillOperate below follows the same
            // steps with its own key and request type, so the two action ids are configured
            // separately and can point to different endpoints.
            string actionId = AppSetting.Options["ActionId_SubmitTaskBillOperate"];
            modelResult = GetModelResultByActionId(actionId, req);
            return modelResult;
        }

        #endregion

        #region 批量提交任务单业务操作
        /// <summary>
        /// 调用轻量化接口：批量提交任务单业务操作  CarpaMiniAppApiModel
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public CarpaMiniAppApiModel BatchSubmitTaskBillOperate(BatchSubmitTaskBillOperateReqModel model)
        {
            CarpaMiniAppApiModel modelResult = new CarpaMiniAppApiModel();
            // The parameter is named model rather than req but is handled the same way: null
            // yields a failed result before any configuration is read.
            if (model == null)
            {
                modelResult.IsSuccess = false;
                Web.FrameWorks.MyHelper.MyMessageBox("空请求模型", "无效请求", "error");
                return modelResult;
            }

            string actionId = AppSetting.Options["ActionId_BatchSubmitTaskBillOperate"];
            modelResult = GetModelResultByActionId(actionId, model);
            return modelResult;
        }

        #endregion

        #region 获取工单报工界面的查询条件API

        /// <summary>
        /// 调用轻量化接口： 获取工单报工界面的查询条件(CarpaMiniAppApiModel) 
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public CarpaMiniAppApiModel GetWorkOrderSelectorAndOptions(GetWorkOrderSelectorReqModel req)
        {
            CarpaMiniAppApiModel modelResult = new CarpaMiniAppApiModel();
            if (req == null)
            {
                modelResult.IsSuccess = false;
                Web.FrameWorks.MyHelper.MyMessageBox("空请求模型", "无效请求", "error");
                return modelResult;
            }

            // The query-condition request is passed through as given. The shape of the options
            // returned is whatever the configured action produces, since this method does not read
            // the result.
            string actionId = AppSetting.Options["ActionId_GetWorkOrderSelectorAndOptions"];
            modelResult = GetModelResultByActionId(actionId, req);
            return modelResult;
        }

        #endregion

        #region 获取报工界面的数据api
        /// <summary>
        /// 调用轻量化接口： 获取报工界面的数据 
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public CarpaMiniAppApiModel GetWorkOrderDataOfWaitGenerateGraspBill(GetWorkOrderDataOfWaitGenerateGraspBillReqModel req)
        {
            CarpaMiniAppApiModel modelResult = new CarpaMiniAppApiModel();
            if (req == null)
            {
                modelResult.IsSuccess = false;
                Web.FrameWorks.MyHelper.MyMessageBox("空请求模型", "无效请求", "error");
                return modelResult;
            }

            // As in the other wrappers, a non-null request goes straight to the lookup and the
            // call, and the result is not inspected before it is returned.
            string actionId = AppSetting.Options["ActionId_GetWorkOrderDataOfWaitGenerateGraspBill"];
            modelResult = GetModelResultByActionId(actionId, req);
            return modelResult;
        }

        #endregion

        #region 提交工单物料API

        /// <summary>
        ///调用轻量化接口：提交工单物料(方便各页面阅读，方法转移)(CarpaMiniAppApiModel)
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public CarpaMiniAppApiModel SubmitWorkOrderBomMaterials(SubmitWorkOrderBomMaterialsReqModel req)
        {
            CarpaMiniAppApiModel modelResult = new CarpaMiniAppApiModel();
            if (req == null)
            {
                modelResult.IsSuccess = false;
                Web.FrameWorks.MyHelper.MyMessageBox("空请求模型", "无效请求", "error");
                return modelResult;
            }

            // This typed overload is also the target of the parameterless overload below. A JSON
            // body that deserializes to null therefore ends up in the null branch above.
            string actionId = AppSetting.Options["ActionId_SubmitWorkOrderBomMaterials"];
            modelResult = GetModelResultByActionId(actionId, req);
            return modelResult;
        }

        /// <summary>
        /// 提交工单用料：请求取自 Param，经轻量化接口提交，结果转为 ExecuteResult
        /// </summary>
        public Dto.ExecuteResult SubmitWorkOrderBomMaterials()
        {
            // Param is converted to text and deserialized with Newtonsoft.Json into the typed
            // request. A JSON literal null produces a null request, which the typed overload turns
            // into a failed model. Malformed JSON makes DeserializeObject throw before any API
            // call, and that happens outside every try block in this file.
            CarpaMiniAppApiModel r = SubmitWorkOrderBomMaterials(JsonConvert.DeserializeObject<SubmitWorkOrderBomMaterialsReqModel>(Param.ToString()));
            // IsSuccess chooses the response code: true maps to ResCodeEnum.SUCCESS and false to
            // ResCodeEnum.ERROR. Msg becomes the message, "" fills the third argument, and the
            // whole API model is passed as the last argument. For example, a null request gives
            // IsSuccess false and so ERROR, with the model's Msg as the message.
            return new Dto.ExecuteResult(r.IsSuccess ? Dto.Enum.WeChat.ResCodeEnum.SUCCESS : Dto.Enum.WeChat.ResCodeEnum.ERROR, r.Msg, "", r);
        }
        #endregion

        #region 获取物料单单据头API

        /// <summary>
        /// 调用轻量化接口： 获取物料单单据头 (CarpaMiniAppApiModel)
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public CarpaMiniAppApiModel GetWorkOrderBillHead(GetMaterialBillReportReqModel req)
        {
            // This method takes GetMaterialBillReportReqModel, the same request type as
            // GetMaterialBillReport below, but looks up a different key. One request object can
            // feed either call, and only the configured key decides which endpoint runs.
            CarpaMiniAppApiModel modelResult = new CarpaMiniAppApiModel();
            if (req == null)
            {
                modelResult.IsSuccess = false;
                Web.FrameWorks.MyHelper.MyMessageBox("空请求模型", "无效请求", "error");
                return modelResult;
            }

            string actionId = AppSetting.Options["ActionId_GetWorkOrderBillHead"];
            modelResult = GetModelResultByActionId(actionId, req);
            return modelResult;
        }

        #endregion

        #region 获取工单物料报工界面的初始化数据API

        /// <summary>
        ///调用轻量化接口：获取工单物料报工界面的初始化数据(CarpaMiniAppApiModel)
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public CarpaMiniAppApiModel GetMaterialBillReport(GetMaterialBillReportReqModel req)
        {
            CarpaMiniAppApiModel modelResult = new CarpaMiniAppApiModel();
            if (req == null)
            {
                modelResult.IsSuccess = false;
                Web.FrameWorks.MyHelper.MyMessageBox("空请求模型", "无效请求", "error");
                return modelResult;
            }

            // This shares its request type with GetWorkOrderBillHead; the configuration key is the
            // only difference between the two calls.
            string actionId = AppSetting.Options["ActionId_GetMaterialBillReport"];
            modelResult = GetModelResultByActionId(actionId, req);
            return modelResult;
        }

        #endregion

        #region 获取物料报工界面的查询条件API

        /// <summary>
        /// 调用轻量化接口： 获取物料报工界面的查询条件(CarpaMiniAppApiModel)
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public CarpaMiniAppApiModel GetMaterialBillViewQueryConditionInfo(GetMaterialBillViewQueryConditionInfoReqModel req)
        {
            CarpaMiniAppApiModel modelResult = new CarpaMiniAppApiModel();
            if (req == null)
            {
                modelResult.IsSuccess = false;
                Web.FrameWorks.MyHelper.MyMessageBox("空请求模型", "无效请求", "error");
                return modelResult;
            }

            // The result is returned without reading its contents, so the condition data it
            // carries is interpreted by the caller.
            string actionId = AppSetting.Options["ActionId_GetMaterialBillViewQueryConditionInfo"];
            modelResult = GetModelResultByActionId(actionId, req);
            return modelResult;
        }

        #endregion

        #region 获取工单物料列表API

        /// <summary>
        /// 调用轻量化接口： 获取工单物料列表
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public CarpaMiniAppApiModel GetMaterialBillData(GetMaterialBillDataReqModel req)
        {
            CarpaMiniAppApiModel modelResult = new CarpaMiniAppApiModel();
            if (req == null)
            {
                modelResult.IsSuccess = false;
                Web.FrameWorks.MyHelper.MyMessageBox("空请求模型", "无效请求", "error");
                return modelResult;
            }

            // The list request is forwarded as given. Any paging or filter values in it are not
            // checked or adjusted here.
            string actionId = AppSetting.Options["ActionId_GetMaterialBillData"];
            modelResult = GetModelResultByActionId(actionId, req);
            return modelResult;
        }

        #endregion

        #region 删除工单物料API

        /// <summary>
        ///调用轻量化接口： 删除工单物料
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public CarpaMiniAppApiModel DeleteMaterialBill(DeleteMaterialBillReqModel req)
        {
            CarpaMiniAppApiModel modelResult = new CarpaMiniAppApiModel();
            if (req == null)
            {
                modelResult.IsSuccess = false;
                Web.FrameWorks.MyHelper.MyMessageBox("空请求模型", "无效请求", "error");
                return modelResult;
            }

            // A delete is forwarded exactly like a read. There is no confirmation step or local
            // check, so any non-null request goes straight to the lookup and the remote call.
            string actionId = AppSetting.Options["ActionId_DeleteMaterialBill"];
            modelResult = GetModelResultByActionId(actionId, req);
            return modelResult;
        }

        #endregion

        #region 批量工单报工

        /// <summary>
        /// 调用轻量化接口：批量工单报工(CarpaMiniAppApiModel)
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public CarpaMiniAppApiModel SubmitBatchReportWorkBillData(SubmitBatchReportWorkBillDataReqModel req)
        {
            CarpaMiniAppApiModel modelResult = new CarpaMiniAppApiModel();
            if (req == null)
            {
                modelResult.IsSuccess = false;
                Web.FrameWorks.MyHelper.MyMessageBox("空请求模型", "无效请求", "error");
                return modelResult;
            }

            // The batch request is sent as a single call. Nothing here splits it into parts or
            // reports per-item outcomes apart from what the returned model contains.
            string actionId = AppSetting.Options["ActionId_SubmitBatchReportWorkBillData"];
            modelResult = GetModelResultByActionId(actionId, req);
            return modelResult;
        }

        #endregion

        #region 生成物料数据到物料暂存作为物料报工时提交的物料数据

        /// <summary>
        ///  调用轻量化接口： 生成物料数据到物料暂存作为物料报工时提交的物料数据(CarpaMiniAppApiModel)
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public CarpaMiniAppApiModel SubmitWorkOrderAddMaterial(SubmitWorkOrderAddMaterialReqModel req)
        {
            CarpaMiniAppApiModel modelResult = new CarpaMiniAppApiModel();
            if (req == null)
            {
                modelResult.IsSuccess = false;
                Web.FrameWorks.MyHelper.MyMessageBox("空请求模型", "无效请求", "error");
                return modelResult;
            }

            // Like the other submits, this makes one attempt and passes the helper's model
            // through, whether it succeeded or failed.
            string actionId = AppSetting.Options["ActionId_SubmitWorkOrderAddMaterial"];
            modelResult = GetModelResultByActionId(actionId, req);
            return modelResult;
        }

        #endregion

        #region 提交物料单业务数据业务数据

        /// <summary>
        ///调用轻量化接口： 提交物料单业务数据
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public CarpaMiniAppApiModel SubmitMaterialBackBillData(SubmitMaterialBackBillDataReqModel req)
        {
            CarpaMiniAppApiModel modelResult = new CarpaMiniAppApiModel();
            if (req == null)
            {
                modelResult.IsSuccess = false;
                Web.FrameWorks.MyHelper.MyMessageBox("空请求模型", "无效请求", "error");
                return modelResult;
            }

            // The key follows the method name, ActionId_SubmitMaterialBackBillData. Renaming the
            // method without renaming the configuration entry would break this pairing.
            string actionId = AppSetting.Options["ActionId_SubmitMaterialBackBillData"];
            modelResult = GetModelResultByActionId(actionId, req);
            return modelResult;
        }

        #endregion

        #region 提交工单业务数据API

        /// <summary>
        /// 调用轻量化接口： 提交工单业务数据
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public CarpaMiniAppApiModel SubmitWorkOrderBillData(SubmitWorkOrderBillDataReqModel req)
        {
            CarpaMiniAppApiModel modelResult = new CarpaMiniAppApiModel();
            if (req == null)
            {
                modelResult.IsSuccess = false;
                Web.FrameWorks.MyHelper.MyMessageBox("空请求模型", "无效请求", "error");
                return modelResult;
            }

            // Only the null check runs before the call. A request with empty content is still sent
            // to the endpoint.
            string actionId = AppSetting.Options["ActionId_SubmitWorkOrderBillData"];
            modelResult = GetModelResultByActionId(actionId, req);
            return modelResult;
        }

        #endregion

        #region 工单/任务单最新数据刷新Api
        /// <summary>
        /// 工单/任务单最新数据刷新
        /// </summary>
        /// <param name="reqModel"></param>
        /// <returns></returns>
        public CarpaMiniAppApiModel WorkOrderRefreshSyncGraspData(WorkOrderRefreshSyncGraspDataReqModel reqModel)
        {
            CarpaMiniAppApiModel modelResult = new CarpaMiniAppApiModel();
            if (reqModel == null)
            {
                modelResult.IsSuccess = false;
                Web.FrameWorks.MyHelper.MyMessageBox("空请求模型", "无效请求", "error");
                return modelResult;
            }
            // Unlike the other wrappers, this method wraps both the configuration lookup and the
            // helper call in try. A failing lookup therefore ends in the catch below instead of
            // reaching the caller.
            try
            {
                string actionId = AppSetting.Options["ActionId_WorkOrderRefreshSyncGraspData"];
                modelResult = GetModelResultByActionId(actionId, reqModel);
            }
            catch (Exception ex)
            {
                // This catch shows the message first and logs it second, the reverse of the order
                // in GetModelResultByActionId. Because that helper catches exceptions from ExecApi
                // itself, this block mainly receives exceptions thrown by the lookup.
                Web.FrameWorks.MyHelper.MyMessageBox(ex.Message, "提示");
                LogHelper.Instance.Default.Error(ex.Message, ex);

            }
            // After a caught exception, modelResult is still the model created at the top, not a
            // failed model built from ex.Message. Its IsSuccess and Msg keep whatever that
            // constructor set.
            return modelResult;
        }
        #endregion

        #region 获取工单物料树

        /// <summary>
        /// 调用轻量化接口： 获取工单物料树(CarpaMiniAppApiModel)
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public CarpaMiniAppApiModel GetWorkOrderBomMaterials(GetWorkOrderBomMaterialsReqModel req)
        {
            CarpaMiniAppApiModel modelResult = new CarpaMiniAppApiModel();
            if (req == null)
            {
                modelResult.IsSuccess = false;
                Web.FrameWorks.MyHelper.MyMessageBox("空请求模型", "无效请求", "error");
                return modelResult;
            }

            // The BOM tree comes back inside the generic model. Any nesting in it is left for the
            // caller to read.
            string actionId = AppSetting.Options["ActionId_GetWorkOrderBomMaterials"];
            modelResult = GetModelResultByActionId(actionId, req);
            return modelResult;
        }

        #endregion

        #region 获取基础工艺路线列表
        /// <summary>
        /// 调用轻量化接口： 获取基础工艺路线列表
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public CarpaMiniAppApiModel GetWorkOrderBodyProcessList(GetWorkOrderBodyProcessListReqModel req)
        {
            CarpaMiniAppApiModel modelResult = new CarpaMiniAppApiModel();
            if (req == null)
            {
                modelResult.IsSuccess = false;
                Web.FrameWorks.MyHelper.MyMessageBox("空请求模型", "无效请求", "error");
                return modelResult;
            }

            // The request is passed through as given, and the returned list is not inspected here.
            string actionId = AppSetting.Options["ActionId_GetWorkOrderBodyProcessList"];
            modelResult = GetModelResultByActionId(actionId, req);
            return modelResult;
        }

        #endregion

        #region 获取工单物料列表
        /// <summary>
        /// 调用轻量化接口： 获取工单列表
        /// </summary>
        /// <param name="reqModel"></param>
        /// <returns></returns>
        public CarpaMiniAppApiModel GetWorkOrderBillList(GetWorkOrderBillListReqModel reqModel)
        {
            CarpaMiniAppApiModel modelResult = new CarpaMiniAppApiModel();
            if (reqModel == null)
            {
                modelResult.IsSuccess = false;
                Web.FrameWorks.MyHelper.MyMessageBox("空请求模型", "无效请求", "error");
                return modelResult;
            }

            // The parameter is named reqModel, but the flow is the same as elsewhere: null check,
            // lookup of ActionId_GetWorkOrderBillList, helper call.
            string actionId = AppSetting.Options["ActionId_GetWorkOrderBillList"];
            modelResult = GetModelResultByActionId(actionId, reqModel);
            return modelResult;
        }
        #endregion

        #region 获取完工单列表
        /// <summary>
        /// 调用轻量化接口： 获取完工单列表
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public CarpaMiniAppApiModel GetWorkOrderGenerateGraspCompletionBillList(GetWorkOrderGenerateGraspCompletionBillListReqModel req)
        {
            CarpaMiniAppApiModel modelResult = new CarpaMiniAppApiModel();
            if (req == null)
            {
                modelResult.IsSuccess = false;

                Web.FrameWorks.MyHelper.MyMessageBox("空请求模型", "无效请求", "error");
                return modelResult;
            }

            // This reads a list under ActionId_GetWorkOrderGenerateGraspCompletionBillList. The
            // matching submit below uses its own key.
            string actionId = AppSetting.Options["ActionId_GetWorkOrderGenerateGraspCompletionBillList"];
            modelResult = GetModelResultByActionId(actionId, req);
            return modelResult;
        }
        #endregion

        #region 获取任务单生成的完工单
        /// <summary>
        /// 获取任务单生成的完工单
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public CarpaMiniAppApiModel SubmitGenerateGraspCompletionBill(SubmitGenerateGraspCompletionBillReqModel req)
        {
            CarpaMiniAppApiModel modelResult = new CarpaMiniAppApiModel();
            if (req == null)
            {
                modelResult.IsSuccess = false;

                Web.FrameWorks.MyHelper.MyMessageBox("空请求模型", "无效请求", "error");
                return modelResult;
            }

            // Although the summary describes fetching, the configured key is a Submit action. What
            // the endpoint does is set by that configuration entry, not by this method.
            string actionId = AppSetting.Options["ActionId_SubmitGenerateGraspCompletionBill"];
            modelResult = GetModelResultByActionId(actionId, req);
            return modelResult;
        }
        #endregion






        #region  获取工单生产明细

        /// <summary>
        /// 获取工单生产明细
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public CarpaMiniAppApiModel GetWorkOrderProductionCourse(GetWorkOrderProductionCourseReqModel req)
        {
            CarpaMiniAppApiModel modelResult = new CarpaMiniAppApiModel();
            if (req == null)
            {
                modelResult.IsSuccess = false;

                Web.FrameWorks.MyHelper.MyMessageBox("空请求模型", "无效请求", "error");
                return modelResult;
            }
            // The production-detail request is forwarded unchanged, and the result is returned
            // without inspection.
            string actionId = AppSetting.Options["ActionId_GetWorkOrderProductionCourse"];
            modelResult = GetModelResultByActionId(actionId, req);
            return modelResult;

        }
        #endregion


        #region 报工工单操作
        /// <summary>
        /// 报工工单操作
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public CarpaMiniAppApiModel SubmitWorkOrderOperate(SubmitWorkOrderOperateReqModel req)
        {
            CarpaMiniAppApiModel modelResult = new CarpaMiniAppApiModel();
            if (req == null)
            {
                modelResult.IsSuccess = false;

                Web.FrameWorks.MyHelper.MyMessageBox("空请求模型", "无效请求", "error");
                return modelResult;
            }
            // Each work-order operation has its own key: this one,
            // ActionId_SubmitWorkOrderRevocation and ActionId_SubmitWorkOrderDelete. All three
            // must be present in configuration for their methods to work.
            string actionId = AppSetting.Options["ActionId_SubmitWorkOrderOperate"];
            modelResult = GetModelResultByActionId(actionId, req);
            return modelResult;
        }
        #endregion

        #region 批量报工
        /// <summary>
        /// 批量报工
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public CarpaMiniAppApiModel SubmitReportWorkAuditOperate(SubmitReportWorkAuditOperateReqModel req)
        {
            CarpaMiniAppApiModel modelResult = new CarpaMiniAppApiModel();
            if (req == null)
            {
                modelResult.IsSuccess = false;

                Web.FrameWorks.MyHelper.MyMessageBox("空请求模型", "无效请求", "error");
                return modelResult;
            }
            // The audit request is sent in one call, and the helper's model is returned whether
            // the remote side accepts or rejects it.
            string actionId = AppSetting.Options["ActionId_SubmitReportWorkAuditOperate"];
            modelResult = GetModelResultByActionId(actionId, req);
            return modelResult;
        }
        #endregion

        #region 撤销任务单操作
        /// <summary>
        /// 撤销任务单操作
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public CarpaMiniAppApiModel SubmitWorkOrderRevocation(SubmitWorkOrderRevocationReqModel req)
        {
            CarpaMiniAppApiModel modelResult = new CarpaMiniAppApiModel();
            if (req == null)
            {
                modelResult.IsSuccess = false;

                Web.FrameWorks.MyHelper.MyMessageBox("空请求模型", "无效请求", "error");
                return modelResult;
            }
            // This makes one attempt with no local state check before sending. Whether revocation
            // is allowed is decided by the endpoint, and the answer comes back in IsSuccess and
            // Msg.
            string actionId = AppSetting.Options["ActionId_SubmitWorkOrderRevocation"];
            modelResult = GetModelResultByActionId(actionId, req);
            return modelResult;

        }
        #endregion

        #region 提交生产工单操作
        /// <summary>
        /// 提交生产工单操作
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public CarpaMiniAppApiModel SubmitWorkOrderDelete(SubmitWorkOrderDeleteReqModel req)
        {
            CarpaMiniAppApiModel modelResult = new CarpaMiniAppApiModel();
            if (req == null)
            {
                modelResult.IsSuccess = false;

                Web.FrameWorks.MyHelper.MyMessageBox("空请求模型", "无效请求", "error");
                return modelResult;
            }
            // The request is sent under ActionId_SubmitWorkOrderDelete. The summary's wording does
            // not change the behaviour; the configured action id alone decides the effect.
            string actionId = AppSetting.Options["ActionId_SubmitWorkOrderDelete"];
            modelResult = GetModelResultByActionId(actionId, req);
            return modelResult;
        }
        #endregion

        #region 获取工单物料按班组汇总

        /// <summary>
        /// 获取工单物料按班组汇总
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public CarpaMiniAppApiModel GetReportWorkSummaryData(GetReportWorkSummaryDataReqModel req)
        {
            CarpaMiniAppApiModel modelResult = new CarpaMiniAppApiModel();
            if (req == null)
            {
                modelResult.IsSuccess = false;

                Web.FrameWorks.MyHelper.MyMessageBox("空请求模型", "无效请求", "error");
                return modelResult;
            }
            // The summary request is passed as given. Any grouping is done by the endpoint, not in
            // this method.
            string actionId = AppSetting.Options["ActionId_GetReportWorkSummaryData"];
            modelResult = GetModelResultByActionId(actionId, req);
            return modelResult;
        }
        #endregion

        #region 根据工单报工单查询条件获取工单报工单列表
        /// <summary>
        /// 获取工单报工单详细数据
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public CarpaMiniAppApiModel GetReportWorkBillList(GetReportWorkBillListReqModel req)
        {
            CarpaMiniAppApiModel modelResult = new CarpaMiniAppApiModel();
            if (req == null)
            {
                modelResult.IsSuccess = false;

                Web.FrameWorks.MyHelper.MyMessageBox("空请求模型", "无效请求", "error");
                return modelResult;
            }

            // This forms a pair with GetReportWorkBillData below: both take query conditions but
            // use separate keys and request types, so the two results come from different
            // configured actions.
            string actionId = AppSetting.Options["ActionId_GetReportWorkBillList"];
            modelResult = GetModelResultByActionId(actionId, req);
            return modelResult;

        }
        #endregion

        #region 根据工单报工单查询条件获取工单报工单数据
        /// <summary>
        /// 依据过滤条件获取工单报工单数据
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public CarpaMiniAppApiModel GetReportWorkBillData(GetReportWorkBillDataReqModel req)
        {
            CarpaMiniAppApiModel modelResult = new CarpaMiniAppApiModel();
            if (req == null)
            {
                modelResult.IsSuccess = false;

                Web.FrameWorks.MyHelper.MyMessageBox("空请求模型", "无效请求", "error");
                return modelResult;
            }

            // This uses the data counterpart of the list call above; its request type and key
            // differ from the list call.
            string actionId = AppSetting.Options["ActionId_GetReportWorkBillData"];
            modelResult = GetModelResultByActionId(actionId, req);
            return modelResult;

        }
        #endregion

        #region 根据任务单获取工单报工单数据
        /// <summary>
        /// 调用轻量化接口： 根据任务单获取工单报工单数据
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public CarpaMiniAppApiModel GetReportWorkDataByTaskBill(GetReportWorkDataByTaskBillReqModel req)
        {
            CarpaMiniAppApiModel modelResult = new CarpaMiniAppApiModel();
            if (req == null)
            {
                modelResult.IsSuccess = false;

                Web.FrameWorks.MyHelper.MyMessageBox("空请求模型", "无效请求", "error");
                return modelResult;
            }

            // This is keyed by task bill rather than by query conditions. Otherwise the flow is
            // identical: null check, lookup, helper call.
            string actionId = AppSetting.Options["ActionId_GetReportWorkDataByTaskBill"];
            modelResult = GetModelResultByActionId(actionId, req);
            return modelResult;

        }
        #endregion

        #region (请求)在工单报工单查询条件界面允许手工录入的部分，需要额外（获取）自定义项数据
        /// <summary>
        /// 调用轻量化接口： (请求)在工单报工单查询条件界面允许手工录入的部分，需要额外（获取）自定义项数据
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public CarpaMiniAppApiModel GetWorkOrderUserDefinedData(GetWorkOrderUserDefinedDataReqModel req)
        {
            CarpaMiniAppApiModel modelResult = new CarpaMiniAppApiModel();
            if (req == null)
            {
                modelResult.IsSuccess = false;

                Web.FrameWorks.MyHelper.MyMessageBox("空请求模型", "无效请求", "error");
                return modelResult;
            }

            // This fetches the custom-field data for the work-order query screen. The sibling
            // GetReportWorkUserDefinedData uses a different request type and key.
            string actionId = AppSetting.Options["ActionId_GetWorkOrderUserDefinedData"];
            modelResult = GetModelResultByActionId(actionId, req);
            return modelResult;
        }
        #endregion

        #region 获取工单报工单查询条件中工单报工单自定义项列表
        /// <summary>
        /// 调用轻量化接口： 获取(工单报工单查询条件中)工单报工单--自定义项列表
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public CarpaMiniAppApiModel GetReportWorkUserDefinedData(GetReportWorkUserDefinedDataReqModel req)
        {
            CarpaMiniAppApiModel modelResult = new CarpaMiniAppApiModel();
            if (req == null)
            {
                modelResult.IsSuccess = false;

                Web.FrameWorks.MyHelper.MyMessageBox("空请求模型", "无效请求", "error");
                return modelResult;
            }

            // The custom-field list request is forwarded unchanged, and the returned model is
            // passed back without inspection.
            string actionId = AppSetting.Options["ActionId_GetReportWorkUserDefinedData"];
            modelResult = GetModelResultByActionId(actionId, req);
            return modelResult;
        }

        #endregion

        #region 批量获取工单报工单工序范围
        /// <summary>
        /// 调用轻量化接口： 批量获取工单报工单工序范围
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public CarpaMiniAppApiModel GetBatchTaskBillReportWorkScope(GetBatchTaskBillReportWorkScopeReqModel req)
        {
            CarpaMiniAppApiModel modelResult = new CarpaMiniAppApiModel();
            if (req == null)
            {
                modelResult.IsSuccess = false;

                Web.FrameWorks.MyHelper.MyMessageBox("空请求模型", "无效请求", "error");
                return modelResult;
            }

            // The batch scope request is sent as one call under
            // ActionId_GetBatchTaskBillReportWorkScope, with no splitting or merging here.
            string actionId = AppSetting.Options["ActionId_GetBatchTaskBillReportWorkScope"];
            modelResult = GetModelResultByActionId(actionId, req);
            return modelResult;

        }
        #endregion

        #region  批量获取工单任务单明细列表
        /// <summary>
        /// 调用轻量化接口： 批量获取工单任务单明细列表
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public CarpaMiniAppApiModel GetBatchReportWorkTaskBillList(GetBatchReportWorkTaskBillListReqModel req)
        {
            CarpaMiniAppApiModel modelResult = new CarpaMiniAppApiModel();
            if (req == null)
            {
                modelResult.IsSuccess = false;

                Web.FrameWorks.MyHelper.MyMessageBox("空请求模型", "无效请求", "error");
                return modelResult;
            }

            // Like the batch scope call above, this forwards a batch request once and returns the
            // helper's model as received.
            string actionId = AppSetting.Options["ActionId_GetBatchReportWorkTaskBillList"];
            modelResult = GetModelResultByActionId(actionId, req);
            return modelResult;
        }
        #endregion



        #region 校验工单界面是否可操作
        /// <summary>
        /// 校验工单界面是否可操作
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public CarpaMiniAppApiModel WorkOrderCheckBillState(WorkOrderCheckBillStateReqModel req)
        {
            CarpaMiniAppApiModel modelResult = new CarpaMiniAppApiModel();
            if (req == null)
            {
                modelResult.IsSuccess = false;

                Web.FrameWorks.MyHelper.MyMessageBox("空请求模型", "无效请求", "error");
                return modelResult;
            }

            // A check result arrives in the same model as any other call. IsSuccess false can come
            // from the endpoint's answer or from an exception caught in the helper, and nothing
            // here separates the two.
            string actionId = AppSetting.Options["ActionId_WorkOrderCheckBillState"];
            modelResult = GetModelResultByActionId(actionId, req);
            return modelResult;

        }
        #endregion
        #region 校验任务单界面是否可操作
        /// <summary>
        /// 校验任务单界面是否可操作
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public CarpaMiniAppApiModel TaskBillCheckBillState(TaskBillCheckBillStateReqModel req)
        {
            CarpaMiniAppApiModel modelResult = new CarpaMiniAppApiModel();
            if (req == null)
            {
                modelResult.IsSuccess = false;

                Web.FrameWorks.MyHelper.MyMessageBox("空请求模型", "无效请求", "error");
                return modelResult;
            }

            // This is the task-bill counterpart of WorkOrderCheckBillState, with its own key and
            // request type; the flow is unchanged.
            string actionId = AppSetting.Options["ActionId_TaskBillCheckBillState"];
            modelResult = GetModelResultByActionId(actionId, req);
            return modelResult;

        }

        #endregion
        #endregion

        #region 通用接口
        /// <summary>
        /// 获取视图根据Id
        /// </summary>
        /// <param name="actionID"></param>
        /// <param name="reqModel"></param>
        /// <returns></returns>
        CarpaMiniAppApiModel GetModelResultByActionId(string actionID, object reqModel)
        {
            // This private helper is shared by every typed wrapper above. It has no access
            // modifier, so it can only be called from inside the class.
            try
            {
                // WxHelper.ExecApi performs the call for the configured action id and already
                // returns a parsed CarpaMiniAppApiModel, which is why no further decoding happens
                // here.
                var r = WxHelper.ExecApi(actionID, reqModel);
                // A failed result and a successful one both end in returning r unchanged. The
                // model from ExecApi reaches the caller in every case where ExecApi does not
                // throw.
                if (r.IsSuccess == false) return r;
                #region 直接取Action Result, 已经做了解析
                return r;
                #endregion
 
            }
            catch (Exception ex)
            {
                // Any exception from ExecApi is logged with its stack, shown to the user, and then
                // turned into a result so that callers do not have to catch it.
                LogHelper.Instance.Default.Error(ex.Message, ex);
                Web.FrameWorks.MyHelper.MyMessageBox(ex.Message, "提示");
                // The failed model carries ex.Message as its message. For example, an exception
                // with message "x" gives IsSuccess false and Msg "x", assuming the two-argument
                // constructor fills those fields.
                return new CarpaMiniAppApiModel(false, ex.Message);
            }
        }

        /// <summary>
        /// 获取视图根据Id
        /// </summary>
        /// <param name="actionID"></param>
        /// <param name="reqModel"></param>
        /// <param name="GetJsonData">获取Json格式化的返回数据</param>
        /// <returns></returns>
        CarpaMiniAppApiModel GetModelResultByActionId(string actionID, object reqModel, out dynamic GetJsonData)
        {
            // An out parameter must be assigned on every path, including the catch path that
            // returns early. Setting it to null first meets that rule before ExecApi runs.
            GetJsonData = null;
            try
            {
                // GetJsonData is passed straight through as out, so ExecApi writes into the
                // caller's variable. If ExecApi throws after writing, the caller keeps that value
                // rather than null.
                var r = WxHelper.ExecApi(actionID, reqModel, out GetJsonData);
                if (r.IsSuccess == false) return r;
                #region 直接取Action Result, 已经做了解析
                return r;
                #endregion

            }
            catch (Exception ex)
            {
                // The catch is the same as in the overload above: log, show the message, and
                // return a failed model built from ex.Message.
                LogHelper.Instance.Default.Error(ex.Message, ex);
                Web.FrameWorks.MyHelper.MyMessageBox(ex.Message, "提示");
                return new CarpaMiniAppApiModel(false, ex.Message);
            }
        }


        #endregion 通用接口
    }
}
