using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace DrariRel.Tests
{
    /// <summary>
    /// All tests in the "StandIns" collection share one StandIns fixture, and xUnit does not run
    /// them in parallel with each other.
    /// </summary>
    [Collection("StandIns")]
    public sealed class DownloadStoreTests
    {
        readonly StandIns servers;
        readonly XtreamClient client;
        /// <summary>
        /// The GUID gives each test its own folder, so one test's index and files are never seen by
        /// another.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "edge-downloads-" + Guid.NewGuid().ToString("N"));
        public DownloadStoreTests(StandIns servers) { this.servers = servers; client = new XtreamClient(servers.Account()); }

        static readonly Entry Movie = new Entry { Kind = "movie", Id = "201", Extension = "mp4", Name = "The Quiet Field" };

        DownloadStore Store(Func<Entry, string> url = null, bool allowed = true) { return new DownloadStore(folder, url ?? client.StreamUrl, () => allowed); }

        static async Task<DownloadJob> Settled(DownloadStore store, string id)
        {
            // With 200 tries 50 ms apart, a job has about ten seconds to settle before the test
            // fails.
            for (int i = 0; i < 200; i++)
            {
                var job = store.Snapshot().Single(j => j.Id == id);
                if (job.Status == "ready" || job.Status == "error") return job;
                await Task.Delay(50);
            }
            throw new TimeoutException();
        }

        [Fact]
        public async Task MovieDownloadsToReadyAndIsFoundAfterRestart()
        {
            var store = Store();
            var job = await Settled(store, store.Add(Movie, Movie.Name, 0));
            Assert.Equal("ready", job.Status);
            Assert.Equal(100, job.ProgressPercent);
            await store.Close();

            var again = Store();
            string path = again.LocalPath(new Entry { Kind = "movie", Id = "201", Extension = "mp4" });
            Assert.Equal(job.Total, new FileInfo(path).Length);
            Assert.Equal(job.Total, again.Ready(Movie).Received);
            // An entry with no finished download gives null rather than a path.
            Assert.Null(again.LocalPath(new Entry { Kind = "movie", Id = "202" }));
        }

        [Fact]
        public async Task PausedDownloadResumesFromItsBytesAndRefusesAChangedFile()
        {
            var gate = new ManualResetEventSlim();
            // The URL function waits on the gate, which holds the job before any bytes come in.
            // Pause is therefore called while the job is still downloading, and the gate opens
            // only after that.
            var store = Store(e => { gate.Wait(); return client.StreamUrl(e); });
            string id = store.Add(Movie, Movie.Name, 0);
            while (store.Snapshot().Single().Status != "downloading") await Task.Delay(10);
            var pausing = store.Pause(id);
            gate.Set();
            await pausing;
            var job = store.Snapshot().Single();
            Assert.Equal("paused", job.Status);

            // A part left by an earlier run whose server file has since changed is refused.
            string partial = Path.Combine(store.Folder, id + ".mp4");
            File.WriteAllBytes(partial, new byte[1000]);
            // The 1000 zero bytes and a validator the server will not match stand for an old part
            // of a file that has since changed.
            job.Validator = "\"an older file\"";
            store.Resume(id);
            Assert.Equal("changed", (await Settled(store, id)).Error);

            // The same file: a resume asks only for the rest.
            HttpResponseMessage served;
            // Fetching the file directly gives the real bytes and the server's ETag. The first
            // 1000 bytes and that tag make a valid part, so the resume must ask for the rest and
            // produce an identical file.
            using (var http = new HttpClient()) served = await http.GetAsync(client.StreamUrl(Movie));
            byte[] whole = await served.Content.ReadAsByteArrayAsync();
            File.WriteAllBytes(partial, whole.Take(1000).ToArray());
            job.Validator = served.Headers.ETag.Tag;
            store.Resume(id);
            Assert.Equal("ready", (await Settled(store, id)).Status);
            Assert.Equal(whole, File.ReadAllBytes(store.LocalPath(Movie)));

            await store.Remove(id);
            Assert.Empty(store.Snapshot());
            Assert.False(Directory.EnumerateFiles(store.Folder, id + "*").Any());
        }

        [Fact]
        public async Task HlsEpisodeIsSavedSegmentBySegment()
        {
            var store = Store();
            var episode = new Entry { Kind = "episode", Id = "3011", SeriesId = "301", Extension = "m3u8", Name = "The Key" };
            var job = await Settled(store, store.Add(episode, "Lantern Street", 0));
            Assert.Equal("ready", job.Status);
            Assert.True(job.Hls);
            Assert.Equal(4, job.HlsCompleted);
            string playlist = store.LocalPath(episode);
            var segments = File.ReadAllLines(playlist).Where(l => !l.StartsWith("#")).ToList();
            Assert.Equal(4, segments.Count);
            Assert.Equal(job.Received, segments.Sum(s => new FileInfo(Path.Combine(Path.GetDirectoryName(playlist), s)).Length));
        }

        [Fact]
        public async Task ErrorsAndRefusals()
        {
            var live = new Entry { Kind = "episode", Id = "101", Extension = "m3u8" };
            // This entry is labelled "episode" but points at a live playlist, so it is refused as
            // hls_live because of what the URL serves, not because of its Kind.
            var store = Store(e => e == live ? servers.Provider.Url + "/live/demo/demo123/101.m3u8" : client.StreamUrl(e));
            Assert.Equal("missing", (await Settled(store, store.Add(new Entry { Kind = "movie", Id = "999" }, "", 0))).Error);
            Assert.Equal("hls_live", (await Settled(store, store.Add(live, "", 0))).Error);
            // A live entry, and any Add while downloads are not allowed, fail at once with a
            // PlayerException rather than as a failed job.
            Assert.Throws<PlayerException>(() => store.Add(new Entry { Kind = "live", Id = "101" }, "", 0));
            Assert.Throws<PlayerException>(() => Store(allowed: false).Add(Movie, Movie.Name, 0));

            await store.Close();
            // The store is closed first so that it does not rewrite index.bin. The new store must
            // then fail in its constructor on the corrupt index.
            File.WriteAllText(Path.Combine(folder, "index.bin"), "not an index");
            Assert.Equal("The download index could not be read. Your video files have not been deleted.", Assert.Throws<PlayerException>(() => Store()).Message);
        }
    }
}
