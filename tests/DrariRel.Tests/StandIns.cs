using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Stubs;
using Xunit;

namespace DrariRel.Tests
{
    // Starts the provider replacement and the refusing licence server once, on free ports, and
    // points EdgeLicense at the latter. Other answers (an HTML page, unrelated JSON) come from
    // Other, for the checks that refuse a server that is not an Xtream provider.
    public sealed class StandIns : IDisposable
    {
        public readonly XtreamProvider Provider = new XtreamProvider();
        public readonly LicenseServer License = new LicenseServer();
        readonly HttpListener other;
        public readonly string Other;

        public StandIns()
        {
            Provider.Start(FreePort());
            Environment.SetEnvironmentVariable("EDGE_LICENSE_SERVER", License.Start(FreePort()));
            int port = FreePort();
            Other = "http://127.0.0.1:" + port;
            other = HttpStandIn.Listen(port, c => {
                byte[] body = Encoding.UTF8.GetBytes(c.Request.Url.AbsolutePath.StartsWith("/json/") ? "{\"status\":\"ok\"}" : "<html><body>Welcome</body></html>");
                c.Response.OutputStream.Write(body, 0, body.Length); c.Response.Close();
            });
        }

        public Account Account(string password = "demo123")
        {
            return new Account { Name = "Test", Server = Provider.Url, Username = "demo", Password = password };
        }

        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0); l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop();
            return port;
        }

        public void Dispose() { Provider.Stop(); License.Stop(); other.Close(); }
    }

    [CollectionDefinition("StandIns")]
    public sealed class StandInsCollection : ICollectionFixture<StandIns> { }
}
