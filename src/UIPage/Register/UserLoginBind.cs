/*
 * Lists and removes phone device bindings stored in Wlt_Sys_UserLoginBind for the session's
 * account set. PhoneUserLoginBind puts a PhoneUserLoginBindDataProvider in the page Context for
 * the paged list and exposes two web methods: one returns the same filtered list for a posted
 * PhoneUserLoginBindEntity, the other deletes one binding. Both list paths build the same SQL,
 * combining optional login-id, device and mobile filters, employee names joined from the session
 * database, and a ZTCode filter. That filter holds the AGUID that GetAccountInfo looks up in
 * FMD_AccountList by the session database name. The provider reads filter values that
 * SetQueryParams has already trimmed.
 */
using System;
using Carpa;
using System.Data;
using Newtonsoft.Json;
using System.Linq;
using TelriDor.DbConnection;
using TelriDor.Web.FrameWorks;
using TelriDor.Web.Core.Pages;
using TelriDor.Web.Core.DataProviderQuery;

namespace TelriDor.MiniAppService.UIPage.Register
{
    public class PhoneUserLoginBind : ParamsPagerController<PhoneUserLoginBindPageParam>
    {
        public override void Initialize()
        {
            base.Initialize();
            // The provider is built from the controller's pageParams and carries its own copy of
            // the list query and of GetAccountInfo.
            Context["phoneuserloginbindlist"] = new PhoneUserLoginBindDataProvider(this.pageParams);
        }

        /// <summary>
        /// 查询绑定手机设备列表
        /// </summary>
        [Carpa.Web.Ajax.WebMethod]
        public DataTable GetPhoneUserLoginBind(PhoneUserLoginBindEntity data)
        {
            try
            {
                using (var tran = IocInstance.Resolve<TelriDor.DbConnection.IDbContextFactory>("").CreateFxMaster())
                {
                    string strLike = "";
                    string[] selectUsers = new string[0];
                    // SelectUser is a comma list of login ids, and each item gets its own
                    // @LoginIDk parameter. "5,7" yields IN (@LoginID0,@LoginID1) with values "5"
                    // and "7"; items are not trimmed here, so "5, 7" passes " 7".
                    if (!string.IsNullOrEmpty(data.SelectUser))
                    {
                        selectUsers = data.SelectUser.Split(',');
                        string[] userParams = new string[selectUsers.Length];
                        for (int k = 0; k < selectUsers.Length; k++)
                        {
                            userParams[k] = "@LoginID" + k;
                        }
                        strLike += string.Format(" AND WSU.LoginID IN ({0}) ", string.Join(",", userParams));
                    }
                    // Device and mobile filters are substring matches, since their values are
                    // wrapped in % below.
                    if (!string.IsNullOrEmpty(data.DeviceID))
                    {
                        strLike += string.Format(" AND WSU.DeviceID LIKE @DeviceID ");
                    }
                    if (!string.IsNullOrEmpty(data.Mobile))
                    {
                        strLike += string.Format(" AND BEA.Mob LIKE @Mobile ");
                    }
                    // The session database name goes straight into the three-part table names,
                    // because SQL object names can't be passed as parameters.
                    string dbname = Web.SessionManager.DataBase;

                    TelriDor.DbConnection.SqlDbParameters dbParameters = new TelriDor.DbConnection.SqlDbParameters();
                    for (int k = 0; k < selectUsers.Length; k++)
                    {
                        dbParameters.Add("@LoginID" + k, selectUsers[k]);
                    }
                    // Both LIKE parameters are added even when their clause is absent; the query
                    // then doesn't reference them.
                    dbParameters.Add("@DeviceID", "%" + data.DeviceID + "%");
                    dbParameters.Add("@Mobile", "%" + data.Mobile + "%");
                    // When GetAccountInfo finds no account, ZTCode is empty and only bindings with
                    // an empty ZTCode match.
                    dbParameters.Add("@ZTCode", GetAccountInfo());

                    // The LEFT JOINs keep bindings that have no login user or no non-deleted
                    // employee, which gives them a null FullName. When the Mob filter is added, it
                    // drops rows without an assist record, since LIKE on NULL is not true. Style
                    // 120 cut to 10 characters leaves only the yyyy-mm-dd date.
                    string strSql = string.Format(
                        @"SELECT WSU.SysID,BE.FullName,WSU.DeviceID,CONVERT(VARCHAR(10),WSU.LoginDate,120) LoginDate
                                                    FROM Wlt_Sys_UserLoginBind WSU
                                                    LEFT JOIN [{1}].[dbo].[Sys_Loginuser] SL ON WSU.LoginID=SL.EID
                                                    LEFT JOIN [{1}].[dbo].[Bas_Employee] BE ON BE.EID = SL.EID AND BE.Deleted='0'
                                                    LEFT JOIN [{1}].[dbo].[Bas_Employee_Assist] BEA ON BEA.EID = BE.EID
                                                    WHERE 1=1 AND ZTCode=@ZTCode {0} ", strLike, dbname);
                    return tran.QueryDataTable(strSql, dbParameters, null, null, CommandType.Text, true);
                }
            }
            catch (Exception ex)
            {
                // Rethrown as a plain Exception carrying only the message text.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// 解绑手机设备
        /// </summary>
        [Carpa.Web.Ajax.WebMethod]
        public bool UnbindPhoneUserLoginBind(string SysID)
        {
            try
            {
                using (var tran = IocInstance.Resolve<TelriDor.DbConnection.IDbContextFactory>("").CreateFxMaster())
                {
                    // An empty or null SysID returns false without running any SQL.
                    if (!string.IsNullOrEmpty(SysID))
                    {
                        TelriDor.DbConnection.SqlDbParameters dbParameters = new TelriDor.DbConnection.SqlDbParameters();
                        dbParameters.Add("@SysID", SysID);
                        // ZTCode is matched too, so a SysID belonging to another account set
                        // deletes nothing and returns false.
                        dbParameters.Add("@ZTCode", GetAccountInfo());

                        string strSql = string.Format(
                            @" DELETE FROM dbo.Wlt_Sys_UserLoginBind WHERE SysID=@SysID AND ZTCode=@ZTCode ");
                        // True when at least one row was deleted.
                        if (tran.Execute(strSql, dbParameters) > 0)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }


        //获取物流形式帐套
        private string GetAccountInfo()
        {
            string result = "";
            string dbname = TelriDor.Web.SessionManager.DataBase;
            // Without a session database name no context is opened, and the empty string is
            // returned.
            if (dbname.IsNullOrWhiteSpace()) { return result; }
            using (var tran = IocInstance.Resolve<TelriDor.DbConnection.IDbContextFactory>("").CreateFxMaster())
            {

                TelriDor.DbConnection.SqlDbParameters dbParameters = new TelriDor.DbConnection.SqlDbParameters();
                dbParameters.Add("@DBName", dbname);

                DataTable dt = tran.QueryDataTable(string.Format(
                    @" SELECT AGUID, DBName, Used FROM dbo.FMD_AccountList WHERE DBName=@DBName "), dbParameters, null, null, CommandType.Text, true);
                if (dt.Rows.Count > 0)
                {
                    // Only the first row's AGUID is used if several rows share the database name.
                    result = dt.Rows[0]["AGUID"].ToString();
                }
                return result;
            }
        }
    }

    //手机绑定 EntityClass
    public class PhoneUserLoginBindEntity
    {
        /// <summary>
        /// The lowercase JSON keys sent by the client map onto these properties.
        /// </summary>
        [JsonProperty("selectuser")]
        public string SelectUser { get; set; }
        /// <summary>
        /// DeviceID and Mobile default to empty, so a missing key skips their filters. SelectUser
        /// has no default and is null when absent, which the IsNullOrEmpty check also skips.
        /// </summary>
        [JsonProperty("deviceid")]
        public string DeviceID { get; set; } = "";
        [JsonProperty("mobile")]
        public string Mobile { get; set; } = "";
    }

    /// <summary>
    /// Holds the same filter fields as the entity; the provider's SetQueryParams trims them before
    /// Query uses them.
    /// </summary>
    [Serializable]
    public class PhoneUserLoginBindPageParam : PageBaseParams
    {
        public string SelectUser { get; set; }
        public string DeviceID { get; set; } = "";
        public string Mobile { get; set; } = "";
    }


    [Serializable]
    public class PhoneUserLoginBindDataProvider : MemoryDataProviderBase<PhoneUserLoginBindPageParam>
    {
        /// <summary>
        /// Passes the session connection-string source, these page params and false to the base
        /// provider.
        /// </summary>
        public PhoneUserLoginBindDataProvider(PhoneUserLoginBindPageParam pageParams)
            : base(TelriDor.DbConnection.ConnectionUtils.GetSessionConnectionString, pageParams, false) { }

        /// <summary>
        /// Same SQL and parameter scheme as GetPhoneUserLoginBind, but the filter values come from
        /// the queryParams stored by SetQueryParams.
        /// </summary>
        protected override DataTable Query()
        {
            try
            {
                using (var tran = IocInstance.Resolve<TelriDor.DbConnection.IDbContextFactory>("").CreateFxMaster())
                {
                    string strLike = "";
                    string[] selectUsers = new string[0];
                    if (!string.IsNullOrEmpty(this.queryParams.SelectUser))
                    {
                        // Split happens after SetQueryParams trimmed only the whole string, so
                        // spaces after commas stay in the individual ids.
                        selectUsers = this.queryParams.SelectUser.Split(',');
                        string[] userParams = new string[selectUsers.Length];
                        for (int k = 0; k < selectUsers.Length; k++)
                        {
                            userParams[k] = "@LoginID" + k;
                        }
                        strLike += string.Format(" AND WSU.LoginID IN ({0}) ", string.Join(",", userParams));
                    }
                    if (!string.IsNullOrEmpty(this.queryParams.DeviceID))
                    {
                        strLike += string.Format(" AND WSU.DeviceID LIKE @DeviceID ");
                    }
                    if (!string.IsNullOrEmpty(this.queryParams.Mobile))
                    {
                        strLike += string.Format(" AND BEA.Mob LIKE @Mobile ");
                    }
                    string dbname = Web.SessionManager.DataBase;

                    TelriDor.DbConnection.SqlDbParameters dbParameters = new TelriDor.DbConnection.SqlDbParameters();
                    for (int k = 0; k < selectUsers.Length; k++)
                    {
                        dbParameters.Add("@LoginID" + k, selectUsers[k]);
                    }
                    dbParameters.Add("@DeviceID", "%" + this.queryParams.DeviceID + "%");
                    dbParameters.Add("@Mobile", "%" + this.queryParams.Mobile + "%");
                    // Uses this class's own GetAccountInfo, which performs the same lookup as the
                    // controller's.
                    dbParameters.Add("@ZTCode", GetAccountInfo());

                    string strSql = string.Format(
                        @"SELECT WSU.SysID,BE.FullName,WSU.DeviceID,CONVERT(VARCHAR(10),WSU.LoginDate,120) LoginDate
                                                    FROM Wlt_Sys_UserLoginBind WSU
                                                    LEFT JOIN [{1}].[dbo].[Sys_Loginuser] SL ON WSU.LoginID=SL.EID
                                                    LEFT JOIN [{1}].[dbo].[Bas_Employee] BE ON BE.EID = SL.EID AND BE.Deleted='0'
                                                    LEFT JOIN [{1}].[dbo].[Bas_Employee_Assist] BEA ON BEA.EID = BE.EID
                                                    WHERE 1=1 AND ZTCode=@ZTCode {0} ", strLike, dbname);

                    return tran.QueryDataTable(strSql, dbParameters, null, null, CommandType.Text, true);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        public override void SetQueryParams(PhoneUserLoginBindPageParam pageParams)
        {
            // Each value goes through AsEmptyIfNull and then Trim. Only the outer ends of
            // SelectUser are trimmed, so " 5, 7 " becomes "5, 7" and the second id still carries a
            // leading space.
            pageParams.SelectUser = pageParams.SelectUser.AsEmptyIfNull().Trim();
            pageParams.DeviceID = pageParams.DeviceID.AsEmptyIfNull().Trim();
            pageParams.Mobile = pageParams.Mobile.AsEmptyIfNull().Trim();
            // Stores the same object it received, so the caller's params object is modified as
            // well.
            this.queryParams = pageParams;
        }

        //获取物流形式帐套
        private string GetAccountInfo()
        {
            string result = "";
            string dbname = TelriDor.Web.SessionManager.DataBase;
            // Same lookup as the controller's version: an empty session database name gives "",
            // otherwise the first matching row's AGUID is returned.
            if (dbname.IsNullOrWhiteSpace()) { return result; }
            using (var tran = IocInstance.Resolve<TelriDor.DbConnection.IDbContextFactory>("").CreateFxMaster())
            {

                TelriDor.DbConnection.SqlDbParameters dbParameters = new TelriDor.DbConnection.SqlDbParameters();
                dbParameters.Add("@DBName", dbname);

                DataTable dt = tran.QueryDataTable(string.Format(
                    @" SELECT AGUID, DBName, Used FROM dbo.FMD_AccountList WHERE DBName=@DBName "), dbParameters, null, null, CommandType.Text, true);
                if (dt.Rows.Count > 0)
                {
                    result = dt.Rows[0]["AGUID"].ToString();
                }
                return result;
            }
        }
    }
}
