/*
 * Checks an API request's s3PostParm for method, version and timestamp in that order, returning an
 * error for the first null or empty one, else ValidationResult.Empty.
 */
using TelriDor.MiniAppService.Dto;

namespace TelriDor.MiniAppService.Validation
{
    public class ConventionalValidation : IValidation
    {
        public ValidationResult Validate(ApiParameter parameter)
        {
            // A null s3PostParm fails as a missing method, so the version and timestamp checks
            // never see null.
            if (parameter.s3PostParm == null || string.IsNullOrEmpty(parameter.s3PostParm.method))
            {
                return new ValidationResult(ApiCode.Error, "Api方法缺失！");
            }

            if (string.IsNullOrEmpty(parameter.s3PostParm.version))
            {
                return new ValidationResult(ApiCode.Error, "Version缺失！");
            }

            if (string.IsNullOrEmpty(parameter.s3PostParm.timestamp))
            {
                return new ValidationResult( ApiCode.Error,"时间戳缺失！");
            }

            return ValidationResult.Empty;
        }
    }
}
