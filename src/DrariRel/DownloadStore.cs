using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace DrariRel
{
    // Movies and episodes saved for offline viewing, one download at a time. A paused or broken
    // download continues from the bytes on disk when the server still has the same file (the
    // validator kept from the first answer); HLS sources are saved segment by segment beside a
    // local playlist. The index is encrypted like the other saved data. Changed fires on every
    // status change and during progress, often off the UI thread.
    public sealed class DownloadStore
    {
        /// <summary>
        /// gate guards jobs and the fields for the running download; turn lets only one Run
        /// download at a time.
        /// </summary>
        readonly object gate = new object();
        readonly List<DownloadJob> jobs;
        readonly Func<Entry, string> streamUrl;
        readonly Func<bool> downloadsAllowed;
        readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        readonly SemaphoreSlim turn = new SemaphoreSlim(1);
        DownloadJob active;
        CancellationTokenSource activeCancel;
        /// <summary>
        /// activeRun starts as a finished task, so Close can await it when nothing has ever run.
        /// </summary>
        Task activeRun = Task.FromResult(0);
        bool pumping, closed;
        // The running download's estimate and its caller's progress callback.
        DownloadProgress meter;
        DateTime shown;
        Action runProgress;

        public event Action Changed;
        public string Folder { get; private set; }
        string IndexPath { get { return Path.Combine(Folder, "index.bin"); } }

        public DownloadStore(string folder, Func<Entry, string> streamUrl, Func<bool> downloadsAllowed)
        {
            Folder = Path.GetFullPath(folder); this.streamUrl = streamUrl; this.downloadsAllowed = downloadsAllowed;
            Directory.CreateDirectory(Folder);
            // An index that is missing or reads as null gives an empty list; an index that cannot
            // be read stops start-up and leaves the files on disk.
            try { jobs = (File.Exists(IndexPath) ? Vault.Read<List<DownloadJob>>(IndexPath) : null) ?? new List<DownloadJob>(); }
            catch (Exception) { throw new PlayerException("The download index could not be read. Your video files have not been deleted."); }
            foreach (var job in jobs)
            {
                // Nothing runs on start: unfinished downloads wait for the user to resume them.
                if (job.Status == "downloading" || job.Status == "queued") job.Status = "paused";
                // A ready job whose file has gone is marked as an error with the code "missing".
                if (job.Status == "ready" && !File.Exists(FilePath(job))) { job.Status = "error"; job.Error = "missing"; }
                // -1 means no time estimate.
                job.RemainingSeconds = -1;
            }
        }

        public List<DownloadJob> Snapshot() { lock (gate) return jobs.ToList(); }

        // The finished download of this entry, while its file is still there.
        public DownloadJob Ready(Entry entry)
        {
            // The file is checked on every call, so a file deleted outside the store makes the
            // entry count as not downloaded.
            lock (gate) return jobs.FirstOrDefault(j => j.Status == "ready" && j.Entry.Key == entry.Key && File.Exists(FilePath(j)));
        }

        // Null when the entry is not downloaded; a download may only be played while offline access
        // and the provider subscription it was saved under are valid.
        public string LocalPath(Entry entry)
        {
            var job = Ready(entry);
            if (job == null) return null;
            if (!downloadsAllowed()) throw new PlayerException("Connect to the internet and refresh offline access in Downloads. Your files are still saved.");
            // A ProviderExpires of 0 or less is never treated as expired.
            if (job.ProviderExpires > 0 && job.ProviderExpires <= EdgeLicense.UtcNow) throw new PlayerException("Your content provider subscription expired. Renew it and reconnect.");
            return FilePath(job);
        }

        // Queues the entry (or resumes its earlier download) and returns the job's id.
        public string Add(Entry entry, string seriesName, long providerExpires)
        {
            if (entry.Kind != "movie" && entry.Kind != "episode") throw new PlayerException("Choose a movie or episode to download. Live channels cannot be downloaded.");
            if (!downloadsAllowed()) throw new PlayerException("Refresh your subscription before downloading.");
            DownloadJob job;
            lock (gate)
            {
                // There is one job per Entry.Key. Adding it again reuses that job; a job that is
                // ready, queued or downloading is left as it is, and its id is still returned.
                job = jobs.FirstOrDefault(j => j.Entry.Key == entry.Key);
                if (job == null) jobs.Add(job = new DownloadJob { Id = Guid.NewGuid().ToString("N"), Status = "queued", Entry = entry, SeriesName = seriesName, ProviderExpires = providerExpires, Created = EdgeLicense.UtcNow });
                else if (job.Status == "paused" || job.Status == "error") { job.Status = "queued"; job.Error = null; }
            }
            // Save takes the gate itself; Pump starts the queue only when no pump loop is running.
            Save(); Notify(); Pump();
            return job.Id;
        }

        public void Resume(string id)
        {
            lock (gate)
            {
                var job = Find(id);
                if (job == null || (job.Status != "paused" && job.Status != "error")) return;
                job.Status = "queued"; job.Error = null;
            }
            Save(); Notify(); Pump();
        }

        // Stops the job where it is; its bytes stay for Resume.
        public async Task Pause(string id)
        {
            CancellationTokenSource cancel = null; Task running = null;
            lock (gate)
            {
                var job = Find(id);
                if (job == null || (job.Status != "queued" && job.Status != "downloading")) return;
                // The status is set before cancelling, so the cancelled Run keeps it as paused
                // rather than marking an error.
                job.Status = "paused";
                if (job == active) { cancel = activeCancel; running = activeRun; }
            }
            // Waiting for the run to end means the file is closed before Pause returns.
            if (cancel != null) { cancel.Cancel(); await running.ConfigureAwait(false); }
            Save(); Notify();
        }

        public async Task Remove(string id)
        {
            DownloadJob job; CancellationTokenSource cancel = null; Task running = null;
            lock (gate)
            {
                job = Find(id);
                if (job == null) return;
                // The job leaves the list before cancelling, so the index written after the
                // cancelled run no longer holds it.
                jobs.Remove(job);
                if (job == active) { cancel = activeCancel; running = activeRun; }
            }
            // The files are deleted only after the running download has ended and closed them.
            if (cancel != null) { cancel.Cancel(); await running.ConfigureAwait(false); }
            if (job.Hls) { if (Directory.Exists(Path.Combine(Folder, job.Id))) Directory.Delete(Path.Combine(Folder, job.Id), true); }
            else File.Delete(FilePath(job));
            File.Delete(PosterPath(job));
            Save(); Notify();
        }

        // Stops the running download (it resumes on a later start) and writes the index.
        public async Task Close()
        {
            CancellationTokenSource cancel; Task running;
            // With closed set, Pump starts no further job and a Run still waiting for its turn
            // returns without downloading.
            lock (gate) { closed = true; cancel = activeCancel; running = activeRun; }
            if (cancel != null) cancel.Cancel();
            await running.ConfigureAwait(false);
            Save();
        }

        // Downloads the job now, after the one running; progress is called as it moves and error
        // with the code when it stops on one.
        public async Task Run(DownloadJob job, Action progress, Action<string> error)
        {
            lock (gate)
            {
                if (!jobs.Contains(job) || job.Status == "ready" || job.Status == "downloading") return;
                job.Status = "queued"; job.Error = null;
            }
            // After waiting for the turn, the job is checked again, because Pause, Remove or Close
            // may have run while this call waited.
            await turn.WaitAsync().ConfigureAwait(false);
            var finished = new TaskCompletionSource<bool>();
            var cancel = new CancellationTokenSource();
            try
            {
                lock (gate)
                {
                    if (closed || job.Status != "queued" || !jobs.Contains(job)) return;
                    job.Status = "downloading"; active = job; activeCancel = cancel; activeRun = finished.Task;
                    meter = new DownloadProgress(); shown = DateTime.MinValue; runProgress = progress;
                }
                Save(); Notify();
                string code = null;
                try
                {
                    if (!downloadsAllowed()) throw new InvalidDataException("access");
                    await Download(job, cancel.Token).ConfigureAwait(false);
                }
                catch (Exception) when (cancel.IsCancellationRequested) { code = ""; }
                catch (Exception e) { code = Code(e); }
                lock (gate)
                {
                    active = null; activeCancel = null; runProgress = null;
                    // On success Total is set to the received byte count, so the job reads as
                    // complete.
                    if (code == null) { job.Status = "ready"; job.CompletedUtc = EdgeLicense.UtcNow; job.Total = job.Received; job.ProgressPercent = 100; }
                    else if (code.Length > 0) { job.Status = "error"; job.Error = code; }
                    else if (job.Status == "downloading") job.Status = "paused";
                    job.RemainingSeconds = -1;
                }
                Save(); Notify();
                // The error callback gets only real error codes; a finished or paused run calls
                // progress instead.
                if (!string.IsNullOrEmpty(code)) { if (error != null) error(code); }
                else if (progress != null) progress();
            }
            finally { finished.TrySetResult(true); turn.Release(); }
        }

        public string PosterPath(DownloadJob job) { return Path.Combine(Folder, job.Id + ".poster"); }

        public void SetPoster(DownloadJob job, string file) { File.Copy(file, PosterPath(job), true); Notify(); }

        // The provider subscription's end, from the latest sign-in, applies to every download.
        public void RefreshProviderExpiry(long expires)
        {
            lock (gate) foreach (var job in jobs) job.ProviderExpires = expires;
            Save(); Notify();
        }

        public void MarkTelemetrySent(IEnumerable<string> ids)
        {
            var sent = new HashSet<string>(ids);
            lock (gate) foreach (var job in jobs) if (sent.Contains(job.Id)) job.TelemetrySent = true;
            Save();
        }

        DownloadJob Find(string id) { return jobs.FirstOrDefault(j => j.Id == id); }

        string FilePath(DownloadJob job)
        {
            // An HLS job lives in a folder named by its id with the playlist inside; any other job
            // is a single file named by id and extension.
            return job.Hls ? Path.Combine(Folder, job.Id, "index.m3u8") : Path.Combine(Folder, job.Id + "." + XtreamClient.MediaExtension(job.Entry.Extension));
        }

        void Save() { lock (gate) Vault.Write(IndexPath, jobs); }

        void Notify() { var handler = Changed; if (handler != null) handler(); }

        // Starts queued jobs one after another until none is left.
        void Pump()
        {
            // pumping allows only one pump loop at a time.
            lock (gate) { if (pumping || closed) return; pumping = true; }
            Task.Run(async () => {
                while (true)
                {
                    DownloadJob next;
                    // pumping is cleared in the same lock as the empty check, so a job queued just
                    // afterwards starts a new loop from its own Pump.
                    lock (gate) { next = closed ? null : jobs.FirstOrDefault(j => j.Status == "queued"); if (next == null) { pumping = false; return; } }
                    await Run(next, null, null).ConfigureAwait(false);
                }
            });
        }

        async Task Download(DownloadJob job, CancellationToken token)
        {
            string url;
            try { url = streamUrl(job.Entry); } catch (Exception) { throw new InvalidDataException("provider"); }
            // Once a job is HLS it stays HLS, so a resume keeps using its segment folder.
            job.Hls = job.Hls || new Uri(url).AbsolutePath.EndsWith(".m3u8", StringComparison.OrdinalIgnoreCase);
            if (job.Hls) { await Hls(job, new Uri(url), token).ConfigureAwait(false); return; }
            await Fetch(job, url, FilePath(job), false, (have, total) => { job.Received = have; job.Total = total; Moved(job); }, token).ConfigureAwait(false);
        }

        async Task Hls(DownloadJob job, Uri at, CancellationToken token)
        {
            var playlist = await Text(at, token).ConfigureAwait(false);
            // A master playlist lists one playlist per quality; the highest bandwidth is saved.
            var best = Regex.Matches(playlist.Item2, @"#EXT-X-STREAM-INF:([^\n]*)\n\s*([^#\s][^\n]*)").Cast<Match>()
                .OrderByDescending(m => { var b = Regex.Match(m.Groups[1].Value, @"BANDWIDTH=(\d+)"); return b.Success ? long.Parse(b.Groups[1].Value) : 0; }).FirstOrDefault();
            // The variant address is resolved against where the master playlist was finally found.
            if (best != null) playlist = await Text(new Uri(playlist.Item1, best.Groups[2].Value.Trim()), token).ConfigureAwait(false);
            at = playlist.Item1; string text = playlist.Item2;
            if (!text.StartsWith("#EXTM3U")) throw new InvalidDataException("format");
            // Segments under any key method other than NONE are refused.
            if (Regex.IsMatch(text, @"#EXT-X-(SESSION-)?KEY:[^\n]*METHOD=(?!NONE)")) throw new InvalidDataException("hls_protected");
            // Without an end tag the playlist is still growing, so it is refused as live.
            if (!text.Contains("#EXT-X-ENDLIST")) throw new InvalidDataException("hls_live");
            var lines = text.Split('\n').Select(l => l.Trim()).ToArray();
            var segments = Enumerable.Range(0, lines.Length).Where(i => lines[i].Length > 0 && !lines[i].StartsWith("#")).ToList();
            // Durations identify the programme; segment addresses may carry a fresh token each time.
            string signature;
            // The signature hashes the segment count and every #EXTINF line, so a resume against a
            // playlist with other durations fails as "changed".
            using (var sha = SHA256.Create()) signature = Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(segments.Count + "|" + string.Join("|", lines.Where(l => l.StartsWith("#EXTINF"))))));
            if (job.HlsSignature != null && job.HlsSignature != signature) throw new InvalidDataException("changed");
            lock (gate) { job.HlsSignature = signature; job.HlsCount = segments.Count; if (job.HlsFiles == null) job.HlsFiles = new Dictionary<string, long>(); }
            string folder = Path.Combine(Folder, job.Id);
            Directory.CreateDirectory(folder);
            for (int n = 0; n < segments.Count; n++)
            {
                var source = new Uri(at, lines[segments[n]]);
                // The local name is the segment index padded to five digits plus the source
                // extension, ".ts" when there is none; segment 7 of ".../a.aac?t=1" becomes
                // "00007.aac".
                string name = n.ToString("D5") + (Path.GetExtension(source.AbsolutePath).Length > 0 ? Path.GetExtension(source.AbsolutePath) : ".ts"), path = Path.Combine(folder, name);
                // The playlist line is rewritten to the local name, so the saved playlist points
                // at the saved segments.
                lines[segments[n]] = name;
                long size;
                // A segment is skipped only when its file still has the size recorded when it
                // finished.
                if (job.HlsFiles.TryGetValue(name, out size) && File.Exists(path) && new FileInfo(path).Length == size) continue;
                // before is the size of the finished segments, so Received counts across the whole
                // programme.
                long before = job.HlsFiles.Values.Sum();
                await Fetch(job, source.AbsoluteUri, path, true, (have, total) => { job.HlsPartial = total > 0 ? (double)have / total : 0; job.Received = before + have; Moved(job); }, token).ConfigureAwait(false);
                // The segment's validator is cleared once it is complete, so the next segment is
                // not compared against it.
                lock (gate) { job.HlsFiles[name] = new FileInfo(path).Length; job.HlsCompleted = job.HlsFiles.Count; job.HlsPartial = 0; job.HlsResumeSignature = null; }
                Save();
            }
            job.Received = job.HlsFiles.Values.Sum();
            // The playlist is written last; Ready and the constructor treat its presence as a
            // finished download.
            File.WriteAllText(FilePath(job), string.Join("\n", lines));
        }

        // Saves url to path, continuing after the bytes already there. The validator of a file (or,
        // for a segment, of the segment in progress) is kept so a resume can tell a changed file.
        async Task Fetch(DownloadJob job, string url, string path, bool segment, Action<long, long> moved, CancellationToken token)
        {
            // A resume asks only for the bytes after those already on disk.
            long have = File.Exists(path) ? new FileInfo(path).Length : 0;
            var ask = new HttpRequestMessage(HttpMethod.Get, url);
            if (have > 0) ask.Headers.Range = new RangeHeaderValue(have, null);
            using (var answer = await http.SendAsync(ask, HttpCompletionOption.ResponseHeadersRead, token).ConfigureAwait(false))
            using (token.Register(answer.Dispose))
            {
                var range = answer.Content.Headers.ContentRange;
                // A 416 on a resume is accepted only when Content-Range reports the length already
                // on disk, meaning the file is complete.
                if (answer.StatusCode == HttpStatusCode.RequestedRangeNotSatisfiable && have > 0)
                {
                    if (range == null || range.Length != have) throw new InvalidDataException("changed");
                    moved(have, have); return;
                }
                Check(answer);
                string kept = segment ? job.HlsResumeSignature : job.Validator;
                string validator = answer.Headers.ETag != null ? answer.Headers.ETag.Tag : answer.Content.Headers.LastModified.HasValue ? answer.Content.Headers.LastModified.Value.ToString("R") : null;
                // The validators are compared only when both are known; with either one missing
                // the resume goes ahead.
                if (have > 0 && !string.IsNullOrEmpty(kept) && validator != null && validator != kept) throw new InvalidDataException("changed");
                // A server that ignores Range sends the whole file again, and appending it would
                // duplicate bytes.
                if (have > 0 && answer.StatusCode != HttpStatusCode.PartialContent) throw new InvalidDataException("resume_unsupported");
                var type = answer.Content.Headers.ContentType == null ? "" : answer.Content.Headers.ContentType.MediaType;
                // A whole-file answer of text, JSON or a playlist type fails as "format" and is
                // never saved as the video.
                if (!segment && (type.StartsWith("text/") || type.Contains("json") || type.Contains("mpegurl"))) throw new InvalidDataException("format");
                if (segment) job.HlsResumeSignature = validator; else job.Validator = validator;
                // Total is the full length from Content-Range, else the bytes on disk plus
                // Content-Length, else 0 for unknown; 1000 on disk and a Content-Length of 4000
                // give 5000.
                long total = range != null && range.Length.HasValue ? range.Length.Value : answer.Content.Headers.ContentLength.HasValue ? have + answer.Content.Headers.ContentLength.Value : 0;
                moved(have, total);
                using (var body = await answer.Content.ReadAsStreamAsync().ConfigureAwait(false))
                using (var file = new FileStream(path, have > 0 ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.Read))
                {
                    var buffer = new byte[81920]; int read;
                    while ((read = await body.ReadAsync(buffer, 0, buffer.Length, token).ConfigureAwait(false)) > 0)
                    {
                        await file.WriteAsync(buffer, 0, read, token).ConfigureAwait(false);
                        have += read; moved(have, total);
                    }
                }
                // The connection ended early: the bytes so far stay for a resume.
                if (total > 0 && have < total) throw new InvalidDataException("network");
            }
        }

        async Task<Tuple<Uri, string>> Text(Uri at, CancellationToken token)
        {
            using (var answer = await http.GetAsync(at, token).ConfigureAwait(false))
            {
                Check(answer);
                // Segments are named relative to where the playlist was found after redirects.
                return Tuple.Create(answer.RequestMessage.RequestUri, (await answer.Content.ReadAsStringAsync().ConfigureAwait(false)).Replace("\r", ""));
            }
        }

        static void Check(HttpResponseMessage answer)
        {
            int status = (int)answer.StatusCode;
            // Not found and gone map to "missing", refused access to "provider", and any other
            // status of 300 or more to a network error.
            if (status == 404 || status == 410) throw new InvalidDataException("missing");
            if (status == 401 || status == 403) throw new InvalidDataException("provider");
            if (status >= 300) throw new HttpRequestException(answer.ReasonPhrase);
        }

        void Moved(DownloadJob job)
        {
            var now = DateTime.UtcNow;
            // HLS progress is counted in segments, the finished ones plus the fraction of the
            // current one, not in bytes.
            meter.Record(job.HlsCount > 0 ? job.HlsCompleted + job.HlsPartial : job.Received, job.HlsCount > 0 ? job.HlsCount : job.Total, now);
            job.ProgressPercent = DownloadProgress.Percent(job, job.HlsPartial);
            job.RemainingSeconds = meter.Remaining(now);
            // The estimate is updated on every call, but listeners hear about it at most every 250
            // ms.
            if ((now - shown).TotalMilliseconds < 250) return;
            shown = now; Notify();
            var progress = runProgress; if (progress != null) progress();
        }

        // The error code the Downloads page explains.
        static string Code(Exception e)
        {
            if (e is InvalidDataException) return e.Message;
            if (e is UnauthorizedAccessException) return "storage";
            // The low 16 bits of HResult hold the Win32 error code, compared below against the
            // codes treated as a full disk.
            int win32 = e.HResult & 0xFFFF;
            if (e is IOException && (win32 == 0x70 || win32 == 0x27)) return "space";
            // IO errors caused by a socket or web failure count as network errors, not storage
            // errors.
            if (e is IOException && !(e.InnerException is SocketException || e.InnerException is WebException)) return "storage";
            return "network";
        }
    }
}
