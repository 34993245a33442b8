namespace TelriDor.MiniAppService.Dto.Input.Proxy
{
    /// <summary>
    /// 提交项目基本信息接口-入参实体
    /// </summary>
    public class SubmitServerAccountInfoReqModel
    {
        /// <summary>
        ///  提交类型-----1：Minisoft  2：MESOA
        /// </summary>
        public string SubmitType { get; set; }

        /// <summary>
        /// 对应的工厂是否强绑-----0：否  1：强绑
        /// </summary>
        public string StrongBind { get; set; }

        /// <summary>
        /// 工厂APPID---赣鄱云详细
        /// </summary>
        public string FactoryAppID { get; set; }

        /// <summary>
        /// 工厂名称---赣鄱云详细
        /// </summary>
        public string FactoryName { get; set; }

        /// <summary>
        /// 联系人
        /// </summary>
        public string Person { get; set; }

        /// <summary>
        /// 联系电话
        /// </summary>
        public string Mobile { get; set; }

        /// <summary>
        /// 数据库名称(文本类型)
        /// </summary>
        public string DBName { get; set; }

        /// <summary>
        /// Erp账套编号
        /// </summary>
        public string AccountCode { get; set; }

        /// <summary>
        /// Erp账套名称
        /// </summary>
        public string AccountName { get; set; }

        /// <summary>
        /// 版本号名称
        /// </summary>
        public string EditionName { get; set; }

        /// <summary>
        /// 服务端URL
        /// </summary>
        public string ServerUrl { get; set; }

        /// <summary>
        /// 对接口的版本
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Comment { get; set; }
    }
}
