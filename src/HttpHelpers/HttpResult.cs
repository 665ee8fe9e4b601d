
namespace HttpHelpers
{
    /// <summary>
    /// Http返回参数类
    /// </summary>
    public class HttpResult
    {
        /// <summary>
        /// 返回的String类型数据
        /// </summary>
        public string Html { get; set; }
    }
}
