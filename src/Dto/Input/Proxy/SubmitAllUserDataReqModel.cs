using System.Collections.Generic;

namespace TelriDor.MiniAppService.Dto.Input.Proxy
{
    /// <summary>
    /// 全量提交用户数据接口-入参实体
    /// </summary>
    public class SubmitAllUserDataReqModel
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
        /// 用户数据集合
        /// </summary>
        public List<SubmitAllUserDataUserDataList> UserDataList { get; set; }

        /// <summary>
        /// The empty constructor leaves UserDataList null, so a caller must assign a list before
        /// adding rows to it.
        /// </summary>
        public SubmitAllUserDataReqModel()
        {
        }
    }

    /// <summary>
    /// One row of the full user submission. VirtualUser and IsStop are "0"/"1" strings, and
    /// PassWord is carried as given.
    /// </summary>
    public class SubmitAllUserDataUserDataList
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
        public string RealName { get; set; }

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
