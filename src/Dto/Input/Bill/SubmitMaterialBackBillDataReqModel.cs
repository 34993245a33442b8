using System.Collections.Generic;
using TelriDor.MiniAppService.Dto.Input.Basic;
namespace TelriDor.MiniAppService.Dto.Input.Bill
{
    /// <summary>
    /// Submits an issue or return slip as one header and several body rows.
    /// </summary>
    public class SubmitMaterialBackBillDataReqModel : PublicParam
  {
        /// <summary>
        /// 领料单列表数据--单据头部数据
        /// </summary>
        public SubmitMaterialBackBill_HeadData billheaddata { get; set; }

        /// <summary>
        /// 领料单列表数据--单据身体数据
        /// </summary>
        public List<SubmitMaterialBackBill_BodyData> billbodydata { get; set; }
    }
    /// <summary>
    /// Header of an issue or return slip. editbill and editbillid mark an edit of an existing slip.
    /// bybill with callbillid links the slip to the bill it is generated from.
    /// </summary>
    public class SubmitMaterialBackBill_HeadData
    {
        /// <summary>
        /// 领退料单Id
        /// </summary>
        public string billid { get; set; }

        /// <summary>
        /// 单据类型
        /// </summary>
        public string billtype { get; set; }

        /// <summary>
        /// 是否以单据生成
        /// </summary>
        public string bybill { get; set; }

        /// <summary>
        /// 编辑生成的单据
        /// </summary>
        public string editbill { get; set; }

        /// <summary>
        /// 编辑领退料单单据id
        /// </summary>
        public string editbillid { get; set; }

        /// <summary>
        /// 工单id
        /// </summary>
        public string workorderbillid { get; set; }

        /// <summary>
        /// SQL发出调用的业务单据id
        /// </summary>
        public string callbillid { get; set; }

        /// <summary>
        /// 单据编号
        /// </summary>
        public string billcode { get; set; }

        /// <summary>
        /// 单据日期
        /// </summary>
        public string billdate { get; set; }


        /// <summary>
        /// 公司仓库id
        /// </summary>
        public string ktypeid { get; set; }
        /// <summary>
        /// 物料使用车间Id 车间Id--使用车间社会化代码
        /// </summary>
        public string erpkid { get; set; }

        /// <summary>
        /// 物料使用车间Id 车间Id--使用车间社会化代码
        /// </summary>
        public string workshopid { get; set; }

        /// <summary>
        /// 物料使用车间 车间编号
        /// </summary>
        public string erpwid { get; set; }
        /// <summary>
        /// 申请人登录账户
        /// </summary>
        public string applyuserid { get; set; }

        /// <summary>
        /// 申请时间
        /// </summary>
        public string applydatetime { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string comment { get; set; }
    }
    /// <summary>
    /// Body row of a slip. sortnum starts at "1001" and rises by one per row. materialsource takes
    /// 1027 for the production process, 1001 for manual entry and 1000 for warehouse issue and
    /// return. The edit Ids are sent only when editing.
    /// </summary>
    public class SubmitMaterialBackBill_BodyData
    {
        /// <summary>
        /// 领退料单Id
        /// 编辑领退料单单据时传递此参数
        /// </summary>
        public string billid { get; set; }

        /// <summary>
        /// 排序
        /// 1001起始依次增加
        /// </summary>
        public string sortnum { get; set; }

        /// <summary>
        /// 物料来源
        /// //1027 表示 生产过程：1001表示 手工录入：1000表示 仓管领退料：
        /// </summary>
        public string materialsource { get; set; }

        /// <summary>
        /// 领退料单明细Id
        /// 编辑领退料单单据时传递此参数
        /// </summary>
        public string materialdetailid { get; set; }

        /// <summary>
        /// 编辑领退料单单据时
        /// 传递领退料单表Id
        /// </summary>
        public string editbillid { get; set; }

        /// <summary>
        /// 编辑领退料单单据时
        /// 传递领退料单表明细id
        /// </summary>
        public string editdetailid { get; set; }

        /// <summary>
        /// 关联单据的领退料单表Id
        /// </summary>
        public string calldetailid { get; set; }

        /// <summary>
        /// 投料工序的Id
        /// ----------添加工序-
        /// </summary>
        public string feedprocessid { get; set; }

        /// <summary>
        /// PType表记录的Id
        /// </summary>
        public string ptypeid { get; set; }
        /// <summary>
        /// 物料编号
        /// </summary>
        public string erpitemid { get; set; }

        /// <summary>
        /// 批号
        /// </summary>
        public string goodsnumber { get; set; }


        /// <summary>
        /// 生产日期
        /// </summary>
        public string producedate { get; set; }

        /// <summary>
        /// 有效期至
        /// </summary>
        public string validdate { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        public string baseqty { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string comment { get; set; }
    }
}
