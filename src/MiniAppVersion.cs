using Carpa.TTGraspS.Extensioins;

namespace TelriDor.MiniAppService
{
    /// <summary>
    /// Version constants are compile-time values, so referencing assemblies must be rebuilt to see
    /// changes.
    /// </summary>
    public class MiniAppVersion
    {
        /// <summary>
        /// 系统名称
        /// </summary>
        public const string systemName = "指尖工厂";
        /// <summary>
        /// 大版本
        /// </summary>
        public const string serBigVer = "V2.1";
        /// <summary>
        /// 小版本
        /// </summary>
        public const string serVer = "V2.1.1.0";
        /// <summary>
        /// 小版本发布日期
        /// </summary>
        public const string SerVerDate = "2025-06-19";

        //TTERP版本
        public const string EditionName = "TTERPS3_7_1";
    }
}
