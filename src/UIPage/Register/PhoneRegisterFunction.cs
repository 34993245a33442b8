/*
 * Backs a phone registration page. Initialize fills the page Context with the company's saved
 * registration, or fixed defaults, plus comma-joined province and city option strings read from an
 * embedded XML resource. The Submit web method validates the posted form and hands it to
 * SaveRegistInfo. SaveRegistInfo sends the data to a SOAP registration service, then inserts or
 * updates a local Wlt_Sys_RegMain row keyed by the same encrypted request id, so a remote call
 * must return before anything is written locally. Provincelist and Citylist reload the resource on
 * every call, and GetCityList returns Citylist's result as JSON.
 */
using System;
using Carpa.Web.Script;
using System.Data;
using System.Collections.Generic;
using Newtonsoft.Json;
using Carpa;
using TelriDor.DbConnection;
using TelriDor.Web.FrameWorks;

namespace TelriDor.MiniAppService.UIPage.Register
{
    public class PhoneRegisterFunction : Page
    {

        public override void Initialize()
        {
            base.Initialize();

            // Set unconditionally, even when a saved registration row is found below.
            Context["text"] = "未注册!";
            List<Province> li = Provincelist();
            string pro = "";
            foreach (Province value in li)
            {
                // PID and ProvinceName both hold the XML element name, so each entry reads like
                // X=X; provinces A then B give "A=A,B=B," before the trailing comma is trimmed.
                pro = pro + value.PID + "=" + value.ProvinceName + ",";
            }
            Context["provincelist"] = pro.Trim(',');


            DataTable dt = GetRegisterMain(Web.SessionManager.CompanyID);
            string descode = "";
            string company = "";
            string person = "";
            string mobile = "";
            decimal regusernum = Convert.ToDecimal(0);
            string paytype = "00003";
            string proname = "北京";
            string cityName = "北京";

            // The query uses TOP 1, so this loop runs at most once: it either overwrites every
            // default above or leaves them all in place.
            foreach (DataRow dr in dt.Rows)
            {
                descode = dr["DesCode"].ToString();
                company = dr["Company"].ToString();
                person = dr["Person"].ToString();
                mobile = dr["Mobile"].ToString();
                // A DBNull or blank RegUserNum becomes an empty string through ToString and maps
                // to 0; any other text goes through Convert.ToDecimal, which throws if the text is
                // not numeric.
                regusernum = string.IsNullOrWhiteSpace(dr["RegUserNum"].ToString()) ? Convert.ToDecimal(0) : Convert.ToDecimal(dr["RegUserNum"].ToString());
                paytype = dr["PayType"].ToString();
                proname = dr["ProName"].ToString();
                cityName = dr["CityName"].ToString();

            }

            Context["descode"] = descode;
            Context["company"] = company;
            Context["person"] = person;
            Context["mobile"] = mobile;
            Context["regusernum"] = regusernum;
            Context["paytype"] = paytype;
            Context["proname"] = proname;
            Context["cityname"] = cityName;

            // Citylist is called with the saved province, so the list holds that province's cities.
            List<City> ct = Citylist(proname);
            string cityValue = "";

            foreach (City value in ct)
            {
                // Pairs are province=city: province P with cities A and B yields "P=A,P=B", since
                // CID holds each city's Name attribute.
                cityValue = cityValue + value.PID + "=" + value.CID + ",";
            }
            Context["citylist"] = cityValue.Trim(',');

        }

        //数据提交
        [Carpa.Web.Ajax.WebMethod]
        public string Submit(RegisterInfoEntity data)
        {
            // i only receives the int.TryParse output; the trimmed ReguserNum string is what gets
            // sent and stored.
            int i = 0;
            ReturnModel result = new ReturnModel();
            // ReCode starts at 1, so every early return and the catch report failure; only a
            // normal return from SaveRegistInfo sets it to 0.
            result.ReCode = 1;
            // The pattern needs one or more 1s, then one or more characters from the class, then
            // nine digits, with no end anchor. "13812345678" matches as 1, 3, then 812345678.
            if (!System.Text.RegularExpressions.Regex.Match(data.Mobile.Trim(), @"^[1]+[1,2,3,4,5,6,7,8,9]+\d{9}").Success)
            {
                result.ReMessage = "请输入正确的联系电话!";
                return JsonConvert.SerializeObject(result);
            }

            // Checks run in this fixed order and stop at the first failure, so the client gets one
            // message at a time.
            if (string.IsNullOrEmpty(data.Descode.Trim()))
            {
                result.ReMessage = "请输入正确的代理商编号!";
                return JsonConvert.SerializeObject(result);
            }

            if (string.IsNullOrEmpty(data.Company.Trim()))
            {
                result.ReMessage = "请输入正确的公司名称!";
                return JsonConvert.SerializeObject(result);
            }

            if (string.IsNullOrEmpty(data.Person.Trim()))
            {
                result.ReMessage = "请输入正确的联系人!";
                return JsonConvert.SerializeObject(result);
            }

            // The count must parse as a 32-bit int: "12" passes, while "1.5" and "abc" fail.
            if (data.ReguserNum.Trim() == "" || !int.TryParse(data.ReguserNum.Trim(), out i))
            {
                result.ReMessage = "请输入用户数!";
                return JsonConvert.SerializeObject(result);
            }

            //提交注册
            string resultMessage = string.Empty;
            try
            {
                // SaveRegistInfo catches its own network and database errors and returns them as
                // message text, so those also arrive here with ReCode 0. This catch only sees
                // exceptions thrown outside its inner try blocks.
                resultMessage = SaveRegistInfo(data);
                result.ReCode = 0;
                result.ReMessage = resultMessage;
                return JsonConvert.SerializeObject(result);
            }
            catch
            {
                result.ReMessage = "注册过程出现错误,请联系软件开发商!";
                return JsonConvert.SerializeObject(result);
            }

        }

        //保存注册信息
        private string SaveRegistInfo(RegisterInfoEntity data)
        {
            string result = string.Empty;
            string guid = GenerateId();
            // The AES-encrypted, Base64 request id is sent to the service as CodeNumber and is
            // also the Wlt_Sys_RegMain key, which ties the local row to the remote registration.
            // The count query below uses it to choose between update and insert.
            string requestId = Common.AES.AesEncryptor_Base64("WLTS3X3_" + GetDog(), "YOUR_AES_KEY");
            RegisterReturnModel m = new RegisterReturnModel();
            //提交注册
            try
            {
                // Keys are passed as named parameters to the SubmitProductReg SOAP operation.
                // Values are trimmed form fields plus fixed product, edition, registration type
                // and version codes.
                System.Collections.Hashtable ht = new System.Collections.Hashtable();
                ht.Add("DesCode", data.Descode.Trim());
                ht.Add("ProductCode", "WLTS3X3");
                ht.Add("GraspEdition", "TYFX");
                ht.Add("GraspDogNo", GetDog());
                ht.Add("CodeNumber", requestId);
                ht.Add("PayType", data.PayType.Trim());
                ht.Add("RegType", "00001");
                ht.Add("RegUserNum", data.ReguserNum.Trim());
                ht.Add("Version", "v3.0");
                ht.Add("ProName", data.ProName.Trim());
                ht.Add("CityName", data.CityName.Trim());
                ht.Add("Compary", data.Company.Trim());
                ht.Add("Person", data.Person.Trim());
                ht.Add("Mobile", data.Mobile.Trim());
                // The endpoint comes from the ProductRegSoapUrl app setting, with a built-in
                // address when the setting is absent; the response text is parsed as JSON into
                // RegisterReturnModel.
                string messageobj = Other.SOAPPostHelper.QuerySoapWebService(System.Configuration.ConfigurationManager.AppSettings["ProductRegSoapUrl"] ?? "http://registration.example/MD5Decrypt.asmx", "SubmitProductReg", ht);
                m = JsonConvert.DeserializeObject<RegisterReturnModel>(messageobj);
            }
            catch (Exception e)
            {
                // Any SOAP or JSON failure returns here, before the database step, so nothing is
                // written locally.
                return "注册时发生网络错误，请重试！";
            }
            // A JSON "null" response deserializes to null, which leaves result empty while the
            // local row is still saved.
            if (m != null)
            {
                result = m.ReMessage;
            }
            bool hasRecord = false;
            // Opened only after the remote call returns; the row is written whatever message the
            // service sent back.
            using (var tran = IocInstance.Resolve<TelriDor.DbConnection.IDbContextFactory>("").CreateFxMaster())
            {

                try
                {
                    TelriDor.DbConnection.SqlDbParameters dbParameters = new TelriDor.DbConnection.SqlDbParameters();
                    dbParameters.Add("@CodeNumber", requestId);

                    string strSql = string.Format(@" SELECT COUNT(*) FROM dbo.Wlt_Sys_RegMain WHERE CodeNumber=@CodeNumber ");
                    DataTable dt = tran.QueryDataTable(strSql, dbParameters, null, null, CommandType.Text, true);
                    // COUNT(*) always yields one row; a value above zero means this request id
                    // already has a row.
                    if (dt.Rows.Count > 0 && Convert.ToInt32(dt.Rows[0][0]) > 0)
                    {
                        hasRecord = true;
                    }

                    TelriDor.DbConnection.SqlDbParameters dbParameters2 = new TelriDor.DbConnection.SqlDbParameters();
                    dbParameters2.Add("@CodeNumber", requestId);
                    dbParameters2.Add("@DesCode", data.Descode.Trim());
                    dbParameters2.Add("@Company", data.Company.Trim());
                    dbParameters2.Add("@ProName", data.ProName.Trim());
                    dbParameters2.Add("@CityName", data.CityName.Trim());
                    dbParameters2.Add("@Person", data.Person.Trim());
                    dbParameters2.Add("@Mobile", data.Mobile.Trim());
                    dbParameters2.Add("@RegUserNum", data.ReguserNum.Trim());
                    dbParameters2.Add("@PayType", data.PayType.Trim());
                    dbParameters2.Add("@RegTypeID", "00001");
                    dbParameters2.Add("@EditionCode", "TYFX");
                    dbParameters2.Add("@GraspEdition", GetDog());
                    // RegStatus and Comment are reset on both paths: through parameters on insert,
                    // and through the literals '0' and '' in the UPDATE text.
                    dbParameters2.Add("@RegStatus", "0");
                    dbParameters2.Add("@Comment", "");
                    string strSql2 = "";
                    if (hasRecord)
                    {
                        strSql2 = string.Format(@"UPDATE dbo.Wlt_Sys_RegMain SET DesCode=@DesCode,Company=@Company,ProName=@ProName,CityName=@CityName,Person=@Person,Mobile=@Mobile,
	                                                    RegUserNum=@RegUserNum,PayType=@PayType,RegTypeID=@RegTypeID,EditionCode=@EditionCode,GraspEdition=@GraspEdition,RegStatus='0',Comment=''
                                                    WHERE CodeNumber=@CodeNumber    ");
                    }
                    else
                    {
                        strSql2 = string.Format(@"INSERT INTO dbo.Wlt_Sys_RegMain ( CodeNumber, DesCode, Company, ProName,CityName, Person, Mobile, 
	                                                    RegUserNum,PayType, RegTypeID, EditionCode, GraspEdition, RegStatus, Comment )
                                                    VALUES  ( @CodeNumber, @DesCode,@Company,@ProName,@CityName,@Person,@Mobile,@RegUserNum,@PayType, @RegTypeID,
                                                              @EditionCode,@GraspEdition,@RegStatus, @Comment ) ");
                    }

                    tran.Execute(strSql2, dbParameters2);
                }
                catch (Exception e)
                {
                    // A database error replaces the service's message with this text, even though
                    // the remote call has already returned.
                    return "注册时发生网络错误，请重试！";
                }



            }
            // On success this is the service's ReMessage, or empty when the response was null.
            return result;

        }



        //查询注册信息
        public System.Data.DataTable GetRegisterMain(long companyID)
        {
            try
            {
                using (var tran = IocInstance.Resolve<TelriDor.DbConnection.IDbContextFactory>("").CreateFxMaster())
                {

                    Other.UtilityClass tempClass = new Other.UtilityClass();
                    string CodeNumber = tempClass.GetCodeNumberForRegister(companyID);//可以取出 注册码
                    TelriDor.DbConnection.SqlDbParameters dbParameters = new TelriDor.DbConnection.SqlDbParameters();
                    dbParameters.Add("@CodeNumber", CodeNumber);
                    // Reads Wlt_Sys_RegDetail, not the Wlt_Sys_RegMain table that SaveRegistInfo
                    // writes, using the register code obtained for the company.
                    string strSql =
                        string.Format(@"SELECT TOP 1 SysID,DesCode, Company, ProName, CityName,
                                                           Person, Mobile, RegUserNum, PayType
                                                    FROM [dbo].[Wlt_Sys_RegDetail] WHERE CodeNumber=@CodeNumber ; ");

                    return tran.QueryDataTable(strSql, dbParameters, null, null, CommandType.Text, true);

                }

            }
            catch (Exception ex)
            {
                // Rethrows as a plain Exception carrying only the message, so Initialize fails
                // with that text but without the original type or stack.
                throw new Exception(ex.Message);
            }
        }


        /// <summary>
        /// Its result feeds the request id, the GraspDogNo service field and the GraspEdition
        /// column; SaveRegistInfo calls it separately for each of these.
        /// </summary>
        public string GetDog()
        {
            return "";
        }

        public List<Province> Provincelist()
        {
            List<Province> list = new List<Province>();
            //全部省
            System.Xml.XmlDocument xmlProvinceCity = new System.Xml.XmlDocument();
            System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
            //目录：名字空间.UIPage.目录.文件名
            string path = assembly.GetName().Name + ".UIPage.Other.省市区.xml";
            // GetManifestResourceStream returns null when no resource has this exact name, and
            // loading then fails, so the name must match the assembly name plus the resource's
            // folder path.
            System.IO.Stream stream = assembly.GetManifestResourceStream(path);
            xmlProvinceCity.Load(stream);
            // Each child element of the ProvinceCity root is one province, and its element name
            // serves as both id and display name. That is what lets Initialize pass a saved
            // province name to Citylist.
            foreach (System.Xml.XmlNode xnp in xmlProvinceCity.SelectSingleNode("/ProvinceCity").ChildNodes)
            {
                Province p = new Province();
                p.PID = xnp.Name;
                p.ProvinceName = xnp.Name;
                list.Add(p);
            }
            return list;
        }

        public string GetCityList(string pid)
        {
            return JsonConvert.SerializeObject(Citylist(pid));
        }

        [Carpa.Web.Ajax.WebMethod]
        public List<City> Citylist(string pid)
        {

            System.Xml.XmlDocument xmlProvinceCity = new System.Xml.XmlDocument();

            List<City> list = new List<City>();
            System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
            string path = assembly.GetName().Name + ".UIPage.Other.省市区.xml";
            System.IO.Stream stream = assembly.GetManifestResourceStream(path);
            xmlProvinceCity.Load(stream);

            // pid becomes an element step in the XPath. An unknown name returns an empty list, an
            // empty pid gives "/ProvinceCity//City", which selects every City element, and
            // characters not allowed in XPath make SelectNodes throw.
            string xpath = string.Format("/ProvinceCity/{0}/City", pid);

            foreach (System.Xml.XmlNode xn in xmlProvinceCity.SelectNodes(xpath))
            {
                City c = new City();
                // CID and CityName both come from the Name attribute, and a City element without
                // one causes a NullReferenceException; ZipCode is never set.
                c.CID = xn.Attributes["Name"].Value;
                c.PID = pid;
                c.CityName = xn.Attributes["Name"].Value;
                list.Add(c);
            }
            return list;

        }
        //省
        public class Province
        {
            /// <summary>
            /// Set to the XML element name, the same value as ProvinceName.
            /// </summary>
            public string PID { get; set; }

            public string ProvinceName { get; set; }
        }
        //市
        public class City
        {
            public string CID { get; set; }
            public string PID { get; set; }
            public string CityName { get; set; }
            public string ZipCode { get; set; }
        }

        private string GenerateId()
        {
            // Multiplies (byte + 1) over all 16 GUID bytes into a long; bytes 0 and 1, for
            // example, contribute factors 1 and 2. In the default unchecked context the product
            // wraps modulo 2^64.
            long i = 1;
            foreach (byte b in Guid.NewGuid().ToByteArray())
                i *= ((int)b + 1);
            // Subtracting the current tick count and formatting with x gives lowercase hex of the
            // two's-complement value, so a negative result prints as 16 hex digits starting with 8
            // to f.
            return string.Format("{0:x}", i - DateTime.Now.Ticks);
        }

    }
}
