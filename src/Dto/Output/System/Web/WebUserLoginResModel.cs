using System.Collections.Generic;

namespace TelriDor.MiniAppService.Dto.Output.System.Web
{
    /// <summary>
    /// 公司用户登录模型
    /// </summary>
    public class WebUserLoginResModel
    {
        /// <summary>
        /// 登录信息
        /// </summary>
        public UserLoginUserInfo UserInfo { get; set; }
        /// <summary>
        /// 用户权限
        /// </summary>
        public List<UserLimit> UserLimits { get; set; }
    }

    /// <summary>
    /// Note that the PassWord field goes out with this model whenever it is serialised.
    /// </summary>
    public class UserLoginUserInfo
    {
        /// <summary>
        /// 登录ID
        /// </summary>
        public string LoginID { get; set; }
        /// <summary>
        /// 系统类型
        /// </summary>
        public int SysType { get; set; }
        /// <summary>
        /// 登录名称
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// 真实姓名
        /// </summary>
        public string RealName { get; set; }
        /// <summary>
        /// 密码
        /// </summary>
        public string PassWord { get; set; }
        /// <summary>
        /// 用户角色
        /// </summary>
        public int UserRole { get; set; }
        /// <summary>
        /// 登录key
        /// </summary>
        public string LoginAppKey { get; set; }
        /// <summary>
        /// ERP用户ID
        /// </summary>
        public int Erp_UserID { get; set; }
        /// <summary>
        /// ERP企业ID
        /// </summary>
        public int Erp_EID { get; set; }
        /// <summary>
        /// ERP部门ID
        /// </summary>
        public int Erp_DID { get; set; }
        /// <summary>
        /// ERP车间ID
        /// </summary>
        public int Erp_WID { get; set; }
        /// <summary>
        /// ERP仓库ID
        /// </summary>
        public int Erp_KID { get; set; }
        /// <summary>
        /// 虚拟用户
        /// </summary>
        public bool VirtualUser { get; set; }
    }

    /// <summary>
    /// LimitValue is an int here, while the mobile Userlimitlist keeps it as text.
    /// </summary>
    public class UserLimit
    {
        /// <summary>
        /// 权限码
        /// </summary>
        public string LimitID { get; set; }
        /// <summary>
        /// 权限名称
        /// </summary>
        public string LimitName { get; set; }
        /// <summary>
        /// 权限值
        /// </summary>
        public int LimitValue { get; set; }
    }

    /// <summary>
    /// Adds the account set chosen by single sign-on to the normal login reply.
    /// </summary>
    public class WebSSOLoginResModel : WebUserLoginResModel
    {
        /// <summary>
        /// 账套信息
        /// </summary>
        public TelriDor.MiniAppService.Dto.Output.Selector.Web.WebGetZTListResModel ZTInfo { get; set; }
    }
}
