/*
 * The same fields as SubmitLogReqModel except OperateTime, with PubReqDataModel as the base in
 * place of PublicParam. All nine are free-form strings.
 */
using TelriDor.MiniAppService.Dto.Input.Basic;


namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    public class WebSubmitlog : PubReqDataModel
    {
        public string Platform { get; set; }

        public string IP { get; set; }
        public string LogType { get; set; }
        public string OperateType { get; set; }
        public string ModuleType { get; set; }
        public string DataID { get; set; }
        public string DataCode { get; set; }
        public string Content { get; set; }
        public string Comment { get; set; }
    }
}
