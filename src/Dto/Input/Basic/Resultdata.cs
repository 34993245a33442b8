namespace TelriDor.MiniAppService.Dto.Input.Basic
{
    using global::System.Linq.Expressions;

    /// <summary>
    /// Result of an ERP call; resultcode tells success from failure.
    /// </summary>
    public class Resultdata
    {
        /// <summary>
        /// 结果代码 ERPSUCCESS ERP操作成功；ERPERROR ERP操作失败；
        /// </summary>
        public string resultcode { get; set; }

        /// <summary>
        /// 结果消息描述
        /// </summary>
        public string resultmsg { get; set; }
    }
}
