// Stand-in for the roping server the app talks to (its real address and interface are not part of
// the code): an HTTP server on 127.0.0.1 at the port it is given, answering the operations
// PrimaryModel calls from the JSON data file it holds (ropingdata.json) and from what it is sent.
// Sign-ups and claims are kept in memory; activation codes are "texted" into TextsSent.
// A cowboy with no stats on file gets stats with zero counts.
//   GET  ropings                  live ropings          GET  ropings/{key}        roping details
//   GET  ropings/{key}/teams      teams                 GET  cowboys/{id}         profile
//   GET  cowboys/{id}/myedge      MyEdge stats          GET  cowboys/{id}/trend   rating trend
//   GET  cowboys/{id}/results     results               GET  cowboys/{id}/matches?first=&last=
//   POST login {UserName, Password}                     POST signup {FirstName, LastName, CellPhone, Email, UserName, Password}
//   POST activation/request {CellNumber}                POST activation/claim {DeviceName, Token, CorrelationId}
//   POST claims {MasterCowboyID, AssocId, AssocCowboyId, Own}
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace RopingServer
{
    public sealed class RopingServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly JsonObject data;
        readonly Dictionary<string, KeyValuePair<string, string>> activations = new Dictionary<string, KeyValuePair<string, string>>();
        readonly Random random = new Random();

        public string Address { get; }
        /// <summary>Cell number and code of every activation text sent.</summary>
        public List<KeyValuePair<string, string>> TextsSent { get; } = new List<KeyValuePair<string, string>>();
        public JsonArray Claims => data["claims"].AsArray();

        public RopingServer(int port, string dataFile = null)
        {
            data = JsonNode.Parse(File.ReadAllText(dataFile ?? Path.Combine(AppContext.BaseDirectory, "ropingdata.json"))).AsObject();
            data["claims"] = new JsonArray();
            Address = $"http://127.0.0.1:{port}/";
            listener.Prefixes.Add(Address);
            listener.Start();
            Task.Run(Serve);
        }

        public void Dispose() => listener.Close();

        /// <summary>A port on 127.0.0.1 that nothing listens on now.</summary>
        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Handle(context));
            }
        }

        void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            JsonNode body = null;
            if (request.HasEntityBody)
                using (var reader = new StreamReader(request.InputStream))
                    body = JsonNode.Parse(reader.ReadToEnd());
            var path = request.Url.AbsolutePath.Trim('/').Split('/');
            int status = 200;
            JsonNode reply;
            lock (data)
                reply = Answer(request.HttpMethod + " " + path[0], path, request.QueryString, body, ref status);
            if (reply == null && status == 200)
                status = 404;
            var bytes = Encoding.UTF8.GetBytes(reply?.ToJsonString() ?? "");
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        JsonNode Answer(string route, string[] path, NameValueCollection query, JsonNode body, ref int status)
        {
            var cowboys = data["cowboys"].AsArray();
            switch (route)
            {
                case "GET ropings":
                    if (path.Length == 1)
                        return new JsonArray(data["ropings"].AsArray().Select(r => (JsonNode)new JsonObject
                        {
                            ["RopingKey"] = r["RopingKey"].DeepClone(), ["Title"] = r["Title"].DeepClone(),
                            ["IsComplete"] = r["IsComplete"].DeepClone(), ["WaitingToStart"] = r["WaitingToStart"].DeepClone()
                        }).ToArray());
                    var roping = Find(data["ropings"], "RopingKey", path[1]);
                    return roping?[path.Length == 2 ? "Watch" : "Teams"]?.DeepClone();
                case "GET cowboys":
                    var cowboy = Find(cowboys, "MasterCowboyID", path[1]);
                    if (cowboy == null || path.Length == 2)
                    {
                        var profile = cowboy?.DeepClone().AsObject();
                        profile?.Remove("UserName");
                        profile?.Remove("Password");
                        return profile;
                    }
                    if (path[2] == "matches")
                        return Matches(cowboy, query["first"], query["last"]);
                    if (path[2] == "myedge")
                        return data["myedge"][path[1]]?.DeepClone() ?? NoStats(cowboy);
                    return data[path[2]]?[path[1]]?.DeepClone();
                case "POST login":
                    var user = cowboys.FirstOrDefault(c => Text(c, "UserName") == Text(body, "UserName") && Text(c, "Password") == Text(body, "Password"));
                    if (user == null)
                        status = 401;
                    return user == null ? null : new JsonObject { ["MasterCowboyID"] = user["MasterCowboyID"].DeepClone(), ["Token"] = Guid.NewGuid().ToString() };
                case "POST signup":
                    if (string.IsNullOrWhiteSpace(Text(body, "UserName")) || Find(cowboys, "UserName", Text(body, "UserName")) != null)
                        return false;
                    cowboys.Add(new JsonObject
                    {
                        ["MasterCowboyID"] = cowboys.Max(c => (int)c["MasterCowboyID"]) + 1, ["UserName"] = Text(body, "UserName"),
                        ["Password"] = Text(body, "Password"), ["FirstName"] = Text(body, "FirstName"), ["LastName"] = Text(body, "LastName"),
                        ["MobilePhone"] = Text(body, "CellPhone"), ["Email"] = Text(body, "Email")
                    });
                    return true;
                case "POST activation":
                    if (path[1] == "request")
                    {
                        var cell = Text(body, "CellNumber");
                        if (string.IsNullOrWhiteSpace(cell))
                            return "";
                        var correlationId = Guid.NewGuid().ToString();
                        var code = random.Next(100000, 1000000).ToString();
                        activations[correlationId] = new KeyValuePair<string, string>(cell, code);
                        TextsSent.Add(new KeyValuePair<string, string>(cell, code));
                        return correlationId;
                    }
                    var correlation = Text(body, "CorrelationId") ?? "";
                    if (!activations.TryGetValue(correlation, out var sent) || sent.Value != Text(body, "Token"))
                        return "";
                    activations.Remove(correlation);
                    return Guid.NewGuid().ToString();
                case "POST claims":
                    Claims.Add(body.DeepClone());
                    return true;
            }
            return null;
        }

        JsonArray Matches(JsonNode cowboy, string first, string last)
        {
            var name = (first ?? Text(cowboy, "FirstName")) + " " + (last ?? Text(cowboy, "LastName"));
            var matches = new JsonArray();
            foreach (var entry in data["entries"].AsArray().Where(e => Text(e, "headerName") == name || Text(e, "heelerName") == name))
            {
                var match = entry.DeepClone();
                var claim = Claims.LastOrDefault(c => Text(c, "MasterCowboyID") == Text(cowboy, "MasterCowboyID")
                    && Text(c, "AssocId") == Text(entry, "mainAssocId") && Text(c, "AssocCowboyId") == Text(entry, "mainAssocCowboyId"));
                if (claim != null)
                    match["OwnThisRoping"] = claim["Own"].DeepClone();
                matches.Add(match);
            }
            return matches;
        }

        /// <summary>
        /// The stats of a cowboy with no ropings on file: zero counts in every round, beside the
        /// figures of all ropers, which are the same for everyone and come from the stats on file.
        /// </summary>
        JsonObject NoStats(JsonNode cowboy)
        {
            var field = data["myedge"].AsObject().Select(p => p.Value).FirstOrDefault();
            var edge = new JsonObject { ["latestHeaderScore"] = cowboy["HeaderScore"]?.DeepClone() ?? 0, ["latestHeelerScore"] = cowboy["HeelerScore"]?.DeepClone() ?? 0 };
            foreach (var side in new[] { "headerStats", "heelerStats" })
            {
                var header = side == "headerStats";
                JsonObject Zero() => new JsonObject
                {
                    ["isHeader"] = header, ["totalEntries"] = 0, ["roundSteersChased"] = new JsonArray(0, 0, 0, 0),
                    ["roundSteersCaught"] = new JsonArray(0, 0, 0, 0), ["roundTotalTime"] = new JsonArray(0.0, 0.0, 0.0, 0.0)
                };
                var own = Zero();
                own["cowboyId"] = cowboy["MasterCowboyID"].DeepClone();
                edge[side] = new JsonObject
                {
                    ["masterCowboyId"] = cowboy["MasterCowboyID"].DeepClone(), ["isHeader"] = header, ["totalEntries"] = 0,
                    ["totalEvents"] = 0, ["indStats"] = own, ["allStats"] = field?[side]?["allStats"]?.DeepClone() ?? Zero()
                };
            }
            return edge;
        }

        static JsonNode Find(JsonNode array, string key, string value) => array.AsArray().FirstOrDefault(n => Text(n, key) == value);

        static string Text(JsonNode node, string key) => node?[key]?.ToString();
    }

    static class Program
    {
        static void Main(string[] args)
        {
            using (var server = new RopingServer(args.Length > 0 ? int.Parse(args[0]) : 5080))
            {
                Console.WriteLine("Roping server at " + server.Address + " (Enter stops it)");
                Console.ReadLine();
            }
        }
    }
}
