/*
 * Five shared string properties; LogOutModel, UserModifyPasswordModel and many Web classes derive
 * from it.
 */
namespace TelriDor.MiniAppService.Dto.Input
{
    public class PubReqDataModel
    {
        public string AGUID { get; set; }
        public string ZTDBName { get; set; }

        public string DBName { get; set; }

        public string LoginID { get; set; }

        public string FactoryAppID { get; set; }

    }
}
