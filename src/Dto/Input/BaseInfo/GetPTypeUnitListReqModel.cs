/*
 * Request for unit data covering a list of product ids, together with the common factory,
 * account-set, edition and login fields from PublicParam.
 */
namespace TelriDor.MiniAppService.Dto.Input.BaseInfo
{
    using TelriDor.MiniAppService.Dto.Input.Basic;
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq.Expressions;

    public class GetPTypeUnitListReqModel : PublicParam
    {
        /// <summary>
        /// 产品Id字符串数组
        /// </summary>
        public List<String> ptypeids { get; set; }
    }
}
