namespace TelriDor.MiniAppService.Invoker.System.Domain
{
    /// <summary>
    /// Binds one employee code and name within a company (EID) to the MAC address of the device
    /// running the app. All string fields start as null, so an unset value serialises as null
    /// rather than empty text.
    /// </summary>
    public class TB_AppMacAddress_Entity
    {
        /// <summary>
        /// 绑定工号
        /// </summary>
        public string UserCode { get; set; } = null;

        /// <summary>
        /// 绑定人名字
        /// </summary>
        public string FullName { get; set; } = null;

        /// <summary>
        /// 公司
        /// </summary>
        public long EID { get; set; } = default;

        /// <summary>
        /// APP机器Mac地址
        /// </summary>
        public string AppMacAddress { get; set; } = null;

    }

    /// <summary>
    /// Login time window for one employee in a company: StartTime and EndTime are kept as strings
    /// and are not parsed here, and each weekday is a separate int flag.
    /// </summary>
    public class TB_LoginUserTimeSet_Entity
    {
        /// <summary>
        /// 公司
        /// </summary>
        public long EID { get; set; } = default;
        /// <summary>
        /// 工号
        /// </summary>
        public string ETypeId { get; set; } = null;
        /// <summary>
        /// Nullable so a record that has not been stored yet can carry no id; the default leaves it
        /// null.
        /// </summary>
        public long? _ID { get; set; } = default;
        /// <summary>
        /// 开始时间
        /// </summary>
        public string StartTime { get; set; } = null;
        /// <summary>
        /// 结束时间
        /// </summary>
        public string EndTime { get; set; } = null;
        /// <summary>
        /// 周一
        /// </summary>
        public int Mon { get; set; } = default;
        /// <summary>
        /// 周二
        /// </summary>
        public int Tue { get; set; } = default;
        /// <summary>
        /// 周三
        /// </summary>
        public int Wed { get; set; } = default;
        /// <summary>
        /// 周四
        /// </summary>
        public int Thu { get; set; } = default;
        /// <summary>
        /// 周五
        /// </summary>
        public int Fri { get; set; } = default;
        /// <summary>
        /// 周六
        /// </summary>
        public int Sat { get; set; } = default;
        /// <summary>
        /// 周日
        /// </summary>
        public int Sun { get; set; } = default;
        /// <summary>
        /// 人员编号
        /// </summary>
        public string Etype { get; set; } = null;
        /// <summary>
        /// 工号
        /// </summary>
        public string UserCode { get; set; } = null;
        /// <summary>
        /// 姓名
        /// </summary>
        public string FullName { get; set; } = null;

    }
}
