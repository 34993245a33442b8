/*
 * Adds Mobile, OperatorID, Comment and IsStop strings, plus Page and PageSize ints that default to
 * 0.
 */
namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    public class WebGetUserListReqModel: PubReqDataModel
    {

        public string Mobile { get; set; }

        public string OperatorID { get; set; }

        public string Comment { get; set; }

        public int Page { get; set; }

        public int PageSize { get; set; }

        public string IsStop { get; set; }
    }
}
