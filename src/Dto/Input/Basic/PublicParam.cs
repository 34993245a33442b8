namespace TelriDor.MiniAppService.Dto.Input.Basic
{
    using global::System.Linq.Expressions;

    /// <summary>
    /// 公共参数类
    /// </summary>
    public class PublicParam
    {
        /// <summary>
        /// 工厂AppId
        /// </summary>
        public string factoryappid { set; get; }
        /// <summary>
        /// 账套名称
        /// </summary>
        public string dbname {  set; get; }
        /// <summary>
        /// 版本名称
        /// </summary>
        public string editionname { set; get; }
        /// <summary>
        /// 登录账号
        /// </summary>
        public string loginid { set; get; }
    }
}
