/*
 * Starts an HttpListener on the given prefix and answers every request on a background task with
 * the same body, from byte 0 or from the Range offset. Dispose closes the listener, which makes
 * the blocked GetContext throw and ends the loop.
 */
using System;
using System.Net;
using System.Threading.Tasks;

namespace GameLauncher.Tests
{
    /// <summary>
    /// 在 127.0.0.1 上提供一段字节的 HTTP 服务器, 支持 "Range: bytes=N-" 续传
    /// </summary>
    internal sealed class TestServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        public TestServer(string prefix, byte[] body)
        {
            listener.Prefixes.Add(prefix);
            listener.Start();
            Task.Run(() =>
            {
                while (true)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = listener.GetContext();
                    }
                    catch (Exception)
                    {
                        return;
                    }

                    string range = context.Request.Headers["Range"];
                    // Only the open-ended form is parsed; bytes=30000- gives start 30000.
                    int start = range == null ? 0 : int.Parse(range.Substring("bytes=".Length).TrimEnd('-'));
                    // Sends 206 Partial Content only for a real offset; start 0 keeps the default
                    // 200.
                    if (start > 0) context.Response.StatusCode = 206;
                    context.Response.ContentLength64 = body.Length - start;
                    context.Response.OutputStream.Write(body, start, body.Length - start);
                    context.Response.Close();
                }
            });
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
