/*
 * Two request handlers read material bill data from the database that each request names. One
 * returns a paged, searchable pick list of materials, users or stocks; the other returns one
 * bill's header and its detail lines. Both deserialize the inherited Param into a request model
 * and open a database context through the IDbContextFactory resolved from Manger, using the
 * connection string for dbname. They run parameterized SQL and copy each DataRow column into
 * string fields of output models. A caught exception is logged through Logger and returned as an
 * ERROR ExecuteResult carrying the exception message instead of being rethrown.
 */
using Carpa;
using Carpa.Dependency;
using TelriDor;
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Dto.Input.Bill;
using TelriDor.MiniAppService.Dto.Output.Bill;
using TelriDor.MiniAppService.Invoker.Basic;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;

namespace TelriDor.MiniAppService.Invoker.Selector
{
    public partial class BillApiInvoker : BasicInvoker, IBasicInvoker
    {
        /// <summary>
        /// 查询生产物料领用单视图信息
        /// </summary>
        /// <returns></returns>
        public ExecuteResult GetMaterialBillViewQueryConditionInfo()
        {
            // Param holds the request JSON, and baseinfo picks which of the three queries below
            // runs; only the exact values PType, ApplyUser and Stock select a query.
            var requestInfo = JsonConvert.DeserializeObject<GetMaterialBillViewQueryConditionInfoReqModel>(Param.ToString());

            // Created before the try block so the catch can return it too, either empty or with
            // whatever rows were added before the failure.
            List<GetMaterialBillViewQueryConditionInfoResModel> model = new List<GetMaterialBillViewQueryConditionInfoResModel>();
            string sql = string.Empty;

            // All three queries return the same four aliased columns (infotypeid, infoerppid,
            // infocode, infoname), so one mapping loop below serves every branch.
            if (requestInfo.baseinfo == "PType")
            {
                // Lists only materials that appear on body lines of non-deleted bills, counting
                // one occurrence per body line. They are ranked by their most recent line
                // CreateTime, with ties broken by occurrence count. The search filter runs before
                // grouping, and an empty searchtype or searchvalue disables it. infoname appends
                // the count after a space, e.g. a material on 5 lines shows as its name followed
                // by " 5".
                sql = $@"WITH GroupedData AS (
                                        SELECT 
                                            p.PTypeID,
                                            p.ErpPID,
                                            p.PTypeCode,
                                            p.PTypeName,
                                            COUNT(*) AS OccurrenceCount,
                                            MAX(m.CreateTime) AS LastCreateTime  -- 最后一次出现的时间
                                        FROM Aps_Bill_MaterialBillBody m
                                        INNER JOIN Aps_Bas_PType p ON m.PTypeID = p.PTypeID AND p.Deleted = 0
                                        INNER JOIN dbo.Aps_Bill_MaterialBillIndex bi ON m.BillID = bi.BillID AND bi.Deleted = 0
                                        WHERE @searchtype = '' OR  @searchvalue = '' OR p.PTypeName LIKE '%' + @searchvalue + '%' OR p.PTypeCode LIKE '%' + @searchvalue + '%'
                                        GROUP BY p.PTypeID, p.ErpPID, p.PTypeCode, p.PTypeName
                                    ),
                                    RankedData AS (
                                        SELECT 
                                            *,
                                            ROW_NUMBER() OVER (
                                                -- 先按时间降序，再按次数降序
                                                ORDER BY LastCreateTime DESC, OccurrenceCount DESC
                                            ) AS RowNum
                                        FROM GroupedData
                                    )
                                    SELECT 
                                        PTypeID AS infotypeid,
                                        ErpPID AS infoerppid,
                                        PTypeCode AS infocode,
                                        PTypeName + ' ' + CAST(OccurrenceCount AS NVARCHAR(10)) AS infoname
                                    FROM RankedData
                                    WHERE RowNum BETWEEN (@pagenum - 1) * @pagesize + 1 AND @pagenum * @pagesize
                                    ORDER BY LastCreateTime DESC, OccurrenceCount DESC;";
            }
            else if (requestInfo.baseinfo == "ApplyUser")
            {
                // Users are numbered by SysID for paging, and only UserName is searched. LoginID
                // becomes infotypeid, and the ERP id and code come back as empty strings because
                // the table supplies none.
                sql = $@"SELECT 
                                        infotypeid,
                                        infoerppid,
                                        infocode,
                                        infoname
                                    FROM (
                                        SELECT 
                                            LoginID AS infotypeid,
                                            '' AS infoerppid,
                                            '' AS infocode,
                                            UserName AS infoname,
                                            ROW_NUMBER() OVER (ORDER BY SysID) AS RowNum
                                        FROM 
                                            Aps_Sys_User
                                        WHERE Deleted = 0 AND (@searchtype = '' OR  @searchvalue = '' OR UserName LIKE '%' + @searchvalue + '%')
                                    ) AS SubQuery
                                    WHERE 
                                        RowNum BETWEEN (@pagenum - 1) * @pagesize + 1 AND @pagenum * @pagesize;";
            }
            else if (requestInfo.baseinfo == "Stock")
            {
                // Only non-deleted stocks with SonCount 0 are listed, numbered by SysID. Search
                // matches either StockName or StockCode.
                sql = $@"SELECT 
                                        infotypeid,
                                        infoerppid,
                                        infocode,
                                        infoname
                                    FROM (
                                        SELECT 
                                            KTypeID AS infotypeid,
                                            ErpKID AS infoerppid,
                                            StockCode AS infocode,
                                            StockName AS infoname,
                                            ROW_NUMBER() OVER (ORDER BY SysID) AS RowNum
                                        FROM 
                                            Aps_Bas_Stock
	                                    WHERE SonCount = 0 AND Deleted = 0 AND (@searchtype = '' OR  @searchvalue = '' OR StockName LIKE '%' + @searchvalue + '%' OR StockCode LIKE '%' + @searchvalue + '%')
                                    ) AS SubQuery
                                    WHERE 
                                        RowNum BETWEEN (@pagenum - 1) * @pagesize + 1 AND @pagenum * @pagesize;";
            }
            // Paging works on 1-based row numbers. For example, pagenum 3 and pagesize 10 give
            // rows (3-1)*10+1 = 21 through 3*10 = 30, while pagenum 0 gives -9 through 0 and so
            // returns no rows. int.Parse runs outside the try block, so a non-numeric or null
            // pagenum or pagesize throws out of the method instead of producing an ERROR result.
            var param = new { pagenum = int.Parse(requestInfo.pagenum), pagesize = int.Parse(requestInfo.pagesize), searchtype = requestInfo.searchtype, searchvalue = requestInfo.searchvalue };

            try
            {

                // The context is disposed when the using block ends, including on the early return
                // inside it.
                using (var dbContext = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(requestInfo.dbname)))
                {

                    // The anonymous object's property names bind to the @pagenum, @pagesize,
                    // @searchtype and @searchvalue placeholders. The search text therefore reaches
                    // the LIKE patterns as a parameter, not as spliced SQL.
                    var dt = dbContext.QueryDataTable(sql, param);

                    // Rows arrive already ordered and limited to one page by the SQL, so the list
                    // keeps that order and needs no further paging here.
                    foreach (DataRow row in dt.Rows)
                    {
                        GetMaterialBillViewQueryConditionInfoResModel resModel = new GetMaterialBillViewQueryConditionInfoResModel();
                        // DBNull.ToString() yields an empty string, so NULL columns become ""
                        // rather than null in the output.
                        resModel.infotypeid = row["infotypeid"].ToString();
                        resModel.infoerppid = row["infoerppid"].ToString();
                        resModel.infocode = row["infocode"].ToString();
                        resModel.infoname = row["infoname"].ToString();

                        model.Add(resModel);
                    }


                    // An empty page is still reported as SUCCESS with an empty list.
                    return new ExecuteResult(ResCodeEnum.SUCCESS, "成功", "", model);

                }

            }
            catch (Exception ex)
            {
                // Only the message is logged, not the stack trace, prefixed with the method name
                // to tell the handlers apart.
                Logger.Error("指尖工厂接口：GetMaterialBillViewQueryConditionInfo ,错误内容:" + ex.Message);
                return new ExecuteResult(ResCodeEnum.ERROR, ex.Message, "", model);
            }
        }

        /// <summary>
        /// Returns one bill by billid as a header object plus its detail lines, read in a single
        /// database round trip.
        /// </summary>
        public ExecuteResult GetMaterialBillData()
        {
            // Only billid and dbname are read from the request.
            var requestInfo = JsonConvert.DeserializeObject<GetMaterialBillDataReqModel>(Param.ToString());
            // Declared outside the try block so the catch can return it. Its header and body
            // properties are assigned only after all rows map, so an error result carries whatever
            // defaults the model has.
            GetMaterialBillDataResModel resModel = new GetMaterialBillDataResModel();

            try
            {
                // One batch holds two SELECT statements that produce two result sets, header first
                // and detail lines second, and the array indexes below depend on that order. The
                // header uses INNER JOINs to creator user, work order, stock, workshop and
                // applicant user, so a bill missing any of these yields no header row. Detail
                // lines need an active default unit through INNER JOINs, or they are left out. ERP
                // item and feed process are LEFT JOINs, so lines without them still appear with
                // empty names.
                string sqlcommom = $@"SELECT mi.BillID AS billid,mi.BillType AS billtype,mi.BillCode AS billcode,mi.BillDate AS billdate,mi.CreateTime AS createtime,mi.CreateLoginID AS createloginid,
		                                            u.UserName AS createloginname,mi.WorkOrderBillID AS workorderbillid,wi.BillCode AS workorderbillcode,mi.KTypeID AS ktypeid,mi.ErpKID AS erpkid,
		                                            s.StockName AS ktypename,mi.WorkShopID AS workshopid,mi.ErpWID AS erpwid,w.WorkShopName AS workshopname,mi.ApplyUserID AS applyuserid,
		                                            ua.UserName AS applyusername,mi.ApplyDateTime AS applydatetime,mi.PTypeItems AS ptypeitems,mi.BillBaseQty AS billbaseqty,mi.ErpBillStatus AS erpbillstatus,
		                                            mi.ErpBillID AS erpbillid,mi.GenerateErpTime AS generateerptime,mi.Comment AS comment
                                            FROM Aps_Bill_MaterialBillIndex mi
                                            INNER JOIN dbo.Aps_Sys_User u ON mi.CreateLoginID = u.LoginID
                                            INNER JOIN Aps_Bill_WorkOrderIndex wi ON mi.WorkOrderBillID = wi.BillID
                                            INNER JOIN dbo.Aps_Bas_Stock s ON mi.KTypeID = s.KTypeID
                                            INNER JOIN dbo.Aps_Bas_WorkShop w ON mi.WorkShopID = w.WorkShopID
                                            INNER JOIN dbo.Aps_Sys_User ua ON mi.ApplyUserID = ua.LoginID
                                            WHERE mi.BillID = @billid


                                            SELECT mb.SysID AS detailid,mb.CallDetailID AS calldetailid,mb.MaterialSource AS materialsource,mb.SortNum AS sortnum,mb.PTypeID AS ptypeid,
		                                            p.PTypeCode AS ptypecode,p.PTypeName AS ptypename,p.[Standard] AS standard,p.Type AS type,p.Area AS area,p.ItemTypeID,mb.GoodsNumber AS goodsnumber,
		                                            mb.ProduceDate AS producedate,mb.ValidDate AS validdate,mb.ErpItemID AS erpitemid,ISNULL(replace(pi.FullName,'я','  '), '') AS erpitemname,mb.FeedProcessID AS feedprocessid,
		                                            ps.ProcessCode AS feedprocesscode,ps.ProcessName AS feedprocessname,u.UnitName AS baseunitname,mb.BaseQty AS baseqty,
		                                            [dbo].[FN_Aps_SwapperAuxUnitQty](CAST(mb.BaseQty AS VARCHAR(30)), mb.PTypeID) AS auxunitqty,mb.Comment AS comment
                                            FROM Aps_Bill_MaterialBillBody mb
                                            INNER JOIN dbo.Aps_Bas_PType p ON mb.PTypeID = p.PTypeID
                                            LEFT JOIN Bas_PType_Item pi ON mb.ErpItemID = pi.ItemID
                                            LEFT JOIN Aps_Bas_Process ps ON mb.FeedProcessID = ps.ProcessID
                                            INNER JOIN Aps_Bas_PTypeUnit pu ON mb.PTypeID = pu.PTypeID AND pu.IsStop = 0 AND pu.IsDefault = 1
                                            INNER JOIN Aps_Bas_Unit u ON pu.UnitID = u.UnitID
                                            WHERE mb.BillID = @billid";

                // The same @billid value feeds both statements in the batch.
                var param = new { billid = requestInfo.billid };


                using (var dbContext = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(requestInfo.dbname)))
                {
                    // ExecuteProcedureEx returns one DataTable per result set of the batch. Index
                    // 0 is the header and index 1 is the detail lines.
                    DataTable[] dataTable = dbContext.ExecuteProcedureEx(sqlcommom, param);

                    GetMaterialBillDataResModel_billheaddata billheaddata = new GetMaterialBillDataResModel_billheaddata();
                    List<GetMaterialBillDataResModel_billbodylist> billbodylists = new List<GetMaterialBillDataResModel_billbodylist>();

                    // An unknown billid, or a header row dropped by an INNER JOIN, leaves table 0
                    // empty. Rows[0] then throws, and the catch turns that into an ERROR result.
                    // If several rows match, only the first is used.
                    var row = dataTable[0].Rows[0];
                    //头数据
                    billheaddata.billid = row["billid"].ToString();
                    // Dates, times and quantities are passed through as the DataRow value's
                    // default ToString() text, so their format follows the server culture, not a
                    // fixed pattern.
                    billheaddata.billtype = row["billtype"].ToString();
                    billheaddata.billcode = row["billcode"].ToString();
                    billheaddata.billdate = row["billdate"].ToString();
                    billheaddata.createtime = row["createtime"].ToString();
                    billheaddata.createloginid = row["createloginid"].ToString();
                    billheaddata.createloginname = row["createloginname"].ToString();
                    billheaddata.workorderbillid = row["workorderbillid"].ToString();
                    billheaddata.workorderbillcode = row["workorderbillcode"].ToString();
                    billheaddata.ktypeid = row["ktypeid"].ToString();
                    billheaddata.erpkid = row["erpkid"].ToString();
                    billheaddata.ktypename = row["ktypename"].ToString();
                    billheaddata.workshopid = row["workshopid"].ToString();
                    billheaddata.erpwid = row["erpwid"].ToString();
                    billheaddata.workshopname = row["workshopname"].ToString();
                    billheaddata.applyuserid = row["applyuserid"].ToString();
                    billheaddata.applyusername = row["applyusername"].ToString();
                    billheaddata.applydatetime = row["applydatetime"].ToString();
                    billheaddata.ptypeitems = row["ptypeitems"].ToString();
                    billheaddata.billbaseqty = row["billbaseqty"].ToString();
                    billheaddata.erpbillstatus = row["erpbillstatus"].ToString();
                    billheaddata.erpbillid = row["erpbillid"].ToString();
                    billheaddata.generateerptime = row["generateerptime"].ToString();
                    billheaddata.comment = row["comment"].ToString();

                    //明细行数据
                    foreach (DataRow rowbody in dataTable[1].Rows)
                    {
                        GetMaterialBillDataResModel_billbodylist billbodylist = new GetMaterialBillDataResModel_billbodylist();
                        // detailid is the body row's SysID, returned so callers can address
                        // individual lines.
                        billbodylist.detailid = rowbody["detailid"].ToString();
                        billbodylist.calldetailid = rowbody["calldetailid"].ToString();
                        billbodylist.materialsource = rowbody["materialsource"].ToString();
                        billbodylist.sortnum = rowbody["sortnum"].ToString();
                        billbodylist.ptypeid = rowbody["ptypeid"].ToString();
                        billbodylist.ptypecode = rowbody["ptypecode"].ToString();
                        billbodylist.ptypename = rowbody["ptypename"].ToString();
                        billbodylist.standard = rowbody["standard"].ToString();
                        billbodylist.type = rowbody["type"].ToString();
                        billbodylist.area = rowbody["area"].ToString();
                        // ItemTypeID has no alias in the SQL, so it is read under its column name
                        // rather than a lowercase alias.
                        billbodylist.itemtypeid = rowbody["ItemTypeID"].ToString();
                        billbodylist.goodsnumber = rowbody["goodsnumber"].ToString();
                        billbodylist.producedate = rowbody["producedate"].ToString();
                        billbodylist.validdate = rowbody["validdate"].ToString();
                        billbodylist.erpitemid = rowbody["erpitemid"].ToString();
                        // erpitemname comes from FullName with one specific character replaced by
                        // two spaces. ISNULL makes lines with no matching ERP item yield ""
                        // instead of NULL.
                        billbodylist.erpitemname = rowbody["erpitemname"].ToString();
                        billbodylist.feedprocessid = rowbody["feedprocessid"].ToString();
                        billbodylist.feedprocesscode = rowbody["feedprocesscode"].ToString();
                        billbodylist.feedprocessname = rowbody["feedprocessname"].ToString();
                        billbodylist.baseunitname = rowbody["baseunitname"].ToString();
                        billbodylist.baseqty = rowbody["baseqty"].ToString();
                        // auxunitqty is computed in the database by FN_Aps_SwapperAuxUnitQty from
                        // BaseQty, cast to text, and the material's PTypeID; no conversion happens
                        // here.
                        billbodylist.auxunitqty = rowbody["auxunitqty"].ToString();
                        billbodylist.comment = rowbody["comment"].ToString();
                        billbodylists.Add(billbodylist);
                    }

                    // The header and lines are attached only after every row has mapped, so a
                    // failure partway through never returns a half-filled body list as SUCCESS.
                    resModel.billheaddata = billheaddata;
                    resModel.billbodylist = billbodylists;

                    // A bill with a header but no qualifying lines still succeeds, with an empty
                    // billbodylist.
                    return new ExecuteResult(ResCodeEnum.SUCCESS, "成功", "", resModel);

                }

            }
            catch (Exception ex)
            {
                // The log prefix names this method, and the caller receives the raw exception
                // message as the result text.
                Logger.Error("指尖工厂接口：GetMaterialBillData ,错误内容:" + ex.Message);
                return new ExecuteResult(ResCodeEnum.ERROR, ex.Message, "", resModel);
            }
        }

    }
}
