/*
 * Wraps a single quantity as text, starting at "0" rather than null.
 */
namespace TelriDor.MiniAppService.Dto.Output
{
    public class SumQtyData
    {
        public string SumQty { get; set; } = "0";
    }
}
