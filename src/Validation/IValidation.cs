/*
 * One check on a request, returning Empty or a failing ValidationResult.
 */
using TelriDor.MiniAppService.Dto;

namespace TelriDor.MiniAppService.Validation
{
    public interface IValidation
    {
        ValidationResult Validate(ApiParameter parameter);
    }
}
