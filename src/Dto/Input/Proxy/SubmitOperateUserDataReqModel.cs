using System.Collections.Generic;

namespace TelriDor.MiniAppService.Dto.Input.Proxy
{
    /// <summary>
    /// 提交用户操作数据接口-入参实体
    /// </summary>
    public class SubmitOperateUserDataReqModel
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
        /// 更新类型--------0：禁用                 1：删除
        /// </summary>
        public string OperateType { get; set; }

        /// <summary>
        /// 用户数据集合
        /// </summary>
        public List<SubmitOperateUserDataList> UserDataList { get; set; }

        /// <summary>
        /// The empty constructor leaves UserDataList null, so a caller must assign a list before
        /// adding logins.
        /// </summary>
        public SubmitOperateUserDataReqModel()
        {
        }
    }

    /// <summary>
    /// Identifies a user by login name only. The operation applied comes from OperateType on the
    /// parent.
    /// </summary>
    public class SubmitOperateUserDataList
    {
        /// <summary>
        /// 登录用户名
        /// </summary>
        public string LoginID { get; set; }
    }
}
