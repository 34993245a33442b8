/*
 * Serves read-only lookups of production master data (units, defects, custom fields, reporting
 * staff, BOM lines, routing steps, unit lists, images and wage settings) from a database chosen
 * per request. Invoke maps the inherited MethodName to one handler; each handler deserializes the
 * inherited Param JSON into its own request model and opens a context from the resolved
 * IDbContextFactory, using the connection string for the request's dbname. The handler then runs
 * SQL and wraps its response model in a SUCCESS ExecuteResult. Any exception inside a handler is
 * logged by message only and becomes a bare ERROR result, so callers never see the exception
 * itself.
 */
using Carpa;
using Carpa.Dependency;
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Common;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Dto.Input.BaseInfo;
using TelriDor.MiniAppService.Dto.Input.Basic;
using TelriDor.MiniAppService.Dto.Output.BaseInfo;
using TelriDor.MiniAppService.Dto.Output.Selector;
using TelriDor.MiniAppService.Invoker.Basic;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;

namespace TelriDor.MiniAppService.Invoker.System
{
    /// <summary>
    /// Stateless apart from the method name and parameter object handed to the base class; every
    /// handler opens and disposes its own database context, so one instance can serve its single
    /// request without shared connections.
    /// </summary>
    public class BaseInfoApiInvoker : BasicInvoker, IBasicInvoker
    {
        /// <summary>
        /// Passes the target method name and raw parameter straight to BasicInvoker; Invoke and the
        /// handlers later read them back as MethodName and Param, which this class does not declare
        /// itself.
        /// </summary>
        public BaseInfoApiInvoker(Type serviceType, string methodName, object param) : base(serviceType, methodName, param)
        {

        }

        /// <summary>
        /// Entry point: picks a handler by name and returns its result unchanged.
        /// </summary>
        public ExecuteResult Invoke()
        {
            // Preset to ERROR so that a method name matching no case below falls through and is
            // reported as an error rather than returning null.
            var res = new ExecuteResult(ResCodeEnum.ERROR);
            // Lower-casing makes the match case-insensitive, e.g. "GetPTypeUnitList" and
            // "getptypeunitlist" both reach GetPTypeUnitList; every case label must therefore be
            // written in lower case.
            switch (MethodName.ToLower())
            {
                case "getbatchptypeownedbyallunitlist":
                    res = GetBatchPTypeOwnedByAllUnitList();
                    break;
                case "getbatchprocessdefectslist":
                    res = GetBatchProcessDefectsList();
                    break;
                case "getprocessuserdefineddata":
                    res = GetProcessUserDefinedData();
                    break;
                case "getprocessreportworkscope":
                    res = GetProcessReportWorkScope();
                    break;
                case "getprocessroutingbody":
                    res = GetProcessRoutingBody();
                    break;
                case "getptypeunitlist":
                    res = GetPTypeUnitList();
                    break;
                case "getptypeimagelist":
                    res = GetPTypeImageList();
                    break;
                case "getproductprocesswageconfig":
                    res = GetProductProcessWageConfig();
                    break;
            }
            return res;

        }

        /// <summary>
        /// 批量获取物料拥有的作用单位列表
        /// </summary>
        /// <returns></returns>
        public ExecuteResult GetBatchPTypeOwnedByAllUnitList()
        {
            try
            {
                // Param is rendered to a string and parsed as JSON; malformed input throws here
                // and is turned into an ERROR result by the catch below.
                GetBatchPTypeOwnedByAllUnitListReqModel ParamModel = JsonConvert.DeserializeObject<GetBatchPTypeOwnedByAllUnitListReqModel>(Param.ToString());
                //返回对象
                var res = new GetBatchPTypeOwnedByAllUnitListResModel();

                // The context is created inside using so it is disposed before the result is
                // built, even when a query throws.
                using (var db = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(ParamModel.dbname)))
                {
                    // Fetches every (ptypeid, unitid) pair for all requested materials in one
                    // round trip; the set intersection below works on this in-memory table.
                    string sql = "select ptypeid,unitid from  Aps_Bas_PTypeUnit where ptypeid in (@ptypeids)";
                    DataTable dt = db.QueryDataTable(sql, new { ptypeids = ParamModel.ptypeids });
                    var units = new List<string>();
                    var list = ParamModel.ptypeids;
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        // Candidate units start as the distinct union of units over all requested
                        // materials; the loop below narrows this to the units every material owns.
                        units = dt.AsEnumerable().Select(r => r["unitid"].ToString()).Distinct().ToList();
                    }
                    // Intersection pass: for each requested material, any candidate unit it has no
                    // row for is removed. Example: A owns u1,u2 and B owns u2,u3; candidates
                    // u1,u2,u3 lose u3 on A and u1 on B, leaving u2. A requested id with no rows
                    // at all empties the list, and a duplicated id only repeats a check.
                    foreach (var u in list)
                    {
                        // Walks backwards so RemoveAt does not shift the indexes still to be
                        // visited; when dt had no rows the list is empty, the loop body never runs
                        // and dt is not read.
                        for (int i = units.Count - 1; i >= 0; i--)
                        {
                            // Both sides are compared as strings, so request ids must match the
                            // column's ToString form exactly.
                            if (dt.AsEnumerable().Where(r => r["ptypeid"].ToString() == u && r["unitid"].ToString() == units[i]).Count() == 0)
                            {
                                units.RemoveAt(i);
                                if (units.Count == 0)
                                {
                                    break;
                                }
                            }
                        }
                        // Once no common unit is left, the remaining materials cannot add one
                        // back, so the outer loop stops early.
                        if (units.Count == 0)
                        {
                            break;
                        }
                    }

                    // The unit details query runs only when a common unit survives; otherwise
                    // basedatalist is left as the response model created it.
                    if (units != null && units.Count > 0)
                    {
                        res.basedatalist = db.Query<GetBatchPTypeOwnedByAllUnit_basedata>("select unitid,erpuid,unitcode,unitname from Aps_Bas_Unit where unitid in @unitid", new { unitid = units }).ToList();
                    }

                }

                // SUCCESS is returned even when no common unit exists, so an empty list is a
                // normal answer, not a failure.
                return new ExecuteResult(ResCodeEnum.SUCCESS, "成功", "", res);
            }
            catch (Exception ex)
            {
                Logger.Error($"指尖工厂接口：GetBatchPTypeOwnedByAllUnitList ,错误内容:" + ex.Message);
                return new ExecuteResult(ResCodeEnum.ERROR);
            }
        }

        /// <summary>
        /// 批量获取工序允许的报工不良品列表
        /// </summary>
        /// <returns></returns>
        public ExecuteResult GetBatchProcessDefectsList()
        {
            try
            {
                GetBatchProcessDefectsListReqModel ParamModel = JsonConvert.DeserializeObject<GetBatchProcessDefectsListReqModel>(Param.ToString());
                //返回对象
                var res = new GetBatchProcessDefectsListResModel();

                using (var db = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(ParamModel.dbname)))
                {
                    // Same intersection scheme as the unit lookup, applied to processes and the
                    // defects each one allows.
                    string sql = "select defectsid,processid from  Aps_Bas_ProcessHaveDefects where processid in (@processids)";
                    DataTable dt = db.QueryDataTable(sql, new { processids = ParamModel.processids });
                    var defectids = new List<string>();
                    var list = ParamModel.processids;
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        // Candidates are the distinct defects allowed by any requested process;
                        // the loop keeps only those allowed by all of them, e.g. P1 allows d1,d2
                        // and P2 allows d2 gives d2.
                        defectids = dt.AsEnumerable().Select(r => r["defectsid"].ToString()).Distinct().ToList();
                    }
                    foreach (var u in list)
                    {
                        for (int i = defectids.Count - 1; i >= 0; i--)
                        {
                            if (dt.AsEnumerable().Where(r => r["processid"].ToString() == u && r["defectsid"].ToString() == defectids[i]).Count() == 0)
                            {
                                defectids.RemoveAt(i);
                                if (defectids.Count == 0)
                                {
                                    break;
                                }
                            }
                        }
                        if (defectids.Count == 0)
                        {
                            break;
                        }
                    }
                    if(defectids != null && defectids.Count > 0)
                    {
                        // Details come back oldest first by createtime; isstop is cast to a
                        // one-character string so it maps into a text field.
                        res.basedatalist = db.Query<GetBatchProcessDefects>("select defectsid, defectscode, defectsname, createtime, cast(isstop as varchar(1)) as isstop, comment from Aps_Bas_Defects where defectsid in @defectids ORDER BY createtime ASC", new { defectids = defectids }).ToList();
                    }                    
                }

                return new ExecuteResult(ResCodeEnum.SUCCESS, "成功", "", res);
            }
            catch (Exception ex)
            {
                Logger.Error($"指尖工厂接口：GetBatchProcessDefectsList ,错误内容:" + ex.Message);
                return new ExecuteResult(ResCodeEnum.ERROR);
            }
        }

        /// <summary>
        /// 获取工序的自定义数据
        /// </summary>
        /// <returns></returns>
        public ExecuteResult GetProcessUserDefinedData()
        {
            try
            {
                GetProcessUserDefinedDataReqModel ParamModel = JsonConvert.DeserializeObject<GetProcessUserDefinedDataReqModel>(Param.ToString());
                //返回对象
                var res = new GetProcessUserDefinedDataResModel();

                // The process id is bound as @ProcessID, so it reaches the SQL as a parameter, not
                // as concatenated text.
                SqlDbParameters sqlParam = new SqlDbParameters();
                sqlParam.Add("@ProcessID", ParamModel.processid);
                var sql = string.Empty;
                // The inner join keeps only stored values whose UserDefinedID also exists in the
                // process field configuration, which supplies the field type.
                sql = @"SELECT defined.UserDefinedID as userdefinedid,config.UserDefinedType as userdefinedtype,defined.UserDefinedValue as userdefinedvalue FROM Aps_Bas_ProcessUserDefinedData  defined
                                INNER JOIN Aps_Sys_UserDefinedConfig_Process config ON defined.UserDefinedID=config.UserDefinedID
                                where defined.ProcessID =@ProcessID";

                using (var db = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(ParamModel.dbname)))
                {
                    var dt = db.QueryDataTable(sql, sqlParam);

                    // The mapped list is what gets returned; it is assigned only when at least one
                    // row exists, otherwise the response keeps its initial userdefineddatalist.
                    var roleList = db.Query<Userdefineddata>(sql, sqlParam).ToList();
                    if (roleList.Count > 0)
                    {
                        res.userdefineddatalist = roleList;
                    }
                }

                return new ExecuteResult(ResCodeEnum.SUCCESS, "成功", "", res);
            }
            catch (Exception ex)
            {
                Logger.Error($"指尖工厂接口：GetProcessUserDefinedData ,错误内容:" + ex.Message);
                return new ExecuteResult(ResCodeEnum.ERROR);
            }
        }

        /// <summary>
        /// 获取工序的报工人员范围列表
        /// </summary>
        /// <returns></returns>
        public ExecuteResult GetProcessReportWorkScope()
        {
            try
            {
                GetProcessReportWorkScopeReqModel ParamModel = JsonConvert.DeserializeObject<GetProcessReportWorkScopeReqModel>(Param.ToString());
                //返回对象
                var res = new BaseDataListModel<GetProcessReportWorkScopeResModel>();

                SqlDbParameters sqlParam = new SqlDbParameters();
                sqlParam.Add("@ProcessID", ParamModel.processid);
                // Returns the users permitted to report work on the process, with the display name
                // taken from the user table; a scope row whose LoginID has no user is dropped by
                // the inner join.
                string sql = @"select abprws.processid,abprws.loginid,asu.UserName as loginname,abprws.comment from Aps_Bas_ProcessReportWorkScope abprws
                                inner join Aps_Sys_User asu on abprws.LoginID=asu.LoginID
                                where abprws.processid=@ProcessID";

                using (var db = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(ParamModel.dbname)))
                {
                    var dt = db.QueryDataTable(sql, sqlParam);

                    var baselist = db.Query<GetProcessReportWorkScopeResModel>(sql, sqlParam).ToList();

                    // Reuses sqlParam so the requested process id is echoed back as processid on
                    // the row for the first user whose SysType is 1, making it look like an
                    // ordinary scope entry.
                    var adminuser = db.QueryFirstOrDefault<GetProcessReportWorkScopeResModel>("select @ProcessID as processid,LoginID as loginid,UserName as loginname,Comment as comment from Aps_Sys_User where SysType=1", sqlParam);
                    // That user is always part of the result: appended when the scope is non-empty
                    // and not already listed, or returned alone when the scope is empty. Example:
                    // scope a,b with that user c gives a,b,c; if that user is a the list stays
                    // a,b.
                    if (baselist.Count > 0)
                    {
                        // Duplicates are detected by loginid only, so an existing scope row for
                        // the same login is kept with its own comment.
                        if (!baselist.Exists(x => x.loginid == adminuser.loginid))
                        {
                            baselist.Add(adminuser);
                        }
                        res.basedatalist = baselist;
                    }
                    else
                    {
                        res.basedatalist = new List<GetProcessReportWorkScopeResModel>();
                        res.basedatalist.Add(adminuser);
                    }

                }
                return new ExecuteResult(ResCodeEnum.SUCCESS, "成功", "", res);
            }
            catch (Exception ex)
            {
                Logger.Error($"指尖工厂接口：GetProcessReportWorkScope ,错误内容:" + ex.Message);
                return new ExecuteResult(ResCodeEnum.ERROR);
            }
        }


        public ExecuteResult GetBOMBody()
        {
            try
            {
                // Builds the BOM line list through GetBOMBodyDetail, starting at level 1 with the
                // requested BOM; bomleveltype selects how deep it goes.
                GetBOMBodyReqModel ParamModel = JsonConvert.DeserializeObject<GetBOMBodyReqModel>(Param.ToString());
                //返回对象
                var res = new BaseDataListModel<GetBOMBodyResModel>();

                var list = new List<GetBOMBodyResModel>();

                using (var db = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(ParamModel.dbname)))
                {
                    // The shared list is filled in place by the recursive helper; its return value
                    // is the same list and is not needed here.
                    GetBOMBodyDetail(db, ParamModel.bomleveltype, 1, list, ParamModel.bomid);
                    if (list.Count > 0)
                    {
                        res.basedatalist = list;
                    }
                }
                return new ExecuteResult(ResCodeEnum.SUCCESS, "成功", "", res);
            }
            catch (Exception ex)
            {
                Logger.Error($"指尖工厂接口：GetBOMBody ,错误内容:" + ex.Message);
                return new ExecuteResult(ResCodeEnum.ERROR);
            }
        }

        /// <summary>
        /// Appends the lines of one BOM to the caller-supplied list and returns that same list.
        /// With "BomLevel" only the direct lines are added, all tagged with the given level. With
        /// "LastLevel" lines whose material has its own BOM are replaced by that BOM's lines at
        /// level + 1, recursively, so only leaf materials are returned. Any other bomleveltype adds
        /// nothing.
        /// </summary>
        public List<GetBOMBodyResModel> GetBOMBodyDetail(IDbContext db, string bomleveltype, int bomlevel, List<GetBOMBodyResModel> list, string bomid)
        {
            // This local named Param hides the inherited request Param inside this method; it only
            // carries @BomID.
            SqlDbParameters Param = new SqlDbParameters();
            Param.Add("@BomID", bomid);
            // The default-unit inner join drops lines whose material has no unit flagged
            // IsDefault=1; the left join on Aps_Bas_BOMIndex yields sonbomid when the line's
            // material has its own BOM, and leaves it null when not.
            string sql = @"select bomb.bomid,bomb.sortnum,bomb.ptypeid,pt.ptypecode,pt.ptypename,pt.name,pt.namepy,pt.standard,pt.type,pt.area,ptu.UnitID as baseunitid,ptu.ErpUID as baseerpuid,bomb.feedprocessid,abp.ProcessCode as feedprocesscode,abp.ProcessName as feedprocessname,bomb.createtime,bomb.Comment,bomi.bomid as sonbomid,bomb.PerBaseQty
                                from Aps_Bas_BOMBody bomb
                                inner join Aps_Bas_PType pt on bomb.PTypeID=pt.PTypeID
                                inner join Aps_Bas_PTypeUnit ptu on bomb.PTypeID=ptu.PTypeID and ptu.IsDefault=1
                                left join Aps_Bas_Process abp on bomb.FeedProcessID=abp.ProcessID
                                left join Aps_Bas_BOMIndex bomi on bomb.PTypeID=bomi.PTypeID
                                where bomb.BomID=@BomID ";
            var dt = db.QueryDataTable(sql, Param);
            // The mode is compared case-sensitively, so "bomlevel" or "lastlevel" match neither
            // branch and leave the list unchanged.
            if (bomleveltype == "BomLevel")
            {
                foreach (DataRow dr in dt.Rows)
                {
                    GetBOMBodyResModel model = new GetBOMBodyResModel();
                    model.bomid = dr["bomid"].ToString();
                    model.sortnum = dr["sortnum"].ToString();
                    model.bomlevel = bomlevel.ToString();
                    model.ptypeid = dr["ptypeid"].ToString();
                    model.ptypecode = dr["ptypecode"].ToString();
                    model.ptypename = dr["ptypename"].ToString();
                    model.name = dr["name"].ToString();
                    model.namepy = dr["namepy"].ToString();
                    model.standard = dr["standard"].ToString();
                    model.type = dr["type"].ToString();
                    model.area = dr["area"].ToString();
                    model.baseunitid = dr["baseunitid"].ToString();
                    model.baseerpuid = dr["baseerpuid"].ToString();
                    model.perbaseqty = dr["perbaseqty"].ToString();
                    model.feedprocessid = dr["feedprocessid"].ToString();
                    model.feedprocesscode = dr["feedprocesscode"].ToString();
                    model.feedprocessname = dr["feedprocessname"].ToString();
                    model.createtime = dr["createtime"].ToString();
                    model.comment = dr["comment"].ToString();

                    list.Add(model);
                }
            }
            else if (bomleveltype == "LastLevel")
            {
                foreach (DataRow dr in dt.Rows)
                {
                    // A DBNull from the left join turns into an empty string through ToString, so
                    // an empty sonbomid marks a leaf line.
                    if (string.IsNullOrEmpty(dr["sonbomid"].ToString()))
                    {
                        GetBOMBodyResModel model = new GetBOMBodyResModel();
                        model.bomid = dr["bomid"].ToString();
                        model.sortnum = dr["sortnum"].ToString();
                        model.bomlevel = bomlevel.ToString();
                        model.ptypeid = dr["ptypeid"].ToString();
                        model.ptypecode = dr["ptypecode"].ToString();
                        model.ptypename = dr["ptypename"].ToString();
                        model.name = dr["name"].ToString();
                        model.namepy = dr["namepy"].ToString();
                        model.standard = dr["standard"].ToString();
                        model.type = dr["type"].ToString();
                        model.area = dr["area"].ToString();
                        model.baseunitid = dr["baseunitid"].ToString();
                        model.baseerpuid = dr["baseerpuid"].ToString();
                        model.perbaseqty = dr["perbaseqty"].ToString();
                        model.feedprocessid = dr["feedprocessid"].ToString();
                        model.feedprocesscode = dr["feedprocesscode"].ToString();
                        model.feedprocessname = dr["feedprocessname"].ToString();
                        model.createtime = dr["createtime"].ToString();
                        model.comment = dr["comment"].ToString();

                        list.Add(model);
                    }
                    else
                    {
                        // Example: BOM X has line A without a sub-BOM and line B whose material
                        // has BOM Y with lines C and D; the result is A at level 1 followed by C
                        // and D at level 2, and B itself is not emitted.
                        var sonbomid = dr["sonbomid"].ToString();
                        var sonbomlevel = bomlevel + 1;
                        // The recursion writes into the same list, so leaf order follows the
                        // database row order depth-first.
                        GetBOMBodyDetail(db, bomleveltype, sonbomlevel, list, sonbomid);
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// 批量获取工序有效工艺路线列表
        /// </summary>
        /// <returns></returns>
        public ExecuteResult GetProcessRoutingBody()
        {
            try
            {
                GetProcessRoutingBodyReqModel ParamModel = JsonConvert.DeserializeObject<GetProcessRoutingBodyReqModel>(Param.ToString());
                //返回对象
                var res = new BaseDataListModel<GetProcessRoutingBodyResModel>();

                SqlDbParameters sqlParam = new SqlDbParameters();
                sqlParam.Add("@RoutingID", ParamModel.routingid);
                // Returns only the routing's direct process steps (ProcessType '1') with process
                // details from the left join; the -- lines at the end are SQL comments and are not
                // executed. createtime uses CONVERT style 120, giving text such as yyyy-mm-dd
                // hh:mi:ss.
                string sql = @"
                                select ABPR.routingid,ABPR.sortnum,ABPR.processtype,ABPR.BodyProcessID as processid,ABP.processcode as processcode,
                                ABP.processname as processname,CAST(ABP.HasDefects AS VARCHAR(10)) AS HasDefects,
                                ABP.reportworkscope AS reportworkscope, 
                                dbo.FN_Aps_NumberClearZero(ABPR.reportworkqtyratio) AS reportworkqtyratio,
                                dbo.FN_Aps_NumberClearZero(ABPR.productioncycle) AS productioncycle,
                                dbo.FN_Aps_NumberClearZero(ABP.WagePricingWay) AS WagePricingWay,
                                dbo.FN_Aps_NumberClearZero(ABP.WageByHourly) AS WageByHourly,
                                dbo.FN_Aps_NumberClearZero(ABP.WageByBaseUnit) AS WageByBaseUnit,
                                dbo.FN_Aps_NumberClearZero(ABPR.planmanhour) AS planmanhour,
                                ABPR.announcements,CONVERT(VARCHAR(50),ABPR.createtime,120) AS createtime,ABPR.comment 
                                from Aps_Bas_ProcessRoutingBody ABPR 
                                LEFT JOIN Aps_Bas_Process ABP ON ABPR.BodyProcessID=ABP.ProcessID where  ABPR.RoutingID=@RoutingID and  ABPR.ProcessType='1'
                                --union all 
                                --select ABPR.routingid,ABPR.sortnum,ABPR.processtype,ABPRI.RoutingID as processid,ABPRI.RoutingCode as processcode,ABPRI.RoutingName as processname,ABPR.reportworkqtyratio,ABPR.productioncycle,ABPR.planmanhour,ABPR.announcements,ABPR.createtime,ABPR.comment from Aps_Bas_ProcessRoutingBody ABPR
                                --LEFT JOIN Aps_Bas_ProcessRoutingIndex ABPRI ON ABPR.BodyProcessID=ABPRI.RoutingID where  ABPR.RoutingID=@RoutingID and  ABPR.ProcessType='2'";
                using (var db = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(ParamModel.dbname)))
                {
                    var dt = db.QueryDataTable(sql, sqlParam);

                    // Steps are assigned only when the routing has at least one; otherwise
                    // basedatalist keeps its initial value.
                    var baselist = db.Query<GetProcessRoutingBodyResModel>(sql, sqlParam).ToList();
                    if (baselist.Count > 0)
                    {
                        res.basedatalist = baselist;
                    }
                }

                return new ExecuteResult(ResCodeEnum.SUCCESS, "成功", "", res);
            }
            catch (Exception ex)
            {
                Logger.Error($"指尖工厂接口：GetProcessRoutingBody ,错误内容:" + ex.Message);
                return new ExecuteResult(ResCodeEnum.ERROR);
            }
        }

        /// <summary>
        /// 批量获取物料的使用单位列表
        /// </summary>
        /// <returns></returns>
        public ExecuteResult GetPTypeUnitList()
        {
            try
            {
                GetPTypeUnitListReqModel ParamModel = JsonConvert.DeserializeObject<GetPTypeUnitListReqModel>(Param.ToString());
                //返回对象
                var res = new BaseDataListModel<GetPTypeUnitListResModel>();

                var where = string.Empty;
                SqlDbParameters sqlParam = new SqlDbParameters();
                where = " AND PTypeID in (@ptypeids)";
                sqlParam.Add("@ptypeids", ParamModel.ptypeids);
                // Rows come sorted by unitnum, which sets the order groups are first created in
                // before the per-material re-sort below.
                string sql = @"select ptypeid,abp.unitid,abp.erpuid,unitnum,abu.unitname,unitrate,ratetype,isdefault,CAST(isstop as varchar(1)) as isstop,abp.comment 
                                           FROM Aps_Bas_PTypeUnit abp
                                           INNER JOIN dbo.Aps_Bas_Unit abu ON abp.UnitID = abu.UnitID  where 1=1 " + where +  " Order by unitnum";
                using (var db = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(ParamModel.dbname)))
                {
                    var dt = db.QueryDataTable(sql, sqlParam);
                    var list = new List<GetPTypeUnitListResModel>();
                    // Groups the flat rows by ptypeid into one response model per material, each
                    // holding its units; rows of the same material need not be adjacent.
                    foreach (DataRow dr in dt.Rows)
                    {
                        // Linear search of the groups built so far; the first row for a material
                        // creates its group and later rows join it.
                        var m = list.FirstOrDefault(o => o.ptypeid == dr["ptypeid"].ToString());
                        if (m == null)
                        {
                            GetPTypeUnitListResModel subm = new GetPTypeUnitListResModel() { ptypeid = dr["ptypeid"].ToString() };

                            // Relies on the response model creating unitdatalist itself, since Add
                            // is called on it right after construction.
                            subm.unitdatalist.Add(new UnitData() { unitid = dr["unitid"].ToString(), erpuid = dr["erpuid"].ToString(), unitnum = dr["unitnum"].ToString(), unitname = dr["unitname"].ToString(), unitrate = dr["unitrate"].ToString(), ratetype = dr["ratetype"].ToString(), isdefault = dr["isdefault"].ToString(), isstop = dr["isstop"].ToString(), comment = dr["comment"].ToString() });
                            list.Add(subm);
                        }
                        else
                        {
                            m.unitdatalist.Add(new UnitData() { unitid = dr["unitid"].ToString(), erpuid = dr["erpuid"].ToString(), unitnum = dr["unitnum"].ToString(), unitname = dr["unitname"].ToString(), unitrate = dr["unitrate"].ToString(), ratetype = dr["ratetype"].ToString(), isdefault = dr["isdefault"].ToString(), isstop = dr["isstop"].ToString(), comment = dr["comment"].ToString() });
                        }
                    }

                    if (list.Count > 0)
                    {
                        list.ForEach(o =>
                        {
                            // Each material's units are re-sorted descending by the unitrate value
                            // as stored in UnitData (text from ToString), replacing the unitnum
                            // order from the query.
                            o.unitdatalist = o.unitdatalist.OrderByDescending(p => p.unitrate).ToList();
                        });
                        res.basedatalist = list;
                    }
                }

                return new ExecuteResult(ResCodeEnum.SUCCESS, "成功", "", res);
            }
            catch (Exception ex)
            {
                Logger.Error($"指尖工厂接口：GetPTypeUnitList ,错误内容:" + ex.Message);
                return new ExecuteResult(ResCodeEnum.ERROR);
            }
        }

        public ExecuteResult GetPTypeImageList()
        {
            try
            {
                GetPTypeImageListReqModel ParamModel = JsonConvert.DeserializeObject<GetPTypeImageListReqModel>(Param.ToString());
                //返回对象
                var res = new BaseDataListModel<GetPTypeImageListResModel>();

                //保存图片
                Utils.SaveImageByDB(ParamModel.dbname ,ParamModel.ptypeids);

                using (var db = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(ParamModel.dbname)))
                {
                    var list = new List<GetPTypeImageListResModel>();
                    // One response entry is produced per requested id, in request order, even when
                    // that material has no pictures.
                    foreach (var ptypeid in ParamModel.ptypeids)
                    {
                        GetPTypeImageListResModel model = new GetPTypeImageListResModel();
                        model.ptypeid = ptypeid;
                        // The image path depends on StorageType: 1 takes the picture's FilePath, 0
                        // takes the stored PicFileUrl, any other value gives null. Small and big
                        // URLs come from the same source, and imgnum numbers pictures per material
                        // with the IsDEfault picture first.
                        string sql = @"select Pic.PicID as imgid,
                                        CASE WHEN Pic.StorageType=1 THEN Pic.FilePath  
                                        WHEN Pic.StorageType = 0 THEN aPimg.PicFileUrl END AS imgsmallurl,
                                        CASE WHEN Pic.StorageType = 1 THEN Pic.FilePath
                                        WHEN Pic.StorageType = 0 THEN aPimg.PicFileUrl END AS imgbiglurl,
                                        ROW_NUMBER() OVER(PARTITION BY PPic.PID ORDER BY PPic.IsDEfault DESC) AS imgnum
                                        from Bas_PType_Picture PPic
                                        INNER JOIN Bas_Picture Pic ON PPic.PicID = Pic.PicID
                                        INNER JOIN Aps_Bas_PType P ON PPic.PID = P.ErpPID
                                        LEFT JOIN Aps_Bas_PTypeImage aPimg ON P.PTypeID = aPimg.PTypeID and Pic.PicID = aPimg.PicID 
                                        where PPic.PID>0 AND P.PTypeID=@PTypeID";
                        var basedatalist = db.Query<ImageData>(sql, new { PTypeID = ptypeid }).ToList();                      
                        if(basedatalist != null && basedatalist.Count > 0)
                        {
                            // The server base URL is read once for each material that has
                            // pictures, using the first row of the config table.
                            var serverurl = db.QuerySingle<string>("select TOP 1 ServerUrl from Aps_Sys_ServerConfig ");
                            foreach (var a in basedatalist)
                            {
                                // Relative paths become absolute by joining with "/": base "S" and
                                // path "p.jpg" give "S/p.jpg"; a null path leaves just "S/", since
                                // concatenating null adds nothing.
                                a.imgsmallurl = serverurl + "/" + a.imgsmallurl;
                                a.imgbiglurl = serverurl + "/" + a.imgbiglurl;

                            }
                        }
                        

                        model.imagedatalist = basedatalist;
                        list.Add(model);
                    }
                    

                    if (list.Count > 0)
                    {
                        res.basedatalist = list;
                    }

                }

                return new ExecuteResult(ResCodeEnum.SUCCESS, "成功", "", res);
            }
            catch (Exception ex)
            {
                Logger.Error($"指尖工厂接口：GetPTypeImageList ,错误内容:" + ex.Message);
                return new ExecuteResult(ResCodeEnum.ERROR);
            }
        }

        public ExecuteResult GetProductProcessWageConfig()
        {
            try
            {
                GetProductProcessWageConfigReqModel ParamModel = JsonConvert.DeserializeObject<GetProductProcessWageConfigReqModel>(Param.ToString());
                //返回对象
                var res = new GetProductProcessWageConfigResModel();

                // Collects every active (IsStop '0') wage row that can apply to the material and
                // process, one UNION block per scope: type 1 matches both, type 2 the process
                // only, type 3 the material only, type 4 applies to all. Two type 5 rows follow
                // from the process itself: one with its own pricing way and price, one with the
                // opposite way and price. Example: a 'ByTime' process with hourly 20 and per-unit
                // 0.5 yields (ByTime, 20) and (ByThePiece, 0.5).
                var sql = @" SELECT WagesType,PTypeID,ProcessID,UnitID,WagePricingWay,dbo.FN_Aps_NumberClearZero(CAST(WagesPrice AS VARCHAR(100))) AS WagesPrice  FROM Aps_Bas_WagesConfig 
                                        WHERE  ProcessID = @ProcessID  AND PTypeID=@PTypeID AND WagesType='1' and IsStop='0'
                                        UNION ALL 
                                        SELECT WagesType,PTypeID,ProcessID,UnitID,WagePricingWay,dbo.FN_Aps_NumberClearZero(CAST(WagesPrice AS VARCHAR(100))) AS WagesPrice  FROM Aps_Bas_WagesConfig 
                                        WHERE  ProcessID = @ProcessID  AND WagesType='2' and IsStop='0'
                                        UNION ALL 
                                        SELECT WagesType,PTypeID,ProcessID,UnitID,WagePricingWay,dbo.FN_Aps_NumberClearZero(CAST(WagesPrice AS VARCHAR(100))) AS WagesPrice  FROM Aps_Bas_WagesConfig 
                                        WHERE  PTypeID=@PTypeID AND WagesType='3' and IsStop='0'
                                        UNION ALL 
                                        SELECT WagesType,PTypeID,ProcessID,UnitID,WagePricingWay,dbo.FN_Aps_NumberClearZero(CAST(WagesPrice AS VARCHAR(100))) AS WagesPrice  FROM Aps_Bas_WagesConfig 
                                        WHERE  WagesType='4' and IsStop='0'
                                        Union all
                                        SELECT 5 AS WagesType,'' AS PTypeID,ProcessID,'' AS UnitID,WagePricingWay,
                                        CASE WHEN WagePricingWay='ByTime' THEN  dbo.FN_Aps_NumberClearZero(CAST(WageByHourly AS VARCHAR(100)))
                                        ELSE dbo.FN_Aps_NumberClearZero(CAST(WageByBaseUnit AS VARCHAR(100))) END AS WagesPrice FROM dbo.Aps_Bas_Process 
                                        WHERE ProcessID = @ProcessID 
                                        Union all
                                        SELECT 5 AS WagesType,'' AS PTypeID,ProcessID,'' AS UnitID,CASE WHEN WagePricingWay='ByTime' THEN  'ByThePiece' ELSE 'ByTime' END AS WagePricingWay,
                                        CASE WHEN WagePricingWay='ByTime' THEN  dbo.FN_Aps_NumberClearZero(CAST(WageByBaseUnit AS VARCHAR(100)))
                                        ELSE dbo.FN_Aps_NumberClearZero(CAST(WageByHourly AS VARCHAR(100))) END AS WagesPrice FROM dbo.Aps_Bas_Process 
                                        WHERE ProcessID = @ProcessID";


                using (var db = Manger.Resolve<IDbContextFactory>().CreateDbContext(ConnectionUtils.GetConnectionString(ParamModel.dbname)))
                {
                    // All matching rows are returned together; this method does not pick between
                    // the wage types, and an unknown process id simply omits both type 5 rows.
                    res.wageconfiglist = db.Query<WageConfigListResModel>(sql, new { PTypeID = ParamModel.ptypeid,ProcessID = ParamModel.processid }).ToList();
                }

                // Unlike the other handlers, wageconfiglist is always assigned, so an empty match
                // returns an empty list.
                return new ExecuteResult(ResCodeEnum.SUCCESS, "成功",  "", res);
            }
            catch (Exception ex)
            {
                Logger.Error($"指尖工厂接口：GetProductProcessWageConfig ,错误内容:" + ex.Message);
                return new ExecuteResult(ResCodeEnum.ERROR);
            }
        }
    }
}
