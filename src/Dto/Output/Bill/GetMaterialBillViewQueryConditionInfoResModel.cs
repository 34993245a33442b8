/*
 * Describes one query-condition entry as four strings: infotypeid, infoerppid, infocode and
 * infoname.
 */
namespace TelriDor.MiniAppService.Dto.Output.Bill
{
    public class GetMaterialBillViewQueryConditionInfoResModel
    {
        /// <summary>
        /// infotypeid
        /// </summary>        
        public string infotypeid { get; set; }

        /// <summary>
        /// 条件信息erppid,可为业务员，客户erppid
        /// </summary>        
        public string infoerppid { get; set; }

        /// <summary>
        /// 代码
        /// </summary>        
        public string infocode { get; set; }

        /// <summary>
        /// 条件信息代码名称
        /// </summary>        
        public string infoname { get; set; }

        /// <summary>
        /// Empty constructor, so every property stays null until the caller sets it.
        /// </summary>
        public GetMaterialBillViewQueryConditionInfoResModel()
        {

        }
    }
}
