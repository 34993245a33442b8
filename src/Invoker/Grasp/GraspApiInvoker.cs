/*
 * Routes a named request to a query handler and wraps the outcome in an ExecuteResult. The
 * handlers read workshop stock, workshop records and supplier/customer records from a database
 * chosen per request. Invoke lower-cases MethodName and switches on it. Each handler deserializes
 * Param into its request model, opens a context for the connection string built from the request's
 * dbname, builds SQL text from request fields and maps the rows into a response model. Handlers
 * catch every exception, log its message and return an ERROR result that still carries the model.
 * Caller-supplied column or sort names are concatenated into SQL only after IsSafeSqlIdentifier
 * accepts them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using Carpa.Dependency;
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Input.Grasp;
using TelriDor.MiniAppService.Dto.Output;
using TelriDor.MiniAppService.Dto.Output.Grasp;
using TelriDor.MiniAppService.Invoker.Basic;
using Newtonsoft.Json;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using Dapper;

namespace TelriDor.MiniAppService.Invoker.Grasp
{
    /// <summary>
    /// 指尖工厂接口
    /// </summary>
    public partial class GraspApiInvoker : BasicInvoker, IBasicInvoker
    {
        /// <summary>
        /// Forwards the service type, method name and parameter object unchanged to BasicInvoker
        /// and adds no state of its own.
        /// </summary>
        public GraspApiInvoker(Type serviceType, string methodName, object param) :
            base(serviceType, methodName, param)
        {

        }

        /// <summary>
        /// 根据请求地址启动对应方法
        /// </summary>
        /// <returns></returns>
        public ExecuteResult Invoke()
        {
            // Default result: a method name that matches no case below is returned as this bare
            // ERROR result.
            ExecuteResult er = new ExecuteResult(ResCodeEnum.ERROR);

            // Lower-casing makes the match ignore case, so "GetBOMList" and "getbomlist" reach the
            // same handler; every case label must therefore be written in lower case.
            switch (MethodName.ToLower())
            {
                //BOMManage---------------
                case "getbomlist":
                    er = GetBOMList();
                    break;
                case "getbombody":
                    er = GetBOMBody();
                    break;
                case "getptypeerpbomdata":
                    er = GetPTypeErpBomData();
                    break;
                //ItemApprove--
                case "getptypegoodsnumber":
                    er = GetPTypeGoodsNumber();
                    break;
                //ItemManagement---------------
                case "getmanufacturetaskbillbodylist":
                    er = GetManufactureTaskBillBodyList();
                    break;
                case "getbillbodyuserdefinedlist":
                    er = GetBillBodyUserDefinedList();
                    break;
                case "getptypeitemlist":
                    er = GetPTypeItemList();
                    break;
                case "getsaleorderbillbodylist":
                    er = GetSaleOrderBillBodyList();
                    break;
                case "getptypestockqty":
                    er = GetPTypeStockQty();
                    break;
                case "getemployeelist":
                    er = GetEmployeeList();
                    break;
                case "getloginuserlist":
                    er = GetLoginUserList();
                    break;


                //WhopLineManage------------
                case "getbtypelist":
                    er = GetBTypeList();
                    break;
                case "getworkshoplist":
                    er = GetWorkShopList();
                    break;

                //WorkOrderCallBill-----------
                case "getsalebillbodylist":
                    er = GetSaleBillBodyList();
                    break;
                //WorkShopManage--------------------

                case "getptypeworkshopqty":
                    er = GetPTypeWorkShopQty();
                    break;
                case "getworkordercallbillassociationuserdefineddata":
                    er = GetWorkOrderCallBillAssociationUserDefinedData();
                    break;
            }
            return er;
        }

        /// <summary>
        /// 指尖工厂接口:获取车间库存
        /// </summary>
        /// <returns></returns>
        public ExecuteResult GetPTypeWorkShopQty()
        {
            // Created before the try so the catch block can return it too; on failure the caller
            // gets whatever the model held when the exception was thrown.
            GetPTypeWorkShopQtyResModel model = new GetPTypeWorkShopQtyResModel();
            try
            {
                // A malformed JSON Param throws here and ends in the catch block. If the
                // deserialized ptypelist is null, the Count check further down throws the same
                // way.
                GetPTypeWorkShopQtyReqModel dy = JsonConvert.DeserializeObject<GetPTypeWorkShopQtyReqModel>(Param.ToString());

                // The row DataTable starts empty, so if no query runs because goodsnumbermode is
                // neither "Gather" nor "Detail", the loop below adds nothing and the call still
                // reports SUCCESS with an empty model.
                List<GetPTypeWorkShopQtyResModel_Backptypestock> backptypestocklist = new List<GetPTypeWorkShopQtyResModel_Backptypestock>();
                DataTable dt = new DataTable();
                string sqlwhere = string.Empty;
                string sqlorder = "order by ws.WID";

                //通用过滤条件
                if (!string.IsNullOrEmpty(dy.erpwid))
                {
                    // This warehouse filter is the only part of sqlwhere used in "Gather" mode,
                    // because the per-item OR groups are built only in "Detail" mode.
                    sqlwhere += " and ws.WID=@erpwid ";
                }

                // Items are split by whether they carry a positive erpitemid; "Gather" mode
                // queries the two groups separately. Example: items A (erpitemid "5") and B
                // (erpitemid "") give itemids [A] and notitempids [B].
                List<string> notitempids = new List<string>();
                List<string> itemids = new List<string>();
                DynamicParameters detailparams = new DynamicParameters();
                //传入具体物料数组过滤
                if (dy.ptypelist.Count > 0)
                {
                    string pitem = string.Empty;
                    // Numbers the parameter names of each OR group (pid0, ptypeid0, pid1…) so that
                    // groups built from different items never clash in detailparams.
                    int paramindex = 0;
                    foreach (GetPTypeWorkShopQty_ReqPType PTypeItem in dy.ptypelist)
                    {
                        // A non-numeric erpitemid makes Int32.Parse throw, which fails the whole
                        // request through the catch block. An empty value or one of 0 or below
                        // puts the item in the no-item group.
                        if (!string.IsNullOrEmpty(PTypeItem.erpitemid) && Int32.Parse(PTypeItem.erpitemid) > 0)
                        {
                            itemids.Add(PTypeItem.ptypeid);
                        }
                        else
                        {
                            notitempids.Add(PTypeItem.ptypeid);
                        }

                        // Only "Detail" mode builds per-item conditions. Each item that qualifies
                        // adds a group of the form " or (ws.PID=@pidN and p.PTypeID=@ptypeidN …)".
                        if (dy.goodsnumbermode == "Detail")
                        {
                            // Both erppid and ptypeid are required to anchor a group. When one is
                            // missing, the item gets no condition and paramindex is not advanced,
                            // so the next qualifying item reuses the same index.
                            if (!string.IsNullOrEmpty(PTypeItem.erppid) && !string.IsNullOrEmpty(PTypeItem.ptypeid))
                            {
                                pitem = pitem + " or (ws.PID=@pid" + paramindex + " and p.PTypeID=@ptypeid" + paramindex + " ";
                                detailparams.Add("pid" + paramindex, PTypeItem.erppid);
                                detailparams.Add("ptypeid" + paramindex, PTypeItem.ptypeid);
                            }
                            else
                            {
                                // Skips the remaining clauses, the closing parenthesis and the
                                // index increment, which keeps the parentheses in pitem balanced.
                                continue;
                            }
                            // Any non-empty erpitemid, including "0", narrows the group to that
                            // ItemID; the positive-value test above affects only the split into
                            // lists.
                            if (!string.IsNullOrEmpty(PTypeItem.erpitemid))
                            {
                                pitem = pitem + " and ws.ItemID =@itemid" + paramindex;
                                detailparams.Add("itemid" + paramindex, PTypeItem.erpitemid);
                            }
                            if (!string.IsNullOrEmpty(PTypeItem.goodsnumber))
                            {
                                pitem = pitem + " and ws.GoodsNumber like @goodsnumber" + paramindex;
                                // The goods number, production date and valid date clauses all
                                // match on substrings, because each value is wrapped in %
                                // wildcards before being bound.
                                detailparams.Add("goodsnumber" + paramindex, "%" + PTypeItem.goodsnumber + "%");
                            }
                            if (!string.IsNullOrEmpty(PTypeItem.producedate))
                            {
                                pitem = pitem + " and ws.producedate like @producedate" + paramindex;
                                detailparams.Add("producedate" + paramindex, "%" + PTypeItem.producedate + "%");
                            }
                            if (!string.IsNullOrEmpty(PTypeItem.validdate))
                            {
                                pitem = pitem + " and ws.validdate like @validdate" + paramindex;
                                detailparams.Add("validdate" + paramindex, "%" + PTypeItem.validdate + "%");
                            }
                            // Closes the group opened with " or (", so every qualifying item
                            // contributes one balanced parenthesized conjunction.
                            pitem += ")";
                            // Advancing only after a full group keeps the indexes contiguous: two
                            // qualifying items use suffixes 0 and 1.
                            paramindex++;
                        }
                    }

                    //去掉pitem拼接后的前面的or
                    int modPos = pitem.IndexOf("or");
                    // Every group begins with " or (", so the first "or" found is always the
                    // leading one. Removing it turns " or (A) or (B)" into "  (A) or (B)", which
                    // can then be ANDed into sqlwhere.
                    if (modPos != -1)
                        pitem = pitem.Substring(0, modPos) + pitem.Substring(modPos + 2);

                    if (!string.IsNullOrEmpty(pitem))
                    {
                        // The OR groups are wrapped in one outer parenthesis so that they do not
                        // break up the AND of the warehouse filter.
                        sqlwhere = sqlwhere + " AND (" + pitem + ")";
                    }
                }

                // Each call opens its own context for the database named in the request, and the
                // using block disposes it before the result is returned.
                using (IDbContext dbContext = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(dy.dbname)))
                {
                    string sql = string.Empty;

                    // "Gather" sums stock per product, and per item where an item is given;
                    // "Detail" returns the individual stock rows with goods number and dates.
                    if (dy.goodsnumbermode == "Gather")
                    {
                        string sql1 = string.Empty;
                        string sql2 = string.Empty;
                        // For items with a positive erpitemid, the sum is grouped by ItemID as
                        // well, so one product can produce a row for each item.
                        if (itemids.Count > 0)
                        {
                            sql1 = $@"SELECT P.PTypeID,p.ErpPID,ws.ItemID as erpitemid,dbo.FN_Aps_NumberClearZero(CAST(SUM(ws.Qty) as varchar(30))) as stockbaseqty,[dbo].[FN_Aps_SwapperAuxUnitQty](CAST(SUM(ws.Qty) as VARCHAR(30)),P.PTypeID) stockauxunitqty 
                                                        FROM Main_GoodsStocks_Qty_WorkShop ws
                                                        INNER JOIN Aps_Bas_PType P ON ws.PID=P.ErpPID
                                                        WHERE 1=1 AND p.PtypeID IN (@ItemId_ptypelist) {sqlwhere}
	                                                    GROUP BY P.PTypeID,p.ErpPID,ws.ItemID";
                        }
                        // For items without an item, all ItemIDs are summed into one row per
                        // product, and the row reports erpitemid as 0.
                        if (notitempids.Count > 0)
                        {
                            sql2 = $@"SELECT P.PTypeID,p.ErpPID,0 as erpitemid,dbo.FN_Aps_NumberClearZero(CAST(SUM(ws.Qty) as varchar(30))) as stockbaseqty,[dbo].[FN_Aps_SwapperAuxUnitQty](CAST(SUM(ws.Qty) as VARCHAR(30)),P.PTypeID) stockauxunitqty 
                                                    FROM Main_GoodsStocks_Qty_WorkShop ws
                                                    INNER JOIN Aps_Bas_PType P ON ws.PID = P.ErpPID
                                                    WHERE 1 = 1  AND p.PtypeID IN (@zeroItemId_ptypelist) {sqlwhere}
                                                GROUP BY P.PTypeID,p.ErpPID ";
                        }
                        // Decides which sub-queries to combine. Example: itemids [A] and
                        // notitempids [B] give both, joined with UNION ALL. When ptypelist is
                        // empty, neither sub-query is built and sql stays empty.
                        if (!string.IsNullOrEmpty(sql1) && !string.IsNullOrEmpty(sql2))
                        {
                            // The blank goodsnumber, producedate and validdate columns give
                            // "Gather" rows the same columns that the row-mapping loop reads for
                            // "Detail" rows.
                            sql = $@"SELECT *,'' as goodsnumber,'' as producedate,'' as validdate FROM
                                    ( {sql1}
                                        UNION ALL
                                        {sql2}
                                        ) tb";
                        }
                        else if (!string.IsNullOrEmpty(sql1) && string.IsNullOrEmpty(sql2))
                        {
                            sql = $@"SELECT *,'' as goodsnumber,'' as producedate,'' as validdate FROM
                                    ( {sql1} ) tb";
                        }
                        else if (string.IsNullOrEmpty(sql1) && !string.IsNullOrEmpty(sql2))
                        {
                            sql = $@"SELECT *,'' as goodsnumber,'' as producedate,'' as validdate FROM
                                    ({sql2}) tb";
                        }

                        // Both lists are bound even when one sub-query was not built. The
                        // warehouse id is bound too, whether or not the erpwid filter was added.
                        dt = dbContext.QueryDataTable(sql, new { erpwid = dy.erpwid, ItemId_ptypelist = itemids, zeroItemId_ptypelist = notitempids });
                    }
                    else if (dy.goodsnumbermode == "Detail")
                    {
                        // Stock rows are not grouped here, and the per-item OR groups in sqlwhere
                        // select the matching rows. Without any groups, only the warehouse filter
                        // limits the result.
                        sql = $@"SELECT P.PTypeID,p.ErpPID,ws.GoodsNumber,ws.producedate,ws.validdate,ws.ItemID as erpitemid,dbo.FN_Aps_NumberClearZero(CAST(ws.Qty as varchar(30))) as stockbaseqty,[dbo].[FN_Aps_SwapperAuxUnitQty](CAST(ws.Qty as VARCHAR(30)),P.PTypeID) stockauxunitqty 
                                    FROM Main_GoodsStocks_Qty_WorkShop ws
                                    INNER JOIN Aps_Bas_PType P ON ws.PID=P.ErpPID
                                    WHERE 1=1 {sqlwhere} {sqlorder}";

                        // erpwid is bound together with the indexed per-item parameters, because
                        // the warehouse filter in sqlwhere may refer to it.
                        detailparams.Add("erpwid", dy.erpwid);
                        dt = dbContext.QueryDataTable(sql, detailparams);
                    }

                    // Result columns are looked up by lower-case name; DataTable column lookup
                    // falls back to a case-insensitive match, so "ptypeid" finds PTypeID. A
                    // database NULL becomes an empty string through ToString.
                    if (dt.Rows.Count > 0)
                    {
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            GetPTypeWorkShopQtyResModel_Backptypestock dr = new GetPTypeWorkShopQtyResModel_Backptypestock();

                            dr.ptypeid = dt.Rows[i]["ptypeid"].ToString();
                            dr.erppid = dt.Rows[i]["erppid"].ToString();
                            dr.goodsnumber = dt.Rows[i]["goodsnumber"].ToString();
                            dr.producedate = dt.Rows[i]["producedate"].ToString();
                            dr.validdate = dt.Rows[i]["validdate"].ToString();
                            dr.erpitemid = dt.Rows[i]["erpitemid"].ToString();
                            dr.stockbaseqty = dt.Rows[i]["stockbaseqty"].ToString();
                            dr.stockauxunitqty = dt.Rows[i]["stockauxunitqty"].ToString();

                            backptypestocklist.Add(dr);
                        }
                    }

                    // The list is set only when rows were found, so an empty result leaves
                    // ptypestocklist at the model's default value.
                    if (backptypestocklist.Count > 0)
                    {
                        model.ptypestocklist = backptypestocklist;
                    }
                }

                // SUCCESS is returned even when no rows matched; callers must check the list, not
                // the code.
                return new ExecuteResult(ResCodeEnum.SUCCESS, "成功", "", model);
            }
            catch (Exception ex)
            {
                Logger.Error("指尖工厂接口：GetPTypeWorkShopQty ,错误内容:" + ex.Message);
                // Only the exception message is logged and returned; the stack trace is lost.
                return new ExecuteResult(ResCodeEnum.ERROR, ex.Message, "", model);
            }
        }


        /// <summary>
        /// 指尖工厂接口:获取除车间基础数据(列表)
        /// </summary>
        /// <returns></returns>
        public ExecuteResult GetWorkShopList()
        {
            // This handler returns one page of Bas_Workshop rows. The filters depend on querymode
            // and the order on sortparam/sorttype.
            GetWorkShopListResModel model = new GetWorkShopListResModel();
            try
            {
                GetWorkShopListReqModel dy = JsonConvert.DeserializeObject<GetWorkShopListReqModel>(Param.ToString());

                using (IDbContext dbContext = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(dy.dbname)))
                {
                    string selectsql = string.Empty;
                    string sqlwhere = string.Empty;
                    string sqlorder = "order by ";

                    // "ByClass" and "ByLineList" apply the same filter, returning the direct
                    // children of parid. An unrecognized querymode adds no filter.
                    if (dy.querymode == "ByClass")
                    {
                        sqlwhere = sqlwhere + " AND ParID = @parid ";
                    }
                    else if (dy.querymode == "ByLineList")
                    {
                        sqlwhere = sqlwhere + " AND ParID = @parid ";
                    }
                    else if (dy.querymode == "BySeach")
                    {
                        // Without both a search value and a search type, no text filter is added,
                        // but the leaf-only restriction below still applies.
                        if (!string.IsNullOrEmpty(dy.searchvalue) && !string.IsNullOrEmpty(dy.searchtype))
                        {
                            if (dy.searchtype == "Default")
                            {
                                sqlwhere = sqlwhere + " AND (fullname like @searchvalue OR usercode like @searchvalue OR pycode like @searchvalue )";
                            }
                            else if (IsSafeSqlIdentifier(dy.searchtype))
                            {
                                // searchtype is used as a column name directly; it has already
                                // passed IsSafeSqlIdentifier, so values like "fullname" or
                                // "t.usercode" pass and anything with spaces or symbols is
                                // ignored.
                                sqlwhere = sqlwhere + " AND " + dy.searchtype + " like @searchvalue";
                            }
                        }
                        // Search mode returns only rows whose sonnum and soncount are both 0, that
                        // is, rows with no children.
                        sqlwhere += " and sonnum=0 and soncount=0";
                    }
                    else if (dy.querymode == "ByID")
                    {
                        // The id list comes from workshopids and is bound under the name etypeids.
                        sqlwhere = sqlwhere + " AND typeid in @etypeids ";
                    }

                    // "Default" also passes the identifier check. A sortparam that is empty or
                    // fails the check falls to the else branch and sorts by WID ascending.
                    if (!string.IsNullOrEmpty(dy.sortparam) && IsSafeSqlIdentifier(dy.sortparam))
                    {
                        if (dy.sortparam == "Default")
                        {
                            sqlorder = sqlorder + " WID asc";
                        }
                        else
                        {
                            sqlorder = sqlorder + dy.sortparam;
                            // A sorttype other than "0" or "1" adds no direction, which leaves SQL
                            // Server's default ascending order.
                            if (dy.sorttype == "0")
                            {
                                sqlorder = sqlorder + " desc";
                            }
                            else if (dy.sorttype == "1")
                            {
                                sqlorder = sqlorder + " asc";
                            }
                        }
                    }
                    else
                    {
                        sqlorder = sqlorder + " WID asc";
                    }

                    #region 分页-SELECT ROW_NUMBER
                    // Example: pagesize 20 and pagenum 3 give pagemax 60 and pagemin 40, so the
                    // inner TOP 60 numbers rows 1–60 and the outer filter keeps rows 41–60. A page
                    // number of 1 gives pagemin 0. Non-numeric values throw and end in the catch
                    // block.
                    int pagemax = int.Parse(dy.pagesize) * int.Parse(dy.pagenum);//最大行
                    int pagemin = int.Parse(dy.pagesize) * (int.Parse(dy.pagenum) - 1);//最小行
                    //SELECT TOP x * FROM
                    //     (SELECT ROW_NUMBER() OVER(排序条件) as rownumber, 列名...
                    //       FROM table1 WHERE 查询条件) temp_row
                    //WHERE rownumber>x
                    selectsql = $@"select erpwid,typeid,parid,sonnum,workshopcode,workshopname,namepy,createtime,isstop,comment
                                    from (
                                    select top {pagemax} row_number() over({sqlorder}) as rownumber,
                                         wid as erpwid,typeid,parid,sonnum,usercode as workshopcode,fullname as workshopname,pycode as namepy,CreateDate as createtime,cast(deleted as varchar(1)) as isstop,Remarks as comment 
                                         from Bas_Workshop
                                        where wid > 1 {sqlwhere}
                                    ) temp_row
                                    where rownumber>{pagemin};";
                    #endregion

                    // All three parameters are always bound, even when unused. A null searchvalue
                    // becomes "%%", which matches every non-null value. Rows are filtered with wid
                    // > 1 inside the SQL.
                    List<GetWorkShopList_WorkWhop> basedatalist = dbContext.Query<GetWorkShopList_WorkWhop>(selectsql, new { parid = dy.parid, etypeids = dy.workshopids, searchvalue = "%" + dy.searchvalue + "%" }).ToList();

                    if (basedatalist.Count > 0)
                    {
                        model.basedatalist = basedatalist;
                    }
                }

                return new ExecuteResult(ResCodeEnum.SUCCESS, "成功", "", model);
            }
            catch (Exception ex)
            {
                Logger.Error("指尖工厂接口：GetWorkWhopList ,错误内容:" + ex.Message);
                return new ExecuteResult(ResCodeEnum.ERROR, ex.Message, "", model);
            }
        }

        /// <summary>
        /// 指尖工厂接口:获供应商/客户基础数据(列表)
        /// </summary>
        /// <returns></returns>
        public ExecuteResult GetBTypeList()
        {
            // This handler returns one page of suppliers/customers from Bas_BType. The inner join
            // with Bas_BType_Assist means only records that have an assist row are returned.
            GetBTypeListResModel model = new GetBTypeListResModel();
            try
            {
                GetBTypeListReqModel dy = JsonConvert.DeserializeObject<GetBTypeListReqModel>(Param.ToString());

                using (IDbContext dbContext = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(dy.dbname)))
                {
                    string selectsql = string.Empty;
                    string sqlwhere = string.Empty;
                    string sqlorder = "order by ";

                    // The filter modes mirror GetWorkShopList but qualify columns with the b
                    // alias. "ByClass" and "ByLineList" behave identically.
                    if (dy.querymode == "ByClass")
                    {
                        sqlwhere = sqlwhere + " AND b.ParID = @parid ";
                    }
                    else if (dy.querymode == "ByLineList")
                    {
                        sqlwhere = sqlwhere + " AND b.ParID = @parid ";
                    }
                    else if (dy.querymode == "BySeach")
                    {
                        // A custom searchtype may carry one alias prefix, such as "b.fullname" or
                        // "ba.comment", because IsSafeSqlIdentifier allows a single dotted part.
                        if (!string.IsNullOrEmpty(dy.searchvalue) && !string.IsNullOrEmpty(dy.searchtype))
                        {
                            if (dy.searchtype == "Default")
                            {
                                sqlwhere = sqlwhere + " AND (b.fullname like @searchvalue OR b.usercode like @searchvalue OR b.pycode like @searchvalue )";
                            }
                            else if (IsSafeSqlIdentifier(dy.searchtype))
                            {
                                sqlwhere = sqlwhere + " AND " + dy.searchtype + " like @searchvalue";
                            }
                        }
                        // As with workshops, search mode keeps only leaf records whether or not a
                        // search text was given.
                        sqlwhere += " and b.sonnum=0 and b.soncount=0";
                    }
                    else if (dy.querymode == "ByID")
                    {
                        // In "ByID" mode the filter uses the btypeids list from the request.
                        sqlwhere = sqlwhere + " AND b.typeid in @btypeids ";
                    }

                    // Stopped records are excluded only when includeinstop is exactly "0"; an
                    // empty value or any other value keeps them.
                    if (!string.IsNullOrEmpty(dy.includeinstop) && dy.includeinstop == "0")//不包含停用
                    {
                        sqlwhere += " and b.deleted = '0' ";
                    }

                    // The default order is b.BID ascending. A custom sortparam should include the
                    // alias wherever a column name is ambiguous between the two joined tables.
                    if (!string.IsNullOrEmpty(dy.sortparam) && IsSafeSqlIdentifier(dy.sortparam))
                    {
                        if (dy.sortparam == "Default")
                        {
                            sqlorder = sqlorder + " b.BID asc";
                        }
                        else
                        {
                            sqlorder = sqlorder + dy.sortparam;
                            if (dy.sorttype == "0")
                            {
                                sqlorder = sqlorder + " desc";
                            }
                            else if (dy.sorttype == "1")
                            {
                                sqlorder = sqlorder + " asc";
                            }
                        }
                    }
                    else
                    {
                        sqlorder = sqlorder + " b.BID asc";
                    }

                    #region 分页-SELECT ROW_NUMBER
                    // Paging works as in GetWorkShopList: the row window is pagesize×(pagenum−1)+1
                    // through pagesize×pagenum.
                    int pagemax = int.Parse(dy.pagesize) * int.Parse(dy.pagenum);//最大行
                    int pagemin = int.Parse(dy.pagesize) * (int.Parse(dy.pagenum) - 1);//最小行
                    //SELECT TOP x * FROM
                    //     (SELECT ROW_NUMBER() OVER(排序条件) as rownumber, 列名...
                    //       FROM table1 WHERE 查询条件) temp_row
                    //WHERE rownumber>x
                    selectsql = $@"select erpbid,typeid,parid,sonnum,btypecode,btypename,namepy,isstop,comment 
                                    from (
                                    select top {pagemax} row_number() over({sqlorder}) as rownumber,
                                        b.bid as erpbid,b.typeid,b.parid,b.sonnum,b.usercode as  btypecode,b.fullname as btypename,b.pycode as  namepy,cast(b.deleted as varchar(1)) as isstop,ba.comment comment 
                                        from Bas_BType b 
                                        inner join Bas_BType_Assist ba ON b.BID=ba.BID
                                        where 1 = 1 {sqlwhere}
                                    ) temp_row
                                    where rownumber>{pagemin};";
                    #endregion

                    // Row columns are aliased to the names of the GetBTypeList_Btype properties
                    // (erpbid, btypecode, btypename…) so that rows can be mapped to it by name.
                    List<GetBTypeList_Btype> basedatalist = dbContext.Query<GetBTypeList_Btype>(selectsql, new { parid = dy.parid, btypeids = dy.btypeids, searchvalue = "%" + dy.searchvalue + "%" }).ToList();

                    if (basedatalist.Count > 0)
                    {
                        // The list is set only when it is non-empty, and the result is SUCCESS
                        // either way.
                        model.basedatalist = basedatalist;
                    }
                }

                return new ExecuteResult(ResCodeEnum.SUCCESS, "成功", "", model);
            }
            catch (Exception ex)
            {
                Logger.Error("指尖工厂接口：GetBTypeList ,错误内容:" + ex.Message);
                return new ExecuteResult(ResCodeEnum.ERROR, ex.Message, "", model);
            }
        }

        /// <summary>
        /// 列名/排序字段只允许标识符形式(可带一个表别名前缀)
        /// </summary>
        private static bool IsSafeSqlIdentifier(string value)
        {
            // Accepts a letter or underscore followed by letters, digits or underscores, with at
            // most one dotted segment. Example: "b.BID" passes, while "BID desc", "a.b.c" and
            // "1col" fail. Null or empty input returns false.
            return !string.IsNullOrEmpty(value)
                && Regex.IsMatch(value, @"^[A-Za-z_][A-Za-z0-9_]*(\.[A-Za-z_][A-Za-z0-9_]*)?$");
        }
    }
}
