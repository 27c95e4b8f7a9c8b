/*
 * Fetches an image from an absolute http or https URL and returns a frozen, decoded bitmap, or
 * null when the URL is rejected or anything fails. The shared dictionary is checked under one lock
 * both before and after taking one of four download slots, so a caller that waited can reuse a
 * result stored meanwhile. Each download runs under a linked 15-second token and an 8 MiB limit.
 * That limit is checked against the declared length and again while copying. Entries are evicted
 * in insertion order once 128 are held.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;

namespace DrariRel
{
    // ArtworkCache — downloads remote cover art off the UI thread, caps in-memory
    // size, and bounds concurrency and payload size. A null result means 'no art'.
    public static class ArtworkCache
    {
        static readonly System.Net.Http.HttpClient http = CreateClient();
        static readonly SemaphoreSlim slots = new SemaphoreSlim(4);
        /// <summary>
        /// Keys are the raw url strings, so two spellings of one address are stored separately;
        /// order mirrors insertion, and hits never requeue, so eviction is first-in-first-out
        /// rather than least-recently-used.
        /// </summary>
        static readonly Dictionary<string, BitmapSource> cache = new Dictionary<string, BitmapSource>();
        static readonly Queue<string> order = new Queue<string>();
        static readonly object gate = new object();

        static System.Net.Http.HttpClient CreateClient()
        {
            var h = new System.Net.Http.HttpClient(new System.Net.Http.HttpClientHandler
            {
                UseCookies = false,
                AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate
            });
            h.Timeout = TimeSpan.FromSeconds(12);
            h.DefaultRequestHeaders.UserAgent.ParseAdd("Edge/1.3");
            return h;
        }

        public static async Task<BitmapSource> GetAsync(string url, CancellationToken token)
        {
            Uri requestUri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out requestUri) ||
                (requestUri.Scheme != Uri.UriSchemeHttp && requestUri.Scheme != Uri.UriSchemeHttps))
                return null;
            lock (gate) { BitmapSource cached; if (cache.TryGetValue(url, out cached)) return cached; }

            bool entered = false;
            using (var timeout = CancellationTokenSource.CreateLinkedTokenSource(token))
            {
                timeout.CancelAfter(TimeSpan.FromSeconds(15));
                // Reassigned so every later await and the final check see both the caller's
                // cancellation and the 15-second cap.
                token = timeout.Token;
                try
                {
                    await slots.WaitAsync(token).ConfigureAwait(false);
                    // Set only after WaitAsync succeeds, so a cancelled or timed-out wait never
                    // releases a slot it did not take.
                    entered = true;
                    lock (gate) { BitmapSource cached; if (cache.TryGetValue(url, out cached)) return cached; }

                    using (var response = await http.GetAsync(requestUri, System.Net.Http.HttpCompletionOption.ResponseHeadersRead, token).ConfigureAwait(false))
                    {
                        // ContentLength is null when the header is absent; the lifted comparison
                        // is then false, so the copy loop alone enforces the cap.
                        if (!response.IsSuccessStatusCode || response.Content.Headers.ContentLength > 8 * 1024 * 1024) return null;
                        using (var remote = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                        using (var local = new System.IO.MemoryStream())
                        {
                            var chunk = new byte[16 * 1024];
                            int n;
                            while ((n = await remote.ReadAsync(chunk, 0, chunk.Length, token).ConfigureAwait(false)) > 0)
                            { if (local.Length + n > 8 * 1024 * 1024) return null; local.Write(chunk, 0, n); }
                            token.ThrowIfCancellationRequested();
                            local.Position = 0;
                            var bmp = new BitmapImage();
                            bmp.BeginInit();
                            // OnLoad decodes fully inside EndInit, so the stream can be disposed
                            // afterwards; Freeze lets the bitmap cross threads, since the code
                            // resumes off the caller's context.
                            bmp.CacheOption = BitmapCacheOption.OnLoad;
                            bmp.DecodePixelWidth = 400;
                            bmp.StreamSource = local;
                            bmp.EndInit();
                            bmp.Freeze();
                            lock (gate)
                            {
                                // If a concurrent call cached this URL first, its entry stays and
                                // this bitmap is returned uncached.
                                if (!cache.ContainsKey(url))
                                {
                                    while (order.Count >= 128) cache.Remove(order.Dequeue());
                                    cache[url] = bmp;
                                    order.Enqueue(url);
                                }
                            }
                            return bmp;
                        }
                    }
                }
                catch (Exception) { return null; }
                finally { if (entered) slots.Release(); }
            }
        }
    }
}
