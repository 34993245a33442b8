/*
 * Returns login users as a flat list of GetLoginUserList_LoginUser rows, each a set of string
 * fields; the list is null until assigned.
 */
using System.Collections.Generic;

namespace TelriDor.MiniAppService.Dto.Output.Grasp
{
    public class GetLoginUserListResModel
    {
        public List<GetLoginUserList_LoginUser> basedatalist { get; set; }
        public GetLoginUserListResModel()
        {

        }
    }

    /// <summary>
    /// Has the same fields as Employee in GetEmployeeListResModel except parid, sonnum and isstop,
    /// so no parent link, child count or stop flag comes back for a login user.
    /// </summary>
    public class GetLoginUserList_LoginUser
    {
        /// <summary>
        /// erpeid
        /// </summary>        
        public string erpeid { get; set; }

        /// <summary>
        /// 类型ID
        /// </summary>        
        public string typeid { get; set; }

        /// <summary>
        /// 职员类型代码
        /// </summary>        
        public string etypecode { get; set; }

        /// <summary>
        /// 职员类型名称
        /// </summary>        
        public string etypename { get; set; }

        /// <summary>
        /// 名称拼音码
        /// </summary>        
        public string namepy { get; set; }

        /// <summary>
        /// 备注
        /// </summary>        
        public string comment { get; set; }

        public GetLoginUserList_LoginUser()
        {

        }
    }
}
