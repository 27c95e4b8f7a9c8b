// Stand-in for the player's licence server, which can't be had: it always refuses. Every endpoint
// the player calls answers {"error": code} with a non-success status, and it never issues a token.
// A request with the wrong method or a body that is not JSON is refused as such. Bound to 127.0.0.1.
// Command line: mono LicenseServer.exe [port]   (default 8090); point the player at it with
// EDGE_LICENSE_SERVER=http://127.0.0.1:<port>
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web.Script.Serialization;

namespace Stubs
{
    public sealed class LicenseServer
    {
        HttpListener listener;
        public string Url { get; private set; }

        public static void Main(string[] args)
        {
            var server = new LicenseServer();
            server.Start(args.Length > 0 ? int.Parse(args[0]) : 8090);
            Console.WriteLine("Licence server stand-in (always refuses) at " + server.Url + ". Ctrl+C stops it.");
            Thread.Sleep(Timeout.Infinite);
        }

        public string Start(int port)
        {
            listener = HttpStandIn.Listen(port, Handle);
            Url = "http://127.0.0.1:" + port;
            return Url;
        }

        public void Stop() { listener.Close(); }

        // The refusal for each path: method, status and error code.
        static object[] Refusal(string path)
        {
            switch (path) {
                case "/api/license/activate": case "/api/license/check": return new object[] { "POST", 403, "invalid_code" };
                case "/api/license/trial": return new object[] { "POST", 403, "trial_unavailable" };
                case "/api/app/config": return new object[] { "GET", 403, "checkout_unavailable" };
                case "/api/app/checkout": return new object[] { "POST", 403, "checkout_unavailable" };
                case "/api/app/referrals": case "/api/app/referrals/request": return new object[] { "POST", 403, "paid_subscription_required" };
                case "/api/app/access": return new object[] { "POST", 403, "access_denied" };
                case "/api/telemetry/heartbeat": case "/api/telemetry/downloads": return new object[] { "POST", 403, "unknown_device" };
            }
            // It holds no checkout requests, so every request id is unknown.
            Match m = Regex.Match(path, "^/api/app/requests/[^/]*/(receipt|message|submit|status)$");
            return m.Success ? new object[] { m.Groups[1].Value == "receipt" ? "PUT" : "POST", 404, "invalid_request_token" } : new object[] { null, 404, "not_found" };
        }

        static void Handle(HttpListenerContext context)
        {
            var request = context.Request; var response = context.Response;
            try {
                object[] refusal = Refusal(request.Url.AbsolutePath);
                string body; using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
                if (refusal[0] != null && request.HttpMethod != (string)refusal[0]) refusal = new object[] { null, 405, "method_not_allowed" };
                else if (request.HttpMethod == "POST") {
                    try { if (!(new JavaScriptSerializer().DeserializeObject(body) is System.Collections.Generic.Dictionary<string, object>)) throw new ArgumentException(); } catch (ArgumentException) { refusal = new object[] { null, 400, "invalid_request" }; }
                }
                byte[] answer = Encoding.UTF8.GetBytes(new JavaScriptSerializer().Serialize(new { error = refusal[2] }));
                HttpStandIn.Write(response, (int)refusal[1], "application/json", answer);
            } catch { response.StatusCode = 500; } finally {
                try { response.Close(); } catch { }
            }
        }
    }
}
