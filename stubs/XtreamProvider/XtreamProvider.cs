// Replacement for an Xtream Codes provider, which can't be had. It answers player_api.php (sign-in,
// category and stream lists, series and movie information, catch-up listings) and serves the
// live, movie, series and timeshift stream paths, all from provider.json and one real sample it
// holds: 8 seconds of H.264 test pattern and AAC tone, as sample.ts, sample.mp4 and sample.mkv, the
// containers the paths' extensions name (other extensions are not found). Media answers Range
// requests (206, Content-Range, ETag and Last-Modified); an .m3u8 path gives an HLS playlist whose
// segments are the sample's quarters, in order (VOD playlists hold the four and end with
// #EXT-X-ENDLIST; live ones slide over them as the clock runs, each round's timestamps moved on by
// the sample's length). Bound to 127.0.0.1 only.
// Command line: mono XtreamProvider.exe [port]   (default 8080)
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web.Script.Serialization;

namespace Stubs
{
    /// <summary>
    /// Handle sends the single path player_api.php to Api and every other path to Media. Api finds
    /// the user from the query string, and Media finds it from the second and third path parts,
    /// both in the provider.json tables that the constructor reads once. While Media serves a
    /// request it raises that user's count in active, and Api's sign-in answer reports that count
    /// as active_cons. Start must run before Stop, because Stop closes the listener that Start
    /// creates.
    /// </summary>
    public sealed class XtreamProvider
    {
        const int VodSegments = 4, SegmentSeconds = 2;
        static readonly Dictionary<string, string> Types = new Dictionary<string, string> { { ".ts", "video/mp2t" }, { ".mp4", "video/mp4" }, { ".mkv", "video/x-matroska" } };
        static readonly Dictionary<string, byte[]> Samples = Types.Keys.ToDictionary(e => e, e => Resource("sample" + e));
        static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        static readonly string Modified = new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc).ToString("R");
        readonly JavaScriptSerializer json = new JavaScriptSerializer();
        readonly Dictionary<string, object> data;
        readonly ConcurrentDictionary<string, int> active = new ConcurrentDictionary<string, int>();
        HttpListener listener;
        public string Url { get; private set; }

        public XtreamProvider()
        {
            data = (Dictionary<string, object>)json.DeserializeObject(Encoding.UTF8.GetString(Resource("provider.json")));
        }

        static byte[] Resource(string name)
        {
            using (var stream = typeof(XtreamProvider).Assembly.GetManifestResourceStream(name))
            using (var copy = new MemoryStream()) { stream.CopyTo(copy); return copy.ToArray(); }
        }

        public static void Main(string[] args)
        {
            var provider = new XtreamProvider();
            provider.Start(args.Length > 0 ? int.Parse(args[0]) : 8080);
            var user = Table("users", provider.data).First();
            Console.WriteLine("Xtream provider at " + provider.Url + " (user " + user["username"] + ", password " + user["password"] + "). Ctrl+C stops it.");
            Thread.Sleep(Timeout.Infinite);
        }

        public string Start(int port)
        {
            listener = HttpStandIn.Listen(port, Handle);
            Url = "http://127.0.0.1:" + port;
            return Url;
        }

        public void Stop() { listener.Close(); }

        void Handle(HttpListenerContext context)
        {
            try {
                string[] parts = context.Request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
                if (parts.Length == 1 && parts[0] == "player_api.php") Api(context.Request, context.Response);
                else Media(parts, context.Request, context.Response);
            } catch (Exception e) {
                try { Send(context.Response, 500, new { error = e.Message }); } catch { }
            } finally {
                try { context.Response.Close(); } catch { }
            }
        }

        static IEnumerable<Dictionary<string, object>> Table(string name, Dictionary<string, object> from)
        {
            object value;
            return from.TryGetValue(name, out value) && value is object[] ? ((object[])value).Cast<Dictionary<string, object>>() : Enumerable.Empty<Dictionary<string, object>>();
        }

        static string Text(Dictionary<string, object> item, string name)
        {
            object value;
            return item.TryGetValue(name, out value) ? Convert.ToString(value, CultureInfo.InvariantCulture) : "";
        }

        Dictionary<string, object> Find(string table, string key, string id) { return Table(table, data).FirstOrDefault(x => Text(x, key) == id); }

        Dictionary<string, object> Episode(string id)
        {
            return Table("series", data).SelectMany(s => Table("seasons", s)).SelectMany(s => Table("episodes", s)).FirstOrDefault(e => Text(e, "id") == id);
        }

        Dictionary<string, object> User(string name, string password)
        {
            return Table("users", data).FirstOrDefault(u => Text(u, "username") == name && Text(u, "password") == password);
        }

        static long Unix(DateTime time) { return (long)(time.ToUniversalTime() - Epoch).TotalSeconds; }

        static string Base64(string text) { return Convert.ToBase64String(Encoding.UTF8.GetBytes(text)); }

        static Dictionary<string, object> With(Dictionary<string, object> item, string drop, params object[] pairs)
        {
            var copy = item.Where(x => x.Key != drop).ToDictionary(x => x.Key, x => x.Value);
            for (int i = 0; i < pairs.Length; i += 2) copy[(string)pairs[i]] = pairs[i + 1];
            return copy;
        }

        void Api(HttpListenerRequest request, HttpListenerResponse response)
        {
            var q = request.QueryString; var user = User(q["username"], q["password"]);
            if (user == null) { Send(response, 401, new { user_info = new { auth = 0 } }); return; }
            string category = q["category_id"];
            Func<Dictionary<string, object>, bool> inCategory = x => string.IsNullOrEmpty(category) || Text(x, "category_id") == category;
            object answer = null; Dictionary<string, object> item;
            switch (q["action"] ?? "") {
                case "":
                    int connections; active.TryGetValue(Text(user, "username"), out connections);
                    // exp_date is worked out again on each call as days_left from now, so it moves
                    // on with the clock, and is_trial is always "0". A real provider reports the
                    // account's stored expiry date and trial flag.
                    answer = new {
                        user_info = new {
                            username = user["username"], password = user["password"], auth = 1, status = user["status"],
                            exp_date = Unix(DateTime.UtcNow.AddDays(Convert.ToDouble(user["days_left"]))).ToString(CultureInfo.InvariantCulture),
                            is_trial = "0", active_cons = connections.ToString(CultureInfo.InvariantCulture), max_connections = Text(user, "max_connections"),
                            allowed_output_formats = user["formats"]
                        },
                        server_info = new { url = "127.0.0.1", port = request.Url.Port.ToString(CultureInfo.InvariantCulture), server_protocol = "http", timestamp_now = Unix(DateTime.UtcNow) }
                    };
                    break;
                case "get_live_categories": answer = data["live_categories"]; break;
                case "get_vod_categories": answer = data["vod_categories"]; break;
                case "get_series_categories": answer = data["series_categories"]; break;
                case "get_live_streams":
                    answer = Table("live", data).Where(inCategory).Select((x, i) => new {
                        num = i + 1, name = x["name"], stream_type = "live", stream_id = x["stream_id"], stream_icon = "", epg_channel_id = x["stream_id"],
                        category_id = x["category_id"], tv_archive = Convert.ToInt32(x["archive_days"]) > 0 ? 1 : 0, tv_archive_duration = x["archive_days"]
                    }).ToList();
                    break;
                case "get_vod_streams": answer = Table("movies", data).Where(inCategory).Select(x => With(x, null, "stream_type", "movie", "stream_icon", "")).ToList(); break;
                case "get_series": answer = Table("series", data).Where(inCategory).Select(x => With(x, "seasons", "cover", "")).ToList(); break;
                case "get_series_info":
                    if ((item = Find("series", "series_id", q["series_id"])) == null) break;
                    var seasons = Table("seasons", item).ToList();
                    answer = new {
                        seasons = seasons.Select(s => new { season_number = s["season_number"], name = s["name"], episode_count = Table("episodes", s).Count() }),
                        info = With(item, "seasons", "cover", ""),
                        episodes = seasons.ToDictionary(s => Text(s, "season_number"), s => Table("episodes", s).Select((e, i) => new {
                            id = e["id"], episode_num = i + 1, title = e["title"], container_extension = e["container_extension"], season = s["season_number"],
                            info = new { duration_secs = e["duration_secs"], movie_image = "" }
                        }))
                    };
                    break;
                case "get_vod_info":
                    if ((item = Find("movies", "stream_id", q["vod_id"])) == null) break;
                    answer = new {
                        info = With(item, null, "duration", TimeSpan.FromSeconds(Convert.ToDouble(item["duration_secs"])).ToString(@"hh\:mm\:ss"), "movie_image", ""),
                        movie_data = new { stream_id = item["stream_id"], name = item["name"], category_id = item["category_id"], container_extension = item["container_extension"] }
                    };
                    break;
                case "get_simple_data_table":
                    if ((item = Find("live", "stream_id", q["stream_id"])) != null) answer = new { epg_listings = Listings(item) };
                    break;
            }
            if (answer == null) Send(response, 404, new { error = "not_found" }); else Send(response, 200, answer);
        }

        // Hourly programmes from six hours ago to two hours ahead, in local time; those that have
        // ended within the channel's archive days can be watched again.
        static List<object> Listings(Dictionary<string, object> channel)
        {
            var titles = ((object[])channel["programmes"]).Select(x => (string)x).ToArray();
            int days = Convert.ToInt32(channel["archive_days"]);
            DateTime now = DateTime.Now, hour = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0, DateTimeKind.Local);
            var listings = new List<object>();
            for (int i = -6; i < 3; i++) {
                DateTime start = hour.AddHours(i), end = start.AddHours(1); long n = Unix(start) / 3600;
                listings.Add(new {
                    id = Text(channel, "stream_id") + "-" + n, epg_id = channel["stream_id"], channel_id = channel["stream_id"],
                    title = Base64(titles[n % titles.Length]), description = Base64(""),
                    start = start.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture), end = end.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                    start_timestamp = Unix(start), stop_timestamp = Unix(end),
                    now_playing = start <= now && now < end ? 1 : 0, has_archive = days > 0 && end <= now && start >= now.AddDays(-days) ? 1 : 0
                });
            }
            return listings;
        }

        void Media(string[] parts, HttpListenerRequest request, HttpListenerResponse response)
        {
            if (parts.Length < 4) { Send(response, 404, new { error = "not_found" }); return; }
            var user = User(parts[1], parts[2]);
            if (user == null) { Send(response, 401, new { error = "unauthorized" }); return; }
            string kind = parts[0], file = parts[parts.Length - 1], id = Path.GetFileNameWithoutExtension(file), ext = Path.GetExtension(file);
            string username = Text(user, "username");
            active.AddOrUpdate(username, 1, (k, v) => v + 1);
            try {
                if (kind == "timeshift" && parts.Length == 6) {
                    var channel = Find("live", "stream_id", id); int minutes; DateTime start;
                    int days = channel == null ? 0 : Convert.ToInt32(channel["archive_days"]);
                    if (ext != ".ts" || days == 0 || !int.TryParse(parts[3], out minutes) || minutes < 1
                        || !DateTime.TryParseExact(parts[4], "yyyy-MM-dd:HH-mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out start)
                        || start < DateTime.Now.AddDays(-days) || start.AddMinutes(minutes) > DateTime.Now) Send(response, 404, new { error = "not_found" });
                    else Serve(request, response, string.Join("/", parts.Skip(3)), Samples[".ts"], "video/mp2t");
                    return;
                }
                string stream = parts.Length == 5 ? parts[3] : id;
                bool known = kind == "series" ? Episode(stream) != null : (kind == "live" || kind == "movie") && Find(kind == "live" ? "live" : "movies", "stream_id", stream) != null;
                int segment;
                byte[] sample;
                if (!known || parts.Length > 5) Send(response, 404, new { error = "not_found" });
                else if (parts.Length == 5) {
                    if (ext == ".ts" && int.TryParse(id, out segment) && segment >= 0 && (kind == "live" || segment < VodSegments)) Serve(request, response, kind + "/" + stream + "/" + segment, Quarter(segment), "video/mp2t");
                    else Send(response, 404, new { error = "not_found" });
                } else if (ext == ".m3u8") Playlist(response, kind == "live", stream);
                else if (Samples.TryGetValue(ext, out sample)) Serve(request, response, kind + "/" + stream, sample, Types[ext]);
                else Send(response, 404, new { error = "not_found" });
            } finally {
                active.AddOrUpdate(username, 0, (k, v) => v - 1);
            }
        }

        static void Playlist(HttpListenerResponse response, bool live, string stream)
        {
            long first = live ? Unix(DateTime.UtcNow) / SegmentSeconds : 0;
            var text = new StringBuilder("#EXTM3U\n#EXT-X-VERSION:3\n#EXT-X-TARGETDURATION:" + SegmentSeconds + "\n#EXT-X-MEDIA-SEQUENCE:" + first + "\n");
            if (!live) text.Append("#EXT-X-PLAYLIST-TYPE:VOD\n");
            for (long i = first; i < first + (live ? 3 : VodSegments); i++) text.Append("#EXTINF:" + SegmentSeconds + ".0,\n" + stream + "/" + i + ".ts\n");
            if (!live) text.Append("#EXT-X-ENDLIST\n");
            HttpStandIn.Write(response, 200, "application/vnd.apple.mpegurl", Encoding.UTF8.GetBytes(text.ToString()));
        }

        static uint Hash(string text)
        {
            uint hash = 2166136261;
            foreach (char c in text) hash = (hash ^ c) * 16777619;
            return hash;
        }

        // Segment i plays quarter i % 4 of the sample, cut at its 188-byte packets. Past the first
        // round, its clock (PCR, PTS and DTS, in 90 kHz ticks) runs on by a sample's length a round,
        // so a live stream's time never goes back.
        static byte[] Quarter(long segment)
        {
            var sample = Samples[".ts"];
            long packets = sample.Length / 188, quarter = segment % VodSegments, shift = segment / VodSegments * VodSegments * SegmentSeconds * 90000L;
            long from = quarter * packets / VodSegments * 188, to = (quarter + 1) * packets / VodSegments * 188;
            var piece = new byte[to - from];
            Array.Copy(sample, from, piece, 0, piece.Length);
            for (int p = 0; shift > 0 && p < piece.Length; p += 188) Restamp(piece, p, shift);
            return piece;
        }

        static void Restamp(byte[] b, int p, long shift)
        {
            int field = b[p + 3] >> 4 & 3, payload = p + 4;
            if ((field & 2) != 0) {
                // A PCR's 33-bit base fills bytes 6 to 9 and the top bit of byte 10.
                if (b[p + 4] > 0 && (b[p + 5] & 0x10) != 0) {
                    long pcr = ((long)b[p + 6] << 25 | (long)b[p + 7] << 17 | (long)b[p + 8] << 9 | (long)b[p + 9] << 1 | (long)b[p + 10] >> 7) + shift;
                    b[p + 6] = (byte)(pcr >> 25); b[p + 7] = (byte)(pcr >> 17); b[p + 8] = (byte)(pcr >> 9); b[p + 9] = (byte)(pcr >> 1);
                    b[p + 10] = (byte)((pcr & 1) << 7 | b[p + 10] & 0x7F);
                }
                payload += 1 + b[p + 4];
            }
            // A packet that starts a PES carries its header first: the PTS, then the DTS when flagged.
            if ((b[p + 1] & 0x40) == 0 || (field & 1) == 0 || payload + 19 > p + 188 || b[payload] != 0 || b[payload + 1] != 0 || b[payload + 2] != 1) return;
            int flags = b[payload + 7] >> 6;
            if (flags >= 2) Stamp(b, payload + 9, shift);
            if (flags == 3) Stamp(b, payload + 14, shift);
        }

        // A 33-bit PES timestamp in 5 bytes: 3, 15 and 15 bits, each followed by a marker bit.
        static void Stamp(byte[] b, int at, long shift)
        {
            long t = ((long)(b[at] >> 1 & 7) << 30 | (long)b[at + 1] << 22 | (long)(b[at + 2] >> 1) << 15 | (long)b[at + 3] << 7 | (long)(b[at + 4] >> 1)) + shift;
            b[at] = (byte)(b[at] & 0xF1 | t >> 29 & 0xE);
            b[at + 1] = (byte)(t >> 22); b[at + 2] = (byte)(t >> 14 | 1); b[at + 3] = (byte)(t >> 7); b[at + 4] = (byte)(t << 1 | 1);
        }

        // The ETag comes from the name and the length, so validators stay stable across runs.
        static void Serve(HttpListenerRequest request, HttpListenerResponse response, string name, byte[] body, string type)
        {
            long length = body.Length;
            string etag = "\"" + Hash(name).ToString("x8") + "-" + length + "\"", range = request.Headers["Range"], ifRange = request.Headers["If-Range"];
            response.AddHeader("Accept-Ranges", "bytes"); response.AddHeader("ETag", etag); response.AddHeader("Last-Modified", Modified);
            long from = 0, to = length - 1; int status = 200;
            Match m = range == null ? Match.Empty : Regex.Match(range.Trim(), @"^bytes=(\d*)-(\d*)$");
            if (m.Success && (m.Groups[1].Length > 0 || m.Groups[2].Length > 0) && (ifRange == null || ifRange == etag || ifRange == Modified)) {
                if (m.Groups[1].Length == 0) from = Math.Max(0, length - long.Parse(m.Groups[2].Value));
                else { from = long.Parse(m.Groups[1].Value); if (m.Groups[2].Length > 0) to = Math.Min(to, long.Parse(m.Groups[2].Value)); }
                if (from > to) {
                    response.AddHeader("Content-Range", "bytes */" + length);
                    HttpStandIn.Write(response, 416, type, new byte[0]);
                    return;
                }
                status = 206; response.AddHeader("Content-Range", "bytes " + from + "-" + to + "/" + length);
            }
            response.StatusCode = status; response.ContentType = type; response.ContentLength64 = to - from + 1;
            if (request.HttpMethod != "HEAD") response.OutputStream.Write(body, (int)from, (int)(to - from + 1));
        }

        void Send(HttpListenerResponse response, int status, object answer) { HttpStandIn.Write(response, status, "application/json", Encoding.UTF8.GetBytes(json.Serialize(answer))); }
    }
}
