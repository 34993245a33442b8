/*
 * Asks for the related-field settings of a bill, naming the bill, one of its detail rows and the
 * bill type, all as strings.
 */
using System.Net.Http;
using TelriDor.MiniAppService.Dto.Input.Basic;

namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    /// <summary>
    /// 后道工单相关联字段配置
    /// </summary>
    public class WebGetWorkBillRelatedFieldReqModel : PubReqDataModel
    {

        public string BillID { get; set; }

        public string DetailID { get; set; }

        public string BillType { get; set; }

    }
}
