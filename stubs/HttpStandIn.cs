// Shared by the stand-in servers LicenseServer and XtreamProvider (each compiles this file in): it
// listens on 127.0.0.1 only and hands each request to the server's handler on the thread pool.
using System;
using System.Net;
using System.Threading;

namespace Stubs
{
    static class HttpStandIn
    {
        public static HttpListener Listen(int port, Action<HttpListenerContext> handle)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(() => {
                while (true) {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); } catch { return; }
                    ThreadPool.QueueUserWorkItem(_ => handle(context));
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        public static void Write(HttpListenerResponse response, int status, string type, byte[] body)
        {
            response.StatusCode = status; response.ContentType = type; response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
        }
    }
}
