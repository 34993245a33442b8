/*
 * Extends PublicParam with ten free-form string properties, among them time, platform, IP, three
 * type fields, data ID and code, content and comment.
 */
using TelriDor.MiniAppService.Dto.Input.Basic;


namespace TelriDor.MiniAppService.Dto.Input.System
{
    public class SubmitLogReqModel : PublicParam
    {
        /// <summary>
        /// Held as text, so any time format passes through this class unchecked and unparsed.
        /// </summary>
        public string OperateTime { get; set; }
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
