using TelriDor.MiniAppService.Dto.Input.Basic;
using System.Collections.Generic;

namespace TelriDor.MiniAppService.Dto.Input.Selector
{
    /// <summary>
    /// Product picker request. Every option travels as a string, including numeric codes such as
    /// querymode and sorttype. Paging defaults to pagesize "10" and pagenum "1", so a caller who
    /// omits paging gets the first ten rows. The ptypeids list is read together with querymode 3
    /// and stays null unless the caller supplies it.
    /// </summary>
    public class GetPTypeListReqModel : PublicParam
    {
        /// <summary>
        /// 查询模式------1:查询树状列表的全部信息                       2:只传入下级编号（获取该下级编号下所有商品信息）  3:仅响应指定商品信息
        /// </summary>
        public string querymode { get; set; }

        /// <summary>
        /// 是否包含已停用的编号------0:不包含                       1:包含
        /// </summary>
        public string includeinstop { get; set; }

        /// <summary>
        /// 父商品编号
        /// </summary>
        public string parid { get; set; }

        /// <summary>
        /// 指定查询的商品ID集合
        /// </summary>
        public List<string> ptypeids { get; set; }

        // <summary>
        /// 模糊查询类型
        /// </summary>
        public string searchtype { get; set; }

        /// <summary>
        /// 搜索内容(为空则关闭模糊搜索)
        /// </summary>
        public string searchvalue { get; set; }

        /// <summary>
        /// 条码搜索
        /// </summary>
        public string barcode { get; set; }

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
