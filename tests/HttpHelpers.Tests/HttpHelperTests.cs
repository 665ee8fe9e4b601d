/*
 * Tests HttpHelper against a one-shot local HttpListener: Serve answers a single request on a
 * background task, and each test checks either the decoded body or the exception for an error
 * status.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using HttpHelpers;
using Xunit;

public class HttpHelperTests
{
    // Answers one request on 127.0.0.1 with the given status and UTF-8 body; returns the base URL.
    private static string Serve(int status, string body)
    {
        // Binding to port 0 makes the operating system choose a free port, and the probe is
        // stopped so HttpListener can register that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        Task.Run(() =>
        {
            // GetContext blocks until the one request arrives, and the listener stops after
            // replying, so a second request to this port gets no answer.
            var context = listener.GetContext();
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
            listener.Stop();
        });
        return $"http://127.0.0.1:{port}";
    }

    [Fact]
    public void GetHtmlReturnsTheUpdateServersAnswer()
    {
        string json = "{\"id\":3,\"ver\":1.28,\"url\":\"http://127.0.0.1/main.zip\",\"info\":\"修复了下载进度\"}";
        // Serve answers any path under its prefix, so this path only mimics a real request.
        string url = Serve(200, json) + "/WebApi/GetMainFileVer/1.27";

        var result = HttpHelper.Http.GetHtml(new HttpItem() { URL = url, Encoding = Encoding.UTF8 });

        Assert.Equal(json, result.Html);
    }

    [Fact]
    public void GetHtmlThrowsOnAnHttpError()
    {
        string url = Serve(500, "error") + "/WebApi/GetMainFileVer/1.27";

        Assert.Throws<WebException>(() => HttpHelper.Http.GetHtml(new HttpItem() { URL = url, Encoding = Encoding.UTF8 }));
    }
}
