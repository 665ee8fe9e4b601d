/*
 * Performs a blocking GET for the URL held in an HttpItem and returns the whole response body,
 * decoded with the item's Encoding, inside an HttpResult.
 */
using System.IO;
using System.Net;

namespace HttpHelpers
{
    /// <summary>
    /// Http连接操作帮助类
    /// </summary>
    public class HttpHelper
    {
        /// <summary>
        /// 程序共用的实例
        /// </summary>
        public static readonly HttpHelper Http = new HttpHelper();

        /// <summary>
        /// GET请求URL，返回按Encoding解码的内容；连接失败或Http错误时抛出WebException
        /// </summary>
        public HttpResult GetHtml(HttpItem item)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(item.URL);
            // GetResponse throws a WebException for error statuses such as 500, so only successful
            // responses reach the reader, and both using blocks close the connection.
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), item.Encoding))
            {
                return new HttpResult() { Html = reader.ReadToEnd() };
            }
        }
    }
}
