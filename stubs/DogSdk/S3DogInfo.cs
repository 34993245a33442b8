// Stand-in for the dongle/licence SDK (S3DogInfo), which can't be had here. No dongle is ever found
// and nothing is registered: every answer is "no dongle, not registered".
namespace TelriDor.Web.FrameWorks
{
    public class DogInfoWithProduct
    {
        public string DogNumber { get; set; } = string.Empty;
    }

    public class WltDogInfo
    {
        public string enddate { get; set; } = string.Empty;

        public int isstop { get; set; }

        public int usercount { get; set; }
    }

    public class S3DogInfo
    {
        public DogInfoWithProduct GetS3GogInfo(long companyID)
        {
            return new DogInfoWithProduct();
        }

        public WltDogInfo GetS3WLTGogInfo(string eid, string connStr, string companyId)
        {
            return new WltDogInfo();
        }
    }
}
