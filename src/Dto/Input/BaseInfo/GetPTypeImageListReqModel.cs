/*
 * Request for product images, identified by a list of product ids. imagetype selects the image
 * format: UCode for a QR code or butt for the interface format.
 */
namespace TelriDor.MiniAppService.Dto.Input.BaseInfo
{
    using TelriDor.MiniAppService.Dto.Input.Basic;
    using global::System.Collections.Generic;
    using global::System.Linq.Expressions;

    public class GetPTypeImageListReqModel : PublicParam
    {
        /// <summary>
        /// 产品ID数组
        /// </summary>
        public List<string> ptypeids { set; get; }
        /// <summary>
        /// 图片类型 UCode UCode二维码;butt 接口对接格式;
        /// </summary>
        public string imagetype { set; get; }
    }
}
