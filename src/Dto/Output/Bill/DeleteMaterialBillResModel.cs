/*
 * Carries one Resultdata value as its whole payload; it stays null until set, as the constructor
 * assigns nothing.
 */
namespace TelriDor.MiniAppService.Dto.Output.Bill
{
    public class DeleteMaterialBillResModel
    {
        /// <summary>
        /// 结果
        /// </summary>        
        public  TelriDor.MiniAppService.Dto.Input.Basic.Resultdata resultdata { get; set; }

        public DeleteMaterialBillResModel()
        {

         }

    }
}
