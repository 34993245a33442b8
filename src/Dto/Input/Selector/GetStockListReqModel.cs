using System.Collections.Generic;
using TelriDor.MiniAppService.Dto.Input.Basic;

namespace TelriDor.MiniAppService.Dto.Input.Selector
{
    /// <summary>
    /// 获取仓库列表接口-入参实体
    /// </summary>
    public class GetStockListReqModel : PublicParam
    {
        /// <summary>
        /// 查询模式------1:查询树状列表的全部信息                       2:只传入下级编号（获取该下级编号下所有仓库信息）  3:仅响应指定仓库信息
        /// </summary>
        public string querymode { get; set; }

        /// <summary>
        /// 是否包含已停用的编号------0:不包含                       1:包含
        /// </summary>
        public string includeinstop { get; set; }

        /// <summary>
        /// 父仓库编号
        /// </summary>
        public string parid { get; set; }

        /// <summary>
        /// 指定查询的仓库ID集合
        /// </summary>
        public List<string> ktypeids { get; set; }

        // <summary>
        /// 模糊查询类型
        /// </summary>
        public string searchtype { get; set; }

        /// <summary>
        /// 搜索内容(为空则关闭模糊搜索)
        /// </summary>
        public string searchvalue { get; set; }

        /// <summary>
        /// 排序--传入分组下的排序字段名称(Default为自定义排序)
        /// </summary>
        public string sortparam { get; set; }

        /// <summary>
        /// 排序--传入排序方式(0:升序         1:逆序)
        /// </summary>
        public string sorttype { get; set; }

        /// <summary>
        /// 当前页显示的数据条数
        /// </summary>
        public string pagesize { get; set; } = "10";

        /// <summary>
        /// 查看指定页码的数据
        /// </summary>
        public string pagenum { get; set; } = "1";
    }
}
