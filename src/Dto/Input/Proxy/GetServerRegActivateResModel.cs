namespace TelriDor.MiniAppService.Dto.Input.Proxy
{
    /// <summary>
    /// 获取服务端保密狗注册激活信息接口-出参实体
    /// </summary>
    public class GetServerRegActivateResModel
    {
        /// <summary>
        /// 注册激活状态
        /// </summary>
        public string RegActivateState { get; set; }

        /// <summary>
        /// 注册信息
        /// </summary>
        public GetServerRegActivateRegData RegData { get; set; }
    }

    /// <summary>
    /// 注册信息
    /// </summary>
    public class GetServerRegActivateRegData
    {
        /// <summary>
        /// 工厂ID
        /// </summary>
        public string FactoryID { get; set; }

        /// <summary>
        /// 工厂APPID
        /// </summary>
        public string FactoryAppID { get; set; }

        /// <summary>
        /// 服务端UUID
        /// </summary>
        public string ServerUUID { get; set; }

        /// <summary>
        /// 主加密狗编号
        /// </summary>
        public string MainDogNo { get; set; }

        /// <summary>
        /// 加密狗编号
        /// </summary>
        public string DogNo { get; set; }

        /// <summary>
        /// 软件授权码
        /// </summary>
        public string RegisterCode { get; set; }

        /// <summary>
        /// 付费类型
        /// </summary>
        public string PayType { get; set; }

        /// <summary>
        /// 注册用户数
        /// </summary>
        public string RegUserNum { get; set; }

        /// <summary>
        /// 注册截止日期
        /// </summary>
        public string RegEndDate { get; set; }

        /// <summary>
        /// 注册时间
        /// </summary>
        public string RegTime { get; set; }
    }
}
