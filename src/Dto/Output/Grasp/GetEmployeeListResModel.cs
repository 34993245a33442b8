using System.Collections.Generic;

namespace TelriDor.MiniAppService.Dto.Output.Grasp
{
    /// <summary>
    /// Wrapper for a list of staff records.
    /// </summary>
    public class GetEmployeeListResModel
    {
        /// <summary>
        /// Null until it is assigned. The constructor does not create the list.
        /// </summary>
        public List<Employee> basedatalist { get; set; }
        public GetEmployeeListResModel()
        {

        }
    }
    /// <summary>
    /// One staff node in a tree built from parid and sonnum. isstop is a string flag rather than a
    /// bool.
    /// </summary>
    public class Employee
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
        /// 父ID
        /// </summary>        
        public string parid { get; set; }

        /// <summary>
        /// 子数量
        /// </summary>        
        public string sonnum { get; set; }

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
        /// 是否停用
        /// </summary>        
        public string isstop { get; set; }

        /// <summary>
        /// 备注
        /// </summary>        
        public string comment { get; set; }

        /// <summary>
        /// The constructor sets nothing, so every property starts as null.
        /// </summary>
        public Employee()
        {

        }
    }
}
