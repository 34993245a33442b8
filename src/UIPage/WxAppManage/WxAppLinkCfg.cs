/*
 * Backs the page where a company edits its link settings: server address, company, contact person
 * and mobile, province, city and comment. Initialize reads the saved row from Wlt_Sys_WeChatConfig
 * by the company's code number and fills page Context, with province and city choices taken from
 * an embedded XML resource. Save validates and normalizes the input. When the stored company GUID
 * differs from the current dog number, it first moves records to the new code number. It then
 * inserts or updates the config row and reports it to the remote backstage service. Every remote
 * call goes through HttpPost to the base URL in the WxAppBackstageUrl app setting.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System;
using Carpa.Web.Script;
using Carpa.Web;
using Carpa.Web.Ajax;
using System.Data.Common;
using System.Configuration;
using TelriDor.DbConnection;
using DbContext = TelriDor.DbConnection;
using System.Data;
using System.Net;
using System.Text;
using System.IO;
using System.Reflection;
using System.Xml;
using TelriDor.Web.FrameWorks;

namespace TelriDor.MiniAppService.UIPage.WxAppManage
{
	public class WxAppLinkCfg : Carpa.Web.Script.Page
	{
		/// <summary>
		/// Context values are plain strings, and lists are comma-joined "key=label" pairs: two
		/// provinces give "A=A,B=B" once the trailing comma is trimmed. Without a saved row, the
		/// text fields stay empty and province and city keep their built-in defaults.
		/// </summary>
		public override void Initialize()
		{
			base.Initialize();
			List<Province> mProvincelist = Provincelist();
			string strProvincelist = "";
			foreach (Province pro in mProvincelist)
			{
				strProvincelist += pro.PID + "=" + pro.ProvinceName + ",";
			}

			Context["provincelist"] = strProvincelist.Trim(',');

			string weburl = "";
			string company = "";
			string person = "";
			string mobile = "";
			string proname = "北京";
			string cityname = "北京";
			string comment = "";

			DataTable dt = GetWeChatConfig(TelriDor.Web.SessionManager.CompanyID);
			// GetWeChatConfig returns at most one row (TOP 1), so this loop copies either nothing
			// or that single row.
			foreach (DataRow dr in dt.Rows)
			{
				weburl = dr["WebUrl"].ToString();
				company = dr["Company"].ToString();
				person = dr["Person"].ToString();
				mobile = dr["Mobile"].ToString();
				proname = dr["ProName"].ToString();
				cityname = dr["CityName"].ToString();
				comment = dr["Comment"].ToString();
			}

			Context["weburl"] = weburl;
			Context["company"] = company;
			Context["person"] = person;
			Context["mobile"] = mobile;
			Context["proname"] = proname;

			// The city list is built for the saved or default province, so the city picker matches
			// the province shown. CID holds the city name, so each pair repeats the name on both
			// sides.
			List<City> mCitylist = Citylist(proname);
			string strCitylist = "";
			foreach (City city in mCitylist)
			{
				strCitylist += city.CID + "=" + city.CID + ",";
			}

			Context["citylist"] = strCitylist.Trim(',');
			Context["cityname"] = cityname;
			Context["comment"] = comment;
		}

		public List<Province> Provincelist()
		{
			// Every child element under the /ProvinceCity root is one province, and its element
			// name serves as both PID and display name. The XML is reloaded from the assembly's
			// manifest resource on each call.
			List<Province> Provincelist = new List<Province>();

			XmlDocument dom = new XmlDocument();
			//从本地文件加载
			Assembly assembly = Assembly.GetExecutingAssembly();
			// The resource name is the assembly name followed by the embedded file's folder path,
			// so moving or renaming that file changes this string.
			string resourceName = assembly.GetName().Name + ".UIPage.Other.省市区.xml";
			Stream stream = assembly.GetManifestResourceStream(resourceName);
			dom.Load(stream);
			XmlNode rootNode = dom.SelectSingleNode("/ProvinceCity");
			foreach (XmlNode childNode in rootNode.ChildNodes)
			{
				Provincelist.Add(new Province() { PID = childNode.Name, ProvinceName = childNode.Name });
			}

			return Provincelist;
		}

		/// <summary>
		/// 获取城市列表
		/// </summary>
		/// <param name="pid"></param>
		/// <returns></returns>
		public string GetCityList(string pid)
		{
			// Serializes Citylist's result to a JSON array for script callers.
			return JsonConvert.SerializeObject(Citylist(pid));
		}

		/// <summary>
		/// 获取城市列表
		/// </summary>
		/// <param name="pid"></param>
		/// <returns></returns>
		[WebMethod]
		public List<City> Citylist(string pid)
		{
			// pid is spliced into the XPath as an element name, so it must be the province's exact
			// element name. A name that matches nothing yields an empty list.
			XmlDocument dom = new XmlDocument();
			List<City> Citylist = new List<City>();

			//从本地文件加载
			Assembly assembly = Assembly.GetExecutingAssembly();
			string resourceName = assembly.GetName().Name + ".UIPage.Other.省市区.xml";
			Stream stream = assembly.GetManifestResourceStream(resourceName);
			dom.Load(stream);
			string nodesStr = string.Format("/ProvinceCity/{0}/City", pid);

			XmlNodeList nodes = dom.SelectNodes(nodesStr);
			foreach (XmlNode node in nodes)
			{
				// The Name attribute fills both CID and CityName, and ZipCode is left unset.
				Citylist.Add(new City()
				{
					CID = node.Attributes["Name"].Value,
					PID = pid,
					CityName = node.Attributes["Name"].Value,
				});
			}

			return Citylist;
		}

		/// <summary>
		/// 保存微信反连接参数
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		[WebMethod]
		public string Save(WxAppLinkCfgEntity data)
		{
			// Returns a serialized ReturnModel. ResCode stays 0 on every failure path and becomes
			// 1 only after the config row is written. Company, ProName, CityName, Person, Mobile
			// and Comment are trimmed below, so they must be non-null.
			UIPage.Other.UtilityClass tool = new UIPage.Other.UtilityClass();
			ReturnModel model = new ReturnModel();
			model.ResCode = 0;
			if (string.IsNullOrEmpty(data.WebUrl))
			{
				model.ResMessage = "请输入合法的服务器地址!";
				return JsonConvert.SerializeObject(model);
			}
			if (string.IsNullOrEmpty(data.Company))
			{
				model.ResMessage = "请输入合法的公司名称!";
				return JsonConvert.SerializeObject(model);
			}

			if (!data.WebUrl.Contains("http"))
			{
				data.WebUrl = "http://" + data.WebUrl.Trim().TrimEnd('/');
			}
			else
			{
				data.WebUrl = data.WebUrl.Trim().TrimEnd('/');
			}
			// The code number, derived by UtilityClass from the company ID, keys the config row
			// and every remote report.
			string codeNumber = tool.GetCodeNumber(TelriDor.Web.SessionManager.CompanyID);

			//顶级客户更换服务器处理
			string dogNo = tool.GetDogNo(TelriDor.Web.SessionManager.CompanyID);
			using (IDbContext context = IocInstance.Resolve<DbContext.IDbContextFactory>(string.Empty).CreateFxMaster())
			{
				#region 顶级客户更换服务器处理

				string strsql = "";
				// Migration runs only when a dog number exists. It is compared with the
				// CompanyGUID stored for MainCompany, and a mismatch starts the move.
				if (!string.IsNullOrEmpty(dogNo))
				{
					strsql = string.Format(@"
                        SELECT ISNULL(ConfigValue,'') ConfigValue FROM Wlt_Sys_SysConfig WHERE CoID='MainCompany' AND ConfigKey='CompanyGUID'
                    ");
					string oldDogNo = context.ExecuteSingle<string>("", strsql, null);

					if (oldDogNo != dogNo)
					{
						//服务器变更处理
						string oldCodeNumber = TelriDor.MiniAppService.Common.DES.MD5Encrypt(oldDogNo);
						SubmitServerMigrationModel paramModel = new SubmitServerMigrationModel();
						paramModel.CodeNumberOld = oldCodeNumber;
						paramModel.CodeNumberNew = codeNumber;
						PostData postData = new PostData()
						{
							ProductID = "WLTS3",
							Version = "1.0",
							Sign = "",
							Method = "ServerApiInterface",
							Date = DateTime.Now.ToString("yyyyMMddHHmmss"),
							ReqData = paramModel
						};
						string param = JsonConvert.SerializeObject(postData);
						string result = HttpPost((ConfigurationManager.AppSettings["WxAppBackstageUrl"] ?? "https://wxapp.example/api/Backstage/") + "SubmitServerMigration", param);
						ReturnModel resultModel = JsonConvert.DeserializeObject<ReturnModel>(result);
						// Local rows change only when the service answers ResCode 1. In one batch,
						// the stored GUID becomes the new dog number and config rows move from the
						// old code number to the new one.
						if (resultModel.ResCode == 1)
						{
							SqlDbParameters migrateParams = new SqlDbParameters();
							migrateParams.Add("@DogNo", dogNo);
							migrateParams.Add("@OldDogNo", oldDogNo);
							migrateParams.Add("@CodeNumber", codeNumber);
							migrateParams.Add("@OldCodeNumber", oldCodeNumber);
							strsql = string.Format(@"
                                UPDATE Wlt_Sys_SysConfig SET ConfigValue=@DogNo WHERE ConfigValue=@OldDogNo AND CoID='MainCompany' AND ConfigKey='CompanyGUID';
                                UPDATE Wlt_Sys_WeChatConfig SET CodeNumber=@CodeNumber WHERE CodeNumber=@OldCodeNumber;
                            ");
							context.Execute(strsql, migrateParams); //执行更新
						}
					}
				}
				#endregion
				// Running after the migration matters: a row just moved to the new code number is
				// found by the lookup below and updated, not inserted a second time.
				SqlDbParameters strParams = new SqlDbParameters();
				strParams.Add("@CodeNumber", codeNumber);
				strParams.Add("@Company", data.Company.Trim());
				strParams.Add("@ProName", data.ProName.Trim());
				strParams.Add("@CityName", data.CityName.Trim());
				strParams.Add("@Person", data.Person.Trim());
				strParams.Add("@Mobile", data.Mobile.Trim());
				strParams.Add("@WebUrl", data.WebUrl.Trim());
				strParams.Add("@Comment", data.Comment.Trim());

				strsql = string.Format(@"
                    SELECT SysID FROM Wlt_Sys_WeChatConfig WHERE CodeNumber=@CodeNumber
                ");
				// The "0" passed here is what the branch below tests for. When it comes back, the
				// config is treated as missing and a row is inserted; any other SysID leads to an
				// UPDATE.
				string SysID = context.ExecuteSingle<string>("0", strsql, strParams);
				if (SysID == "0")
				{
					// New rows get empty Industry, Virtual and WebPort, which this page never
					// edits.
					strsql = string.Format(@"
                        INSERT INTO dbo.Wlt_Sys_WeChatConfig ( CodeNumber, Company, Industry, ProName, CityName, Person, Mobile, Virtual,
						                                WebUrl, WebPort, Comment )
                        VALUES	(   @CodeNumber, -- CodeNumber - varchar(900)
			                        @Company, -- Company - varchar(500)
			                        '', -- Industry - varchar(50)
			                        @ProName, -- ProName - varchar(50)
			                        @CityName, -- CityName - varchar(50)
			                        @Person, -- Person - varchar(50)
			                        @Mobile, -- Mobile - varchar(50)
			                        '', -- Virtual - varchar(200)
			                        @WebUrl, -- WebUrl - varchar(200)
			                        '', -- WebPort - varchar(100)
			                        @Comment  -- Comment - varchar(1000)
			                        )
                    ");
				}
				else
				{
					strsql = string.Format(@"
                        UPDATE dbo.Wlt_Sys_WeChatConfig SET Company=@Company,ProName=@ProName,CityName=@CityName,Person=@Person,
                            Mobile=@Mobile,WebUrl=@WebUrl,Comment=@Comment
                        WHERE CodeNumber=@CodeNumber
                    ");
				}
				// Only a write that touched a row triggers the remote report and the success
				// reply. SubmitServerInfo catches its own exceptions, so a remote failure does not
				// change the result returned here.
				if (context.Execute(strsql, strParams) > 0)
				{
					//顶级用户提交服务器
					SubmitServerInfo(data);
					model.ResCode = 1;
					model.ResMessage = "保存成功!";
					return JsonConvert.SerializeObject(model);
				}
				else
				{
					model.ResMessage = "保存失败!";
					return JsonConvert.SerializeObject(model);
				}
			}
		}

		public DataTable GetWeChatConfig(long companyID)
		{
			// Looks up the config by the given company's code number. It returns an empty table
			// when none exists, and Initialize then keeps its defaults.
			using (IDbContext context = IocInstance.Resolve<DbContext.IDbContextFactory>(string.Empty).CreateFxMaster())
			{
				UIPage.Other.UtilityClass tool = new UIPage.Other.UtilityClass();
				string codeNumber = tool.GetCodeNumber(companyID);
				SqlDbParameters strParams = new SqlDbParameters();
				strParams.Add("@CodeNumber", codeNumber);
				string strsql = string.Format(@"
                    SELECT TOP 1 WC.Company, WC.ProName, WC.CityName, WC.Person, WC.Mobile, WC.WebUrl, WC.Comment 
                    FROM dbo.Wlt_Sys_WeChatConfig WC
                    WHERE WC.CodeNumber=@CodeNumber
                ");
				return context.QueryDataTable(strsql, strParams);
			}
		}

		/// <summary>
		/// 提交系统服务器信息
		/// </summary>
		public void SubmitServerInfo(WxAppLinkCfgEntity data)
		{
			// Reports the saved settings to the SubmitServerInfo endpoint. Fields this page does
			// not manage are sent blank, or "0" for UseUserWeChatApp. Area joins province and city
			// with a hyphen, so "A" and "B" give "A-B". Any exception is swallowed.
			try
			{
				UIPage.Other.UtilityClass tool = new UIPage.Other.UtilityClass();
				string codeNumber = tool.GetCodeNumber(TelriDor.Web.SessionManager.CompanyID);
				SubmitServerInfoModel model = new SubmitServerInfoModel();
				model.CodeNumber = codeNumber;
				model.UseUserWeChatApp = "0";
				model.WeChatAppID = "";
				model.WeChatAppSecret = "";
				model.ServerUrl = data.WebUrl.Trim();
				model.WebPort = "";
				model.Virtual = "";
				model.Compary = data.Company;
				model.Industry = "";
				model.Area = data.ProName + "-" + data.CityName;
				model.Person = data.Person;
				model.Mobile = data.Mobile;
				model.Version = tool.GetWLTVersion();
				model.Comment = data.Comment;//备注

				PostData postData = new PostData()
				{
					ProductID = "WLTS3",
					Version = "1.0",
					Sign = "",
					Method = "ServerApiInterface",
					Date = DateTime.Now.ToString("yyyyMMddHHmmss"),
					ReqData = model
				};
				string param = JsonConvert.SerializeObject(postData);
				string result = HttpPost((ConfigurationManager.AppSettings["WxAppBackstageUrl"] ?? "https://wxapp.example/api/Backstage/") + "SubmitServerInfo", param);
				ReturnModel resultModel = JsonConvert.DeserializeObject<ReturnModel>(result);
				// The account list is sent only after the info post returns; an exception in the
				// info post skips it.
				SubmitServerZT(TelriDor.Web.SessionManager.CompanyID);
			}
			catch (Exception)
			{
			}
		}

		public void SubmitServerZT(long companyID)
		{
			// Sends every FMD_AccountList row with ISDeleted=0 as one entry, tagged with this
			// company's code number and version. Each call sends the whole list under DataMode
			// FullRenewal. Database and remote errors are swallowed.
			try
			{
				UIPage.Other.UtilityClass tool = new UIPage.Other.UtilityClass();
				string codeNumber = tool.GetCodeNumber(companyID);
				string editionName = tool.GetWLTVersion();
				List<SubmitServerZTModel> ztData = new List<SubmitServerZTModel>();
				PostData postData = new PostData();
				postData.ProductID = "WLTS3";
				postData.Version = "1.0";
				postData.Sign = "";
				postData.Method = "ServerApiInterface";
				// Date is the local time as 14 digits, from year to second.
				postData.Date = DateTime.Now.ToString("yyyyMMddHHmmss");
				Dictionary<string, object> reqData = new Dictionary<string, object>();

				using (IDbContext context = IocInstance.Resolve<DbContext.IDbContextFactory>(string.Empty).CreateFxMaster())
				{
					string strsql = string.Format(@"
                        SELECT  AGUID ZTCode, DBName ZTDBName, AName ZTName FROM dbo.FMD_AccountList WHERE ISDeleted=0
                    ");
					DataTable dt = context.QueryDataTable(strsql);
					foreach (DataRow dr in dt.Rows)
					{
						SubmitServerZTModel model = new SubmitServerZTModel();
						model.CodeNumber = codeNumber;
						model.ZTCode = dr["ZTCode"].ToString();
						model.ZTName = dr["ZTName"].ToString();
						model.ZTDBName = dr["ZTDBName"].ToString();
						model.EditionName = editionName;
						model.Comment = "";
						ztData.Add(model);
					}
				}
				reqData.Add("DataMode", "FullRenewal");
				reqData.Add("ZTData", ztData);
				postData.ReqData = reqData;
				string param = JsonConvert.SerializeObject(postData);
				string result = HttpPost((ConfigurationManager.AppSettings["WxAppBackstageUrl"] ?? "https://wxapp.example/api/Backstage/") + "SubmitServerZT", param);
			}
			catch (Exception)
			{
			}
		}

		#region HttpPost请求
		/// <summary>  
		/// 发送请求并返回结果  
		/// </summary>  
		/// <param name="url">请求的URL（GET方式的话需要把请求参数写到URL中）</param>  
		/// <param name="content">请求的参数（POST方式的话需要在此参数中传递）</param>  
		/// <returns>请求返回结果</returns>  
		public string HttpPost(string url, string content)
		{
			// Posts content as a UTF-8 body and returns the whole response body, read as UTF-8. A
			// non-success HTTP status makes GetResponse throw a WebException, which the callers
			// either catch or let propagate.
			string result = string.Empty;
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
			request.Method = "POST";
			request.ContentType = "application/x-www-form-urlencoded";
			// The later assignment wins, so requests go out as text/json with UTF-8.
			request.ContentType = "text/json;charset=UTF-8";
			//参数  
			byte[] bt = Encoding.UTF8.GetBytes(content);
			// ContentLength is the byte count, not the character count: a two-character Chinese
			// name encodes to six bytes.
			request.ContentLength = bt.Length;
			using (Stream reqStream = request.GetRequestStream())
			{
				reqStream.Write(bt, 0, bt.Length);
				reqStream.Close();
			}
			//  接收内容  
			HttpWebResponse response = (HttpWebResponse)request.GetResponse();
			using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
			{
				result = reader.ReadToEnd();
			}
			response.Close();

			return result;
		}
		#endregion

		/// <summary>
		/// Both PID and ProvinceName hold the province's XML element name.
		/// </summary>
		public class Province
		{
			public string PID { get; set; }
			public string ProvinceName { get; set; }
		}

		/// <summary>
		/// CID and CityName hold the Name attribute, and PID is the province the city was looked up
		/// under.
		/// </summary>
		public class City
		{
			public string CID { get; set; }
			public string PID { get; set; }
			public string CityName { get; set; }
			public string ZipCode { get; set; }
		}

		/// <summary>
		/// Migration request body: the code numbers before and after the dog number change.
		/// </summary>
		public class SubmitServerMigrationModel
		{
			public string CodeNumberOld { get; set; }
			public string CodeNumberNew { get; set; }
		}

		/// <summary>
		/// Request body for SubmitServerInfo. The property names, Compary included, become the JSON
		/// keys sent to the service.
		/// </summary>
		public class SubmitServerInfoModel
		{
			public string CodeNumber { get; set; }
			public string UseUserWeChatApp { get; set; }
			public string WeChatAppID { get; set; }
			public string WeChatAppSecret { get; set; }
			public string ServerUrl { get; set; }
			public string WebPort { get; set; }
			public string Virtual { get; set; }
			public string Compary { get; set; }
			public string Industry { get; set; }
			public string Area { get; set; }
			public string Person { get; set; }
			public string Mobile { get; set; }
			public string Version { get; set; }
			public string Comment { get; set; }
		}
		/// <summary>
		/// One FMD_AccountList row as sent to SubmitServerZT: ZTCode is AGUID, ZTDBName is DBName
		/// and ZTName is AName.
		/// </summary>
		public class SubmitServerZTModel
		{
			public string CodeNumber { get; set; }
			public string ZTCode { get; set; }
			public string ZTName { get; set; }
			public string ZTDBName { get; set; }
			public string EditionName { get; set; }
			public string Comment { get; set; }
		}
		/// <summary>
		/// Envelope for each backstage call: product, version and method (the same values at every
		/// call here), a blank Sign, a timestamp, and the call-specific ReqData serialized in
		/// place.
		/// </summary>
		public class PostData
		{
			public string ProductID { get; set; } = "WLTS3";
			public string Version { get; set; }
			public string Sign { get; set; }
			public string Method { get; set; }
			public string Date { get; set; }
			public object ReqData { get; set; }
		}
	}
}
