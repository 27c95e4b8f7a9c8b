/*
 * Drives VlcEngine through LibVLC with dummy audio and video outputs. Playback changes arrive
 * asynchronously, so checks poll the engine's state and clock. One test runs a generated
 * four-second tone through play, pause, seek, end, replay and stop. Another plays a movie and an
 * HLS episode from the StandIns provider using URLs built by XtreamClient. A third expects a
 * missing file to reach the error state and stay there.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using LibVLCSharp.Shared;
using Xunit;

namespace DrariRel.Tests
{
    [Collection("StandIns")]
    public class VlcEngineTests
    {
        readonly StandIns servers;
        public VlcEngineTests(StandIns servers) { this.servers = servers; }

        // No window and no sound device here: LibVLC draws and plays into dummy outputs.
        static LibVLC Runtime() { Core.Initialize(); return new LibVLC("--aout=adummy", "--vout=vdummy"); }

        /// <summary>
        /// Polls every 50 ms for up to 10 s, then asserts once more, so a timeout fails with the
        /// description given.
        /// </summary>
        static void Until(Func<bool> done, string what)
        {
            var end = DateTime.UtcNow.AddSeconds(10);
            while (!done() && DateTime.UtcNow < end) Thread.Sleep(50);
            Assert.True(done(), what);
        }

        // A 4-second 8 kHz mono 16-bit PCM tone.
        static string Wave()
        {
            var path = Path.Combine(Path.GetTempPath(), "edge-vlc-" + Guid.NewGuid().ToString("N") + ".wav");
            // 8000 × 4 = 32000 samples at 2 bytes each makes 64000 bytes of audio data.
            const int rate = 8000, samples = rate * 4;
            using (var w = new BinaryWriter(File.Create(path)))
            {
                // The RIFF size is 36 + 64000 = 64036, the header bytes after the size field plus
                // the data.
                w.Write("RIFF".ToCharArray()); w.Write(36 + samples * 2); w.Write("WAVEfmt ".ToCharArray());
                // fmt chunk of 16 bytes: PCM format 1, one channel, 8000 Hz, 16000 bytes per
                // second, 2-byte blocks, 16 bits per sample.
                w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(rate); w.Write(rate * 2); w.Write((short)2); w.Write((short)16);
                w.Write("data".ToCharArray()); w.Write(samples * 2);
                // A 440 Hz sine at amplitude 8000, well inside the 16-bit range.
                for (int i = 0; i < samples; i++) w.Write((short)(8000 * Math.Sin(i * 2 * Math.PI * 440 / rate)));
            }
            return path;
        }

        [Fact]
        public void VlcEngine_PlaysPausesSeeksStopsAndEnds()
        {
            var file = Wave();
            using (var runtime = Runtime())
            using (var engine = new VlcEngine(runtime, IntPtr.Zero, 500))
            {
                engine.Play(new Uri(file).AbsoluteUri);
                Until(() => engine.State == PlaybackState.Playing, "playing");
                // The length is accepted within 500 ms either side of the 4000 ms written.
                Until(() => engine.Length > 3500 && engine.Length < 4500, "length of 4 s");
                var audio = engine.Tracks(false);
                // Only non-negative track keys count as a real selected audio track.
                Assert.Contains(engine.SelectedTrack(false), audio.Keys.Where(k => k >= 0));
                Until(() => engine.Time > 200, "time moves");
                Assert.True(engine.CanPause && engine.Seekable);
                engine.Pause(true);
                Until(() => engine.State == PlaybackState.Paused, "paused");
                // While paused the clock must not move over the next 400 ms.
                var paused = engine.Time;
                Thread.Sleep(400);
                Assert.Equal(paused, engine.Time);
                engine.Pause(false);
                Until(() => engine.State == PlaybackState.Playing, "resumed");
                // Seeking to 3000 ms leaves about one second, so Ended arrives well inside the 10
                // s wait.
                engine.Time = 3000;
                Until(() => engine.Time >= 3000, "seeked");
                Until(() => engine.State == PlaybackState.Ended, "ended");
                // Play after Ended must start the same file again and reach Playing.
                engine.Play(new Uri(file).AbsoluteUri);
                Until(() => engine.State == PlaybackState.Playing, "replaying");
                engine.Stop();
                Until(() => engine.State == PlaybackState.Stopped, "stopped");
            }
            File.Delete(file);
        }

        [Fact]
        public void VlcEngine_PlaysAProviderMovieAndAnHlsEpisode()
        {
            var client = new XtreamClient(servers.Account());
            using (var runtime = Runtime())
                foreach (var entry in new[] { new Entry { Kind = "movie", Id = "202", Extension = "mkv" }, new Entry { Kind = "episode", Id = "3011", Extension = "m3u8" } })
                    using (var engine = new VlcEngine(runtime, IntPtr.Zero, 500))
                    {
                        engine.Play(client.StreamUrl(entry));
                        // Both provider streams must report a length over 7 s, so the engine has
                        // read real media, not just opened the URL.
                        Until(() => engine.State == PlaybackState.Playing && engine.Length > 7000, entry.Extension + " playing with its length");
                        Until(() => engine.Time > 500, entry.Extension + " time moves");
                    }
        }

        [Fact]
        public void VlcEngine_UnplayableAddressReachesError()
        {
            using (var runtime = Runtime())
            using (var engine = new VlcEngine(runtime, IntPtr.Zero, 500))
            {
                // A file URI to a GUID-named .ts file that does not exist.
                engine.Play(new Uri(Path.Combine(Path.GetTempPath(), "edge-missing-" + Guid.NewGuid().ToString("N") + ".ts")).AbsoluteUri);
                Until(() => engine.State == PlaybackState.Error, "error state");
                // The extra wait checks that Error is not replaced by another state shortly after.
                Thread.Sleep(300);
                Assert.Equal(PlaybackState.Error, engine.State);
            }
        }
    }
}
