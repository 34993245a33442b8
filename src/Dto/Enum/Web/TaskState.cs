/*
 * Two filter enums: five task-list states and two task-data scopes, numbered from zero in order.
 */
namespace TelriDor.MiniAppService.Dto.Enum.Web
{
    /// <summary>
    /// 任务单列表状态筛选（按名称比较）
    /// </summary>
    public enum TaskBillListState
    {
        execu,
        noSstarted,
        over,
        dispense,
        nodispense
    }

    /// <summary>
    /// 任务数据范围（按名称比较）
    /// </summary>
    public enum TaskDataState
    {
        MyData,
        DispenseData
    }
}
