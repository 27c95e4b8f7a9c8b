using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace DrariRel
{
    public sealed partial class PlayerApp
    {

        async Task ShowWorkInformation(Entry entry)
        {
            // Movie information is fetched only when the title is not ready offline, so an offline
            // copy opens without a network call.
            if (entry.Kind == "movie" && client != null && !entry.InformationLoaded && (downloads == null || downloads.Ready(entry) == null)) { await client.LoadMovieInformation(entry, request.Token); }
            if (entry.Kind == "series" && client != null && !entry.InformationLoaded) { var details = await client.SeriesDetailsAsync(entry.Id, request.Token); entry.Information = details.Information; entry.InformationLoaded = true; }
            var dialog = new Window { Title = A("About this title", "عن العمل"), Width = 610, SizeToContent = SizeToContent.Height, MaxHeight = 570, MinWidth = 420, MinHeight = 350, UseLayoutRounding = true, Owner = Window, WindowStartupLocation = WindowStartupLocation.CenterOwner, Background = Brush("#0D1118"), Foreground = Brush("#EEF2F8"), FontFamily = Window.FontFamily, FlowDirection = Window.FlowDirection };
            dialog.Resources.MergedDictionaries.Add(Window.Resources); dialog.SourceInitialized += delegate { ApplyDarkTitleBar(dialog); };
            var panel = new StackPanel { Margin = new Thickness(26) }; panel.Children.Add(Text(entry.Name, 23, "#EEF2F8"));
            var duration = DurationLabel(entry);
            if (duration.Length > 0) { Note(panel, A("Duration: ", "المدة: ") + duration); }
            var info = entry.Information; var rows = 0;
            Action<string, string> add = delegate(string label, string value) { if (string.IsNullOrWhiteSpace(value)) { return; } rows++; var header = Text(label, 12, "#72C9B4"); header.Margin = new Thickness(0, 17, 0, 5); panel.Children.Add(header); panel.Children.Add(Text(value, 14, "#EEF2F8")); };
            if (info != null) { add(A("Overview", "نبذة"), info.Plot); add(A("Release date", "تاريخ الإصدار"), info.ReleaseDate); add(A("Genre", "التصنيف"), info.Genre); add(A("Rating", "التقييم"), info.Rating); add(A("Director", "الإخراج"), info.Director); add(A("Cast", "بطولة"), info.Cast); }
            // The fallback note appears when every field was empty or whitespace, not only when
            // the information object is null.
            if (rows == 0) { Note(panel, A("Your provider has not supplied further details for this title.", "مزود الخدمة لم يضف تفاصيل أخرى لهذا العمل.")); }
            if (entry.Kind == "movie" || entry.Kind == "episode") { var play = new Button { Content = A("Play", "تشغيل"), Style = (Style)Window.FindResource("Primary"), Margin = new Thickness(0, 20, 0, 0) }; play.Click += async delegate { dialog.Close(); try { await ShowPlayer(entry); } catch (Exception ex) { Report(ex); } }; panel.Children.Add(play); }
            // Yielding after closing lets the dialog's modal loop finish before the download is
            // queued.
            if (entry.Kind == "movie" || entry.Kind == "episode") { var download = new Button { Content = A("Download to watch offline", "تحميل للمشاهدة دون اتصال"), Margin = new Thickness(0, 20, 0, 0) }; BindDownloadButton(download, entry, false); download.Click += async delegate { dialog.Close(); await Task.Yield(); try { await StartDownload(entry); } catch (Exception ex) { Report(ex); } }; panel.Children.Add(download); }
            var close = new Button { Content = A("Close", "إغلاق"), Margin = new Thickness(0, 24, 0, 0) }; close.Click += delegate { dialog.Close(); }; panel.Children.Add(close);
            dialog.Content = new ScrollViewer { Content = panel, VerticalScrollBarVisibility = ScrollBarVisibility.Auto }; ShowModal(dialog);
            // The library filter is reapplied after the dialog closes, since loading information
            // may change what the filter matches.
            if (currentLibrary != null && section != "player") { ApplyLibraryFilter(); }
        }

        async Task LoadEpisodeSequence(Entry entry)
        {
            if (entry.Kind != "episode" || string.IsNullOrEmpty(entry.SeriesId)) { episodeSequence = null; return; }
            // A downloaded episode plays on within the other ready downloads of the same series,
            // so offline playback does not depend on the server list.
            if (downloads != null && downloads.Ready(entry) != null) { episodeSequence = new EpisodeSequence(entry.SeriesId, downloads.Snapshot().Where(j => j.Status == "ready" && j.Entry.Kind == "episode" && j.Entry.SeriesId == entry.SeriesId).Select(j => j.Entry).ToList()); return; }
            if (currentLibrary != null && currentLibrary.Kind == "episodes" && currentLibrary.Items.Any(e => e.Key == entry.Key)) { episodeSequence = new EpisodeSequence(entry.SeriesId, currentLibrary.Items); return; }
            // The existing sequence is kept when it already holds this episode, avoiding a reload.
            if (episodeSequence != null && episodeSequence.SeriesId == entry.SeriesId && episodeSequence.Items.Any(e => e.Key == entry.Key)) { return; }
            episodeSequence = null; if (client == null) { return; } if (status != null) { status.Text = L("Loading episode list…"); }
            // Cancellation propagates to the caller; a service error leaves the sequence null,
            // which means there is no next episode.
            try { episodeSequence = new EpisodeSequence(entry.SeriesId, await client.EpisodesAsync(entry.SeriesId, request.Token)); } catch (OperationCanceledException) { throw; } catch (PlayerException) { }
        }

        async Task ShowPlayer(Entry entry, bool restoreFullscreen)
        {
            // The fullscreen state from before playback started is restored if showing the player
            // left fullscreen.
            var restore = fullscreen; await ShowPlayer(entry); if (restore && !fullscreen) { ToggleFullscreen(); }
        }

        async void WatchReportingLoop()
        {
            // Runs at most once every 45 seconds and never overlaps itself; the timestamp is set
            // before the await so a slow report cannot let a second one start.
            if (reportingOperations || license == null || closing || DateTime.UtcNow - lastOperations < TimeSpan.FromSeconds(45)) { return; }
            var playing = slots.Any(s => s.Engine != null && s.Engine.State == PlaybackState.Playing);
            // A minimized window reports nothing unless some slot is actively playing.
            if (Window.WindowState == WindowState.Minimized && !playing) { return; }
            reportingOperations = true; lastOperations = DateTime.UtcNow;
            var store = downloads;
            try
            {
                // Only ready downloads not yet reported, completed within the last 7689600 seconds
                // (89 days) and not in the future by the licence clock, are sent, at most 25 per
                // report.
                var jobs = store != null ? store.Snapshot().Where(j => j.Status == "ready" && !j.TelemetrySent && j.CompletedUtc > EdgeLicense.UtcNow - 7689600 && j.CompletedUtc <= EdgeLicense.UtcNow).Take(25).ToList() : new List<DownloadJob>();
                var reported = await license.ReportOperations(playing, jobs);
                // The sent flags are set only if the report succeeded and the download store was
                // not replaced during the await, so a new store is never marked with another
                // store's job ids.
                if (reported && store != null && ReferenceEquals(store, downloads)) { store.MarkTelemetrySent(jobs.Select(j => j.Id)); }
            }
            catch { }
            finally { reportingOperations = false; }
        }
    }
}
