/*
 * JSON shapes for the link page: the entity receives lowercase keys from the page script for Save,
 * and ReturnModel carries the code and message Save returns.
 */
namespace TelriDor.MiniAppService.UIPage.WxAppManage
{
	public class WxAppLinkCfgEntity
	{
		[Newtonsoft.Json.JsonProperty("weburl")]
		public string WebUrl { get; set; }

		[Newtonsoft.Json.JsonProperty("company")]
		public string Company { get; set; }

		[Newtonsoft.Json.JsonProperty("person")]
		public string Person { get; set; }

		[Newtonsoft.Json.JsonProperty("mobile")]
		public string Mobile { get; set; }

		[Newtonsoft.Json.JsonProperty("proname")]
		public string ProName { get; set; }

		[Newtonsoft.Json.JsonProperty("cityname")]
		public string CityName { get; set; }

		[Newtonsoft.Json.JsonProperty("comment")]
		public string Comment { get; set; }
	}

	/// <summary>
	/// Save sets ResCode to 1 on success and 0 otherwise.
	/// </summary>
	public class ReturnModel
	{
		public int ResCode { get; set; }
		public string ResMessage { get; set; }
	}
}
