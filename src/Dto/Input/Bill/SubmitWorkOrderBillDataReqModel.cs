namespace TelriDor.MiniAppService.Dto.Input.Bill
{
    using TelriDor.MiniAppService.Dto.Input.Basic;
    using global::System.Collections.Generic;
    using global::System.Linq.Expressions;

    /// <summary>
    /// Full work order submission: head, process rows, custom head fields and BOM lines travel
    /// together so the bill is saved as a whole.
    /// </summary>
    public class SubmitWorkOrderBillDataReqModel : PublicParam
    {
        /// <summary>
        /// 单据数据表头
        /// </summary>
        public BillHeadData billheaddata { get; set; }
        /// <summary>
        /// 单据数据表体
        /// </summary>
        public List<BillBodyData> billbodydata { get; set; }
        /// <summary>
        /// 单据数据表头自定义
        /// </summary>
        public List<BillHeadUserDefinedData> billheaduserdefineddata { get; set; }

        /// <summary>
        /// 生产工单Bom清单数据
        /// </summary>
        public List<BillBomMaterials> billbommaterials { get; set; }
    }

    /// <summary>
    /// 表头
    /// </summary>
    public class BillHeadData
    {
        /// <summary>
        /// 单据ID
        /// </summary>
        public string billid { get; set; }
        /// <summary>
        /// 指定编辑单据 NoAction:无操作;Create:可编辑单据,传空表示新建;Edit:编辑单据
        /// </summary>
        public string editbill { get; set; }
        /// <summary>
        /// 指定被编辑的单据ID
        /// </summary>
        public string editbillid { get; set; }
        /// <summary>
        /// 单据录单来源 Native:本地单据,计划员直接录入;ERP:ERP传入
        /// </summary>
        public string billsource { get; set; }
        /// <summary>
        /// 上游单据类型
        /// </summary>
        public string sourcebilltype { get; set; }
        /// <summary>
        /// 上游单据ID
        /// </summary>
        public string sourcebillid { get; set; }
        /// <summary>
        /// 上游单据明细行ID
        /// </summary>
        public string sourcedetailid { get; set; }

        /// <summary>
        /// 单据编码
        /// </summary>
        public string billcode { get; set; }

        /// <summary>
        /// 单据日期 格式要求：2022-09-23
        /// </summary>
        public string billdate { get; set; }

        /// <summary>
        /// 是否强制工序
        /// </summary>
        public string strictprocess { get; set; }
        /// <summary>
        /// 创建人
        /// </summary>
        public string createloginid { get; set; }

        /// <summary>
        /// 产品ID
        /// </summary>
        public string productptypeid { get; set; }

        /// <summary>
        /// 产品批号
        /// </summary>
        public string goodsnumber { set; get; }

        /// <summary>
        /// 产品生成日期 格式要求：2022-09-23
        /// </summary>
        public string producedate { set; get; }

        /// <summary>
        /// 产品有效期 格式要求：2022-09-23
        /// </summary>
        public string validdate { set; get; }

        /// <summary>
        /// ERP物料主单ID
        /// </summary>
        public string erpitemid { set; get; }

        /// <summary>
        /// 计划数量
        /// </summary>
        public string planbaseqty { get; set; }

        /// <summary>
        /// 计划开始时间 格式要求：2022-09-23
        /// </summary>
        public string planbegintime { get; set; }

        /// <summary>
        /// 计划结束时间 格式要求：2022-09-23
        /// </summary>
        public string planendtime { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string comment { get; set; }
    }


    /// <summary>
    /// 表体
    /// </summary>
    public class BillBodyData
    {
        /// <summary>
        /// 单据ID
        /// </summary>
        public string billid { get; set; }

        /// <summary>
        /// 指定编辑单据行 NoAction:无操作;Create:可编辑单据,传空表示新建;Edit:编辑单据
        /// </summary>
        public string editdetailid { get; set; }

        /// <summary>
        /// 指定被编辑的单据行ID
        /// </summary>
        public string edittaskbillid { get; set; }


        /// <summary>
        /// 单据行序号
        /// </summary>
        public string sortnum { get; set; }

        /// <summary>
        /// 工序ID类型为:SJGX-0000000001
        /// </summary>
        public string processtype { get; set; }

        /// <summary>
        /// 生产工序ID
        /// </summary>
        public string taskprocessid { get; set; }

        /// <summary>
        /// 报工数量比例
        /// </summary>
        public string reportworkqtyratio { get; set; }

        /// <summary>
        /// 生产节拍
        /// </summary>
        public string productioncycle { get; set; }

        /// <summary>
        /// 计划工时
        /// </summary>
        public string planmanhour { get; set; }

        /// <summary>
        /// 计划数量
        /// </summary>
        public string planbaseqty { get; set; }

        /// <summary>
        /// 计划开始时间 格式要求：2022-09-23
        /// </summary>
        public string planbegintime { get; set; }

        /// <summary>
        /// 计划结束时间 格式要求：2022-09-23
        /// </summary>
        public string planendtime { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string comment { get; set; }
        /// <summary>
        /// 工序的产能人员列表
        /// </summary>
        public List<BillBodyData_AllocatedUser> allocateduserlist { get; set; }
    }

    /// <summary>
    /// A capacity user on a body row, by login ID.
    /// </summary>
    public class BillBodyData_AllocatedUser
    {
        /// <summary>
        /// 登录ID
        /// </summary>
        public string loginid { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string comment { get; set; }
    }

    /// <summary>
    /// A custom head field; billid ties it to the head of the same submission.
    /// </summary>
    public class BillHeadUserDefinedData
    {
        /// <summary>
        /// 单据ID
        /// </summary>
        public string billid { get; set; }

        /// <summary>
        /// 自定义项ID
        /// </summary>
        public string userdefinedid { get; set; }

        /// <summary>
        /// 自定义类别
        /// </summary>
        public string userdefinedtype { get; set; }

        /// <summary>
        /// 自定义内容
        /// </summary>
        public string userdefinedvalue { get; set; }
    }

    /// <summary>
    /// A BOM line of a work order; editdetailid picks create or edit, and an empty value with
    /// Create means a new line.
    /// </summary>
    public class BillBomMaterials
    {
        /// <summary>
        /// bom清单单据ID
        /// </summary>
        public string billid { get; set; }

        /// <summary>
        /// bom清单单据行唯一ID
        /// </summary>
        public string sortnum { get; set; }

        /// <summary>
        /// 指定编辑单据行 NoAction:无操作;Create:可编辑单据,传空表示新建;Edit:编辑单据
        /// </summary>
        public string editdetailid { get; set; }

        /// <summary>
        /// 产品ID
        /// </summary>
        public string ptypeid { get; set; }

        /// <summary>
        /// 投料工序ID
        /// </summary>
        public string feedprocessid { get; set; }

        /// <summary>
        /// 产品批号
        /// </summary>
        public string goodsnumber { set; get; }

        /// <summary>
        /// 产品生成日期 格式要求：2022-09-23
        /// </summary>
        public string producedate { set; get; }

        /// <summary>
        /// 产品有效期 格式要求：2022-09-23
        /// </summary>
        public string validdate { set; get; }

        /// <summary>
        /// ERP物料主单ID
        /// </summary>
        public string erpitemid { set; get; }

        /// <summary>
        /// 单件投入数量
        /// </summary>
        public string perbaseqty { set; get; }

        /// <summary>
        /// 备注
        /// </summary>
        public string comment { set; get; }
    }
}
