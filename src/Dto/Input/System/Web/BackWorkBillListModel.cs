/*
 * Describes one row of the back work order progress list: bill identity, product, state, planned
 * and actual times, quantities, wages and rates. Every scalar member is a string. Unlike the
 * request models around it, it has no base class. Each row carries two child lists: per-process
 * progress entries and user-defined field values.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;


namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    /// <summary>
    /// 后道工单生产进度
    /// </summary>
    public class BackWorkBillListModel
    {
        /// <summary>
        /// RowIndex is text as well, so numeric ordering needs parsing first.
        /// </summary>
        public string RowIndex { get; set; }
        public string WorkOrderBillID { get; set; }
        public string WorkOrderCode { get; set; }
        public string PTypeCode { get; set; }
        public string PTypeName { get; set; }
        public string Standard { get; set; }


        /// <summary>
        /// 后道名称
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// 车间
        /// </summary>
        public string Area { get; set; }
        /// <summary>
        /// State, priority, quantities, times and rates below are all strings, so any sum or
        /// comparison must parse them first.
        /// </summary>
        public string BillState { get; set; }
        public string BillPriority { get; set; }
        public string PlanBeginTime { get; set; }
        public string PlanEndTime { get; set; }
        public string PlanBaseQty { get; set; }
        public string GoodBaseQty { get; set; }
        public string DefectsBaseQty { get; set; }
        public string NoCompleteQty { get; set; }

        /// <summary>
        /// 内容
        /// </summary>
        public string Comment { get; set; }

        public string CreateUserName { get; set; }
        public string UpdateName { get; set; }
        /// <summary>
        /// 基本单位
        /// </summary>
        public string PUnit { get; set; }
        public string CreateTime { get; set; }
        public string UpdateTime { get; set; }
        public string RealityBeginTime { get; set; }
        public string RealityEndTime { get; set; }
        public string WorkHour { get; set; }
        public string WorkMinute { get; set; }
        public string ProcessName { get; set; }
        public string TaskQty { get; set; }
        public string ProcessSpeed { get; set; }
        public string WorkSpeed { get; set; }
        public string WorkSpeedRate { get; set; }
        /// <summary>
        /// 累计工资
        /// </summary>
        public string WagesTotal { get; set; }

        public string ErpBillCode { get; set; }
        public string ErpBillType { get; set; }

        public string ProcessSpeedRate { get; set; }
        public string WorkTimeState { get; set; }
        public string PlanCycle { get; set; }
        public string RealityCycle { get; set; }
        public string CycleRate2 { get; set; }
        /// <summary>
        /// Each TaskSpeed and BackWorkCustomFields entry has its own WorkOrderBillID member,
        /// separate from the one on this row.
        /// </summary>
        public List<TaskSpeed> TaskSpeedList { get; set; }
        public List<BackWorkCustomFields> CustomFields { get; set; }

    }

    /// <summary>
    /// One user-defined field of a bill, holding its id, name, type and value as strings.
    /// </summary>
    public class BackWorkCustomFields
    {
        public string WorkOrderBillID { get; set; }
        public string UserDefinedID { get; set; }
        public string UserDefinedName { get; set; }
        public string UserDefinedType { get; set; }
        public string UserDefinedValue { get; set; }
    }

    /// <summary>
    /// Progress of one process within a bill. Its completeratio member is a string and is named in
    /// lowercase, unlike the other members.
    /// </summary>
    public class TaskSpeed
    {
        public string WorkOrderBillID { get; set; }
        public string DetailID { get; set; }
        public string TaskProcessID { get; set; }
        public string ProcessCode { get; set; }
        public string ProcessName { get; set; }
        public string completeratio { get; set; }

    }
}
