/*
 * Serves three lookups against the ERP database named by each request's dbname: login users joined
 * to their employee records, employee records, and stock quantities per product. Each public
 * method deserializes the request from Param, opens a database context through the resolved
 * factory, builds SQL text from the request fields, runs it, and wraps the rows in an
 * ExecuteResult. The two list methods share one scheme: optional WHERE fragments, an ORDER BY that
 * falls back to e.EID asc, and row_number paging. The stock method instead joins one query per
 * requested product with union all. Any exception is logged and turned into an ERROR result
 * carrying its message.
 */
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Invoker.Basic;
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using TelriDor.MiniAppService.Dto.Input.Grasp;
using TelriDor.MiniAppService.Dto.Output.Grasp;
using Newtonsoft.Json;

namespace TelriDor.MiniAppService.Invoker.Grasp
{
    /// <summary>
    /// API接口中转通道
    /// </summary>
    public partial class GraspApiInvoker : BasicInvoker, IBasicInvoker
    {
        #region 获取登录帐户列表
        /// <summary>
        /// Returns one page of Sys_Loginuser rows joined to Bas_Employee on EID, filtered by
        /// querymode and includeinstop and ordered by sortparam.
        /// </summary>
        public ExecuteResult GetLoginUserList()
        {
            // Created before the try so the catch can return it too; on failure its list is
            // whatever the model starts with.
            var responModel = new GetLoginUserListResModel();

            try
            {
                // Param holds the request JSON; a malformed body throws here and is reported
                // through the catch as an ERROR result.
                GetLoginUserListReqModel modelReq = JsonConvert.DeserializeObject<GetLoginUserListReqModel>(Param.ToString());
                // The connection string is looked up by the request's dbname, so each call can
                // target a different database; the context is disposed when the block ends.
                using (var dbContext = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(modelReq.dbname)))
                {
                    string strsql = string.Empty;
                    string strWhere = string.Empty;
                    // Every branch below appends to this, so the OVER clause is never left as a
                    // bare order by.
                    string strOrderby = "order by ";
                    // ByLineList and any unrecognised querymode add no filter, so all login users
                    // are paged through.
                    if (modelReq.querymode != "ByLineList")
                    {
                        if (modelReq.querymode == "BySeach")
                        {
                            // Search applies only when both searchvalue and searchtype are given;
                            // otherwise BySeach adds no filter.
                            if (!string.IsNullOrEmpty(modelReq.searchvalue) && !string.IsNullOrEmpty(modelReq.searchtype))
                            {
                                if (modelReq.searchtype == "Default")
                                {
                                    // The search value is bound as @searchvalue wrapped in % on
                                    // both sides, so this matches substrings of the full name,
                                    // user code or pycode.
                                    strWhere += " AND (e.fullname like @searchvalue OR e.usercode like @searchvalue OR e.pycode like @searchvalue )";
                                }
                                else if (IsSafeSqlName(modelReq.searchtype))
                                {
                                    // A searchtype other than Default is used as a column
                                    // expression only if IsSafeSqlName accepts it, for example
                                    // e.FullName; anything else, such as a value containing a
                                    // space, drops the filter without an error.
                                    strWhere += " AND " + modelReq.searchtype + " like @searchvalue";
                                }
                            }
                        }
                        else if (modelReq.querymode == "ByID")
                        {
                            // ByID restricts to the EIDs passed as the eids list parameter.
                            strWhere += " AND e.eid in @eids ";
                        }
                    }
                    // Only the value "0" hides rows marked deleted; an empty or any other value
                    // includes them.
                    if (!string.IsNullOrEmpty(modelReq.includeinstop) && modelReq.includeinstop == "0")
                    {
                        strWhere += " and e.deleted = '0' ";
                    }
                    if (!string.IsNullOrEmpty(modelReq.sortparam))
                    {
                        if (modelReq.sortparam == "Default")
                        {
                            strOrderby += " e.EID asc";
                        }
                        else if (IsSafeSqlName(modelReq.sortparam))
                        {
                            // sorttype 0 gives desc, 1 gives asc, and anything else leaves the
                            // direction off, which SQL Server treats as ascending.
                            strOrderby += modelReq.sortparam;
                            if (modelReq.sorttype == "0")
                            {
                                strOrderby += " desc";
                            }
                            else if (modelReq.sorttype == "1")
                            {
                                strOrderby += " asc";
                            }
                        }
                        else
                        {
                            // A sortparam rejected by IsSafeSqlName falls back to the default
                            // order instead of failing.
                            strOrderby += " e.EID asc";
                        }
                    }
                    else
                    {
                        strOrderby += " e.EID asc";
                    }
                    // Paging maps to a window of rows: with pagesize 20 and pagenum 3, startpage
                    // is 60 and endpage is 40, so TOP 60 rows are numbered and rows 41 to 60 are
                    // returned. Pages start at 1; a missing or non-numeric pagesize or pagenum
                    // throws here and ends in the catch.
                    int startpage = int.Parse(modelReq.pagesize) * int.Parse(modelReq.pagenum);
                    int endpage = int.Parse(modelReq.pagesize) * (int.Parse(modelReq.pagenum) - 1);
                    // Only the filter, the ordering and the two page bounds are formatted into the
                    // text; search and id values travel as parameters.
                    strsql = string.Format(@"select erpeid,typeid,etypecode,etypename,namepy,comment
                                    from (
                                    select top {0} row_number() over({1}) as rownumber,
                                        u.EID as erpeid,e.typeid,e.UserCode as etypecode,e.FullName as etypename,e.PyCode as  namepy,u.Remarks comment 
                                    from Sys_Loginuser u
                                    INNER JOIN Bas_Employee e on u.EID=e.EID
                                    where 1=1  {2}
                                    ) temp_row
                                    where rownumber>{3};", startpage, strOrderby, strWhere, endpage);

                    var modelList = dbContext
                    .Query<GetLoginUserList_LoginUser>(strsql, new { eids = modelReq.eids, searchvalue = "%" + modelReq.searchvalue + "%" })
                    .ToList();
                    // basedatalist is assigned only when rows came back, so an empty page leaves
                    // the model's default value in place.
                    if (modelList.Count > 0)
                    { responModel.basedatalist = modelList; }
                    
                }
                return new ExecuteResult(ResCodeEnum.SUCCESS, "成功", "", responModel);
            }
            catch (Exception ex)
            {
                // Only the message is logged, not the stack trace; the caller receives the same
                // text in the result.
                Logger.Error("指尖工厂接口：GetLoginUserList ,错误内容:" + ex.Message);
                return new ExecuteResult(ResCodeEnum.ERROR, ex.Message, "", responModel);
            }
        }
        #endregion

        #region 获取员工资料
        /// <summary>
        /// Returns one page of Bas_Employee rows joined to Bas_Employee_Assist for the comment,
        /// built the same way as GetLoginUserList but with class, line-list and search filters of
        /// its own.
        /// </summary>
        public ExecuteResult GetEmployeeList()
        {
            var responModel = new GetEmployeeListResModel();

            try
            {
                GetEmployeeListReqModel modelReq = JsonConvert.DeserializeObject<GetEmployeeListReqModel>(Param.ToString());
                using (var dbContext = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(modelReq.dbname)))
                {
                    string strsql = string.Empty;
                    string strWhere = string.Empty;
                    string strOrderby = "order by ";

                    // ByClass and ByLineList both restrict to rows whose ParID equals the given
                    // parid.
                    if (modelReq.querymode == "ByClass")
                    {
                        strWhere += " AND e.ParID = @parid ";
                    }
                    else if (modelReq.querymode == "ByLineList")
                    {
                        strWhere += " AND e.ParID = @parid ";
                    }
                    else if (modelReq.querymode == "BySeach")
                    {
                        if (!string.IsNullOrEmpty(modelReq.searchvalue) && !string.IsNullOrEmpty(modelReq.searchtype))
                        {
                            if (modelReq.searchtype == "Default")
                            {
                                strWhere += " AND (e.fullname like @searchvalue OR e.usercode like @searchvalue OR e.pycode like @searchvalue )";
                            }
                            else if (IsSafeSqlName(modelReq.searchtype)) {
                                strWhere += " AND " + modelReq.searchtype + " like @searchvalue";
                            }
                        }
                        // In search mode this condition is added even when no search value is
                        // given, limiting results to rows whose sonnum and soncount are both zero.
                        strWhere += " and e.sonnum=0 and e.soncount=0";
                    }
                    else if (modelReq.querymode == "ByID")
                    {
                        // ByID matches on typeid, not EID, using the etypeids list.
                        strWhere += " AND e.typeid in @etypeids ";
                    }
                    if (!string.IsNullOrEmpty(modelReq.includeinstop) && modelReq.includeinstop == "0") {
                        strWhere += " and e.deleted = '0' ";
                    }
                    if (!string.IsNullOrEmpty(modelReq.sortparam))
                    {
                        if (modelReq.sortparam == "Default")
                        {
                            strOrderby += " e.EID asc";
                        }
                        else if (IsSafeSqlName(modelReq.sortparam))
                        {
                            strOrderby += modelReq.sortparam;
                            if (modelReq.sorttype == "0")
                            {
                                strOrderby += " desc";
                            }
                            else if (modelReq.sorttype == "1")
                            {
                                strOrderby += " asc";
                            }
                        }
                        else
                        {
                            strOrderby += " e.EID asc";
                        }
                    }
                    else
                    {
                        strOrderby += " e.EID asc";
                    }
                    // Same paging rule as GetLoginUserList: pagesize 10 and pagenum 1 give TOP 10
                    // and rownumber > 0, i.e. rows 1 to 10.
                    int startpage = int.Parse(modelReq.pagesize) * int.Parse(modelReq.pagenum);
                    int endpage = int.Parse(modelReq.pagesize) * (int.Parse(modelReq.pagenum) - 1);
                    // deleted is cast to one-character text and returned as the isstop column.
                    strsql = string.Format(@"select erpeid ,typeid,parid,sonnum,etypecode,etypename,namepy,isstop,comment
                                    from (
                                    select top {0} row_number() over({1}) as rownumber,
                                         e.eid as erpeid ,e.typeid,e.parid,e.sonnum,e.usercode as etypecode, e.fullname as etypename,e.pycode as namepy,cast(e.deleted as varchar(1)) as isstop,ea.comment as comment  
                                        from Bas_Employee e
                                        INNER JOIN Bas_Employee_Assist ea ON e.EID = ea.EID
                                        where 1 = 1 {2}
                                    ) temp_row
                                    where rownumber>{3};", startpage, strOrderby, strWhere, endpage);

                    // parid, etypeids and searchvalue are always supplied; the SQL only uses the
                    // ones its filters mention.
                    var modelList = dbContext
                    .Query<Employee>(strsql,new { parid = modelReq.parid, etypeids = modelReq.etypeids , searchvalue = "%" + modelReq.searchvalue + "%" })
                    .ToList();
                    if (modelList.Count > 0)
                    { responModel.basedatalist = modelList; }
                    
                }
                return new ExecuteResult(ResCodeEnum.SUCCESS, "成功", "", responModel);
            }
            catch (Exception ex)
            {
                Logger.Error("指尖工厂接口：GetEmployeeList ,错误内容:" + ex.Message);
                return new ExecuteResult(ResCodeEnum.ERROR, ex.Message, "", responModel);
            }
        }
        #endregion

        #region 查询货品库存数量
        /// <summary>
        /// Returns stock totals for each entry in ptypelist, built as one SQL statement with one
        /// SELECT per entry joined by union all and run as a single query.
        /// </summary>
        public ExecuteResult GetPTypeStockQty()
        {
            var responModel = new GetPTypeStockQtyResModel();

            try
            {
                GetPTypeStockQtyReqModel modelReq = JsonConvert.DeserializeObject<GetPTypeStockQtyReqModel>(Param.ToString());
                using (var dbContext = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(modelReq.dbname)))
                {
                    string strsql = string.Empty;
                    // An empty ptypelist adds nothing, so an empty statement is sent; a null list
                    // throws and is reported by the catch.
                    for (int i = 0; i < modelReq.ptypelist.Count; i++) {
                        string strWhere = string.Empty;
                        string strselect = string.Empty;
                        string strGroupBy = string.Empty;
                        // Gather sums across all batches, so the batch columns are blank constants
                        // and nothing extra is grouped.
                        if (!string.IsNullOrEmpty(modelReq.goodsnumbermode) && modelReq.goodsnumbermode == "Gather")
                        {
                            strselect = " ,'' as GoodsNumber,'' as ProduceDate,'' as ValidDate ";
                            strGroupBy = "";
                        }
                        if (!string.IsNullOrEmpty(modelReq.goodsnumbermode) && modelReq.goodsnumbermode == "Detail")
                        {
                            // If any of the three batch fields is set, all three become equality
                            // filters; an unset one is compared with an empty string.
                            if (!string.IsNullOrEmpty(modelReq.ptypelist[i].goodsnumber) || !string.IsNullOrEmpty(modelReq.ptypelist[i].producedate) || !string.IsNullOrEmpty(modelReq.ptypelist[i].validdate))
                            {
                                strselect += " ,GSQ.GoodsNumber,GSQ.ProduceDate,GSQ.ValidDate ";
                                strGroupBy += " ,GSQ.GoodsNumber,GSQ.ProduceDate,GSQ.ValidDate ";
                                // Values here are written into the SQL as quoted literals through
                                // SqlText, unlike the parameters used by the list methods.
                                strWhere +=
                                    " AND GSQ.GoodsNumber='" + SqlText(modelReq.ptypelist[i].goodsnumber) + "'" +
                                    " AND GSQ.ProduceDate='" + SqlText(modelReq.ptypelist[i].producedate) + "'" +
                                    " AND GSQ.ValidDate='" + SqlText(modelReq.ptypelist[i].validdate) + "' ";

                            }
                            else {
                                strselect += " ,'' as GoodsNumber,'' as ProduceDate,'' as ValidDate ";
                            }
                        }
                        // An erpitemid of "0" is treated like a missing one: erpitemid comes back
                        // blank and quantities are summed across items.
                        if (!string.IsNullOrEmpty(modelReq.ptypelist[i].erpitemid) && modelReq.ptypelist[i].erpitemid != "0")
                        {
                            strselect += " ,IT.ItemID as erpitemid ";
                            strGroupBy += " ,IT.ItemID ";
                            strWhere += " AND it.ItemID='" + SqlText(modelReq.ptypelist[i].erpitemid) + "' ";
                        }
                        else {
                            // Each branch adds the same number of columns in the same order, and
                            // goodsnumbermode is read once for the whole request, so the pieces
                            // joined by union all line up.
                            strselect += " ,'' as erpitemid ";
                        }
                        // With a warehouse id, A totals the product across all warehouses and B
                        // totals it within erpkid only; the LEFT JOIN keeps A's rows and
                        // substitutes 0 and empty text when that warehouse holds none.
                        if (!string.IsNullOrEmpty(modelReq.ptypelist[i].erpkid))
                        {
                            strsql += @"SELECT A.*,ISNULL(B.ktypebaseqty,0) as ktypebaseqty,ISNULL(B.ktypeauxunitqty,'') as ktypeauxunitqty FROM (
                                            select GSQ.PID as erppid,p.PTypeID " + strselect + @"  ,dbo.FN_Aps_NumberClearZero(SUM(GSQ.Qty)) as stockbaseqty,[dbo].[FN_Aps_SwapperAuxUnitQty](CAST(SUM(GSQ.Qty) as VARCHAR(30)),P.PTypeID) stockauxunitqty 
                                            from Main_GoodsStocks_Qty GSQ
                                            left join Bas_PType_Item IT ON IT.ItemID=gsq.ItemID
                                            INNER JOIN dbo.Aps_Bas_PType p ON p.ErpPID=GSQ.PID
                                            where p.PTypeID='" + SqlText(modelReq.ptypelist[i].ptypeid) + "' " + strWhere + @"
                                            GROUP BY GSQ.PID,p.PTypeID " + strGroupBy + @"
                                     )A LEFT JOIN (
                                            select GSQ.PID as erppid,p.PTypeID,dbo.FN_Aps_NumberClearZero(SUM(GSQ.Qty)) as ktypebaseqty,[dbo].[FN_Aps_SwapperAuxUnitQty](CAST(SUM(GSQ.Qty) as VARCHAR(30)),P.PTypeID) ktypeauxunitqty 
                                            from Main_GoodsStocks_Qty GSQ
                                            left join Bas_PType_Item IT ON IT.ItemID=gsq.ItemID
                                            INNER JOIN dbo.Aps_Bas_PType p ON p.ErpPID=GSQ.PID
                                            where p.PTypeID='" + SqlText(modelReq.ptypelist[i].ptypeid) + "' AND GSQ.KID='" + SqlText(modelReq.ptypelist[i].erpkid) + "' " + strWhere + @"
                                            GROUP BY GSQ.PID,p.PTypeID 
                                     )B ON A.erppid=B.erppid AND A.PTypeID=B.PTypeID";
                        }
                        else {
                            // Without a warehouse id, the warehouse columns are the constants '0'
                            // and '' so this piece has the same columns as the joined form.
                            strsql += @"select GSQ.PID as erppid,p.PTypeID " + strselect + @"  ,dbo.FN_Aps_NumberClearZero(SUM(GSQ.Qty)) as stockbaseqty,[dbo].[FN_Aps_SwapperAuxUnitQty](CAST(SUM(GSQ.Qty) as VARCHAR(30)),P.PTypeID) stockauxunitqty,'0' as ktypebaseqty,'' as ktypeauxunitqty 
                                        from Main_GoodsStocks_Qty GSQ
                                        left join Bas_PType_Item IT ON IT.ItemID=gsq.ItemID
                                        INNER JOIN dbo.Aps_Bas_PType p ON p.ErpPID=GSQ.PID
                                        where p.PTypeID='" + SqlText(modelReq.ptypelist[i].ptypeid) + "' " + strWhere + @"
                                        GROUP BY GSQ.PID,p.PTypeID " + strGroupBy;
                        }
                        // union all goes between entries but not after the last: three entries get
                        // two separators. Duplicate entries produce duplicate rows.
                        if ((i + 1) != modelReq.ptypelist.Count)
                        {
                            strsql += " union all ";
                        }
                    }
                    // No parameter object is passed; every value is already inside the SQL text.
                    var modelList = dbContext.Query<ptypestocklist>(strsql).ToList();
                    // Assigned even when empty, unlike the list methods.
                    responModel.ptypestocklist = modelList;
                }
                // Success here carries an empty message rather than the text the other methods
                // use.
                return new ExecuteResult(ResCodeEnum.SUCCESS, "", "", responModel);
            }
            catch (Exception ex)
            {
                Logger.Error("指尖工厂接口：GetPTypeStockQty ,错误内容:" + ex.Message);
                return new ExecuteResult(ResCodeEnum.ERROR, ex.Message, "", responModel);
            }
        }
        #endregion

        /// <summary>
        /// Accepts names that start with a letter or underscore followed by letters, digits,
        /// underscores or dots, such as e.FullName; spaces, quotes, brackets and commas fail, so
        /// "e.FullName desc" is rejected.
        /// </summary>
        private static bool IsSafeSqlName(string name)
        {
            return !string.IsNullOrEmpty(name) && Regex.IsMatch(name, @"^[A-Za-z_][A-Za-z0-9_\.]*$");
        }

        /// <summary>
        /// Turns null into an empty string and doubles each apostrophe so the value stays inside a
        /// single-quoted SQL literal: it's becomes it''s.
        /// </summary>
        private static string SqlText(string value)
        {
            return (value ?? string.Empty).Replace("'", "''");
        }
    }

  
}
