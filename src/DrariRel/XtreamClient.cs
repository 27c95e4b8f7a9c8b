/*
 * Wraps an Xtream Codes-style player API for one Account. It builds player_api.php URLs, fetches
 * and parses the JSON, and maps the results into Category, Entry and SeriesDetails objects and
 * playable stream URLs. Every fetch goes through GetAsync, which turns transport and HTTP failures
 * into PlayerException messages. AuthenticateAsync writes the live extension, connection counts
 * and expiry into the shared Account, and StreamUrl later reads that live extension. Movie details
 * are cached per client, keyed by entry id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
namespace DrariRel {
public sealed class XtreamClient:IDisposable {
 /// <summary>
 /// Holds the Entry objects themselves, keyed by VOD id and filled only by LoadMovieInformation. It
 /// is cleared as a whole once it reaches 1500 items.
 /// </summary>
 readonly HttpClient http; readonly System.Collections.Concurrent.ConcurrentDictionary<string,Entry> movieDetails=new System.Collections.Concurrent.ConcurrentDictionary<string,Entry>();
 public readonly Account Account;
 public XtreamClient(Account account) {
  Account=account;
  // With redirects off, a 3xx response reaches the status check in GetAsync, which rejects it
  // instead of following it.
  http=new HttpClient(new HttpClientHandler {AllowAutoRedirect=false,AutomaticDecompression=DecompressionMethods.GZip|DecompressionMethods.Deflate});
  http.Timeout=TimeSpan.FromSeconds(35);
  http.DefaultRequestHeaders.UserAgent.ParseAdd("DrariRel/1.0");
 }
 public static string NormalizeServer(string input) {
  Uri u; if(!Uri.TryCreate((input??"").Trim(),UriKind.Absolute,out u) || (u.Scheme!="http"&&u.Scheme!="https") || string.IsNullOrEmpty(u.Host) || !string.IsNullOrEmpty(u.UserInfo) || !string.IsNullOrEmpty(u.Query) || !string.IsNullOrEmpty(u.Fragment)) throw new PlayerException("Enter a complete server URL, such as https://example.com:8080, without credentials, query strings or fragments.");
  string path=u.AbsolutePath.TrimEnd('/'); if(path.EndsWith("/player_api.php",StringComparison.OrdinalIgnoreCase)||path.EndsWith("/get.php",StringComparison.OrdinalIgnoreCase)) path=path.Substring(0,path.LastIndexOf('/')); return u.GetLeftPart(UriPartial.Authority)+path;
 }
 /// <summary>
 /// Credentials are always sent, followed by an optional action and at most one extra key/value,
 /// all escaped. Null action and key give the bare credential URL that AuthenticateAsync uses.
 /// Account.Server is appended as is, so it should already be normalized.
 /// </summary>
 public string ApiUrl(string action,string key,string value) {
  string url=Account.Server+"/player_api.php?username="+Uri.EscapeDataString(Account.Username)+"&password="+Uri.EscapeDataString(Account.Password);
  if(!string.IsNullOrEmpty(action)) url+="&action="+Uri.EscapeDataString(action);
  if(!string.IsNullOrEmpty(key)) url+="&"+Uri.EscapeDataString(key)+"="+Uri.EscapeDataString(value??"");
  return url;
 }
 public async Task<object> GetAsync(string action,string key,string value,CancellationToken ct) {
  // PlayerException passes through unchanged. A cancellation is rethrown only when the caller's
  // token fired; otherwise it came from the client timeout or the body timer and is reported as a
  // timeout. ArgumentException or InvalidOperationException from anywhere in the try, parsing
  // included, is reported as an incompatible response.
  try {
  // ResponseHeadersRead lets the body be streamed below under its own size cap and timer.
  using(var response=await http.GetAsync(ApiUrl(action,key,value),HttpCompletionOption.ResponseHeadersRead,ct).ConfigureAwait(false)) {
   int status=(int)response.StatusCode;
   // Checked before IsSuccessStatusCode, since 3xx codes are not success codes and would otherwise
   // get the generic message.
   if(status>=300&&status<400) throw new PlayerException("The server redirects this request. Use the final server address supplied by your provider.");
   if(status==401||status==403) throw new PlayerException("Sign-in was refused. Check your details, subscription status and support for external players.");
   if(!response.IsSuccessStatusCode) throw new PlayerException("The server could not load the requested data (HTTP "+status+"). Please try again.");
   using(var stream=await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
   using(var memory=new System.IO.MemoryStream()) {
    var buffer=new byte[16384]; int read;
    using(var timeout=CancellationTokenSource.CreateLinkedTokenSource(ct)) {
     // HttpClient.Timeout stops covering the request once headers arrive, so body reading gets its
     // own 35-second limit that is linked to the caller's token.
     timeout.CancelAfter(TimeSpan.FromSeconds(35));
     // The 64 MiB cap is checked before each write, so the buffer never exceeds it, and the error
     // is thrown at the chunk that would cross it.
     while((read=await stream.ReadAsync(buffer,0,buffer.Length,timeout.Token).ConfigureAwait(false))>0) { if(memory.Length+read>64L*1024*1024) throw new PlayerException("This provider list is too large. Try a smaller category."); memory.Write(buffer,0,read); }
    }
    // Drops a leading byte-order mark so the parser starts at the JSON value.
    string text=Encoding.UTF8.GetString(memory.ToArray()).TrimStart('\uFEFF');
    return Json.Serializer().DeserializeObject(text);
   }
  }
  } catch(PlayerException) { throw; } catch(OperationCanceledException) { if(ct.IsCancellationRequested) throw; throw new PlayerException("The connection timed out. Check your network and server, then try again."); } catch(HttpRequestException) { throw new PlayerException("The server could not be reached. Check the address, network connection and HTTPS certificate."); } catch(System.IO.IOException) { throw new PlayerException("The connection was interrupted while loading data. Please try again."); } catch(ArgumentException) { throw new PlayerException("The server response is not compatible with Xtream Codes. Check the server URL."); } catch(InvalidOperationException) { throw new PlayerException("The server response is not compatible with Xtream Codes."); }
 }
 public async Task AuthenticateAsync(CancellationToken ct) {
  object root=await GetAsync(null,null,null,ct).ConfigureAwait(false);
  object user=Json.Get(root,"user_info"); string auth=Json.Text(user,"auth");
  // Only "1" or a case-insensitive "true" counts as signed in.
  if(auth!="1"&&!auth.Equals("True",StringComparison.OrdinalIgnoreCase)) throw new PlayerException("The sign-in details are incorrect or the subscription is unavailable.");
  // An empty status is accepted, and any other value besides "Active" is rejected.
  string status=Json.Text(user,"status"); if(status.Length>0&&!status.Equals("Active",StringComparison.OrdinalIgnoreCase)) throw new PlayerException("This subscription is not active. Contact your provider.");
  var formats=Json.Items(Json.Get(user,"allowed_output_formats")).Select(x=>Convert.ToString(x)).ToList();
  // Picks "ts" when the list has ts or lacks m3u8. For example, ["m3u8","rtmp"] gives "m3u8",
  // while an empty list gives "ts".
  Account.LiveExtension=formats.Contains("ts")||!formats.Contains("m3u8")?"ts":"m3u8";
  int active; Account.MaxConnections=int.TryParse(Json.Text(user,"max_connections"),out active)?active:0;
  Account.ActiveConnections=int.TryParse(Json.Text(user,"active_cons"),out active)?active:0;
  // exp_date is Unix seconds, shown as a local "dd MMM yyyy" date. Missing, unparsable or
  // non-positive values give "Not provided".
  long exp; Account.Expiration=long.TryParse(Json.Text(user,"exp_date"),out exp)&&exp>0?new DateTime(1970,1,1,0,0,0,DateTimeKind.Utc).AddSeconds(exp).ToLocalTime().ToString("dd MMM yyyy",CultureInfo.InvariantCulture):"Not provided";
  // A failed TryParse leaves exp at 0, so this stores 0 for missing or negative values.
  Account.ExpirationEpoch=exp>0?exp:0;
 }
 public async Task<List<Category>> CategoriesAsync(string kind,CancellationToken ct) {
  // Only "live" and "movie" are matched, so any other kind is treated as series.
  string action=kind=="live"?"get_live_categories":kind=="movie"?"get_vod_categories":"get_series_categories";
  object data=await GetAsync(action,null,null,ct).ConfigureAwait(false);
  return Json.Items(data).Select(x=>new Category {Id=Json.Text(x,"category_id"),Name=Json.Text(x,"category_name")}).ToList();
 }
 public async Task<List<Entry>> EntriesAsync(string kind,string category,CancellationToken ct) {
  string action=kind=="live"?"get_live_streams":kind=="movie"?"get_vod_streams":"get_series";
  // An empty category leaves out the key, which requests the full list.
  object data=await GetAsync(action,string.IsNullOrEmpty(category)?null:"category_id",category,ct).ConfigureAwait(false);
  // Series use series_id and the rest use stream_id. Artwork is the first usable of stream_icon,
  // cover and movie_image, and ArchiveDays is set only when tv_archive is "1". Items without an id
  // are dropped.
  return Json.Items(data).Select(x=>new Entry {Id=Json.Text(x,kind=="series"?"series_id":"stream_id"),Name=Json.Text(x,"name"),Kind=kind,Category=Json.Text(x,"category_id"),Extension=Json.Text(x,"container_extension"),Artwork=ArtworkUrl(Json.Text(x,"stream_icon"),Json.Text(x,"cover"),Json.Text(x,"movie_image")),ArchiveDays=Json.Text(x,"tv_archive")=="1"?PositiveInt(Json.Text(x,"tv_archive_duration")):0,Detail=kind=="live"?"LIVE TV":kind=="movie"?"MOVIE":"SERIES",DurationSeconds=ReadDuration(x),Information=ReadInformation(x)}).Where(x=>x.Id.Length>0).ToList();
 }
 public async Task<List<Entry>> EpisodesAsync(string series,CancellationToken ct) => (await SeriesDetailsAsync(series,ct).ConfigureAwait(false)).Episodes;
 /// <summary>
 /// Unparsable text gives int.MaxValue, so items without a number sort last.
 /// </summary>
 static int Number(string text) { int n; return int.TryParse(text,out n)?n:int.MaxValue; }
 public string ArtworkUrl(params string[] candidates) {
  // Each candidate is resolved against the server root with a trailing slash. "images/a.jpg"
  // becomes server+"/images/a.jpg", absolute URLs stay as they are, and non-http schemes are
  // skipped.
  foreach(string c in candidates) { if(string.IsNullOrWhiteSpace(c)) continue; Uri u; if(Uri.TryCreate(new Uri(Account.Server.TrimEnd('/')+"/"),c.Trim(),out u)&&(u.Scheme=="http"||u.Scheme=="https")) return u.AbsoluteUri; }
  return null;
 }
 /// <summary>
 /// Negative values clamp to 0, and unparsable text gives 0.
 /// </summary>
 static int PositiveInt(string text) { int n; return int.TryParse(text,out n)?Math.Max(0,n):0; }
 public async Task<List<Entry>> ArchiveAsync(Entry channel,CancellationToken ct) {
  object data=await GetAsync("get_simple_data_table","stream_id",channel.Id,ct).ConfigureAwait(false);
  var result=new List<Entry>();
  foreach(object item in Json.Items(Json.Get(data,"epg_listings"))) {
   if(Json.Text(item,"has_archive")!="1") continue; DateTime start,end;
   if(!DateTime.TryParse(Json.Text(item,"start"),CultureInfo.InvariantCulture,DateTimeStyles.None,out start)||!DateTime.TryParse(Json.Text(item,"end"),CultureInfo.InvariantCulture,DateTimeStyles.None,out end)) continue;
   // Rounds up, so 20:00 to 21:30:20 gives 91 minutes. Listings outside 1 to 1440 minutes are
   // skipped.
   int minutes=(int)Math.Ceiling((end-start).TotalMinutes); if(minutes<1||minutes>1440) continue;
   // Titles are decoded as base64 UTF-8 and kept unchanged when the text is not valid base64.
   string title=Json.Text(item,"title"); try { title=Encoding.UTF8.GetString(Convert.FromBase64String(title)); } catch(FormatException) {}
   // ArchiveStart uses the "yyyy-MM-dd:HH-mm" form that StreamUrl puts into the timeshift path.
   result.Add(new Entry {Id=channel.Id,Kind="archive",Name=title,ArchiveStart=start.ToString("yyyy-MM-dd:HH-mm",CultureInfo.InvariantCulture),ArchiveMinutes=minutes,Artwork=channel.Artwork,Detail=start.ToString("dd MMM · HH:mm",CultureInfo.InvariantCulture)+"  ·  "+minutes+" min"});
  }
  return result;
 }
 public static string MediaExtension(string value) {
  string extension=(value??"").Trim().TrimStart('.').ToLowerInvariant();
  // ".MKV " becomes "mkv". Empty input, anything over 12 characters, or any punctuation such as
  // "m3u8?x" falls back to "mp4".
  return extension.Length>0&&extension.Length<=12&&extension.All(char.IsLetterOrDigit)?extension:"mp4";
 }
 public string StreamUrl(Entry entry) {
  // Local entries keep their Id as an absolute path or URI.
  if(entry.Kind=="local") return new Uri(entry.Id).AbsoluteUri;
  if(entry.Kind=="archive") return Account.Server+"/timeshift/"+Uri.EscapeDataString(Account.Username)+"/"+Uri.EscapeDataString(Account.Password)+"/"+entry.ArchiveMinutes+"/"+entry.ArchiveStart+"/"+Uri.EscapeDataString(entry.Id)+".ts";
  // Episodes play from the "series" root. Live entries use the account's extension, and the rest
  // use their own, defaulting to ts or mp4. For example, movie 42 with "mkv" gives
  // server/movie/user/pass/42.mkv.
  string root=entry.Kind=="episode"?"series":entry.Kind;
  string ext=entry.Kind=="live"?Account.LiveExtension:entry.Extension;
  if(string.IsNullOrWhiteSpace(ext)) ext=entry.Kind=="live"?"ts":"mp4";
  ext=MediaExtension(ext);
  return Account.Server+"/"+root+"/"+Uri.EscapeDataString(Account.Username)+"/"+Uri.EscapeDataString(Account.Password)+"/"+Uri.EscapeDataString(entry.Id)+"."+ext;
 }
 /// <summary>
 /// Disposes the shared HttpClient, so no request can be made afterwards.
 /// </summary>
 public void Dispose() { http.Dispose(); }
 /// <summary>
 /// Returns the first value that is neither blank nor a placeholder such as "n/a" or "0", and ""
 /// when there is none. The comparison is trimmed and case-insensitive, but the original text is
 /// returned.
 /// </summary>
 static string Present(params string[] values) { return values.FirstOrDefault(x=>!string.IsNullOrWhiteSpace(x)&&!new[] {"n/a","na","null","none","-","0"}.Contains(x.Trim().ToLowerInvariant()))??""; }
 /// <summary>
 /// Tries in order: duration_secs as a number below one week (604800 s), then "duration" with a
 /// colon as a TimeSpan ("01:45:00" gives 6300), then "duration" as whole seconds. Otherwise it
 /// returns 0.
 /// </summary>
 public static long ReadDuration(object value) {
  string seconds=Json.Text(value,"duration_secs"); double d;
  if(double.TryParse(seconds,NumberStyles.Float,CultureInfo.InvariantCulture,out d)&&d>0&&d<604800) return (long)d;
  string text=Json.Text(value,"duration"); TimeSpan ts;
  if(text.Contains(":")&&TimeSpan.TryParse(text,CultureInfo.InvariantCulture,out ts)&&ts.TotalSeconds>0&&ts.TotalDays<7) return (long)ts.TotalSeconds;
  long l;
  return long.TryParse(text,out l)&&l>0&&l<604800?l:0;
 }
 public static MediaInfo ReadInformation(object info) {
  return new MediaInfo {Plot=Present(Json.Text(info,"plot"),Json.Text(info,"description")),Genre=Present(Json.Text(info,"genre")),Cast=Present(Json.Text(info,"cast"),Json.Text(info,"actors")),Director=Present(Json.Text(info,"director")),ReleaseDate=Present(Json.Text(info,"releaseDate"),Json.Text(info,"releasedate"),Json.Text(info,"release_date"),Json.Text(info,"year")),Rating=Present(Json.Text(info,"rating"))};
 }
 public async Task<SeriesDetails> SeriesDetailsAsync(string series,CancellationToken ct) {
  object root=await GetAsync("get_series_info","series_id",series,ct).ConfigureAwait(false);
  return ParseSeriesDetails(root,series);
 }
 public SeriesDetails ParseSeriesDetails(object root,string series) {
  var details=new SeriesDetails {Information=ReadInformation(Json.Get(root,"info"))};
  int number;
  // Maps season number to name, and a later duplicate number overwrites the earlier one.
  foreach(object season in Json.Items(Json.Get(root,"seasons"))) if(int.TryParse(Json.Text(season,"season_number"),out number)) details.Seasons[number]=Json.Text(season,"name");
  object episodes=Json.Get(root,"episodes");
  // Episodes may come as an object keyed by season or as an array. Array items get keys "1", "2"
  // and so on by position.
  IEnumerable<KeyValuePair<string,object>> groups=(episodes as Dictionary<string,object>)??Json.Items(episodes).Select((x,i)=>new KeyValuePair<string,object>((i+1).ToString(),x));
  foreach(var season in groups.OrderBy(x=>Number(x.Key))) {
   foreach(object e in Json.Items(season.Value).OrderBy(x=>Number(Json.Text(x,"episode_num")))) {
    // The season comes from the episode's own field, then the group key, then 0.
    object info=Json.Get(e,"info"); int s=int.TryParse(Json.Text(e,"season"),out number)?number:Number(season.Key); if(s==int.MaxValue) s=0;
    // Artwork falls back from the episode info image to the episode image and then to the series
    // cover.
    var item=new Entry {Id=Json.Text(e,"id"),Kind="episode",Extension=Json.Text(e,"container_extension"),SeriesId=series,SeasonNumber=s,EpisodeNumber=Number(Json.Text(e,"episode_num")),Name="S"+s+" · E"+Json.Text(e,"episode_num")+"  "+Json.Text(e,"title"),Detail="SEASON "+s+" · EPISODE "+Json.Text(e,"episode_num"),DurationSeconds=ReadDuration(info),Information=ReadInformation(info),InformationLoaded=true,Artwork=ArtworkUrl(Json.Text(info,"movie_image"),Json.Text(e,"movie_image"),Json.Text(Json.Get(root,"info"),"cover"))};
    // When the info block has no duration, the episode object itself is tried.
    if(item.DurationSeconds==0) item.DurationSeconds=ReadDuration(e);
    if(!string.IsNullOrEmpty(item.Id)) details.Episodes.Add(item);
   }
  }
  return details;
 }
 public async Task LoadMovieInformation(Entry entry,CancellationToken ct) {
  // An entry already marked as loaded needs no request. A cache hit copies extension, information
  // and duration from the stored entry.
  if(entry.InformationLoaded) return; Entry cached;
  if(movieDetails.TryGetValue(entry.Id,out cached)) { entry.Extension=cached.Extension; entry.Information=cached.Information; entry.DurationSeconds=cached.DurationSeconds; entry.InformationLoaded=true; return; }
  object root=await GetAsync("get_vod_info","vod_id",entry.Id,ct).ConfigureAwait(false);
  object info=Json.Get(root,"info"), data=Json.Get(root,"movie_data");
  // The extension is replaced only when the provider supplies one.
  string ext=Json.Text(data,"container_extension"); if(!string.IsNullOrWhiteSpace(ext)) entry.Extension=MediaExtension(ext);
  entry.Information=ReadInformation(info);
  // Duration is read from info, then movie_data, and the existing value is kept when both give 0.
  long seconds=ReadDuration(info); if(seconds==0) seconds=ReadDuration(data); if(seconds>0) entry.DurationSeconds=seconds;
  entry.InformationLoaded=true;
  // TryAdd keeps the first entry for a duplicate id. The entry itself is stored, so later changes
  // to it show up in cache hits.
  if(movieDetails.Count>=1500) movieDetails.Clear(); movieDetails.TryAdd(entry.Id,entry);
 }
}
}
