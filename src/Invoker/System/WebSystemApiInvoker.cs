/*
 * Routes web-system API calls to handler methods by name, and provides helpers to read
 * numeric-precision config, push user records to a sync server and vet a server URL. Invoke
 * lowercases the requested method name and returns the matched handler's ExecuteResult, or an
 * ERROR result when nothing matches. GetSysPoint and SubmitAllUserData each open their own
 * database context through the resolver held in Manger and dispose it before returning. CheckUrl
 * checks a candidate server address in stages: raw string checks, URI parsing, DNS resolution
 * filtered through IsPublicAddress, and finally an encrypted CheckIsSAAS probe whose reply must
 * carry a Code field. Errors from GetSysPoint and CheckUrl are written to the inherited Logger
 * rather than thrown.
 */
using Carpa.Dependency;
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Common;
using TelriDor.MiniAppService.Dto;
using static TelriDor.MiniAppService.Dto.ApiParameter;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Dto.Input.Proxy;
using TelriDor.MiniAppService.Dto.Input.System.Web;
using TelriDor.MiniAppService.Invoker.Basic;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Net;
using System.Net.Sockets;

namespace TelriDor.MiniAppService.Invoker.System
{
    public partial class WebSystemApiInvoker : BasicInvoker, IBasicInvoker
    {

        /// <summary>
        /// The invoker keeps no state of its own. The service type, method name and parameter
        /// object all go straight to BasicInvoker, and Invoke later reads MethodName from the base.
        /// </summary>
        public WebSystemApiInvoker(Type serviceType, string methodName, object param)
            : base(serviceType, methodName, param)
        {

        }




        /// <summary>
        /// 调用服务
        /// </summary>
        /// <returns></returns>
        public ExecuteResult Invoke()
        {
            // Any name that no case matches falls through the switch, so the caller gets this
            // ERROR result without any handler having run.
            ExecuteResult result = new ExecuteResult(ResCodeEnum.ERROR);
            // Names are matched case-insensitively. For example, "WebSubmitLog" and "WEBSUBMITLOG"
            // both become "websubmitlog" and reach the same handler. A null MethodName would throw
            // at this call before any case is checked.
            switch (MethodName.ToLower())
            {

                // Every case label has to be written in lowercase, because it is compared with the
                // lowercased name; a label containing an uppercase letter could never match. Each
                // case assigns one handler's result and breaks, and no case falls through into
                // another.
                case "websubmitlog":
                    result = WebSubmitlog();
                    break;
                case "checkissaas"://检查是否saas 版
                    result = CheckIsSAAS();
                    break;
                case "userlogin":
                    result = UserLogin();
                    break;
                case "webgetprocesstasklist":
                    result = WebGetProcessTaskList();
                    break;
                case "webgettasktarget":
                    result = WebGetTaskTarget();
                    break;
                case "webgetproduceair":
                    result = WebGetProduceAir();
                    break;
                case "webgetproductrank":
                    result = WebGetProductRank();
                    break;
                case "webgetreportph":
                    result = WebGetReportPh();
                    break;
                case "webgetdefectfb":
                    result = WebGetDefectFb();
                    break;
                case "webgetuserlist":
                    result = WebGetUserList();
                    break;
                case "webaddoredituser":
                    result = WebAddOrEditUser();
                    break;
                case "webstopordeleteduser":
                    result = WebStopOrDeletedUser();
                    break;
                case "webgetuserlimittree":
                    result = WebGetUserLimitTree();
                    break;
                case "webgetuserlimitlist":
                    result = WebGetUserLimitList();
                    break;
                case "webgetuserlimitmodellist":
                    result = WebGetUserLimitModelList();
                    break;
                case "websetuserlimit":
                    result = WebSetUserLimit();
                    break;
                case "websetalluserlimit":
                    result = WebSetAllUserLimit();
                    break;
                case "webuserlimitcopy":
                    result = WebUserLimitCopy();
                    break;
                case "weblimitshowandhide":
                    result = WebLimitShowAndHide();
                    break;
                case "webgetsysconfigdata":
                    result = WebGetSysConfigData();
                    break;
                case "webupdateconfigdatachange":
                    result = WebUpdateConfigDataChange();
                    break;
                case "webgetloglist":
                    result = WebGetLogList();
                    break;
                case "webgetserverconfig":
                    result = WebGetServerConfig();
                    break;
                case "getduetime":
                    result = GetDueTime();
                    break;
                case "weboperateserverconfig":
                    result = WebOperateServerConfig();
                    break;
                case "webnewserverconfigappid":
                    result = WebNewServerConfigAppID();
                    break;
                case "webgetbadproductslist":
                    result = WebGetBadProductsList();
                    break;
                case "webaddoreditbadproducts":
                    result = WebAddOrEditBadProducts();
                    break;
                case "webdeletedorstopbadproducts":
                    result = WebDeletedOrStopBadProducts();
                    break;
                case "webgetprocesseslist":
                    result = WebGetProcessesList();
                    break;
                case "webaddoreditprocesses":
                    result = WebAddOrEditProcesses();
                    break;
                case "webstopordeletedprocesses":
                    result = WebStopOrDeletedProcesses();
                    break;
                case "webgetprocessroutinglist":
                    result = WebGetProcessRoutingList();
                    break;
                case "webaddoreditprocessrouting":
                    result = WebAddOrEditProcessRouting();
                    break;
                case "webrountinggxlist":
                    result = WebRountingGxList();
                    break;
                case "webdeletedorstopprocessrouting":
                    result = WebDeletedOrStopProcessRouting();
                    break;
                case "webupdateptyperoutingid":
                    result = WebUpdatePTypeRoutingID();
                    break;
                case "webprocessinfo":
                    result = WebProcessInfo();
                    break;
                case "webupdateptypesroutingid":
                    result = WebUpdatePTypesRoutingID();
                    break;
                case "getprocessdetail":
                    result = GetProcessDetail();
                    break;
                case "getprocessuserdefinedlist":
                    result = GetProcessUserDefinedList();
                    break;
                case "webgetwagesconfig":
                    result = WebGetWagesConfig();
                    break;
                case "webaddoreditwagesconfig":
                    result = WebAddOrEditWagesConfig();
                    break;
                case "webstopordeletewagesconfig":
                    result = WebStopOrDeleteWagesConfig();
                    break;
                case "webgetdefinedlist":
                    result = WebGetDefinedList();
                    break;
                case "webaddoreditdefined":
                    result = WebAddOrEditDefined();
                    break;
                case "webdeleteddefined":
                    result = WebDeletedDefined();
                    break;
                case "webdefinedshow":
                    result = WebDefinedShow();
                    break;
                case "webgetassociationfieldlist":
                    result = WebGetAssociationFieldList();
                    break;
                case "webgetworkbilllist":
                    result = WebGetWorkBillList();
                    break;
                case "websubmitworkorderbilldata":
                    result = WebSubmitWorkOrderBillData();
                    break;
                case "webgetworkprocessdetail":
                    result = WebGetWorkProcessDetail();
                    break;
                case "webgetworkbaseinfo":
                    result = WebGetWorkBaseInfo();
                    break;
                case "webgetworkcustominfo":
                    result = WebGetWorkCustomInfo();
                    break;
                case "webgetworktasklist":
                    result = WebGetWorkTaskList();
                    break;
                case "webgetworkmaterialinfo":
                    result = WebGetWorkMaterialInfo();
                    break;
                case "webupdateworkbillstate":
                    result = WebUpdateWorkBillState();
                    break;
                case "webworkbillrevoke":
                    result = WebWorkBillRevoke();
                    break;
                case "webgettaskbilllist":
                    result = WebGetTaskBillList();
                    break;
                case "webgettaskbillliststate":
                    result = WebGetTaskBillListState();
                    break;
                case "webgettaskbillinfo":
                    result = WebGetTaskBillInfo();
                    break;
                case "webgettaskbillreportworkscope":
                    result = WebGetTaskBillReportWorkScope();
                    break;
                case "webupdatetaskbillinfo":
                    result = WebUpdateTaskBillInfo();
                    break;
                case "webupdatetaskstate":
                    result = WebUpdateTaskState();
                    break;
                case "webgetreportbilllist":
                    result = WebGetReportBillList();
                    break;
                case "webgetreportbillinfo":
                    result = WebGetReportBillInfo();
                    break;
                case "webgetreportcustom":
                    result = WebGetReportCustom();
                    break;
                case "webgetreportdefectsdata":
                    result = WebGetReportDefectsData();
                    break;
                case "webinsertreportbillinfo":
                    result = WebInsertReportBillInfo();
                    break;
                case "webupdatereportbillinfo":
                    result = WebUpdateReportBillInfo();
                    break;
                case "webdeletedreport":
                    result = WebDeletedReport();
                    break;
                case "webcompletionlist":
                    result = WebCompletionList();
                    break;
                case "webcompletionbillitem":
                    result = WebCompletionBillItem();
                    break;
                case "webdeletedcompletion":
                    result = WebDeletedCompletion();
                    break;
                case "webproductionqtylist":
                    result = WebProductionQtyList();
                    break;
                case "webdefectfblist":
                    result = WebDefectFbList();
                    break;
                case "webdefectsumlist":
                    result = WebDefectSumList();
                    break;
                case "websalarysumlist":
                    result = WebSalarySumList();
                    break;
                case "webproductionsumlist":
                    result = WebProductionSumList();
                    break;
                case "webdefectdetaillist":
                    result = WebDefectDetailList();
                    break;
                case "webworkqtylist":
                    result = WebWorkQtyList();
                    break;
                case "webuserscoretop":
                    result = WebUserScoreTOP();
                    break;
                case "webdefectsfxlist":
                    result = WebDefectsFxList();
                    break;
                case "webdefectsfblist":
                    result = WebDefectsFBList();
                    break;
                case "webdatatargetlist":
                    result = WebDataTargetList();
                    break;
                case "webreportscreenlist":
                    result = WebReportScreenList();
                    break;
                case "webworksurveyscreenlist":
                    result = WebWorkSurveyScreenList();
                    break;
                case "webtasksurveyspeedlist":
                    result = WebTaskSurveySpeedList();
                    break;
                case "webworkprogressscreenlist":
                    result = WebWorkProgressScreenList();
                    break;
                case "regactivate":
                    result = RegActivate();
                    break;
                case "getreginfo":
                    result = GetRegInfo();
                    break;
                case "syncerpfield":
                    result = SyncErpField();
                    break;
                case "ssologin":
                    result = SSOLogin();
                    break;
                case "getssoapisecretkey":
                    result = GetSSOAPISecretKey();
                    break;
                case "updatessoapisecretkey":
                    result = UpdateSSOAPISecretKey();
                    break;
                case "webinsertfunctionuicolumnuserconfig":
                    result = WebInsertFunctionUIColumnUserConfig();
                    break;
                case "webgetfunctionuicolumnuserconfig":
                    result = WebGetFunctionUIColumnUserConfig();
                    break;
                case "webupdatefunctionuicolumnuserconfig":
                    result = WebUpdateFunctionUIColumnUserConfig();
                    break;
                case "webmaterialllist":
                    result = WebMateriallList();
                    break;
                case "webbilltypelist":
                    result = WebBillTypeList();
                    break;
                case "webstocknamelist":
                    result = WebStockNameList();
                    break;
                case "webworkshopnamelist":
                    result = WebWorkShopNameList();
                    break;
                case "webmaterialcreateorder":
                    result = WebMaterialCreateOrder();
                    break;
                case "webmaterialdetails":
                    result = WebMaterialDetails();
                    break;
                case "deletematerialbill":
                    result = DeleteMaterialBill();
                    break;
                case "webgetptypesroutingstate":
                    result = WebGetPTypesRoutingState();
                    break;
                case "getptypeinfo":
                    result = GetPTypeInfo();
                    break;
                case "getprocesslistbyprocessroute":
                    result = GetProcessListByProcessRoute();
                    break;

                case "webgetworkbillrelatedfield":
                    result = WebGetWorkBillRelatedField();
                    break;
                case "exportsalarysumexcel":
                    result = ExportSalarySumExcel();
                    break;
                case "webupdateworkorderdata":
                    result = WebUpdateWorkOrderData();
                    break;
            }
            // Whatever the chosen handler returned is passed back as it is; nothing here changes
            // its code or payload.
            return result;

        }



        /// <summary>
        /// Returns the ConfigValue and ConfigKey rows for the four point settings held in
        /// Aps_Sys_ConfigData. If any step fails, it logs the exception and returns a DataTable
        /// with no columns and no rows, so callers must cope with missing keys rather than catch an
        /// exception.
        /// </summary>
        public DataTable GetSysPoint(string ZTDBName)
        {
            try
            {
                // ZTDBName is handed to CreateDbContext exactly as given, whereas
                // SubmitAllUserData first turns its name into a connection string through
                // ConnectionUtils. The using block disposes the context even when the query
                // throws.
                using (IDbContext ComDb = Manger.Resolve<IDbContextFactory>().CreateDbContext(ZTDBName))
                {
                    // The IN list limits the result to at most one row per listed key, assuming
                    // each key is stored once. A key missing from the table simply has no row in
                    // the result.
                    return ComDb.QueryDataTable("SELECT ConfigValue,ConfigKey FROM dbo.Aps_Sys_ConfigData WHERE ConfigKey IN('PricePoint','QtyPoint','TotalPoint','UnitRatePoint')");
                }
            }
            catch (Exception ex)
            {
                // The whole exception, including its stack trace, is logged before the empty table
                // is returned.
                this.Logger.Error(ex.ToString());
                return new DataTable();
            }
        }


        /// <summary>
        /// Sends every non-deleted user of the given database to the sync service through the
        /// mini-app proxy. It returns the string "1" on success, or a message meaning "error
        /// calling the sync server, please retry later". Exceptions thrown by the query, the proxy
        /// call or JSON parsing are not caught here and reach the caller.
        /// </summary>
        string SubmitAllUserData(string FactoryAppID, string DBName)
        {
            MiniAppApiReqModel odj = new MiniAppApiReqModel();
            odj.Method = "SubmitAllUserData";
            var SubmitAllUserData = new SubmitAllUserDataReqModel();
            SubmitAllUserData.FactoryAppID = FactoryAppID;
            SubmitAllUserData.DBName = DBName;
            // This empty list is replaced by the query result a few lines below; it only gives the
            // property a value before the query runs.
            SubmitAllUserData.UserDataList = new List<SubmitAllUserDataUserDataList>();
            // Here the database name is converted to a connection string before the context is
            // created, and the context is disposed once the user rows have been read.
            using (var cnn = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(DBName)))
            {
                // Deleted=0 leaves out soft-deleted users, but stopped users are still sent, with
                // their IsStop flag. VirtualUser is cast to a one-character VARCHAR so that it
                // maps onto the list item's property as text.
                SubmitAllUserData.UserDataList = cnn.Query<SubmitAllUserDataUserDataList>("SELECT LoginID,Mobile,UserName,PassWord,RealName,CAST(VirtualUser AS VARCHAR(1))as VirtualUser,IsStop,Comment FROM dbo.Aps_Sys_User WHERE Deleted=0").AsList();
            };
            // The request object is serialized twice in effect: the payload becomes a JSON string
            // stored in ReqData, and the proxy helper then sends the outer request containing it.
            odj.ReqData = JsonConvert.SerializeObject(SubmitAllUserData);
            // The reply is parsed as a dynamic JSON object, so Property and ResCode are resolved
            // at run time against whatever fields the proxy returned.
            var ret = JsonConvert.DeserializeObject<dynamic>(MiniAppProxyHelper.MiniAppProxyPostHelper(odj));
            // If the reply has no ResCode field at all, it is treated the same way as a failure
            // code.
            if (ret.Property("ResCode") == null)
            {
                return "调用同步服务器异常,请稍后重试";
            }
            // ResCode is compared as text, so a number 1 and a string "1" both count as success.
            // Any other value, such as 0, gives the retry message.
            if (!ret.ResCode.ToString().Equals("1"))
            {
                return "调用同步服务器异常,请稍后重试";
            }
            // Callers check for this literal "1" to detect success, because every failure path
            // returns a message instead.
            return "1";
        }

        /// <summary>
        /// Returns true only when the address passes every stage below and the remote gateway
        /// answers the probe with a Code field. Any exception along the way, such as a null
        /// ServerUrl, a DNS failure or a timeout, is logged and produces false.
        /// </summary>
        public bool CheckUrl(WebOperateServerConfigModel model)
        {
            // The flag starts as true and is changed only in the catch block; each rejection
            // inside the try returns false directly.
            var flag = true;
            try
            {
                // This is a plain substring test on the raw text, so the address is rejected if
                // "127.0", "localhost" or "192.168" appears anywhere in it, including the path or
                // query.
                if (model.ServerUrl.Contains("127.0") == true || model.ServerUrl.Contains("localhost") == true || model.ServerUrl.Contains("192.168") == true)
                {
                    return false;
                }
                string Url = model.ServerUrl;
                if (!Url.Contains("http://") && !Url.Contains("https://"))
                {
                    Url = "http://" + Url;
                }
                Uri uri;
                // Only absolute http or https URIs pass; a string that does not parse, or one with
                // another scheme such as ftp, returns false.
                if (!Uri.TryCreate(Url, UriKind.Absolute, out uri)
                    || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
                {
                    return false;
                }
                // The host name is resolved so that a name pointing at an internal address is
                // caught as well as a literal IP address. A name that cannot be resolved throws,
                // which leads to the catch block and false.
                var addresses = Dns.GetHostAddresses(uri.DnsSafeHost);
                if (addresses.Length == 0)
                {
                    return false;
                }
                // A single non-public address among the results is enough to reject the URL, even
                // if the host also has public addresses.
                foreach (var address in addresses)
                {
                    if (!IsPublicAddress(address))
                    {
                        return false;
                    }
                }
                // The probe uses a new random key for each call. The key is encrypted with DES to
                // form the sign, and the same key AES-encrypts the content, so the gateway can
                // recover the key from the sign and then read the content.
                var parm = new S3PostParm();
                parm.method = "FxMiniAppService.WebSystem.CheckIsSAAS";
                var secretKey = Guid.NewGuid().ToString("N");
                parm.sign = DES.EncryptDES(secretKey);
                // FactoryAppID and LoginID are sent blank; only DBName, EditionName and AGUID come
                // from the model.
                var DataContent = "{\"FactoryAppID\":\"\",\"DBName\":\"" + model.DBName + "\",\"EditionName\":\"" + model.EditionName + "\",\"LoginID\":\"\",\"AGUID\":\"" + model.AGUID + "\"}";
                parm.content = AES.AesEncryptor_Base64(DataContent, secretKey);
                // The timestamp is the current UTC time in whole Unix seconds, written as a
                // string.
                parm.timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
                // The request goes to the gateway path under the user-supplied base URL, with 5000
                // passed as the helper's timeout argument.
                var ret = JsonConvert.DeserializeObject<dynamic>(MiniAppProxyHelper.MiniAppPostHelper($"{Url}/FxMiniAppService/MiniAppAPIGateway.gspx", JsonConvert.SerializeObject(parm), 5000));
                // Only the presence of Code is checked, not its value, so any well-formed gateway
                // reply is accepted as proof that the server is reachable.
                if (ret.Property("Code") == null)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                // A failure is logged rather than rethrown, so a caller sees only false and has to
                // look in the log for the cause.
                this.Logger.Error(ex.ToString());
                flag = false;
            }
            return flag;
        }

        /// <summary>
        /// Decides whether an address may be contacted, returning false for loopback, private,
        /// link-local, shared and multicast ranges and for any address family other than IPv4 and
        /// IPv6.
        /// </summary>
        private static bool IsPublicAddress(IPAddress address)
        {
            if (address.AddressFamily == AddressFamily.InterNetworkV6 && address.IsIPv4MappedToIPv6)
            {
                address = address.MapToIPv4();
            }
            // This catches 127.x.x.x and ::1 before the byte checks.
            if (IPAddress.IsLoopback(address))
            {
                return false;
            }
            // These bytes are read after any mapping, so a mapped address yields four bytes here.
            var b = address.GetAddressBytes();
            if (address.AddressFamily == AddressFamily.InterNetwork)
            {
                // Rejects 0.x.x.x, 10.x.x.x, 127.x.x.x, and everything from 224 upward, which
                // covers multicast, reserved addresses and 255.255.255.255.
                if (b[0] == 0 || b[0] == 10 || b[0] == 127 || b[0] >= 224) return false;
                // 169.254.x.x is the IPv4 link-local range.
                if (b[0] == 169 && b[1] == 254) return false;
                if (b[0] == 172 && b[1] >= 16 && b[1] <= 31) return false;
                // The 192.168.x.x private range is checked again here by its resolved bytes, since
                // the earlier substring test only looked at the URL text.
                if (b[0] == 192 && b[1] == 168) return false;
                if (b[0] == 100 && b[1] >= 64 && b[1] <= 127) return false;
                return true;
            }
            if (address.AddressFamily == AddressFamily.InterNetworkV6)
            {
                // Rejects the unspecified address :: and the link-local, site-local and multicast
                // IPv6 ranges by using the IPAddress properties.
                if (address.Equals(IPAddress.IPv6Any) || address.IsIPv6LinkLocal || address.IsIPv6SiteLocal || address.IsIPv6Multicast) return false;
                // Masking off the lowest bit matches both FC and FD as the first byte, which is
                // the unique-local fc00::/7 block. For example, 0xFD & 0xFE equals 0xFC, so
                // fd12::1 is rejected.
                if ((b[0] & 0xFE) == 0xFC) return false;
                return true;
            }
            // Any other address family is treated as not public.
            return false;
        }

    }
}
