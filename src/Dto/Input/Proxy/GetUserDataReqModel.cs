namespace TelriDor.MiniAppService.Dto.Input.Proxy
{
    /// <summary>
    /// UserDataList is a single UserDataList object despite its plural name, so this request
    /// carries exactly one login.
    /// </summary>
    public class GetUserDataReqModel
    {
        /// <summary>
        /// 工厂APPID---赣鄱云详细
        /// </summary>
        public string FactoryAppID { get; set; }

        /// <summary>
        /// 数据库名称----赣鄱云详细
        /// </summary>
        public string DBName { get; set; }

        /// <summary>
        /// 查询的用户
        /// </summary>
        public UserDataList UserDataList { get; set; }
    }

    /// <summary>
    /// Only the login name identifies the user here.
    /// </summary>
    public class UserDataList
    {
        /// <summary>
        /// 登录用户名
        /// </summary>
        public string LoginID { get; set; }
    }
}
