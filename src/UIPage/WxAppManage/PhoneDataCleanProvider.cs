/*
 * Supplies the WeChat user grid. SetQueryParams copies trimmed Mobile and Person filters, and
 * Query turns them into optional LIKE conditions over active users joined to active employees,
 * returning the rows as a DataTable.
 */
using System.Data;
using Carpa.Web;
using Carpa.Web.Script;
using TelriDor.DbConnection;
using TelriDor.Web;
using TelriDor.Web.Core.DataProviderQuery;
using TelriDor.Web.Core.Pages;
using TelriDor.Web.FrameWorks;

namespace TelriDor.MiniAppService.UIPage.WxAppManage
{
    [System.Serializable]
    public class PhoneDataCleanProvider : MemoryDataProviderBase<WxAppUserPageParam>
    {
        public PhoneDataCleanProvider(WxAppUserPageParam pageParams)
            : base(ConnectionUtils.GetSessionConnectionString, pageParams, false)
        {

        }

        /// <summary>
        /// Each non-empty filter adds one AND clause. Both parameters are bound either way, and an
        /// unused one is not referenced by the SQL. With empty filters, every row with Deleted=0 is
        /// returned.
        /// </summary>
        protected override DataTable Query()
        {
            try
            {
                using (IDbContext context = IocInstance.Resolve<IDbContextFactory>(string.Empty).Create())
                {
                    string strWhere = "";
                    if (!string.IsNullOrEmpty(queryParams.Mobile))
                    {
                        strWhere += string.Format(" AND WC.Mobile LIKE @Mobile ");
                    }
                    if (!string.IsNullOrEmpty(queryParams.Person))
                    {
                        strWhere += string.Format(" AND WC.Person LIKE @Person ");
                    }

                    // Wrapping the value in % gives a contains-match: Mobile "138" becomes "%138%"
                    // and matches any number holding 138.
                    SqlDbParameters strParams = new SqlDbParameters();
                    strParams.Add("@Mobile", "%" + queryParams.Mobile + "%");
                    strParams.Add("@Person", "%" + queryParams.Person + "%");

                    // The LEFT JOIN keeps users with no active employee match, and their FullName
                    // is then null. The last two columns are the same constant text on every row.
                    string strsql = string.Format(@"
                        SELECT WC.SysID,WC.LoginID,BE.FullName, WC.Mobile, WC.Person, WC.PassWord, WC.Comment,'修改' Edit,'删除' Deleted
                        FROM dbo.Wlt_Sys_WeChatUser WC
                        LEFT JOIN Bas_Employee BE ON WC.LoginID=BE.EID AND BE.Deleted=0
                        WHERE WC.Deleted=0 {0} 
                    ", strWhere);
                    return context.QueryDataTable(strsql, strParams);
                }
            }
            catch (System.Exception ex)
            {
                // Callers receive a plain Exception that carries only the original message.
                throw new System.Exception(ex.Message);
            }
        }

        public override void SetQueryParams(WxAppUserPageParam pageParams)
        {
            // AsEmptyIfNull turns a null filter into an empty one, which Query reads as no filter.
            queryParams.Mobile = pageParams.Mobile.AsEmptyIfNull().Trim();
            queryParams.Person = pageParams.Person.AsEmptyIfNull().Trim();
        }
    }
}
