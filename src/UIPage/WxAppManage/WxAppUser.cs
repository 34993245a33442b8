/*
 * Drives the WeChat user page: Initialize hands the current page parameters to
 * PhoneDataCleanProvider for the user grid, and DeleteWeChatUser removes users by mobile number.
 * Deletion is two-step. The users are first reported to the remote backstage under this company's
 * code number and account GUID. Matching rows are soft-deleted locally only when the service does
 * not answer "0". GetAccountInfo maps the session's database name to that account GUID.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using TelriDor.DbConnection;
using TelriDor.Web.Core;
using Newtonsoft.Json;
using System.Data;
using System;
using Carpa.Web.Script;
using DbContext = TelriDor.DbConnection;
using TelriDor.Web.FrameWorks;
using TelriDor.Web.Core.DataProviderQuery;
using TelriDor.Web.Core.Pages;
using Carpa.Web;
using Carpa.Web.Ajax;
using System.Data.Common;
using System.Configuration;

namespace TelriDor.MiniAppService.UIPage.WxAppManage
{
	public class WxAppUser : ParamsPagerController<WxAppUserPageParam>
	{
		public override void Initialize()
		{
			base.Initialize();

			// The grid reads its rows from this provider under the "wechatuserlist" key.
			Context["wechatuserlist"] = new PhoneDataCleanProvider(pageParams);
		}

		/// <summary>
		/// 删除用户
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		[WebMethod]
		public string DeleteWeChatUser(List<DeleteWeChatUserModel> data)
		{
			// ReturnModel here is the nested class with string codes, where "0" is failure and "1"
			// success. Any exception, including a null Mobile reaching Trim, is caught and
			// returned with "0" and its message.
			UIPage.Other.UtilityClass tool = new UIPage.Other.UtilityClass();
			ReturnModel model = new ReturnModel();
			model.ResCode = "0";
			try
			{
				if (data == null || data.Count == 0)
				{
					model.ResMessage = "删除用户失败!";
					return JsonConvert.SerializeObject(model);
				}
				string mobile = "";
				List<ZTUserModel> ztData = new List<ZTUserModel>();
				string codeNumber = tool.GetCodeNumber(TelriDor.Web.SessionManager.CompanyID);
				string ztCode = GetAccountInfo();
				ZTUserModel ztModel = new ZTUserModel();

				// Each entry produces one ZTUserModel carrying the trimmed mobile, while UserID,
				// PassWord and Person stay null. The mobiles are also joined with commas for the
				// local update.
				foreach (DeleteWeChatUserModel dr in data)
				{
					mobile = mobile + dr.Mobile + ",";

					ztModel = new ZTUserModel();
					ztModel.CodeNumber = codeNumber;
					ztModel.ZTCode = ztCode;
					ztModel.Mobile = dr.Mobile.Trim();
					ztModel.Comment = "";
					ztData.Add(ztModel);
				}
				mobile = mobile.Trim().TrimEnd(',');

				WxAppLinkCfg.PostData postData = new WxAppLinkCfg.PostData()
				{
					ProductID = "WLTS3",
					Version = "1.0",
					Sign = "",
					Method = "ServerApiInterface",
					Date = DateTime.Now.ToString("yyyyMMddHHmmss")
				};

				Dictionary<string, object> reqData = new Dictionary<string, object>();
				reqData.Add("DataMode", "Delete");
				reqData.Add("UserData", ztData);
				postData.ReqData = reqData;
				string param = JsonConvert.SerializeObject(postData);
				ReturnModel resultModel = JsonConvert.DeserializeObject<ReturnModel>(HttpPost((ConfigurationManager.AppSettings["WxAppBackstageUrl"] ?? "https://wxapp.example/api/Backstage/") + "SubmitServerZTUser", param));
				// A "0" reply stops here, so local rows stay untouched when the service refuses
				// the deletion.
				if (resultModel.ResCode == "0")
				{
					model.ResMessage = resultModel.ResMessage;
					return JsonConvert.SerializeObject(model);
				}

				SqlDbParameters strParams = new SqlDbParameters();
				// Each mobile gets its own parameter, so two numbers give "IN (@Mobile0,@Mobile1)"
				// and the values stay out of the SQL text.
				string[] mobiles = mobile.Split(',');
				List<string> paramNames = new List<string>();
				for (int index = 0; index < mobiles.Length; index++)
				{
					paramNames.Add("@Mobile" + index);
					strParams.Add("@Mobile" + index, mobiles[index]);
				}
				string strsql = string.Format(@"
                    UPDATE dbo.Wlt_Sys_WeChatUser SET Deleted=1 WHERE Mobile IN (" + string.Join(",", paramNames) + @") 
                ");
				using (IDbContext context = IocInstance.Resolve<DbContext.IDbContextFactory>(string.Empty).Create())
				{
					// Deleted=1 hides the rows from PhoneDataCleanProvider, which lists only
					// Deleted=0. The affected row count is not checked, so success is reported
					// even if nothing matched.
					context.Execute(strsql, strParams); //执行更新
					model.ResCode = "1";
					model.ResMessage = "删除成功!";
					return JsonConvert.SerializeObject(model);
				}
			}
			catch (Exception ex)
			{
				model.ResMessage = ex.Message;
				return JsonConvert.SerializeObject(model);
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
			// Works like WxAppLinkCfg.HttpPost: UTF-8 body, text/json content type, and the whole
			// response read as UTF-8.
			string result = string.Empty;
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
			request.Method = "POST";
			request.ContentType = "application/x-www-form-urlencoded";
			request.ContentType = "text/json;charset=UTF-8";
			//参数  
			byte[] bt = Encoding.UTF8.GetBytes(content);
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

		private string GetAccountInfo()
		{
			// Returns the AGUID of the FMD_AccountList row whose DBName is the session database.
			// It returns "" when the session has no database or no row matches, and with several
			// matches the first row wins.
			string strAGUID = "";
			string strDBName = TelriDor.Web.SessionManager.DataBase;
			if (strDBName.IsNullOrWhiteSpace())
			{
				return strAGUID;
			}

			using (IDbContext IDBContext = IocInstance.Resolve<DbContext.IDbContextFactory>(string.Empty).CreateFxMaster())
			{
				SqlDbParameters strParams = new SqlDbParameters();
				strParams.Add("@DBName", strDBName);

				DataTable dt = IDBContext.QueryDataTable(string.Format(" SELECT AGUID, DBName, Used FROM dbo.FMD_AccountList WHERE DBName=@DBName "), strParams);
				if (dt.Rows.Count > 0)
				{
					strAGUID = dt.Rows[0]["AGUID"].ToString();
				}

				return strAGUID;
			}
		}

		public class DeleteWeChatUserModel
		{
			public string Mobile { get; set; }
		}

		public class ZTUserModel
		{
			public string CodeNumber { get; set; }
			public string ZTCode { get; set; }
			public string UserID { get; set; }
			public string PassWord { get; set; }
			public string Mobile { get; set; }
			public string Person { get; set; }
			public string Comment { get; set; }
		}

		/// <summary>
		/// Unlike the namespace-level ReturnModel, ResCode is a string here and ResValue is added.
		/// Inside WxAppUser, this nested class is the one used.
		/// </summary>
		public class ReturnModel
		{
			public string ResCode { get; set; }
			public string ResMessage { get; set; }
			public object ResValue { get; set; }
		}
	}

	[Serializable]
	public class WxAppUserPageParam : PageBaseParams
	{
		public string Mobile { get; set; } = "";
		public string Person { get; set; } = "";
	}
}
