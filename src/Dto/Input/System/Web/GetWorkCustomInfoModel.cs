/*
 * Asks for a work order bill's custom info by WorkOrderBillID, together with a Type string, on top
 * of PubReqDataModel.
 */
using System;
using System.Net.Http;
using TelriDor.MiniAppService.Dto.Input.Basic;

namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    /// <summary>
    /// 获取工单自定义信息
    /// </summary>
    public class GetWorkCustomInfoModel: PubReqDataModel
    {
        public string Type { get; set; }

        public string WorkOrderBillID { get; set; }
    }
}
