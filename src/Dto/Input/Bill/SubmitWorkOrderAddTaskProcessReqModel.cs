namespace TelriDor.MiniAppService.Dto.Input.Bill
{
    using TelriDor.MiniAppService.Dto.Input.Basic;
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq.Expressions;

    /// <summary>
    /// Adds process rows to a production work order; each row also carries the bill ID.
    /// </summary>
    public class SubmitWorkOrderAddTaskProcessReqModel : PublicParam
    {
        /// <summary>
        /// 生产工单ID
        /// </summary>
        public string billid { set; get; }

        /// <summary>
        /// 添加工序
        /// </summary>
        public List<SubmitWorkOrderAddTaskProcess_addbodydatalist> addbodydatalist { set; get; }
    }

    /// <summary>
    /// One process row; an empty sortnum marks a new row, and an empty reportworkscope means only
    /// the current process can report work.
    /// </summary>
    public class SubmitWorkOrderAddTaskProcess_addbodydatalist
    {
        /// <summary>
        /// 生产工单ID
        /// </summary>
        public string billid { set; get; }

        /// <summary>
        /// 生产工单工序表行唯一ID(新增行传空)
        /// </summary>
        public string sortnum { get; set; }

        /// <summary>
        /// 工序类型:Main:生产工序;Test:探伤检测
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
        /// 可报工的工序范围(JSON Array,为空表示同当前工序)
        /// </summary>
        public string reportworkscope { get; set; }

        /// <summary>
        /// 生产节拍
        /// </summary>
        public string productioncycle { get; set; }

        /// <summary>
        /// 计划工时
        /// </summary>
        public string planmanhour { get; set; }

        /// <summary>
        /// 计划基数
        /// </summary>
        public string planbaseqty { get; set; }

        /// <summary>
        /// 计划开始时间 格式:2022-09-23
        /// </summary>
        public string planbegintime { get; set; }

        /// <summary>
        /// 计划结束时间 格式:2022-09-23
        /// </summary>
        public string planendtime { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string comment { get; set; }

        /// <summary>
        /// 工序产能配人
        /// </summary>
        public List<SubmitWorkOrderAddTaskProcess_allocateduserlist> allocateduserlist { get; set; }
    }

    /// <summary>
    /// One user assigned capacity on a process, with an optional comment.
    /// </summary>
    public class SubmitWorkOrderAddTaskProcess_allocateduserlist
    {
        public string loginid { get; set; }
        public string comment { get; set; }
    }

}
