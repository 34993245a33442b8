namespace TelriDor.MiniAppService.Dto.Input.Basic
{
    using global::System.Linq.Expressions;

    /// <summary>
    /// One custom field value, by ID and type.
    /// </summary>
    public class Userdefineddata
    {
        /// <summary>
        /// 自定义项ID
        /// </summary>
        public string userdefinedid { get; set; }

        /// <summary>
        /// 自定义类别
        /// </summary>
        public string userdefinedtype { get; set; }

        /// <summary>
        /// 自定义内容
        /// </summary>
        public string userdefinedvalue { get; set; }
    }
}
