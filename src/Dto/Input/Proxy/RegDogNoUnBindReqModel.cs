namespace TelriDor.MiniAppService.Dto.Input.Proxy
{
    /// <summary>
    /// 解绑加密狗入参实体
    /// </summary>
    public class RegDogNoUnBindReqModel
    {
        /// <summary>
        /// 工厂APPID---赣鄱云详细
        /// </summary>
        public string FactoryAppID { get; set; }

        /// <summary>
        /// 加密狗编号
        /// </summary>
        public string DogNo { get; set; }
        /// <summary>
        /// 服务端UUID
        /// </summary>
        public string ServerUUID { get; set; }
    }
}
