/*
 * Builds the playback page for an entry and drives the libVLC-backed video slots behind it. Play
 * lays out the header, the video cell with its opening overlay, the seek row and the transport
 * controls, then loads the episode sequence and hands the main slot to PlaySlot. PlaySlot picks
 * the media URL: a downloaded copy first, then the local file, then the subscription stream. It
 * saves the outgoing position, prepares resume state and creates the engine on first use.
 * TogglePause and StopPlayback act on mainSlot, and DisposeSlots saves every slot's position
 * before the engines are released off the UI thread.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace DrariRel
{
    public sealed partial class PlayerApp
    {
        /// <summary>
        /// With inlineLive the layout goes into livePlayerHost instead of the page, and the back
        /// button, seek row and skip buttons are left out.
        /// </summary>
        async Task Play(Entry entry, bool inlineLive)
        {
            C<ContentControl>("HomeChrome").Visibility = Visibility.Collapsed;
            // Four rows are used by the Put calls below: 0 holds the header, 1 the video (the star
            // row takes the remaining height), 2 the controls and 3 the status line.
            var layout = Rows(Auto, Star, Auto, Auto);
            playerLayout = layout;
            if (inlineLive) livePlayerHost.Content = layout; else page.Content = layout;
            var top = Row();
            if (!inlineLive) top.Children.Add(NavigationBack(UiText.Get("Back to library"), () => ReturnToLibrary()));
            Button saveButton = null;
            // saveButton is captured by the handler, so every click swaps the icon of the button
            // itself to the favorite state it has just set.
            saveButton = IconButton(saved.Favorite(entry) ? "saved" : "heart", UiText.Get("Toggle favorite"), async () =>
            {
                await this.ToggleFavorite(entry);
                Icons.Set(saveButton, saved.Favorite(entry) ? "saved" : "heart", UiText.Get("Toggle favorite"));
            }, false);
            top.Children.Add(saveButton);
            // The subtitle depends on Kind: "episode" shows EntryDetail, "live" shows LIVE TV,
            // "archive" shows CATCH UP, and any other kind shows NOW PLAYING.
            playerHeader = Header(entry.Name, entry.Kind == "episode" ? EntryDetail(entry) : entry.Kind == "live" ? UiText.Get("LIVE TV") :
                entry.Kind == "archive" ? UiText.Get("CATCH UP") : UiText.Get("NOW PLAYING"), top);
            Put(layout, playerHeader, 0);
            if (inlineLive)
            {
                // This relies on Header putting a StackPanel first with the title TextBlock as its
                // first child. In the inline layout the title is cut to 21 points and at most 60
                // pixels tall, with an ellipsis.
                var titleText = ((StackPanel)playerHeader.Children[0]).Children[0] as TextBlock;
                titleText.FontSize = 21;
                titleText.MaxHeight = 60;
                titleText.TextTrimming = TextTrimming.CharacterEllipsis;
            }
            // mainSlot is assigned before PlaySlot runs, because PlaySlot compares its slot
            // argument with mainSlot to decide whether to touch the shared loading overlay and
            // episode offer.
            mainSlot = CreateVideo();
            mainSlot.Entry = entry;
            // The video surface and the opening overlay share one cell, so the
            // overlay covers the whole area while the libVLC surface is attaching.
            var videoCell = new Grid { Background = Brushes.Black };
            Put(layout, videoCell, 1);
            videoCell.Children.Add(mainSlot.Host);
            playerLoading = LoadingIndicator(L("Opening media…"), false);
            videoCell.Children.Add(playerLoading);
            // The overlay is shown at once, before the engine exists, so the black cell is never
            // left empty while the player opens.
            playerOpening = true;
            UpdatePlayerLoading(true);
            var controls = Rows(Auto, Auto, Auto);
            // The navigation line, clock, slider and ending stay in their original
            // left-to-right order even under the Arabic interface mirroring.
            controls.FlowDirection = FlowDirection.LeftToRight;
            playerControls = controls;
            controls.Margin = new Thickness(0, 18, 0, 0);
            episodeOffer = new Border
            {
                Visibility = Visibility.Collapsed,
                Background = ThemeBrush("AccentSoft"),
                BorderBrush = ThemeBrush("Accent"),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(12),
                Padding = new Thickness(16),
                Margin = new Thickness(0, 0, 0, 12)
            };
            Put(controls, episodeOffer, 0);
            var grid = new Grid();
            grid.FlowDirection = FlowDirection.LeftToRight;
            // The two 80-pixel columns hold the elapsed-time and remaining-time labels, and the
            // slider fills the middle column.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80) });
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80) });
            clock = Text("00:00", 12, "#A0ADBF");
            grid.Children.Add(clock);
            // A large touch target with an explicit accessible name.
            seek = new Slider { FlowDirection = FlowDirection.LeftToRight, Minimum = 0, Maximum = 1000, MinHeight = 40,
                IsEnabled = false, VerticalAlignment = VerticalAlignment.Center, IsMoveToPointEnabled = false,
                Cursor = Cursors.Hand, ToolTip = UiText.Get("Seek") };
            AutomationProperties.SetName(seek, UiText.Get("Playback position"));
            Grid.SetColumn(seek, 1);
            grid.Children.Add(seek);
            nowTitle = Text("00:00", 12, "#A0ADBF");
            nowTitle.TextAlignment = TextAlignment.Right;
            Grid.SetColumn(nowTitle, 2);
            grid.Children.Add(nowTitle);
            seek.PreviewMouseLeftButtonDown += SeekStart;
            seek.PreviewMouseMove += SeekMove;
            seek.PreviewMouseLeftButtonUp += SeekEnd;
            // If the slider loses mouse capture during a drag, the drag is abandoned and
            // pendingSeek goes back to -1, the value used for no pending seek.
            seek.LostMouseCapture += (s, ev) => { if (dragging) { dragging = false; pendingSeek = -1; } };
            seek.ValueChanged += SeekValue;
            Put(controls, grid, 1);
            if (inlineLive) grid.Visibility = Visibility.Collapsed;
            var bottom = new DockPanel();
            bottom.Margin = new Thickness(0, 12, 0, 10);
            var actions = Row();
            actions.HorizontalAlignment = HorizontalAlignment.Right;
            actions.Children.Add(IconButton("microphone", UiText.Get("Audio track"), AudioTracks, false));
            actions.Children.Add(IconButton("subtitles", UiText.Get("Subtitles"), SubtitleTracks, false));
            fullscreenButton = IconButton("expand", UiText.Get("Enter full screen (F)"), ToggleFullscreen, false);
            actions.Children.Add(fullscreenButton);
            DockPanel.SetDock(actions, Dock.Right);
            bottom.Children.Add(actions);
            var transport = Row();
            playPause = IconButton("pause", UiText.Get("Pause (Space)"), TogglePause, true);
            transport.Children.Add(playPause);
            transport.Children.Add(IconButton("stop", UiText.Get("Stop playback"), StopPlayback, false));
            seekBack = IconButton("rewind", UiText.Get("Back 10 seconds"), SkipBack, false);
            seekForward = IconButton("forward", UiText.Get("Forward 10 seconds"), SkipForward, false);
            transport.Children.Add(seekBack);
            transport.Children.Add(seekForward);
            if (inlineLive) { seekBack.Visibility = Visibility.Collapsed; seekForward.Visibility = Visibility.Collapsed; }
            AddEpisodeNavigation(transport, entry);
            transport.Children.Add(CreateVolumeControls(inlineLive));
            bottom.Children.Add(transport);
            Put(controls, bottom, 2);
            Put(layout, controls, 2);
            status = Text("", 12, "#A0ADBF");
            status.Height = 20;
            status.TextWrapping = TextWrapping.NoWrap;
            status.TextTrimming = TextTrimming.CharacterEllipsis;
            status.Margin = new Thickness(0, 8, 0, 0);
            Put(layout, status, 3);
            // Yielding at Background priority lets the new layout and overlay render before the
            // slower episode loading and engine start.
            await Window.Dispatcher.InvokeAsync(() => { }, DispatcherPriority.Background);
            await LoadEpisodeSequence(entry);
            RefreshEpisodeNavigation(entry);
            // If the request was cancelled while the sequence loaded, the method throws here,
            // before any engine work starts.
            request.Token.ThrowIfCancellationRequested();
            await PlaySlot(mainSlot, entry);
        }

        /// <summary>
        /// Throws PlayerException with a user-facing message when a local file is missing, or when
        /// a non-local title has no download and no client is connected.
        /// </summary>
        async Task PlaySlot(VideoSlot slot, Entry entry)
        {
            if (slot == mainSlot) ResetEpisodeOffer();
            if (entry.Kind == "local" && !File.Exists(entry.Id)) throw new PlayerException(UiText.Get("This local file has moved or is no longer available."));
            // downloads may be null; when it is, no downloaded copy is looked up.
            var local = downloads == null ? null : downloads.LocalPath(entry);
            if (local == null && entry.Kind != "local" && client == null) throw new PlayerException(UiText.Get("Connect your subscription to play this title."));
            // File paths become file URIs through Uri.AbsoluteUri, so a downloaded or local path
            // is passed to the engine in the same URL form as a stream.
            var url = local != null ? new Uri(local).AbsoluteUri : entry.Kind == "local" ? new Uri(entry.Id).AbsoluteUri : client.StreamUrl(entry);
            // The position is saved before slot.Entry is replaced, so it is recorded against the
            // entry that was playing.
            SavePosition(slot);
            var restart = slot.RestartFromBeginning;
            slot.Entry = entry;
            // After StopPlayback sets RestartFromBeginning, the next start ignores the saved
            // resume point and uses 0.
            slot.PendingResume = restart ? 0 : saved.Resume(entry);
            slot.WasPlaying = false;
            slot.CompletionRecorded = false;
            slot.Starting = true;
            if (slot == mainSlot)
            {
                playerOpening = true;
                UpdatePlayerLoading(true);
            }
            try
            {
                if (slot.Engine == null)
                {
                    // The surface handle is read on the UI thread; only the engine construction is
                    // moved to the thread pool.
                    var handle = slot.Surface.Handle;
                    slot.Engine = await Task.Run(() => new VlcEngine(runtime, handle, saved.BufferMs));
                }
                // The request is checked again after the possibly slow engine creation, so a
                // cancelled page does not start a stream.
                request.Token.ThrowIfCancellationRequested();
                // Connect in the background so the interface keeps responding
                // while libVLC negotiates the stream.
                await Task.Run(() => slot.Engine.Play(url));
                // The restart flag is cleared only after Play returns. If Play throws, the next
                // attempt still starts from zero.
                slot.RestartFromBeginning = false;
                slot.Engine.Aspect(aspect);
                ApplyVolumes();
            }
            finally
            {
                // The finally block clears Starting and playerOpening even when Play throws or the
                // request is cancelled.
                slot.Starting = false;
                if (slot == mainSlot) playerOpening = false;
            }
        }

        /// <summary>
        /// Opening and Buffering are ignored so a press during startup does not start a second
        /// PlaySlot. Any other state that is neither playing nor paused restarts the same entry.
        /// </summary>
        async Task TogglePause()
        {
            var slot = mainSlot;
            if (slot == null || slot.Engine == null) return;
            var engine = slot.Engine;
            if (engine.State == PlaybackState.Playing)
            {
                if (engine.CanPause) engine.Pause(true);
                else status.Text = UiText.Get("This live stream does not support pausing.");
            }
            else if (engine.State == PlaybackState.Paused) engine.Pause(false);
            else if (engine.State != PlaybackState.Opening && engine.State != PlaybackState.Buffering)
                await PlaySlot(slot, slot.Entry);
        }

        /// <summary>
        /// The interface, seek state and flags are reset first. Only then is the engine stopped on
        /// the thread pool, after which a zero position is remembered and saved.
        /// </summary>
        async Task StopPlayback()
        {
            var slot = mainSlot;
            if (slot == null || slot.Engine == null) return;
            SavePosition(slot);
            // With RestartFromBeginning set and PendingResume at 0, a later TogglePause restarts
            // from the start rather than from the saved position.
            slot.RestartFromBeginning = true;
            slot.PendingResume = 0;
            slot.WasPlaying = false;
            slot.CompletionRecorded = false;
            pendingSeek = -1;
            dragging = false;
            ResetEpisodeOffer();
            // tickUpdating is raised only while the slider is set back to 0 and is lowered right
            // after.
            tickUpdating = true;
            seek.Value = 0;
            tickUpdating = false;
            clock.Text = "00:00";
            Icons.Set(playPause, "play", L("Play (Space)"));
            status.Text = "";
            UpdatePlayerLoading(false);
            await Task.Run(() => slot.Engine.Stop());
            // After Stop finishes, the entry is stored with position 0 and its duration, and
            // SaveState persists it.
            saved.Remember(slot.Entry, 0, slot.Duration, false);
            SaveState();
        }

        /// <summary>
        /// Positions are saved while the slots still hold their engines. The list and mainSlot are
        /// cleared before any release is awaited, so TogglePause and StopPlayback return early
        /// during teardown.
        /// </summary>
        async Task DisposeSlots()
        {
            // A copy of the slots is taken because the list is cleared before the releases are
            // awaited.
            var all = slots.ToArray();
            foreach (var item in all) SavePosition(item);
            SaveState();
            slots.Clear();
            activeAudio = 0;
            mainSlot = null;
            foreach (var item in all) await Release(item);
        }

        async Task Release(VideoSlot item)
        {
            if (item.Engine != null)
            {
                var engine = item.Engine;
                // libVLC tears its native player down synchronously:
                // run it off the UI thread so no frame waits for that work. The
                // HwndHost child is still destroyed on the UI thread.
                await Task.Run(() => engine.Dispose());
            }
            // Host and Surface are disposed only after the engine dispose has finished.
            item.Host.Dispose();
            item.Surface.Dispose();
        }
    }
}
