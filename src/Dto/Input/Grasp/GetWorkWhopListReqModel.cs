using TelriDor.MiniAppService.Dto.Input.Basic;

namespace TelriDor.MiniAppService.Dto.Input.Grasp
{
    /// <summary>
    /// 获取车间编码列表数据-入参实体
    /// </summary>
    public class GetWorkWhopListReqModel : PublicParam
    {
    }
}
