/*
 * Wraps a list of GetTaskBillByWorkOrder_billdatalist rows, left null by the empty constructor.
 */
using System.Collections.Generic;

namespace TelriDor.MiniAppService.Dto.Output.Bill
{
    public class GetTaskBillByWorkOrderResModel
    {

        public List<GetTaskBillByWorkOrder_billdatalist> billdatalist { get; set; }

        public GetTaskBillByWorkOrderResModel()
        {

        }

    }
}
