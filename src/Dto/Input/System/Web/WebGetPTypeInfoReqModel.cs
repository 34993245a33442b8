using System.Net.Http;
using TelriDor.MiniAppService.Dto.Input.Basic;

namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    /// <summary>
    /// 获取产品档案详细
    /// </summary>
    public class WebGetPTypeInfoReqModel : PubReqDataModel
    {
        /// <summary>
        /// 产品ID
        /// </summary>
        public string PTypeID { get; set; }

        /// <summary>
        /// 仓己产品ID
        /// </summary>
        public string ItemID { get; set; }
    }
}
