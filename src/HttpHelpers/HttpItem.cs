
namespace HttpHelpers
{
    /// <summary>
    /// Http请求参数类
    /// </summary>
    public class HttpItem
    {
        /// <summary>
        /// 请求URL，必须填写
        /// </summary>
        public string URL { get; set; }

        /// <summary>
        /// 返回数据编码
        /// </summary>
        public System.Text.Encoding Encoding { get; set; }
    }
}
