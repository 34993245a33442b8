/*
 * Runs validations at three stages of a request: before parsing, after parsing and before
 * invoking, with nothing after invocation. Each stage walks its list in order and records the
 * first failure on the ApiParameter.
 */
using TelriDor.MiniAppService.Dto;
using TelriDor.MiniAppService.Validation;
using System.Collections.Generic;

namespace TelriDor.MiniAppService.Interceptor
{
    public class ValidationInterceptor : IInterceptor
    {
        /// <summary>
        /// 默认解析前验证器
        /// </summary>
        public List<IValidation> BeforeParseValidations {  get; protected set; }

        /// <summary>
        /// 默认解析后验证器
        /// </summary>
        public List<IValidation> AfterParseValidations { get; protected set; }

        /// <summary>
        /// 默认请求前验证器
        /// </summary>
        public List<IValidation> BeforeInvokValidateions {  get; protected set; }



        /// <summary>
        /// Defaults are one conventional check before parsing, none after parsing, and a sign check
        /// followed by a web API check before invoking; the lists are public, so callers can add to
        /// them.
        /// </summary>
        public  ValidationInterceptor()
        {
            AfterParseValidations = new List<IValidation>();
            BeforeParseValidations = new List<IValidation>() { new ConventionalValidation()};
            BeforeInvokValidateions=new List<IValidation>() { new SignCheckValidation() ,new MiniAppWebAPIValidation()};  
           


        }
        public void OnParsing(ApiParameter apiParameter)
        {
            Validate(apiParameter, BeforeParseValidations);
        }

        public void OnParsed(ApiParameter apiParameter)
        {
            Validate(apiParameter, AfterParseValidations);
        }

        public void OnInvoking(ApiParameter apiParameter)
        {
            Validate(apiParameter, BeforeInvokValidateions);
        }

        public void OnInvoked(ExecuteResult executeResule)
        {
        }
        private void Validate(ApiParameter apiParameter, List<IValidation> validateions)
        {
            // Stops at the first failed result and stores it; when every validation passes,
            // ValidationResult is left as it was.
            foreach (var item in validateions)
            {
                ValidationResult result = item.Validate(apiParameter);
                if (result.IsFailed())
                {
                    apiParameter.ValidationResult = result;
                    break;

                }
            }
        }
    }
}
