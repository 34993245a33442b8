/*
 * One code for each ApiRegister entry; Null, being zero, is also what an unset ServiceCode holds.
 */
namespace TelriDor.MiniAppService
{
    /// <summary>
    /// 服务编码，Null 表示未注册
    /// </summary>
    public enum ServiceCode
    {
        Null,
        SystemApi,
        WebSystemApi,
        SelectorApi,
        WebSelectorApi,
        BillApi,
        WebBillApi,
        ReportApi,
        WeChatApi,
        BaseInfoApi,
        WebBaseInfoApi,
        GraspApi,
        WebGraspApi
    }
}
