/*
 * Flat row of nineteen string properties covering a BOM line, its ptype and unit IDs, the feed
 * process, creation time and comment. None of the using directives are needed by the class body.
 */
using TelriDor;
using TelriDor.DbConnection;
using TelriDor.MiniAppService.Dto.Input;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TelriDor.MiniAppService.Dto.Output.BaseInfo
{
    public class GetBOMBodyResModel
    {
        public string bomid { get; set; }
        /// <summary>
        /// Every value, numbers included, is a string; ordering by sortnum as text puts "10" before
        /// "2".
        /// </summary>
        public string sortnum { get; set; }
        public string bomlevel { get; set; }
        public string ptypeid { get; set; }
        public string ptypecode { get; set; }
        public string ptypename { get; set; }
        public string name { get; set; }
        public string namepy { get; set; }
        public string standard { get; set; }
        public string type { get; set; }
        public string area { get; set; }
        public string baseunitid { get; set; }
        public string baseerpuid { get; set; }
        /// <summary>
        /// Also text, so a quantity such as "0.5" needs parsing before any arithmetic.
        /// </summary>
        public string perbaseqty { get; set; }
        public string feedprocessid { get; set; }
        public string feedprocesscode { get; set; }
        public string feedprocessname { get; set; }
        public string createtime { get; set; }
        public string comment { get; set; }
    }
}
