namespace TelriDor.MiniAppService.Dto.Input.Proxy
{
    /// <summary>
    /// 提交用户数据接口-入参实体
    /// </summary>
    public class SubmitUserDataReqModel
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
        /// 用户数据
        /// </summary>
        public UserData UserData { get; set; }
    }

    /// <summary>
    /// Only RealName has a default (""), so it serializes as an empty string. Every other field
    /// stays null unless set.
    /// </summary>
    public class UserData
    {
        /// <summary>
        /// 登录用户名
        /// </summary>
        public string LoginID { get; set; }

        /// <summary>
        /// 用户手机号
        /// </summary>
        public string Mobile { get; set; }

        /// <summary>
        /// 姓名
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// 密码
        /// </summary>
        public string PassWord { get; set; }

        /// <summary>
        /// 真实姓名
        /// </summary>
        public string RealName { get; set; } = string.Empty;
        /// <summary>
        /// 虚拟用户-------0：否                 1：是
        /// </summary>
        public string VirtualUser { get; set; }

        /// <summary>
        /// 用户状态--------0：正常                 1：停用
        /// </summary>
        public string IsStop { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Comment { get; set; }
    }
}
