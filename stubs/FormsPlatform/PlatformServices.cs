// Stand-in for a Xamarin.Forms platform's IPlatformServices: actions meant for the main thread run
// at once on the caller's thread, timers run on System.Threading timers (and FireTimers runs every
// live one now, as if its interval had passed), named sizes are fixed point sizes, and there is no
// native view to measure and no other app to open; isolated storage is a folder under the temp
// directory (UriImageSource keeps its cache there).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FormsPlatform
{
    public class PlatformServices : IPlatformServices
    {
        readonly List<Func<bool>> timers = new List<Func<bool>>();

        /// <summary>
        /// Always false here, so Forms never marshals a call. The Android and iOS services answer
        /// true off their UI thread.
        /// </summary>
        public bool IsInvokeRequired => false;
        /// <summary>
        /// Fixed at Light, whereas the platform services report the theme the device is set to.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public string RuntimePlatform { get; set; } = "Host";

        public void BeginInvokeOnMainThread(Action action) => action();

        public Ticker CreateTicker() => new HostTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        public Color GetNamedColor(string name) => Color.Default;

        public double GetNamedSize(NamedSize size, System.Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Medium: return 16;
                case NamedSize.Large: return 20;
                default: return 14;
            }
        }

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(Size.Zero);

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri);

        public IIsolatedStorageFile GetUserStoreForApplication() => new FolderStorage(Path.Combine(Path.GetTempPath(), "FormsPlatform"));

        public void OpenUriAction(Uri uri) => throw new NotSupportedException("no other app to open " + uri);

        public void QuitApplication() => throw new NotSupportedException("the host ends the application");

        /// <summary>
        /// Callbacks run on a thread-pool thread here, not on the main thread where the platform
        /// services run them.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            bool running = true;
            Func<bool> tick = null;
            var timer = new Timer(_ => tick(), null, Timeout.Infinite, Timeout.Infinite);
            tick = () =>
            {
                lock (callback)
                {
                    if (!running || callback())
                        return running;
                    running = false;
                }
                lock (timers)
                    timers.Remove(tick);
                timer.Dispose();
                return false;
            };
            lock (timers)
                timers.Add(tick);
            timer.Change(interval, interval);
        }

        /// <summary>Runs every live timer's callback once now.</summary>
        public void FireTimers()
        {
            Func<bool>[] live;
            lock (timers)
                live = timers.ToArray();
            foreach (var tick in live)
                tick();
        }

        class HostTicker : Ticker
        {
            Timer timer;
            protected override void EnableTimer() => timer = new Timer(_ => SendSignals(16), null, 16, 16);
            protected override void DisableTimer() => timer?.Dispose();
        }
    }

    public class FolderStorage : IIsolatedStorageFile
    {
        readonly string root;

        public FolderStorage(string root) => this.root = root;

        string Full(string path) => Path.Combine(root, path);

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }
}
