/*
 * Adds a Type string and the ints Page and PageSize, which read 0 when unset.
 */
using TelriDor.MiniAppService.Dto.Input.Basic;
using System;


namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    public class WebGetDefinedList : PubReqDataModel
    {

        public string Type { get; set; }

        public int Page { get; set; }

        public int PageSize { get; set; }


    }
}
