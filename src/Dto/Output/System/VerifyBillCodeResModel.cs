/*
 * Result of a bill-code check, where the constructor creates resultdata up front so a new instance
 * carries an empty result object rather than null.
 */
namespace TelriDor.MiniAppService.Dto.Output.System
{
    public class VerifyBillCodeResModel
    {
        public VerifyBillCodeResModel_resultdata resultdata { get; set; }

		public VerifyBillCodeResModel()
		{
			resultdata = new VerifyBillCodeResModel_resultdata();
		}
	}

    public class VerifyBillCodeResModel_resultdata
    {
        /// <summary>
        /// 返回结果 1为有异常，2为正常
        /// </summary>
        public string resultcode { get; set; }
        /// <summary>
        /// 返回结果文描述
        /// </summary>
        public string resultmsg { get; set; }
    }

}
