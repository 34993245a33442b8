/*
 * Carries the fields of one user-defined entry, plus Type and OperateType, all as strings on top
 * of PubReqDataModel. Values such as Decimals, MustInput and MultiRow are text too, so any parsing
 * falls to the code that reads them.
 */
using TelriDor.MiniAppService.Dto.Input.Basic;
using System;


namespace TelriDor.MiniAppService.Dto.Input.System.Web
{
    public class WebAddOrEditDefinedInfo : PubReqDataModel
    {
        public string Type { get; set; }

        public string OperateType { get; set; }

        public string UserDefinedID { get; set; }

        public string UserDefinedName { get; set; }

        public string UserDefinedType { get; set; }

        public string MustInput { get; set; }

        public string MultiRow { get; set; }

        public string Decimals { get; set; }

        public string GuideText { get; set; }
        /// <summary>
        /// The four Association properties start as empty strings, so an instance where they are
        /// never assigned yields "" rather than null; every other string here starts as null.
        /// </summary>
        public string AssociationObject { get; set; } = "";

        public string AssociationBillFieldLocation { get; set; } = "";

        public string AssociationBillFieldID { get; set; } = "";

        public string AssociationBaseInfo { get; set; } = "";

        public string CurrentTime { get; set; }

        public string DateTimeFormat { get; set; }

        public string HintText { get; set; }
    }
}
