/*
 * Backs a registration page for a mobile edition tied to an S3 system. Initialize fills the page
 * context with the registration status, the province and city choices from an embedded XML
 * resource, and any saved registration row. Submit, a web method, checks the posted form, the S3
 * expiry and the dog number and version. It then calls SaveRegistInfo, which inserts or updates
 * the local row in Wlt_Sys_RegMain and then posts the same data to a remote registration service.
 * Citylist and GetCityList let the client reload cities when the province changes.
 */
using Carpa.Web.Ajax;
using Carpa.Web.Script;
using TelriDor.DbConnection;
using TelriDor.Web;
using TelriDor.Web.FrameWorks;
using TelriDor.MiniAppService.Common;
using TelriDor.MiniAppService.UIPage.Other;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;

namespace TelriDor.MiniAppService.UIPage.Register
{
    public class PhoneRegister : Page
    {
        public override void Initialize()
        {
            base.Initialize();

            // The status text depends on the S3 dog record: an empty end date means not
            // registered, an isstop value of 1 means stopped, and anything else means registered
            // with the user count shown.
            string strText = "";

            var s3WltDogInfo = new S3DogInfo().GetS3WLTGogInfo(SessionManager.EID.ToString(), ConnectionUtils.GetConnectionString(SessionManager.DataBase), SessionManager.CompanyID.ToString());
            if (string.IsNullOrEmpty(s3WltDogInfo.enddate)) {
                strText = "未注册!";
            }
            else if (s3WltDogInfo.isstop == 1) {
                strText = "已停用!";
            }
            else {
                strText = "已注册,注册人数" + s3WltDogInfo.usercount + "!";
            }



            // Provinces are joined as "PID=Name" pairs separated by commas, and the trailing comma
            // is trimmed. Because PID equals the element name, two provinces give "A=A,B=B".
            List<Province> provincelist = this.Provincelist();
            string provincelist1 = "";

            foreach (var item in provincelist)
                provincelist1 = provincelist1 + item.PID + "=" + item.ProvinceName + ",";

            Context["provincelist"] = provincelist1.Trim(',');

            //绑定页面基础数据
            var dt = this.GetRegisterMain(SessionManager.CompanyID);

            // These defaults reach the page only when no saved row exists: one user, a pay type of
            // '00003' in quotes, and a fixed default province and city.
            string descode = "", company = "", person = "", mobile = "";
            decimal regusernum = 1;
            string paytype = "'00003'";
            string proname = "北京", cityname = "北京";

            // The query is TOP 1, so this loop runs at most once. If more rows came back, the last
            // row would win.
            foreach (DataRow dr in dt.Rows)
            {
                //代理商编号
                descode = dr["DesCode"].ToString();
                //公司名称
                company = dr["Company"].ToString();
                //预约人
                person = dr["Person"].ToString();
                mobile = dr["Mobile"].ToString();

                //用户数
                regusernum = string.IsNullOrWhiteSpace(dr["RegUserNum"].ToString()) ? Convert.ToDecimal(1) : Convert.ToDecimal(dr["RegUserNum"].ToString());

                //付款方式
                paytype = "'" + dr["PayType"].ToString() + "'";
                proname = dr["ProName"].ToString();
                cityname = dr["CityName"].ToString();
            }

            Context["descode"] = descode;
            Context["company"] = company;
            Context["person"] = person;
            Context["mobile"] = mobile;
            Context["regusernum"] = regusernum;
            Context["paytype"] = paytype;

            Context["proname"] = proname;

            // Cities are loaded for the saved or default province, so the city list matches the
            // province the page shows first.
            List<City> citylist = this.Citylist(proname);

            string citylist1 = "";

            foreach (var item in citylist)
                citylist1 = citylist1 + item.CID + "=" + item.CID + ",";

            Context["citylist"] = citylist1.Trim(',');
            Context["cityname"] = cityname;
            Context["text"] = strText;
        }


        [WebMethod]
        public string Submit(RegisterInfoEntity data)
        {
            UtilityClass uc = new UtilityClass();
            int num = 0;

            ReturnModel model = new ReturnModel();
            model.ReCode = 0;
            // The pattern needs a leading 1, then digits from the class, then nine digits. For
            // example, "13812345678" matches as 1, 3 and then 812345678.
            if (!Regex.Match(data.Mobile.Trim(), @"^[1]+[1,2,3,4,5,6,7,8,9]+\d{9}").Success)
            {
                model.ReMessage = "请输入正确的联系电话!";
                return JsonConvert.SerializeObject(model);
            }

            if (string.IsNullOrEmpty(data.Descode.Trim()))
            {
                model.ReMessage = "请输入正确的代理商编号!";
                return JsonConvert.SerializeObject(model);
            }

            if (string.IsNullOrEmpty(data.Company.Trim()))
            {
                model.ReMessage = "请输入正确的公司名称!";
                return JsonConvert.SerializeObject(model);
            }

            if (string.IsNullOrEmpty(data.Person.Trim()))
            {
                model.ReMessage = "请输入正确的联系人!";
                return JsonConvert.SerializeObject(model);
            }

            // The user count must parse as an int, so "abc" or an empty value is rejected. The
            // parsed number itself is not used later.
            if (data.ReguserNum.Trim() == "" || !int.TryParse(data.ReguserNum.Trim(), out num))
            {
                model.ReMessage = "请输入用户数!";
                return JsonConvert.SerializeObject(model);
            }

            if (data.ProName.Trim() == "" || data.CityName.Trim() == "")
            {
                model.ReMessage = "请选择正确的地址";
                return JsonConvert.SerializeObject(model);
            }

            //判断是否有S3供应链。
            string s3 = BoolS3RegExpire();

            if (!string.IsNullOrEmpty(s3))
            {
                model.ReMessage = s3;
                return JsonConvert.SerializeObject(model);
            }

            string dogno = uc.GetDogNo(SessionManager.CompanyID);
            // The dog number is rejected when it is empty and also when it equals this exact fixed
            // value.
            if (string.IsNullOrEmpty(dogno) || dogno == "106000000000")
            {
                model.ReMessage = "未获取到S3的狗号!";
                return JsonConvert.SerializeObject(model);
            }
            if (string.IsNullOrEmpty(uc.GetWLTVersion()))
            {
                model.ReMessage = "未获取到物联通版本号!";
                return JsonConvert.SerializeObject(model);
            }

            try
            {

                // SaveRegistInfo always builds its model with ReCode 0 and copies only the remote
                // message. Success is therefore inferred from the message text: when it contains
                // the pending-submission phrase, ReCode becomes 1 and the message gets a success
                // prefix.
                model = JsonConvert.DeserializeObject<ReturnModel>(this.SaveRegistInfo(data));
                if (model.ReMessage.Contains("注册申请正在提交，请稍后！"))
                {
                    model.ReCode = 1;
                }
                if (model.ReCode == 1)
                {
                    model.ReMessage = "提交成功!" + model.ReMessage;
                }
                return JsonConvert.SerializeObject(model);
            }
            catch
            {
                model.ReMessage = "注册过程出现错误,请联系软件开发商!";
                return JsonConvert.SerializeObject(model);
            }


        }

        /// <summary>
        /// 保存注册信息
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private string SaveRegistInfo(RegisterInfoEntity data)
        {

            UtilityClass uc = new UtilityClass();

            this.GenerateId();

            // The code number keys the local row. The same value is sent as CodeNumber to the
            // remote service, so both records refer to one registration.
            string codeNumber = uc.GetCodeNumberForRegister(SessionManager.CompanyID);
            RegisterReturnModel rm = new RegisterReturnModel();

            UtilityClass.PostData reqData = new UtilityClass.PostData();
            ReturnModel model = new ReturnModel();
            model.ReCode = 0;
            bool isUpdate = false;
            using (IDbContext context = IocInstance.Resolve<IDbContextFactory>("").CreateFxMaster())
            {
                try
                {

                    SqlDbParameters parameter2 = new SqlDbParameters();
                    parameter2.Add("@CodeNumber", codeNumber);

                    // A count greater than zero for this code number selects an update. Otherwise
                    // a new row is inserted, so repeated submits keep one row per code number.
                    string sql = string.Format(" SELECT COUNT(*) FROM dbo.Wlt_Sys_RegMain WHERE CodeNumber=@CodeNumber ");
                    DataTable dt = context.QueryDataTable(sql, parameter2, null, null, System.Data.CommandType.Text, true);
                    if (Convert.ToInt32(dt.Rows[0][0]) > 0)
                        isUpdate = true;

                    SqlDbParameters parameter = new SqlDbParameters();
                    parameter.Add("@CodeNumber", codeNumber);
                    parameter.Add("@DesCode", data.Descode.Trim());
                    parameter.Add("@Company", data.Company.Trim());
                    parameter.Add("@ProName", data.ProName.Trim());
                    parameter.Add("@CityName", data.CityName.Trim());
                    parameter.Add("@Person", data.Person.Trim());
                    parameter.Add("@Mobile", data.Mobile.Trim());
                    parameter.Add("@RegUserNum", data.ReguserNum.Trim());
                    // This removes the single quotes that Initialize added around the pay type.
                    // For example, "'00003'" is stored as 00003.
                    parameter.Add("@PayType", data.PayType.Trim('\''));
                    parameter.Add("@RegTypeID", "00001");
                    parameter.Add("@EditionCode", "TYFX");
                    // GraspEdition in the local table holds the dog number. The remote request
                    // sends "TYFX" under GraspEdition and the dog number under GraspDogNo.
                    parameter.Add("@GraspEdition", uc.GetDogNo(SessionManager.CompanyID));
                    parameter.Add("@RegStatus", "0");
                    parameter.Add("@Comment", "");

                    string sql2 = "";

                    if (isUpdate)
                    {
                        // An update resets RegStatus to '0' and clears Comment, just as an insert
                        // starts them, so a resubmission is treated like a fresh request.
                        sql2 = string.Format(@"UPDATE dbo.Wlt_Sys_RegMain SET DesCode=@DesCode,Company=@Company,ProName=@ProName,CityName=@CityName,Person=@Person,Mobile=@Mobile,
	                                                    RegUserNum=@RegUserNum,PayType=@PayType,RegTypeID=@RegTypeID,EditionCode=@EditionCode,GraspEdition=@GraspEdition,RegStatus='0',Comment=''
                                                    WHERE CodeNumber=@CodeNumber    ");
                    }
                    else
                    {
                        sql2 = string.Format(@"INSERT INTO dbo.Wlt_Sys_RegMain ( CodeNumber, DesCode, Company, ProName,CityName, Person, Mobile, 
	                                                    RegUserNum,PayType, RegTypeID, EditionCode, GraspEdition, RegStatus, Comment )
                                                    VALUES  ( @CodeNumber, @DesCode,@Company,@ProName,@CityName,@Person,@Mobile,@RegUserNum,@PayType, @RegTypeID,
                                                              @EditionCode,@GraspEdition,@RegStatus, @Comment ) ");
                    }

                    context.Execute(sql2, parameter);
                }
                catch (Exception)
                {
                    // If the local save fails, the method returns here and the remote service is
                    // never called.
                    model.ReMessage = "注册时发生网络错误，请重试！";
                    return JsonConvert.SerializeObject(model);
                }
            }

            try
            {

                //构造请求对象
                Dictionary<string, object> obj = new Dictionary<string, object>();
                obj.Add("DesCode", data.Descode.Trim());
                obj.Add("ProductCode", "WLTS3X3");
                obj.Add("GraspEdition", "TYFX");
                obj.Add("GraspDogNo", uc.GetDogNo(SessionManager.CompanyID));
                obj.Add("CodeNumber", codeNumber);
                obj.Add("PayType", data.PayType.Trim().Trim('\''));
                obj.Add("RegType", "00001");
                obj.Add("RegUserNum", data.ReguserNum.Trim());
                obj.Add("Version", uc.GetWLTVersion());
                obj.Add("ProName", data.ProName.Trim());
                obj.Add("CityName", data.CityName.Trim());
                obj.Add("Compary", data.Company.Trim());
                obj.Add("Person", data.Person.Trim());
                obj.Add("Mobile", data.Mobile.Trim());
                // The request timestamp is local time formatted as 14 digits, year first through
                // seconds.
                reqData.Date = DateTime.Now.ToString("yyyyMMddHHmmss");
                reqData.Method = "SubmitProductReg";
                reqData.Token = "";
                reqData.ReqData = obj;
                // The base address comes from the ProductRegUrl app setting, with a built-in
                // fallback, and the method name is appended. Only ReMessage from the reply is
                // kept.
                rm = JsonConvert.DeserializeObject<RegisterReturnModel>(uc.HttpPost((ConfigurationManager.AppSettings["ProductRegUrl"] ?? "http://register.example/MD5Decrypt.asmx/") + "SubmitProductReg", reqData));
                model.ReMessage = rm.ReMessage;
                return JsonConvert.SerializeObject(model);
            }
            catch (Exception)
            {
                model.ReMessage = "注册时发生网络错误，请重试！";
                return JsonConvert.SerializeObject(model);
            }
        }



        /// <summary>
        /// 获取本地注册信息
        /// </summary>
        /// <param name="companyID">公司ID</param>
        /// <returns></returns>
        public DataTable GetRegisterMain(long companyID)
        {
            try
            {
                // This reads from the master database through CreateFxMaster, the same context
                // SaveRegistInfo writes to, and looks up the row by the company's register code
                // number.
                using (IDbContext context = IocInstance.Resolve<IDbContextFactory>("").CreateFxMaster())
                {
                    UtilityClass uc = new UtilityClass();
                    string codeNumber = uc.GetCodeNumberForRegister(companyID);
                    SqlDbParameters parameter2 = new SqlDbParameters();
                    parameter2.Add("@CodeNumber", codeNumber);
                    string sql = string.Format(@"SELECT TOP 1 SysID, DesCode, Company, ProName, CityName, Person, Mobile, RegUserNum, PayType
                                                        FROM    dbo.Wlt_Sys_RegMain
                                                        WHERE   CodeNumber = @CodeNumber; ");
                    return context.QueryDataTable(sql, parameter2, null, null, System.Data.CommandType.Text, true);

                }
            }
            catch (Exception ex)
            {
                // Failures are rethrown as a plain Exception carrying only the original message,
                // so Initialize fails when this lookup fails.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// 获取省信息
        /// </summary>
        /// <returns></returns>
        public List<Province> Provincelist()
        {
            List<Province> provincelist = new List<Province>();
            XmlDocument doc = new XmlDocument();
            var assembly = Assembly.GetExecutingAssembly();
            // The resource name is the assembly name plus the folder path and the XML file name. A
            // mismatch returns a null stream, and Load would then fail.
            string filePath = assembly.GetName().Name + ".UIPage.Other." + "省市区.xml";
            Stream stream = assembly.GetManifestResourceStream(filePath);

            doc.Load(stream);
            XmlNode rootNode = doc.SelectSingleNode("/ProvinceCity");
            // Each child element of the ProvinceCity root is one province. Its element name serves
            // as both the id and the display name.
            foreach (XmlNode p in rootNode.ChildNodes)
            {
                Province dataModel = new Province();
                dataModel.PID = p.Name;
                dataModel.ProvinceName = p.Name;
                provincelist.Add(dataModel);
            }
            return provincelist;
        }

        /// <summary>
        /// 获取城市信息
        /// </summary>
        /// <param name="pid"></param>
        /// <returns></returns>
        public string GetCityList(string pid)
        {
            // This returns the same city list as Citylist, serialized to a JSON string.
            return JsonConvert.SerializeObject(this.Citylist(pid));
        }

        /// <summary>
        /// 获取城市信息
        /// </summary>
        /// <param name="pid"></param>
        /// <returns></returns>
        [WebMethod]
        public List<City> Citylist(string pid)
        {

            XmlDocument doc = new XmlDocument();
            List<City> citylist = new List<City>();
            var assembly = Assembly.GetExecutingAssembly();
            string filePath = assembly.GetName().Name + ".UIPage.Other." + "省市区.xml";
            Stream stream = assembly.GetManifestResourceStream(filePath);

            doc.Load(stream);
            // The province id is used as an element name in the XPath. An id with no matching
            // element gives an empty list, not an error.
            string xPath = $"/ProvinceCity/{pid}/City";
            XmlNodeList nodeList = doc.SelectNodes(xPath);
            foreach (XmlNode item in nodeList)
            {
                City data = new City();
                // The city's Name attribute fills both CID and CityName. ZipCode is never set
                // here.
                data.CID = item.Attributes["Name"].Value;
                data.PID = pid;
                data.CityName = item.Attributes["Name"].Value;
                citylist.Add(data);
            }
            return citylist;

        }

        /// <summary>
        /// 用于生成唯一的日期注册ID
        /// </summary>
        /// <returns></returns>
        private string GenerateId()
        {
            long i = 1;
            // Each factor is between 1 and 256, so the product of 16 factors exceeds the long
            // range. It wraps around unless checked arithmetic is enabled.
            foreach (byte b in Guid.NewGuid().ToByteArray())
                i *= ((int)b + 1);
            // The current tick count is subtracted from the product, and the result is formatted
            // as lowercase hexadecimal.
            return string.Format("{0:x}", i - DateTime.Now.Ticks);
        }

        #region 省、市

        /// <summary>
        /// Holds one province read from the XML. PID and ProvinceName are both set from the element
        /// name.
        /// </summary>
        public class Province
        {
            public string PID { get; set; }
            public string ProvinceName { get; set; }
        }

        /// <summary>
        /// Holds one city read from the XML. PID repeats the province id that was used to look the
        /// city up.
        /// </summary>
        public class City
        {
            public string CID { get; set; }
            public string PID { get; set; }
            public string CityName { get; set; }
            public string ZipCode { get; set; }
        }

        #endregion


        public string BoolS3RegExpire()
        {
            string accountnum = string.Empty;
            // This uses the default context from Create, not the master context, so it reads the
            // S3 system's own Sys_SysData settings.
            using (IDbContext context = IocInstance.Resolve<IDbContextFactory>(string.Empty).Create())
            {

                string sql = string.Format(@"    SELECT subvalue FROM Sys_SysData where SubName ='AccountNum'
                                                    UNION ALL
                                                    SELECT ISNULL(subvalue,'') subvalue FROM Sys_SysData where SubName ='EndDate'");

                DataTable dt = context.QueryDataTable(sql);
                // The union lists AccountNum rows before EndDate rows. With one AccountNum row,
                // row index 1 holds the end date. With fewer than two rows, the value stays empty
                // and the method reports that S3 is not registered.
                if (dt.Rows.Count > 1)
                {
                    accountnum = dt.Rows[1][0].ToString().Trim();
                }
                if (!string.IsNullOrEmpty(accountnum))
                {
                    // A value that is not a valid date makes Convert.ToDateTime throw.
                    // BoolS3RegExpire does not catch it, so it leaves Submit before its try block.
                    DateTime datetime = Convert.ToDateTime(accountnum);
                    DateTime nowtime = DateTime.Now;
                    TimeSpan span = new TimeSpan(nowtime.Ticks);
                    span = span.Subtract(new TimeSpan(datetime.Ticks));
                    // Any positive gap between now and the end date counts as expired. For
                    // example, an end date of today at midnight checked at 10:00 gives about 0.42
                    // days, which is expired.
                    if (span.TotalDays > 0)
                    {
                        return "您的S3系统已到期,暂不支持注册手机版!";
                    }
                }
                else
                {
                    return "您还没注册S3系统,请先注册!";
                }
                return "";
            }
        }
    }


    /// <summary>
    /// 注册信息对象
    /// </summary>
    public class RegisterInfoEntity
    {
        /// <summary>
        /// 申请人手机号
        /// </summary>
        [JsonProperty("subnumber")]
        public string SubNumber { get; set; }


        /// <summary>
        /// 代理商编号
        /// </summary>
        [JsonProperty("descode")]
        public string Descode { get; set; }


        /// <summary>
        /// 公司名称
        /// </summary>
        [JsonProperty("company")]
        public string Company { get; set; }

        /// <summary>
        /// 联系人
        /// </summary>
        [JsonProperty("person")]
        public string Person { get; set; }
        /// <summary>
        /// 联系手机号
        /// </summary>
        [JsonProperty("mobile")]
        public string Mobile { get; set; }
        /// <summary>
        /// 用户数
        /// </summary>
        [JsonProperty("regusernum")]
        public string ReguserNum { get; set; }

        /// <summary>
        /// 付款方式
        /// </summary>
        [JsonProperty("paytype")]
        public string PayType { get; set; }

        /// <summary>
        /// 省份
        /// </summary>
        [JsonProperty("proname")]
        public string ProName { get; set; }

        /// <summary>
        /// 地市
        /// </summary>
        [JsonProperty("cityname")]
        public string CityName { get; set; }

    }

    /// <summary>
    /// This is the shape of the remote service's JSON reply. ReCode is a string here, and only
    /// ReMessage is read.
    /// </summary>
    public class RegisterReturnModel
    {
        public string ReCode { get; set; }

        public string ReMessage { get; set; }

        public object ReValue { get; set; }
    }
    /// <summary>
    /// This is the local result returned as JSON by Submit and SaveRegistInfo. ReCode 1 marks a
    /// successful submission, and 0 marks every failure.
    /// </summary>
    public class ReturnModel
    {
        public int ReCode { get; set; }

        public string ReMessage { get; set; }
    }
}
