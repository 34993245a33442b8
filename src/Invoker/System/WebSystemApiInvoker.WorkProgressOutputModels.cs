using System;
using System.Collections.Generic;



using FendeLin.SDK;
using NPOI.HSSF.UserModel;
using NPOI.XSSF.UserModel;
using NPOI.HSSF.Util;

using TelriDor.MiniAppService.Dto.Input.Proxy;
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Dto.Enum.WeChat;
using TelriDor.MiniAppService.Dto.Input;
using TelriDor.MiniAppService.Dto.Input.Bill;
using TelriDor.MiniAppService.Dto.Input.System.Web;
using TelriDor.MiniAppService.Dto.Output.System.Web;

namespace TelriDor.MiniAppService.Invoker.System {
    /// <summary>
    ///     系统Api 调用
    /// <remarks>
    ///     手机模块 -> 去流程化
    /// </remarks>
    /// </summary>
    public partial class WebSystemApiInvoker : Invoker.Basic.BasicInvoker, Invoker.Basic.IBasicInvoker {

        #region -- 工单进度 ----
        #region -- 输出Class

            /// <summary>
            /// Output shape of the work order progress view. It is nested in the partial class, so
            /// callers name it as WebSystemApiInvoker.BackWorkProgressScreen. Every field is a
            /// string, including quantities and dates, so no numeric or date format is enforced
            /// here. Whatever text is assigned is exactly what clients receive and must parse. With
            /// Newtonsoft.Json the property names become the JSON keys as written, so renaming a
            /// property changes the contract the app reads.
            /// </summary>
            public class BackWorkProgressScreen {

            /// <summary>
            /// 工单ID
            /// </summary>
            public string BillID { get; set; }
            /// <summary>
            /// 工单编号
            /// </summary>
            public string BillCode { get; set; }
            /// <summary>
            /// 工单状态
            /// </summary>
            public string BillState { get; set; }
            /// <summary>
            /// 紧急程度
            /// </summary>
            public string BillPriority { get; set; }
            /// <summary>
            /// 产品编码
            /// </summary>
            public string PTypeCode { get; set; }
            /// <summary>
            /// 产品名称
            /// </summary>
            public string PTypeName { get; set; }
            /// <summary>
            /// 规格型号
            /// </summary>
            public string Standard { get; set; }
            /// <summary>
            /// 分类
            /// </summary>
            public string Type { get; set; }
            /// <summary>
            /// 计划数量
            /// </summary>
            public string PlanBaseQty { get; set; }
            /// <summary>
            /// 入库合格数量
            /// </summary>
            public string GoodBaseQty { get; set; }
            /// <summary>
            /// ERP计划专用字段
            /// </summary>
            public string ErpItem { get; set; }
            /// <summary>
            /// 生产日期
            /// </summary>
            public string ProduceDate { get; set; }
            /// <summary>
            /// 有效日期
            /// </summary>
            public string ValidDate { get; set; }
            /// <summary>
            /// 计划开始时间
            /// </summary>
            public string PlanBeginTime { get; set; }
            /// <summary>
            /// 计划结束时间
            /// </summary>
            public string PlanEndTime { get; set; }
            /// <summary>
            /// 实际开始时间
            /// </summary>
            public string RealityBeginTime { get; set; }
            /// <summary>
            /// 实际结束时间
            /// </summary>
            public string RealityEndTime { get; set; }
            /// <summary>
            /// 备注
            /// </summary>
            public string Comment {get;set;}

            /// <summary>
            /// One entry per process step of the order. Each item repeats its own WorkOrderBillID
            /// instead of relying on this parent's BillID, so the two are not tied together by this
            /// type. CompleteRatio is free text with no range or unit checked. The list is not
            /// initialised here, so it stays null until assigned. By default Newtonsoft.Json writes
            /// a null list as null, not as an empty array.
            /// </summary>
            public List<BackWorkProgressTaskSpeed> TaskSpeedList{get;set;}
            /// <summary>
            /// Custom fields of the order, each carrying its own WorkOrderBillID. UserDefinedValue
            /// is always a string whatever UserDefinedType says, so any typing happens outside this
            /// class. Like TaskSpeedList, this list is null until assigned.
            /// </summary>
            public List<BackWorkProgressCustomFields> CustomFields { get; set; }    
        }
        /// <summary>
        /// 任务进度
        /// </summary>
        public class BackWorkProgressTaskSpeed {

            /// <summary>
            /// 工单ID
            /// </summary>
            public string WorkOrderBillID { get; set; }
            /// <summary>
            /// 明细ID
            /// </summary>
            public string DetailID { get; set; }
            /// <summary>
            /// 子任务ID
            /// </summary>
            public string TaskProcessID { get; set; }
            /// <summary>
            /// 工序编码
            /// </summary>
            public string ProcessCode { get; set; }
            /// <summary>
            /// 工序名称
            /// </summary>
            public string ProcessName { get; set; }
            /// <summary>
            /// 完成度
            /// </summary>
            public string CompleteRatio { get; set; }
        }
        /// <summary>
        /// 自定义属性
        /// </summary>        
        public class BackWorkProgressCustomFields {

            /// <summary>
            /// 工单ID
            /// </summary>
            public string WorkOrderBillID { get; set; }

            /// <summary>
            /// 自定义属性ID
            /// </summary>
            public string UserDefinedID { get; set; }
            /// <summary>
            /// 自定义属性名称
            /// </summary>
            public string UserDefinedName { get; set; }
            /// <summary>
            /// 自定义属性类型
            /// </summary>
            public string UserDefinedType { get; set; }

            /// <summary>
            /// 自定义属性值
            /// </summary>
            public string UserDefinedValue { get; set; }
        }
        #endregion
        #endregion

    }

}
