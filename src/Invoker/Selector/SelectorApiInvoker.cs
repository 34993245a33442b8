/*
 * Serves paged, filtered lists of database records, picked by name through Invoke and returned
 * inside an ExecuteResult. Each list method follows the same path. It deserializes the JSON in
 * Param into its request model and builds WHERE fragments from querymode, search and stop-status
 * fields. It builds an ORDER BY from the sort fields, with IsSafeName checking any caller-supplied
 * column name, and computes a row-number window for the requested page. It then queries the
 * database named by the request's dbname. For four of the lists, requesting page "1" first runs a
 * synchronisation stored procedure on the same context. Any exception is logged and turned into an
 * ERROR result, never rethrown.
 */
using System;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Dto.Input.Selector;
using TelriDor.MiniAppService.Dto.Output.Selector;
using TelriDor.MiniAppService.Invoker.Basic;
using Newtonsoft.Json;

namespace TelriDor.MiniAppService.Invoker.Selector
{
    /// <summary>
    /// Holds no state of its own; every method reads only the MethodName and Param supplied through
    /// the base constructor.
    /// </summary>
    public class SelectorApiInvoker : BasicInvoker, IBasicInvoker
    {
        /// <summary>
        /// The values are handed straight to BasicInvoker, so the list methods read the request
        /// later from Param and Invoke reads MethodName.
        /// </summary>
        public SelectorApiInvoker(Type serviceType, string methodName, object param)
            : base(serviceType, methodName, param)
        { }

        /// <summary>
        /// Dispatches to one list method and returns its result unchanged. A name that matches no
        /// case yields the default ERROR result built below.
        /// </summary>
        public ExecuteResult Invoke()
        {
            // Default result for a method name that matches none of the cases.
            var result = new ExecuteResult(ResCodeEnum.ERROR);
            {
                // Lower-casing makes the match case-insensitive, so "GetPTypeList" and
                // "getptypelist" both reach GetPTypeList.
                switch (MethodName.ToLower())
                {
                    case "getptypelist":
                        result = GetPTypeList();
                        break;
                    case "getbtypelist":
                        result = GetBTypeList();
                        break;
                    case "getworkshoplist":
                        result = GetWorkShopList();
                        break;
                    case "getstocklist":
                        result = GetStockList();
                        break;
                    case "getdefectslist":
                        result = GetDefectsList();
                        break;
                    case "getprocessroutinglist":
                        result = GetProcessRoutingList();
                        break;
                    case "getprocesslist":
                        result = GetProcessList();
                        break;
                    case "getuserlist":
                        result = GetUserList();
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// 字段名只允许字母、数字、下划线和点
        /// </summary>
        private static bool IsSafeName(string name)
        {
            // Accepts a letter or underscore followed by letters, digits, underscores or dots. For
            // example "pt.ptypename" and "Default" pass, while "1abc", "name desc" or "a;b" fail,
            // and null or empty returns false. Only names that pass are pasted into SQL text;
            // every search value goes through a parameter instead.
            return !string.IsNullOrEmpty(name) && Regex.IsMatch(name, @"^[A-Za-z_][A-Za-z0-9_\.]*$");
        }

        /// <summary>
        /// 获取BOM
        /// </summary>
        /// <returns></returns>
        public ExecuteResult GetBOMList()
        {
            // Lists rows of Aps_Bas_BOMIndex joined to Aps_Bas_PType for the product columns.
            // Search and sort columns are prefixed with the table alias here, unlike the other
            // list methods.
            try
            {
                // Param is expected to hold JSON text; a deserialization failure is caught below
                // and returned as ERROR.
                GetBOMListReqModel param = JsonConvert.DeserializeObject<GetBOMListReqModel>(Param.ToString());
                var basedataresult = new BaseDataListModel<GetBOMListResModel>();
                var sqlparam = new SqlDbParameters();
                // SQL条件语句
                var swhere = string.Empty;
                // SQL排序语句
                var orderBy = "order by ";
                // "ByNormal" adds no condition, and an unknown or null querymode also falls
                // through with no condition.
                switch (param.querymode)
                {
                    case "ByNormal":
                        break;
                    case "BySeach":
                    // Both modes share the same search handling. When either searchtype or
                    // searchvalue is empty, no search condition is added at all.
                    case "ByPTypeID":
                        if (!string.IsNullOrEmpty(param.searchtype) && !string.IsNullOrEmpty(param.searchvalue))
                        {
                            // Wrapping the value in % makes LIKE match it anywhere in the column:
                            // "abc" becomes "%abc%". The parameter is added even when searchtype
                            // later fails IsSafeName.
                            sqlparam.Add("@searchvalue", "%" + param.searchvalue + "%");
                            if (param.searchtype == "Default")
                            {
                                // "Default" searches the product code, product name and name
                                // columns together through the pt alias.
                                swhere += " AND (pt.ptypename like @searchvalue OR pt.ptypecode like @searchvalue OR pt.name like @searchvalue )";
                            }
                            else if (IsSafeName(param.searchtype))
                            {
                                // A validated column name is qualified with the BOM alias, so
                                // "comment" becomes "BOM.comment like @searchvalue". A searchtype
                                // that fails IsSafeName adds no condition.
                                param.searchtype = "BOM." + param.searchtype;
                                swhere += " AND " + param.searchtype + "  like @searchvalue";
                            }
                        }
                        break;
                    case "ByID":
                        // Binds the caller's bomids value to a single parameter inside the IN
                        // list.
                        swhere += " AND BOM.bomid in (@bomids) ";
                        sqlparam.Add("@bomids", param.bomids);
                        break;
                }

                // Only the exact string "0" hides stopped rows; any other value, including null,
                // returns stopped and active rows alike.
                if (param.includeinstop == "0")
                {
                    swhere += " AND BOM.isstop = '0' ";
                }

                // A sortparam that is null, empty or fails IsSafeName falls back to ordering by
                // BOM.SysID ascending, so ROW_NUMBER always has an ORDER BY.
                if (IsSafeName(param.sortparam))
                {
                    if (param.sortparam == "Default")
                        orderBy += " BOM.SysID asc";
                    else
                    {
                        // Matching uses Contains, not equality, to pick the alias. "createtime"
                        // becomes "BOM.createtime", while "namepy" contains "name" and becomes
                        // "pt.namepy".
                        if (param.sortparam.Contains("ptypecode") || param.sortparam.Contains("ptypename")
                            || param.sortparam.Contains("name") || param.sortparam.Contains("namepy")
                            || param.sortparam.Contains("standard") || param.sortparam.Contains("type")
                            || param.sortparam.Contains("area"))
                        {
                            param.sortparam = "pt." + param.sortparam;
                        }
                        else
                        {
                            param.sortparam = "BOM." + param.sortparam;
                        }

                        orderBy += param.sortparam;
                        // "0" appends desc and "1" appends asc; any other sorttype appends
                        // nothing, which leaves SQL Server's default ascending order.
                        if (param.sorttype == "0")
                            orderBy += " desc";
                        else if (param.sorttype == "1")
                            orderBy += " asc";
                    }

                }
                else
                    orderBy += " BOM.SysID asc";

                // Despite its name, this is the TOP count: the last row number the page needs.
                // With pagesize "20" and pagenum "3" it is 60. int.Parse throws on null or
                // non-numeric text, which the catch turns into ERROR.
                var pagesize = int.Parse(param.pagesize) * int.Parse(param.pagenum);

                 // Number of rows before the requested page. With pagesize "20" and pagenum "3" it
                 // is 40, so the outer query keeps rows 41 to 60. Page "1" gives 0.
                 var pageIdx = int.Parse(param.pagesize) * (int.Parse(param.pagenum) - 1);


                // Placeholders: {0} is the TOP count, {1} the ORDER BY used for ROW_NUMBER, {2}
                // the appended " AND ..." fragments, and {3} the skip count. "where 1=1" lets
                // every fragment start with AND.
                var sql = string.Format(@"select bomid,ptypeid,ptypecode,ptypename,name,namepy,standard,type,area,CONVERT(VARCHAR(20),createtime,120) AS createtime,isstop,comment 
                                    from (
                                    select top {0} row_number() over({1}) as rownumber,
                                         BOM.bomid,BOM.ptypeid,pt.ptypecode,pt.ptypename,pt.name,pt.namepy,pt.standard,pt.type,pt.area,BOM.createtime,BOM.isstop,BOM.comment 
                                        from Aps_Bas_BOMIndex BOM
                                        left join Aps_Bas_PType pt on BOM.PTypeID=pt.PTypeID
                                    where 1=1 AND BOM.Deleted=0 {2}
                                    ) temp_row
                                    where rownumber>{3};", pagesize, orderBy, swhere, pageIdx);


                // The context is created for the connection string looked up from the request's
                // dbname, and is disposed when the using block ends.
                using (var ctx = Manger.Resolve<IDbContextFactory>()
                    .CreateDbContext(ConnectionUtils.GetConnectionString(param.dbname)))
                {
                    var list = ctx.Query<GetBOMListResModel>(sql, sqlparam).ToList();
                    // The list is assigned only when rows came back; otherwise basedatalist keeps
                    // whatever BaseDataListModel was constructed with.
                    if (list.Count > 0)
                        basedataresult.basedatalist = list;
                }
                // An empty page is still reported as SUCCESS.
                return new ExecuteResult(ResCodeEnum.SUCCESS, "成功", "", basedataresult);
            }
            catch (Exception e)
            {
                // Only the exception message is logged; the caller receives a bare ERROR result
                // without details.
                Logger.Error("指尖工厂接口：GetBOMList ,错误内容:" + e.Message);
                return new ExecuteResult(ResCodeEnum.ERROR);
            }
        }
        /// <summary>
        /// 物料
        /// </summary>
        /// <returns></returns>
        public ExecuteResult GetPTypeList()
        {
            try
            {
                // Lists Aps_Bas_PType rows (materials). Only rows with SonNum=0 and Deleted=0 are
                // returned, whatever the query mode. A separate SQL shape serves barcode lookups.
                GetPTypeListReqModel param = JsonConvert.DeserializeObject<GetPTypeListReqModel>(Param.ToString());
                var basedataresult = new BaseDataListModel<GetPTypeListResModel>();
                var sqlparam = new SqlDbParameters();
                // SQL条件语句
                var swhere = string.Empty;
                // SQL排序语句
                var orderBy = "order by ";
                switch (param.querymode)
                {
                    // "ByClass" and "ByLineList" add the same condition, filtering on ParID equal
                    // to the caller's parid.
                    case "ByClass":
                        swhere += " AND ParID = @parid";
                        sqlparam.Add("@parid", param.parid);
                        break;
                    case "ByLineList":
                        swhere += " AND ParID = @parid";
                        sqlparam.Add("@parid", param.parid);
                        break;
                    case "BySeach":
                        // Both searchtype and searchvalue must be non-empty for any search
                        // condition to be added.
                        if (!string.IsNullOrEmpty(param.searchtype) && !string.IsNullOrEmpty(param.searchvalue) &&
                            !string.IsNullOrEmpty(param.searchtype))
                        {
                            sqlparam.Add("@searchvalue", "%" + param.searchvalue + "%");
                            if (param.searchtype == "Default")//默认搜索
                            {
                                // "Default" matches the value against name, code, standard and
                                // type columns at once.
                                swhere += " AND (PTypeName like @searchvalue OR PTypeCode like @searchvalue OR Standard like @searchvalue OR Type like @searchvalue)";
                            }
                            else if (IsSafeName(param.searchtype))
                            {
                                // Unlike GetBOMList, the validated column name is used without an
                                // alias, so it must be unambiguous across the joined tables.
                                swhere += " AND " + param.searchtype + " like @searchvalue";
                            }

                        }
                        // Added in search mode even when no search condition was built, so a
                        // search with empty fields still narrows the result.
                        swhere += " AND SonNum=0 and SonCount=0";
                        break;
                    case "ByID":
                        // Qualified with p because ptypeid also exists in the joined tables.
                        swhere += " AND p.PTypeID in (@PTypeID) ";
                        sqlparam.Add("@PTypeID", param.ptypeids);
                        break;

                    case "ByBarCode":
                        // Keeps only products whose ErpPID appears in Bas_PType_EntryCode for the
                        // given barcode; the same @barcode parameter is reused by the barcode SQL
                        // below.
                        swhere += " AND p.ErpPID IN (select PID  from Bas_PType_EntryCode where EntryCode=@barcode) ";
                        sqlparam.Add("@barcode", param.barcode);
                        break;

                }

                // Same stop-status rule as in GetBOMList: only "0" excludes stopped products.
                if (param.includeinstop == "0")
                {
                    swhere += " AND p.isstop = '0' ";
                }
                // Unlike GetBOMList, no alias is added to the sort column, so a name present in
                // several joined tables has to arrive already qualified, for example
                // "p.createtime", which IsSafeName accepts.
                if (IsSafeName(param.sortparam))
                {
                    if (param.sortparam == "Default")
                        orderBy += " p.SysID asc";
                    else
                    {
                        orderBy += param.sortparam;
                        if (param.sorttype == "0")
                            orderBy += " desc";
                        else if (param.sorttype == "1")
                            orderBy += " asc";
                    }

                }
                else
                    orderBy += " p.SysID asc";
                // TOP count for the page, computed as pagesize × pagenum as in GetBOMList.
                var pagesize = int.Parse(param.pagesize) * int.Parse(param.pagenum);

                var pageIdx = int.Parse(param.pagesize) * (int.Parse(param.pagenum) - 1);
                var sql = string.Empty;
                // Barcode mode needs the unit columns from the barcode tables, so it uses its own
                // SQL; every other mode returns empty strings for those three columns.
                if (param.querymode == "ByBarCode")
                {
                    // The INNER JOINs to Aps_Bas_PTypeUnit and Aps_Bas_Unit drop any product
                    // without a unit row matching the barcode's UID, so a barcode with no unit
                    // mapping returns no rows. Flag columns are cast to VARCHAR(10) and
                    // imgsmallurl, routingcode and routingname are returned as empty strings.
                    sql = string.Format(@"select ptypeid,erppid,typeid,sonnum,ptypecode,ptypename,name,namepy,standard,type,area,costmode, usebatch,useserial,strictserial,useLifeday,useLifemonth,validdays,hasimage,imgsmallurl,isoutbuy,isselfmade,issubcontract,
                                                routingid,routingcode,routingname,bomid,itemtypeid,createtime,isstop,comment,unitidbybarcode,barcodebybarcode,unitnamebybarcode
                                    from (
                                    select top {0} row_number() over({1}) as rownumber,
                                          p.ptypeid,p.erppid,typeid,sonnum,ptypecode,ptypename,name,namepy,standard,type,area,costmode,CAST( usebatch AS VARCHAR(10)) AS usebatch,CAST( useserial AS VARCHAR(10)) AS useserial,
						 CAST( strictserial AS VARCHAR(10)) AS strictserial ,useLifeday,useLifemonth,validdays,CAST( hasimage AS VARCHAR(10)) AS hasimage ,'' as imgsmallurl,
						 CAST( isoutbuy AS VARCHAR(10)) AS isoutbuy ,CAST( isselfmade AS VARCHAR(10)) AS isselfmade ,CAST( issubcontract AS VARCHAR(10)) AS issubcontract ,
                         ISNULL(Process.RoutingID,'') AS routingid,'' AS routingcode,'' AS routingname,bom.BomID AS bomid,p.ItemTypeID,p.createtime,CAST(p.isstop AS VARCHAR(10)) AS isstop,p.comment,punit.UnitID unitidbybarcode,punit.UnitNum barcodebybarcode,unit.UnitName unitnamebybarcode
                                    from Aps_Bas_PType p
                                    LEFT JOIN dbo.Aps_Bas_BOMIndex bom ON  p.BomID=bom.BomID
                                    LEFT JOIN dbo.Aps_Bas_ProcessRoutingIndex Process ON  p.RoutingID=Process.RoutingID
                                    LEFT JOIN (select PID,EntryCode,UID from Bas_PType_EntryCode where EntryCode=@barcode) barcode ON barcode.PID=p.erppid
                                    INNER JOIN Aps_Bas_PTypeUnit punit ON barcode.UID=punit.ErpUID AND punit.PTypeID=p.ptypeid
                                    INNER JOIN Aps_Bas_Unit unit ON unit.ErpUID=punit.ErpUID AND unit.UnitID=punit.UnitID
                                    where 1=1 AND SonNum=0 AND p.Deleted=0 {2}
                                    ) temp_row
                                    where rownumber>{3};", pagesize, orderBy, swhere, pageIdx);
                }
                else
                {
                    // Same column list as the barcode query, with the three barcode unit columns
                    // fixed to '' so both shapes map onto GetPTypeListResModel.
                    sql = string.Format(@"select ptypeid,erppid,typeid,sonnum,ptypecode,ptypename,name,namepy,standard,type,area,costmode, usebatch,useserial,strictserial,useLifeday,useLifemonth,validdays,hasimage,imgsmallurl,isoutbuy,isselfmade,issubcontract,
                                                routingid,routingcode,routingname,bomid,itemtypeid,createtime,isstop,comment,'' unitidbybarcode,'' barcodebybarcode,'' unitnamebybarcode
                                    from (
                                    select top {0} row_number() over({1}) as rownumber,
                                          p.ptypeid,p.erppid,typeid,sonnum,ptypecode,ptypename,name,namepy,standard,type,area,costmode,CAST( usebatch AS VARCHAR(10)) AS usebatch,CAST( useserial AS VARCHAR(10)) AS useserial,
						 CAST( strictserial AS VARCHAR(10)) AS strictserial ,useLifeday,useLifemonth,validdays,CAST( hasimage AS VARCHAR(10)) AS hasimage ,'' as imgsmallurl,
						 CAST( isoutbuy AS VARCHAR(10)) AS isoutbuy ,CAST( isselfmade AS VARCHAR(10)) AS isselfmade ,CAST( issubcontract AS VARCHAR(10)) AS issubcontract ,
                         ISNULL(Process.RoutingID,'') AS routingid,'' AS routingcode,'' AS routingname,bom.BomID AS bomid,p.ItemTypeID,p.createtime,CAST(p.isstop AS VARCHAR(10)) AS isstop,p.comment
                                    from Aps_Bas_PType p
                                    LEFT JOIN dbo.Aps_Bas_BOMIndex bom ON  p.BomID=bom.BomID
                                    LEFT JOIN dbo.Aps_Bas_ProcessRoutingIndex Process ON  p.RoutingID=Process.RoutingID
                                    where 1=1 AND SonNum=0 AND p.Deleted=0 {2}
                                    ) temp_row
                                    where rownumber>{3};", pagesize, orderBy, swhere, pageIdx);
                }


                using (var ctx = Manger.Resolve<IDbContextFactory>()
                    .CreateDbContext(ConnectionUtils.GetConnectionString(param.dbname)))
                {
                    // Only the exact string "1" triggers the sync, and it runs before the list
                    // query on the same context, so the first page reads what the procedure has
                    // just written. Later pages skip it.
                    if (param.pagenum == "1")//将ERP服务器同步到数据库
                    {
                        var parasqlsync = new SqlDbParameters();
                        parasqlsync.Add("@FullDataDo", "0");
                        string sqlsync = "EXEC dbo.PR_Aps_PTypeInfoSync @FullDataDo;";
                        ctx.Execute(sqlsync, parasqlsync);
                    }
                    // The list query runs after any sync, on the same context and with the
                    // parameters collected above.
                    var list = ctx.Query<GetPTypeListResModel>(sql, sqlparam).ToList();
                    if (list.Count > 0)
                        basedataresult.basedatalist = list;
                }
                return new ExecuteResult(ResCodeEnum.SUCCESS, "成功", "", basedataresult);
            }
            catch (Exception e)
            {
                Logger.Error("指尖工厂接口：GetPTypeList ,错误内容:" + e.Message);
                return new ExecuteResult(ResCodeEnum.ERROR);
            }
        }

        /// <summary>
        /// 往来单位
        /// </summary>
        /// <returns></returns>
        public ExecuteResult GetBTypeList()
        {
            try
            {
                // Lists Aps_Bas_BType rows (business units) from a single table, so column names
                // need no alias.
                GetBTypeListReqModel param = JsonConvert.DeserializeObject<GetBTypeListReqModel>(Param.ToString());
                var basedataresult = new BaseDataListModel<GetBTypeListResModel>();
                var sqlparam = new SqlDbParameters();
                // SQL条件语句
                var swhere = string.Empty;
                // SQL排序语句
                var orderBy = "order by ";
                switch (param.querymode)
                {
                    case "ByClass":
                        swhere += " AND ParID = @parid";
                        sqlparam.Add("@parid", param.parid);
                        break;
                    case "ByLineList":
                        swhere += " AND ParID = @parid";
                        sqlparam.Add("@parid", param.parid);
                        break;
                    // Search mode: the LIKE condition needs both fields, but the SonNum=0 and
                    // SonCount=0 condition is added regardless.
                    case "BySeach":
                        if (!string.IsNullOrEmpty(param.searchtype) && !string.IsNullOrEmpty(param.searchvalue))
                        {
                            sqlparam.Add("@searchvalue", "%" + param.searchvalue + "%");
                            if (param.searchtype == "Default")//默认搜索
                            {
                                // "Default" searches both the name and code columns.
                                swhere += " AND (BTypeName like @searchvalue OR BTypeCode like @searchvalue)";
                            }
                            else if (IsSafeName(param.searchtype))
                            {
                                swhere += " AND " + param.searchtype + " like @searchvalue";
                            }

                        }
                        swhere += " AND SonNum=0 and SonCount=0";
                        break;
                    case "ByID":
                        // Binds the caller's btypeids value to one parameter inside the IN list.
                        swhere += " AND BTypeID in (@BTypeID) ";
                        sqlparam.Add("@BTypeID", param.btypeids);
                        break;
                }

                if (param.includeinstop == "0")
                {
                    swhere += " AND isstop = '0' ";
                }

                // Invalid or missing sort names fall back to SysID ascending.
                if (IsSafeName(param.sortparam))
                {
                    if (param.sortparam == "Default")
                        orderBy += " SysID asc";
                    else
                    {
                        orderBy += param.sortparam;
                        if (param.sorttype == "0")
                            orderBy += " desc";
                        else if (param.sorttype == "1")
                            orderBy += " asc";
                    }

                }
                else
                    orderBy += " SysID asc";

                // Same window arithmetic as the other lists: pagesize "10", pagenum "2" gives TOP
                // 20 and skips 10.
                var pagesize = int.Parse(param.pagesize) * int.Parse(param.pagenum);

                var pageIdx = int.Parse(param.pagesize) * (int.Parse(param.pagenum) - 1);


                // The inner and outer column lists are identical; the subquery exists only to
                // expose rownumber for the page filter.
                var sql = string.Format(@"select btypeid,erpbid,typeid,sonnum,btypecode,btypename,name,namepy,address,tel,person,mophone,createtime,isstop,comment
                                    from (
                                    select top {0} row_number() over({1}) as rownumber,
                                         btypeid,erpbid,typeid,sonnum,btypecode,btypename,name,namepy,address,tel,person,mophone,createtime,isstop,comment
                                    from Aps_Bas_BType
                                    where 1=1 AND Deleted=0 {2}
                                    ) temp_row
                                    where rownumber>{3};", pagesize, orderBy, swhere, pageIdx);


                using (var ctx = Manger.Resolve<IDbContextFactory>()
                    .CreateDbContext(ConnectionUtils.GetConnectionString(param.dbname)))
                {
                    // Page "1" runs PR_Aps_BTypeInfoSync with @FullDataDo "0" before reading.
                    if (param.pagenum == "1")//将ERP服务器同步到数据库
                    {
                        var parasqlsync = new SqlDbParameters();
                        parasqlsync.Add("@FullDataDo", "0");
                        string sqlsync = "EXEC dbo.PR_Aps_BTypeInfoSync @FullDataDo;";
                        ctx.Execute(sqlsync, parasqlsync);

                    }
                    var list = ctx.Query<GetBTypeListResModel>(sql, sqlparam).ToList();
                    if (list.Count > 0)
                        basedataresult.basedatalist = list;
                }
                return new ExecuteResult(ResCodeEnum.SUCCESS, "成功", "", basedataresult);
            }
            catch (Exception e)
            {
                Logger.Error("指尖工厂接口：GetBTypeList ,错误内容:" + e.Message);
                return new ExecuteResult(ResCodeEnum.ERROR);
            }
        }

        /// <summary>
        /// 职能组
        /// </summary>
        /// <returns></returns>
        public ExecuteResult GetWorkShopList()
        {
            try
            {
                // Lists Aps_Bas_WorkShop rows, following the same shape and sync rule as
                // GetBTypeList.
                GetWorkShopListReqModel param = JsonConvert.DeserializeObject<GetWorkShopListReqModel>(Param.ToString());
                var basedataresult = new BaseDataListModel<GetWorkShopListResModel>();
                var sqlparam = new SqlDbParameters();
                // SQL条件语句
                var swhere = string.Empty;
                // SQL排序语句
                var orderBy = "order by ";
                switch (param.querymode)
                {
                    case "ByClass":
                        swhere += " AND ParID = @parid";
                        sqlparam.Add("@parid", param.parid);
                        break;
                    case "ByLineList":
                        swhere += " AND ParID = @parid";
                        sqlparam.Add("@parid", param.parid);
                        break;
                    case "BySeach":
                        if (!string.IsNullOrEmpty(param.searchtype) && !string.IsNullOrEmpty(param.searchvalue))
                        {
                            sqlparam.Add("@searchvalue", "%" + param.searchvalue + "%");
                            if (param.searchtype == "Default")//默认搜索
                            {
                                // "Default" searches both the name and code columns.
                                swhere += " AND (WorkShopName like @searchvalue OR WorkShopCode like @searchvalue)";
                            }
                            else if (IsSafeName(param.searchtype))
                            {
                                swhere += " AND " + param.searchtype + " like @searchvalue";
                            }

                        }
                        // Search mode always adds the SonNum and SonCount condition, even with
                        // empty search fields.
                        swhere += " AND SonNum=0 and SonCount=0";
                        break;
                    case "ByID":
                        // Binds the caller's workshopids value to one parameter inside the IN
                        // list.
                        swhere += " AND WorkShopID in (@WorkShopID) ";
                        sqlparam.Add("@WorkShopID", param.workshopids);
                        break;
                }

                if (param.includeinstop == "0")
                {
                    swhere += " AND isstop = '0' ";
                }

                if (IsSafeName(param.sortparam))
                {
                    if (param.sortparam == "Default")
                        orderBy += " SysID asc";
                    else
                    {
                        orderBy += param.sortparam;
                        if (param.sorttype == "0")
                            orderBy += " desc";
                        else if (param.sorttype == "1")
                            orderBy += " asc";
                    }

                }
                else
                    orderBy += " SysID asc";

                // TOP count for the page; the skip count on the next line is one page less.
                var pagesize = int.Parse(param.pagesize) * int.Parse(param.pagenum);

                var pageIdx = int.Parse(param.pagesize) * (int.Parse(param.pagenum) - 1);


                // Columns are returned under the table's own names, so the result model's
                // properties must match them.
                var sql = string.Format(@"select workshopid,erpwid,typeid,sonnum,workshopcode,workshopname,name,namepy,address,tel,person,mophone,createtime,isstop,comment
                                    from (
                                    select top {0} row_number() over({1}) as rownumber,
                                         workshopid,erpwid,typeid,sonnum,workshopcode,workshopname,name,namepy,address,tel,person,mophone,createtime,isstop,comment 
                                    from  Aps_Bas_WorkShop
                                    where 1=1 AND Deleted=0 {2}
                                    ) temp_row
                                    where rownumber>{3};", pagesize, orderBy, swhere, pageIdx);


                using (var ctx = Manger.Resolve<IDbContextFactory>()
                    .CreateDbContext(ConnectionUtils.GetConnectionString(param.dbname)))
                {
                    // Page "1" runs PR_Aps_WorkShopSync before the list query.
                    if (param.pagenum == "1")//将ERP服务器同步到数据库
                    {
                        var parasqlsync = new SqlDbParameters();
                        parasqlsync.Add("@FullDataDo", "0");
                        string sqlsync = "EXEC dbo.PR_Aps_WorkShopSync @FullDataDo;";
                        ctx.Execute(sqlsync, parasqlsync);

                    }
                    var list = ctx.Query<GetWorkShopListResModel>(sql, sqlparam).ToList();
                    if (list.Count > 0)
                        basedataresult.basedatalist = list;
                }
                return new ExecuteResult(ResCodeEnum.SUCCESS, "成功", "", basedataresult);
            }
            catch (Exception e)
            {
                Logger.Error("指尖工厂接口：GetWorkShopList ,错误内容:" + e.Message);
                return new ExecuteResult(ResCodeEnum.ERROR);
            }
        }


        /// <summary>
        /// 仓库
        /// </summary>
        /// <returns></returns>
        public ExecuteResult GetStockList()
        {
            try
            {
                // Lists Aps_Bas_Stock rows, returning StockCode and StockName under the ktype
                // column names.
                GetStockListReqModel param = JsonConvert.DeserializeObject<GetStockListReqModel>(Param.ToString());
                var basedataresult = new BaseDataListModel<GetStockListResModel>();
                var sqlparam = new SqlDbParameters();
                // SQL条件语句
                var swhere = string.Empty;
                // SQL排序语句
                var orderBy = "order by ";
                switch (param.querymode)
                {
                    case "ByNormal":
                        break;
                    case "BySeach":
                        if (!string.IsNullOrEmpty(param.searchtype) && !string.IsNullOrEmpty(param.searchvalue))
                        {
                            // Added before the searchtype check, so an unknown column leaves an
                            // unused parameter and no filter.
                            sqlparam.Add("@searchvalue", "%" + param.searchvalue + "%");
                            if (param.searchtype == "Default")
                                swhere += " AND (StockName like @searchvalue OR StockCode like @searchvalue)";
                            else if (IsSafeName(param.searchtype))
                            {
                                swhere += " AND " + param.searchtype + " like @searchvalue";
                            }

                        }
                         // Search mode always adds the SonNum and SonCount condition, even with
                         // empty search fields.
                         swhere += " AND SonNum=0 and SonCount=0";
                        break;
                    case "ByID":
                        // ByID filters on KTypeID, the stock table's own id column.
                        swhere += " AND KTypeID in (@KTypeID) ";
                        sqlparam.Add("@KTypeID", param.ktypeids);
                        break;
                }

                if (param.includeinstop == "0")
                {
                    swhere += " AND isstop = '0' ";
                }

                if (IsSafeName(param.sortparam))
                {
                    if (param.sortparam == "Default")
                        orderBy += " SysID asc";
                    else
                    {
                        orderBy += param.sortparam;
                        if (param.sorttype == "0")
                            orderBy += " desc";
                        else if (param.sorttype == "1")
                            orderBy += " asc";
                    }

                }
                else
                    orderBy += " SysID asc";

                // TOP count for the page, computed as in the other lists.
                var pagesize = int.Parse(param.pagesize) * int.Parse(param.pagenum);

                var pageIdx = int.Parse(param.pagesize) * (int.Parse(param.pagenum) - 1);


                // Search and sort names refer to the table's columns, so a caller sorting by code
                // must send "StockCode"; the alias "ktypecode" exists only in the outer select.
                // isstop is cast to a one-character string.
                var sql = string.Format(@"select ktypeid,erpkid,typeid,sonnum,ktypecode,ktypename,name,namepy,createtime,isstop,comment
                                    from (
                                    select top {0} row_number() over({1}) as rownumber,
                                         ktypeid,erpkid,typeid,sonnum,StockCode as ktypecode,StockName as ktypename,name,namepy,createtime,cast( isstop as  varchar(1)) as isstop,comment
                                    from Aps_Bas_Stock
                                    where 1=1 AND Deleted=0 {2}
                                    ) temp_row
                                    where rownumber>{3};", pagesize, orderBy, swhere, pageIdx);


                using (var ctx = Manger.Resolve<IDbContextFactory>()
                    .CreateDbContext(ConnectionUtils.GetConnectionString(param.dbname)))
                {
                    // Page "1" runs PR_Aps_StockInfoSync before the list query.
                    if (param.pagenum == "1")//将ERP服务器同步到数据库
                    {
                        var parasqlsync = new SqlDbParameters();
                        parasqlsync.Add("@FullDataDo", "0");
                        string sqlsync = "EXEC dbo.PR_Aps_StockInfoSync @FullDataDo;";
                        ctx.Execute(sqlsync, parasqlsync);

                    }
                    var list = ctx.Query<GetStockListResModel>(sql, sqlparam).ToList();
                    if (list.Count > 0)
                        basedataresult.basedatalist = list;
                }
                return new ExecuteResult(ResCodeEnum.SUCCESS, "成功", "", basedataresult);
            }
            catch (Exception e)
            {
                Logger.Error("指尖工厂接口：GetStockList ,错误内容:" + e.Message);
                return new ExecuteResult(ResCodeEnum.ERROR);
            }
        }


        /// <summary>
        /// 不良代码
        /// </summary>
        /// <returns></returns>
        public ExecuteResult GetDefectsList()
        {
            try
            {
                // Lists Aps_Bas_Defects rows, with an optional restriction to the defects linked
                // to one process. No sync step runs here.
                GetDefectsListReqModel param = JsonConvert.DeserializeObject<GetDefectsListReqModel>(Param.ToString());
                var basedataresult = new BaseDataListModel<GetDefectsListResModel>();
                var sqlparam = new SqlDbParameters();
                // SQL条件语句
                var swhere = string.Empty;
                // SQL排序语句
                var orderBy = "order by ";
                switch (param.querymode)
                {
                    case "ByNormal":
                        break;
                    case "BySeach":
                        // Search mode here adds no SonNum condition, since the defects table is
                        // queried without it.
                        if (!string.IsNullOrEmpty(param.searchtype) && !string.IsNullOrEmpty(param.searchvalue))
                        {
                            sqlparam.Add("@searchvalue", "%" + param.searchvalue + "%");
                            // "Default" also searches the Comment column.
                            if (param.searchtype == "Default")
                                swhere += " AND (DefectsName like @searchvalue OR DefectsCode like @searchvalue OR Comment like @searchvalue)";
                            else if (IsSafeName(param.searchtype))
                            {
                                swhere += " AND " + param.searchtype + " like @searchvalue";
                            }

                        }
                        break;
                    case "ByID":
                        // Binds the caller's defectsids value to one parameter inside the IN list.
                        swhere += " AND DefectsID in (@DefectsID) ";
                        sqlparam.Add("@DefectsID", param.defectsids);
                        break;
                }

                // Applied after the query-mode switch, so it combines with any mode: a search and
                // a processid narrow the list together. An empty or null processid skips it.
                if (!string.IsNullOrEmpty(param.processid))
                {
                    swhere += " AND DefectsID IN (SELECT DefectsID from Aps_Bas_ProcessHaveDefects where ProcessID = @processid)";
                    sqlparam.Add("@processid", param.processid);
                }

                if (param.includeinstop == "0")
                {
                    swhere += " AND isstop = '0' ";
                }

                if (IsSafeName(param.sortparam))
                {
                    if (param.sortparam == "Default")
                        orderBy += " SysID asc";
                    else
                    {
                        orderBy += param.sortparam;
                        if (param.sorttype == "0")
                            orderBy += " desc";
                        else if (param.sorttype == "1")
                            orderBy += " asc";
                    }

                }
                else
                    orderBy += " SysID asc";

                var pagesize = int.Parse(param.pagesize) * int.Parse(param.pagenum);

                var pageIdx = int.Parse(param.pagesize) * (int.Parse(param.pagenum) - 1);


                // isstop is cast to a one-character string before mapping.
                var sql = string.Format(@"select defectsid,defectscode,defectsname,createtime,isstop,comment
                                    from (
                                    select top {0} row_number() over({1}) as rownumber,
                                         defectsid,defectscode,defectsname,createtime,cast( isstop as  varchar(1)) as isstop,comment 
                                    from  Aps_Bas_Defects
                                    where 1=1 AND Deleted=0 {2}
                                    ) temp_row
                                    where rownumber>{3};", pagesize, orderBy, swhere, pageIdx);


                // No sync step runs for defects; the query reads the table as it is.
                using (var ctx = Manger.Resolve<IDbContextFactory>()
                    .CreateDbContext(ConnectionUtils.GetConnectionString(param.dbname)))
                {
                    var list = ctx.Query<GetDefectsListResModel>(sql, sqlparam).ToList();
                    if (list.Count > 0)
                        basedataresult.basedatalist = list;
                }
                return new ExecuteResult(ResCodeEnum.SUCCESS, "成功", "", basedataresult);
            }
            catch (Exception e)
            {
                Logger.Error("指尖工厂接口：GetDefectsList ,错误内容:" + e.Message);
                return new ExecuteResult(ResCodeEnum.ERROR);
            }
        }




        /// <summary>
        /// 工艺路线
        /// </summary>
        /// <returns></returns>
        public ExecuteResult GetProcessRoutingList()
        {
            try
            {
                // Lists Aps_Bas_ProcessRoutingIndex rows and, on request, fills each routing's
                // processdetail with its process names joined into one string by a second query.
                GetProcessRoutingListReqModel param = JsonConvert.DeserializeObject<GetProcessRoutingListReqModel>(Param.ToString());
                var basedataresult = new BaseDataListModel<GetProcessRoutingListResModel>();
                var sqlparam = new SqlDbParameters();
                // SQL条件语句
                var swhere = string.Empty;
                // SQL排序语句
                var orderBy = "order by ";
                switch (param.querymode)
                {
                    case "ByNormal":
                        break;
                    case "BySeach":
                        if (!string.IsNullOrEmpty(param.searchtype) && !string.IsNullOrEmpty(param.searchvalue))
                        {
                            sqlparam.Add("@searchvalue", "%" + param.searchvalue + "%");
                            // "Default" searches routing name, routing code and Comment.
                            if (param.searchtype == "Default")
                                swhere += " AND (RoutingName like @searchvalue OR RoutingCode like @searchvalue OR Comment like @searchvalue)";
                            else if (IsSafeName(param.searchtype))
                            {
                                swhere += " AND " + param.searchtype + " like @searchvalue";
                            }

                        }
                        break;
                    case "ByID":
                        // Binds the caller's routingids value to one parameter inside the IN list.
                        swhere += " AND RoutingID in (@RoutingID) ";
                        sqlparam.Add("@RoutingID", param.routingids);
                        break;
                }

                // Only the exact string "0" hides stopped routings.
                if (param.includeinstop == "0")
                {
                    swhere += " AND isstop = '0' ";
                }

                if (IsSafeName(param.sortparam))
                {
                    if (param.sortparam == "Default")
                        orderBy += " SysID asc";
                    else
                    {
                        orderBy += param.sortparam;
                        if (param.sorttype == "0")
                            orderBy += " desc";
                        else if (param.sorttype == "1")
                            orderBy += " asc";
                    }

                }
                else
                    orderBy += " SysID asc";

                // TOP count for the page; the next line gives the rows to skip.
                var pagesize = int.Parse(param.pagesize) * int.Parse(param.pagenum);

                var pageIdx = int.Parse(param.pagesize) * (int.Parse(param.pagenum) - 1);


                // Same paging pattern as the other lists; isstop is cast to a one-character string
                // before mapping.
                var sql = string.Format(@"select routingid,routingcode,routingname,createtime,isstop,comment
                                    from (
                                    select top {0} row_number() over({1}) as rownumber,
                                         routingid,routingcode,routingname,createtime,cast( isstop as  varchar(1)) as isstop,comment
                                    from Aps_Bas_ProcessRoutingIndex
                                    where 1=1 AND Deleted=0 {2}
                                    ) temp_row
                                    where rownumber>{3};", pagesize, orderBy, swhere, pageIdx);


                using (var ctx = Manger.Resolve<IDbContextFactory>()
                    .CreateDbContext(ConnectionUtils.GetConnectionString(param.dbname)))
                {
                    var list = ctx.Query<GetProcessRoutingListResModel>(sql, sqlparam).ToList();
                    if (list.Count > 0)
                        basedataresult.basedatalist = list;

                    // The detail query runs only for the exact string "1", and only after the page
                    // has been read, so it covers just the routings on this page.
                    if (param.hasprocessdetail == "1")
                    {
                        // An empty page gives an empty id list, and the guard below then skips the
                        // second query.
                        var routingids = list.Select(p => p.routingid).ToList();
                        if (routingids.Count > 0)
                        {
                            // For each RoutingID the inner query concatenates ' | ' plus each
                            // ProcessName with FOR XML PATH(''), and STUFF removes the first
                            // character. For processes A and B the raw text " | A | B" becomes "|
                            // A | B".
                            sql = @"select B.RoutingID,STUFF((SELECT ' | ' +  A.ProcessName 
												FROM (select prout.RoutingID,prout.BodyProcessID,prout.SortNum, pro.ProcessName from Aps_Bas_ProcessRoutingBody prout 
																INNER JOIN Aps_Bas_Process pro ON prout.BodyProcessID =pro.ProcessID
																WHERE prout.RoutingID in (@RoutingIDs)) A
																WHERE A.RoutingID=B.RoutingID
																FOR XML PATH('')), 1, 1, '') AS processdetail  
									from (select prout.RoutingID,prout.BodyProcessID,prout.SortNum, pro.ProcessName from Aps_Bas_ProcessRoutingBody prout 
															INNER JOIN Aps_Bas_Process pro ON prout.BodyProcessID =pro.ProcessID
															WHERE prout.RoutingID in (@RoutingIDs)) B  
									GROUP BY B.RoutingID";

                            // This query takes its ids from an anonymous object whose RoutingIDs
                            // property feeds @RoutingIDs, not from the SqlDbParameters used for
                            // the page.
                            var dataTable = ctx.QueryDataTable(sql, new { RoutingIDs = routingids });
                            foreach (DataRow row in dataTable.Rows)
                            {
                                // Every returned row is compared with every routing on the page,
                                // so the work grows with rows × page size; routings without
                                // process rows keep their processdetail unchanged.
                                foreach (var ptyperoute in list)
                                {
                                    if (ptyperoute.routingid == row["RoutingID"].ToString())
                                    {
                                        // Substring(1) drops one more leading character, turning
                                        // "| A | B" into " A | B". A null processdetail would
                                        // throw here and end in the ERROR result.
                                        ptyperoute.processdetail = row["processdetail"].ToString().Substring(1);
                                    }
                                }
                            }
                        }
                    }
                }
                // SUCCESS is returned with the page whether or not any detail rows were found.
                return new ExecuteResult(ResCodeEnum.SUCCESS, "成功", "", basedataresult);
            }
            catch (Exception e)
            {
                Logger.Error("指尖工厂接口：GetProcessRoutingList ,错误内容:" + e.Message);
                return new ExecuteResult(ResCodeEnum.ERROR);
            }
        }


        /// <summary>
        /// 工序信息
        /// </summary>
        /// <returns></returns>
        public ExecuteResult GetProcessList()
        {
            try
            {
                // Lists Aps_Bas_Process rows; no sync step and no child-record condition apply.
                GetProcessListReqModel param = JsonConvert.DeserializeObject<GetProcessListReqModel>(Param.ToString());
                var basedataresult = new BaseDataListModel<GetProcessListResModel>();
                var sqlparam = new SqlDbParameters();
                // SQL条件语句
                var swhere = string.Empty;
                // SQL排序语句
                var orderBy = "order by ";
                switch (param.querymode)
                {
                    case "ByNormal":
                        break;
                    case "BySeach":
                        if (!string.IsNullOrEmpty(param.searchtype) && !string.IsNullOrEmpty(param.searchvalue))
                        {
                            sqlparam.Add("@searchvalue", "%" + param.searchvalue + "%");
                            // "Default" searches process name, process code and Comment.
                            if (param.searchtype == "Default")
                                swhere += " AND (ProcessName like @searchvalue OR ProcessCode like @searchvalue OR Comment like @searchvalue)";
                            else if (IsSafeName(param.searchtype))
                            {
                                swhere += " AND " + param.searchtype + " like @searchvalue";
                            }

                        }
                        break;
                    case "ByID":
                        // Binds the caller's processids value to one parameter inside the IN list.
                        swhere += " AND ProcessID in (@ProcessID) ";
                        sqlparam.Add("@ProcessID", param.processids);
                        break;
                }

                if (param.includeinstop == "0")
                {
                    swhere += " AND isstop = '0' ";
                }

                if (IsSafeName(param.sortparam))
                {
                    if (param.sortparam == "Default")
                        orderBy += " SysID asc";
                    else
                    {
                        orderBy += param.sortparam;
                        if (param.sorttype == "0")
                            orderBy += " desc";
                        else if (param.sorttype == "1")
                            orderBy += " asc";
                    }

                }
                else
                    orderBy += " SysID asc";

                // TOP count for the page, computed as in the other lists.
                var pagesize = int.Parse(param.pagesize) * int.Parse(param.pagenum);

                var pageIdx = int.Parse(param.pagesize) * (int.Parse(param.pagenum) - 1);


                // Each numeric column is cast to VARCHAR(100) and passed through
                // dbo.FN_Aps_NumberClearZero, so the model receives strings rather than numbers
                // for those fields.
                var sql = string.Format(@"select processid,processcode,processname,hasdefects,reportworkscope,reportworkqtyratio,productioncycle,planmanhour,wagepricingway,wagebyhourly,wagebybaseunit,announcements,createtime,isstop,comment 
                                    from (
                                    select top {0} row_number() over({1}) as rownumber,
                                          processid,processcode,processname,hasdefects,reportworkscope,dbo.FN_Aps_NumberClearZero(CAST(reportworkqtyratio  AS VARCHAR(100))) as reportworkqtyratio,dbo.FN_Aps_NumberClearZero(CAST(productioncycle  AS VARCHAR(100))) as productioncycle,dbo.FN_Aps_NumberClearZero(CAST(planmanhour  AS VARCHAR(100))) as planmanhour,wagepricingway,dbo.FN_Aps_NumberClearZero(CAST(wagebyhourly  AS VARCHAR(100))) as wagebyhourly,dbo.FN_Aps_NumberClearZero(CAST(wagebybaseunit  AS VARCHAR(100))) as wagebybaseunit,announcements,createtime,cast( isstop as  varchar(1)) as isstop,comment
                                    from Aps_Bas_Process
                                    where 1=1 AND Deleted=0 {2}
                                    ) temp_row
                                    where rownumber>{3};", pagesize, orderBy, swhere, pageIdx);




                using (var ctx = Manger.Resolve<IDbContextFactory>()
                    .CreateDbContext(ConnectionUtils.GetConnectionString(param.dbname)))
                {
                    // A plain read: no sync runs before it and no second query follows.
                    var list = ctx.Query<GetProcessListResModel>(sql, sqlparam).ToList();
                    if (list.Count > 0)
                        basedataresult.basedatalist = list;
                }
                return new ExecuteResult(ResCodeEnum.SUCCESS, "成功", "", basedataresult);
            }
            catch (Exception e)
            {
                Logger.Error("指尖工厂接口：GetProcessList ,错误内容:" + e.Message);
                return new ExecuteResult(ResCodeEnum.ERROR);
            }
        }






        /// <summary>
        /// 用户
        /// </summary>
        /// <returns></returns>
		public ExecuteResult GetUserList()
        {
            try
            {
                // Lists Aps_Sys_User rows. Unlike the other lists, values are bound through one
                // anonymous object at query time instead of a SqlDbParameters collection.
                GetUserListReqModel param = JsonConvert.DeserializeObject<GetUserListReqModel>(Param.ToString());
                var basedataresult = new BaseDataListModel<GetUserListResModel>();
                // SQL条件语句
                var swhere = string.Empty;
                // SQL排序语句
                var orderBy = "order by ";
                switch (param.querymode)
                {
                    case "ByNormal":
                        break;
                    case "BySeach":
                        // Only the SQL text is built here; the search value itself is bound in the
                        // query call further down.
                        if (!string.IsNullOrEmpty(param.searchvalue) && !string.IsNullOrEmpty(param.searchtype))
                        {
                            if (param.searchtype== "Default")
                            {
                                // "Default" matches user name, real name and mobile number
                                // together.
                                swhere += " AND (UserName like @searchvalue OR RealName like @searchvalue OR Mobile like @searchvalue)";

                            }
                            else if (IsSafeName(param.searchtype))
                            {
                                // A validated column name is compared unqualified, since only one
                                // table is queried.
                                swhere += " AND  " + param.searchtype + "  like @searchvalue";
                            }
               
                        }
                        break;
                    case "ByID":
                        // No parentheses around @LoginID; the userids value is supplied through
                        // the anonymous object further down.
                        swhere += " AND LoginID in @LoginID ";
                        break;
                }

                // Only "0" excludes rows marked as virtual users; any other value keeps them.
                if (param.includeinvirtualuser == "0")
                    swhere += " AND virtualuser = '0' ";

                // Same stop-status rule: only "0" hides stopped users.
                if (param.includeinstop == "0")
                {
                    swhere += " AND isstop = '0' ";
                }

                if (IsSafeName(param.sortparam))
                {
                    if (param.sortparam == "Default")
                        orderBy += " SysID asc";
                    else
                    {
                        orderBy += param.sortparam;
                        if (param.sorttype == "0")
                            orderBy += " desc";
                        else if (param.sorttype == "1")
                            orderBy += " asc";
                    }
                    
                }
                else
                    orderBy += " SysID asc";
                // With pagesize "15" and pagenum "2" this gives TOP 30, and the next line skips
                // 15.
                var pagesize = int.Parse(param.pagesize) * int.Parse(param.pagenum);
               
                var pageIdx= int.Parse(param.pagesize) * (int.Parse(param.pagenum) - 1);


                // The subquery exposes rownumber so the outer WHERE can keep only this page.
                var sql = string.Format(@"select loginid,systype,mobile,username,realname,userrole,virtualuser,erp_userid,erp_eid,erp_did,erp_wid,erp_kid,createtime,isstop,comment
                                    from (
                                    select top {0} row_number() over({1})  as rownumber,
                                          loginid,systype,mobile,username,realname,userrole,virtualuser,erp_userid,erp_eid,erp_did,erp_wid,erp_kid,createtime,isstop,comment 
                                    from Aps_Sys_User
                                    where 1=1 AND Deleted=0 {2}
                                    ) temp_row
                                  where rownumber>{3};",pagesize,orderBy, swhere, pageIdx);


                using (var ctx = Manger.Resolve<IDbContextFactory>()
                    .CreateDbContext(ConnectionUtils.GetConnectionString(param.dbname)))
                {

                    // searchvalue is always wrapped in %, even when empty or null: null becomes
                    // "%%". LoginID carries userids. The searchtype property is passed too, though
                    // the SQL text never names a @searchtype parameter.
                    var sqln = ctx.Query<GetUserListResModel>(sql, new { searchtype = param.searchtype, searchvalue = "%" + param.searchvalue + "%", LoginID= param.userids }).ToList();
                    // The list is assigned only when rows came back, as in the other list methods.
                    if (sqln.Count > 0)
                        basedataresult.basedatalist = sqln;
                }
                return new ExecuteResult(ResCodeEnum.SUCCESS, "成功", "", basedataresult);
            }
            catch (Exception e)
            {
                // As elsewhere, only the message is logged and a bare ERROR result is returned.
                Logger.Error("指尖工厂接口：GetUserList ,错误内容:" + e.Message);
                return new ExecuteResult(ResCodeEnum.ERROR);
            }
        }
    }
}
