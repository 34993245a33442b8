/*
 * Generic wrapper holding one value, set by the constructor and settable afterwards.
 */
namespace TelriDor.MiniAppService.Dto.Output
{
    /// <summary>
    /// 单值返回包装
    /// </summary>
    public class dw<T>
    {
        public dw(T value)
        {
            Value = value;
        }

        public T Value { get; set; }
    }
}
