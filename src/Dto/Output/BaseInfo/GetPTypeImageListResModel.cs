/*
 * Pairs a ptypeid with imagedatalist, a list of ImageData entries that stays null unless assigned.
 */
using System.Collections.Generic;


namespace TelriDor.MiniAppService.Dto.Output.BaseInfo
{
    public class GetPTypeImageListResModel
    {

        public string ptypeid { get; set; }

        public List<ImageData> imagedatalist { get; set; }
    }

    /// <summary>
    /// Six strings per image: an ID, a number, and URL and data strings for the small and big
    /// forms, under their names as spelled.
    /// </summary>
    public class ImageData

    {
        public string imgid { get; set; }
        public string imgnum { get; set; }
        public string imgsmallurl { get; set; }
        public string imgsmaldata { get; set; }
        public string imgbiglurl { get; set; }
        public string imgbigldata { get; set; }
    }
}
