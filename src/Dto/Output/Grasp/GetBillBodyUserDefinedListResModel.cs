using System.Collections.Generic;

namespace TelriDor.MiniAppService.Dto.Output.Grasp
{
    /// <summary>
    /// 获取下拉列表数据
    /// </summary>
    public class GetBillBodyUserDefinedListResModel
    {
        /// <summary>
        /// 用户定义列表
        /// </summary>
        public List<GetBillBodyUserDefinedList_usedefined> usedefinedlist { get; set; }
    }
    /// <summary>
    /// 用户定义列表
    /// </summary>
    public class GetBillBodyUserDefinedList_usedefined
    {
        /// <summary>
        /// 用户定义Id
        /// </summary>
        public string userdefinedid { get; set; } 
            /// <summary>
        /// 用于判断 1为标识文，2为时间，3为自定义数字
        /// </summary>
        public string userdefinedtype { get; set; }
        /// <summary>
        /// 值
        /// </summary>
        public string userdefinedvalue { get; set; }
    }

}
