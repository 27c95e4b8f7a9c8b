using System;
using System.Collections.Generic;
using System.Linq;
using LibVLCSharp.Shared;

namespace DrariRel
{
    // LibVLC's player states; VlcEngine.State is compared with these as an int.
    public static class PlaybackState
    {
        public const int Idle = 0, Opening = 1, Buffering = 2, Playing = 3, Paused = 4, Stopped = 5, Ended = 6, Error = 7;
    }

    // One LibVLC media player drawing into a window handle, over the shared LibVLC runtime.
    public sealed class VlcEngine : IDisposable
    {
        private readonly LibVLC runtime;
        private readonly MediaPlayer player;
        private readonly int bufferMs;
        private int volume = 100, boost = 100;
        // LibVLC 3 reports a failed open as an error, then as ended once the input dies: the
        // error is kept until the next Play or Stop so callers see PlaybackState.Error.
        private volatile bool failed;

        public VlcEngine(LibVLC runtime, IntPtr hwnd, int bufferMs)
        {
            try { player = new MediaPlayer(runtime); }
            catch (Exception) { throw new PlayerException(UiText.Get("The video engine could not start.")); }
            this.runtime = runtime;
            this.bufferMs = bufferMs;
            if (hwnd != IntPtr.Zero) player.Hwnd = hwnd;
            player.EncounteredError += (s, e) => failed = true;
        }

        public int State => failed ? PlaybackState.Error : (int)player.State;
        public long Time { get => player.Time; set => player.Time = value; }
        public long Length => player.Length;
        public bool Seekable => player.IsSeekable;
        public bool CanPause => player.CanPause;

        // LibVLC volume runs 0-200; the boost percent scales the chosen volume (100 = as chosen).
        public int Volume { get => volume; set { volume = value; ApplyVolume(); } }
        public void SetAudioBoost(int percent) { boost = percent; ApplyVolume(); }
        private void ApplyVolume() => player.Volume = Math.Max(0, Math.Min(200, volume * boost / 100));

        // The buffer (500-6000 ms) is the stream's network caching.
        public void Play(string url)
        {
            failed = false;
            using (var media = new Media(runtime, url, FromType.FromLocation, ":network-caching=" + bufferMs))
                if (!player.Play(media)) throw new PlayerException(UiText.Get("The video engine could not start."));
        }

        public void Pause(bool pause) => player.SetPause(pause);
        public void Stop() { player.Stop(); failed = false; }

        // "" keeps the source's own shape; otherwise a ratio such as "16:9".
        public void Aspect(string ratio) => player.AspectRatio = string.IsNullOrEmpty(ratio) ? null : ratio;

        // Track id → name as LibVLC lists them; id -1 is LibVLC's "disable" entry.
        public Dictionary<int, string> Tracks(bool subtitles)
        {
            return (subtitles ? player.SpuDescription : player.AudioTrackDescription).ToDictionary(t => t.Id, t => t.Name);
        }

        public int SelectedTrack(bool subtitles) => subtitles ? player.Spu : player.AudioTrack;
        public void SelectTrack(bool subtitles, int id) { if (subtitles) player.SetSpu(id); else player.SetAudioTrack(id); }
        public void AddSubtitle(string path) => player.AddSlave(MediaSlaveType.Subtitle, new Uri(path).AbsoluteUri, true);

        public void Dispose()
        {
            player.Stop();
            player.Dispose();
        }
    }
}
