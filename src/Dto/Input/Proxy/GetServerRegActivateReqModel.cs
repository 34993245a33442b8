namespace TelriDor.MiniAppService.Dto.Input.Proxy
{
    /// <summary>
    /// 获取服务端保密狗注册激活信息接口-入参实体
    /// </summary>
    public class GetServerRegActivateReqModel
    {
        /// <summary>
        /// 工厂APPID---赣鄱云详细
        /// </summary>
        public string FactoryAppID { get; set; }

        /// <summary>
        /// 服务端UUID
        /// </summary>
        public string ServerUUID { get; set; }

        /// <summary>
        /// 加密狗编号
        /// </summary>
        public string DogNo { get; set; }

        /// <summary>
        /// 软件授权码
        /// </summary>
        public string RegisterCode { get; set; }
    }
}
