/*
 * Builds the episode order for the entry being played, shows the player while keeping fullscreen,
 * and reports playback activity and finished downloads to the license. LoadEpisodeSequence tries
 * local sources before fetching from the client. The reporting loop is throttled, and the shared
 * reportingOperations flag stops reports from overlapping.
 */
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

        /// <summary>
        /// Sources are tried in this order: ready downloads of the same series (only when this
        /// entry is itself downloaded), then the open episodes library if it holds the entry, then
        /// the sequence already loaded if it still covers the entry, and last the client. A
        /// non-episode entry or one with no series clears the sequence.
        /// </summary>
        async Task LoadEpisodeSequence(Entry entry)
        {
            if (entry.Kind != "episode" || string.IsNullOrEmpty(entry.SeriesId)) { episodeSequence = null; return; }
            if (downloads != null && downloads.Ready(entry) != null) { episodeSequence = new EpisodeSequence(entry.SeriesId, downloads.Snapshot().Where(j => j.Status == "ready" && j.Entry.Kind == "episode" && j.Entry.SeriesId == entry.SeriesId).Select(j => j.Entry).ToList()); return; }
            if (currentLibrary != null && currentLibrary.Kind == "episodes" && currentLibrary.Items.Any(e => e.Key == entry.Key)) { episodeSequence = new EpisodeSequence(entry.SeriesId, currentLibrary.Items); return; }
            if (episodeSequence != null && episodeSequence.SeriesId == entry.SeriesId && episodeSequence.Items.Any(e => e.Key == entry.Key)) { return; }
            // Clearing first means a skipped or failed fetch leaves no stale sequence from another
            // series.
            episodeSequence = null; if (client == null) { return; } if (status != null) { status.Text = L("Loading episode list…"); }
            // Cancellation reaches the caller, while a PlayerException just leaves the sequence
            // null.
            try { episodeSequence = new EpisodeSequence(entry.SeriesId, await client.EpisodesAsync(entry.SeriesId, request.Token)); } catch (OperationCanceledException) { throw; } catch (PlayerException) { }
        }

        async Task ShowPlayer(Entry entry, bool restoreFullscreen)
        {
            // When the caller asks for it, the fullscreen state from before playback started is
            // restored if showing the player left fullscreen.
            var restore = restoreFullscreen && fullscreen; await ShowPlayer(entry); if (restore && !fullscreen) { ToggleFullscreen(); }
        }

        async void WatchReportingLoop()
        {
            // A call made 30 seconds after the last attempt returns at once, as does one made
            // while a report is still running or while the window is closing.
            if (reportingOperations || license == null || closing || DateTime.UtcNow - lastOperations < TimeSpan.FromSeconds(45)) { return; }
            var playing = slots.Any(s => s.Engine != null && s.Engine.State == PlaybackState.Playing);
            if (Window.WindowState == WindowState.Minimized && !playing) { return; }
            // The timestamp is set before the await, so a failed report also waits out the full
            // interval.
            reportingOperations = true; lastOperations = DateTime.UtcNow;
            var store = downloads;
            try
            {
                // Takes at most 25 ready, unreported jobs that completed within a fixed window
                // ending at the license clock.
                var jobs = store != null ? store.Snapshot().Where(j => j.Status == "ready" && !j.TelemetrySent && j.CompletedUtc > EdgeLicense.UtcNow - 7689600 && j.CompletedUtc <= EdgeLicense.UtcNow).Take(25).ToList() : new List<DownloadJob>();
                var reported = await license.ReportOperations(playing, jobs);
                // Jobs are marked only if the download store was not replaced during the await, so
                // the IDs go back to the store they came from.
                if (reported && store != null && ReferenceEquals(store, downloads)) { store.MarkTelemetrySent(jobs.Select(j => j.Id)); }
            }
            catch { }
            finally { reportingOperations = false; }
        }
    }
}
