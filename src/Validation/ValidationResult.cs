/*
 * Immutable outcome of one validation step: a code and a message.
 */
using TelriDor.MiniAppService.Dto;

namespace TelriDor.MiniAppService.Validation
{
    /// <summary>
    /// 验证结果，Empty 表示通过
    /// </summary>
    public class ValidationResult
    {
        public static readonly ValidationResult Empty = new ValidationResult(ApiCode.Success, string.Empty);

        public ApiCode Code { get; private set; }

        public string Msg { get; private set; }

        public ValidationResult(ApiCode code, string msg)
        {
            Code = code;
            Msg = msg;
        }

        /// <summary>
        /// True for any code but Success, so both Error and NoToken count as failures.
        /// </summary>
        public bool IsFailed()
        {
            return Code != ApiCode.Success;
        }
    }
}
