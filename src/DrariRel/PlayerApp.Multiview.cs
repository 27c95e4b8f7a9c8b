using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace DrariRel
{
    public sealed partial class PlayerApp
    {
        int multiviewScreens = 2;
        // Each screen's play action, by screen index.
        readonly List<Func<Entry, Task>> multiviewPlay = new List<Func<Entry, Task>>();

        /// <summary>
        /// Multiview plays several channels side by side, one slot per screen; only the slot at
        /// activeAudio is heard. Without a subscription the list offers local files from the
        /// history. Rebuilding the page (a new layout, or Stop all) stops every screen.
        /// </summary>
        async Task ShowMultiview()
        {
            await Prepare("multiview");
            C<Grid>("Login").Visibility = Visibility.Collapsed;
            C<Grid>("Shell").Visibility = Visibility.Visible;
            var layout = Rows(Auto, Star, Auto);
            var actions = Row();
            var shape = new ComboBox { ItemsSource = new[] { L("2 screens"), L("4 screens") }, SelectedIndex = multiviewScreens == 4 ? 1 : 0, MinWidth = 130, Margin = new Thickness(0, 0, 12, 0) };
            shape.SelectionChanged += delegate { multiviewScreens = shape.SelectedIndex == 1 ? 4 : 2; Run(ShowMultiview); };
            var shapeLabel = Text(L("Layout  "), 13, "#A0ADBF");
            shapeLabel.VerticalAlignment = VerticalAlignment.Center;
            actions.Children.Add(shapeLabel);
            actions.Children.Add(shape);
            actions.Children.Add(Button(L("Stop all streams"), ShowMultiview));
            Put(layout, Header(L("Multiview"), L("More than one moment. One screen."), actions), 0);
            var body = new Grid();
            body.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(300) });
            body.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });
            body.ColumnDefinitions.Add(new ColumnDefinition());
            var channels = new ListBox { DisplayMemberPath = "Name", Background = Brushes.Transparent, BorderThickness = new Thickness(0), Foreground = Brush("#EEF2F8"), FontSize = 14 };
            ScrollViewer.SetHorizontalScrollBarVisibility(channels, ScrollBarVisibility.Disabled);
            System.Windows.Automation.AutomationProperties.SetName(channels, L("Channels"));
            body.Children.Add(channels);
            var loading = LoadingIndicator(L("Loading channels…"), true);
            body.Children.Add(loading);
            var screens = new UniformGrid { Columns = 2, Rows = multiviewScreens / 2 };
            Grid.SetColumn(screens, 2);
            body.Children.Add(screens);
            multiviewPlay.Clear();
            for (int i = 0; i < multiviewScreens; i++) screens.Children.Add(MultiviewScreen(i, channels));
            Put(layout, body, 1);
            status = Text(L("Each playing screen uses one subscription connection. Only the selected screen plays sound."), 12, "#A0ADBF");
            status.Margin = new Thickness(0, 12, 0, 0);
            Put(layout, status, 2);
            page.Content = layout;
            try
            {
                if (client != null) channels.ItemsSource = await client.EntriesAsync("live", "", request.Token);
                else
                {
                    channels.ItemsSource = saved.History.Select(x => x.Entry).Where(x => x.Kind == "local").ToList();
                    status.Text = L("Choose local files from your recent history.");
                }
            }
            finally { loading.Visibility = Visibility.Collapsed; }
        }

        FrameworkElement MultiviewScreen(int index, ListBox channels)
        {
            var cell = Rows(Star, Auto);
            cell.Margin = new Thickness(6);
            var video = new Grid { Background = Brushes.Black };
            Put(cell, video, 0);
            var bar = Row();
            bar.Margin = new Thickness(0, 6, 0, 0);
            var label = Text(L("Screen ") + (index + 1), 12, "#A0ADBF");
            label.VerticalAlignment = VerticalAlignment.Center;
            label.Margin = new Thickness(0, 0, 10, 0);
            label.TextTrimming = TextTrimming.CharacterEllipsis;
            label.MaxWidth = 220;
            VideoSlot slot = null;
            Button playButton = null;
            Func<Entry, Task> play = async entry =>
            {
                if (entry == null) { status.Text = L("Choose a channel from the list first."); return; }
                // Every other screen with an engine holds one of the provider's connections.
                int others = slots.Count(x => x != slot && x.Engine != null);
                if (account != null && account.MaxConnections > 0 && others >= account.MaxConnections)
                {
                    status.Text = L("Your subscription allows ") + account.MaxConnections + L(" simultaneous connection(s). Stop another screen first.");
                    return;
                }
                if (!await EnsureActive(false)) return;
                if (slot == null)
                {
                    slot = CreateVideo();
                    slot.Status = label;
                    slot.PauseButton = playButton;
                    video.Children.Add(slot.Host);
                    // The new surface is laid out before the engine takes its window handle.
                    await Window.Dispatcher.InvokeAsync(() => { }, System.Windows.Threading.DispatcherPriority.Background);
                }
                await PlaySlot(slot, entry);
            };
            multiviewPlay.Add(play);
            // Tick names the screen's channel and state in its label, and shows its button as Pause
            // while it plays: the button then pauses it.
            playButton = IconButton("play", L("Play"), () =>
            {
                if (slot == null || slot.Engine == null || slot.Engine.State != PlaybackState.Playing) return play(channels.SelectedItem as Entry);
                slot.Engine.Pause(true);
                return Task.FromResult(0);
            }, true);
            bar.Children.Add(playButton);
            bar.Children.Add(IconButton("volume", L("Listen to this screen"), () =>
            {
                if (slot != null && slots.Contains(slot))
                {
                    activeAudio = slots.IndexOf(slot);
                    ApplyVolumes();
                    status.Text = L("Sound is playing from screen ") + (index + 1);
                }
                return Task.FromResult(0);
            }));
            bar.Children.Add(IconButton("stop", L("Stop this stream"), async () =>
            {
                if (slot == null) return;
                var stopped = slot;
                slot = null;
                label.Text = L("Screen ") + (index + 1);
                Icons.Set(playButton, "play", L("Play"));
                SavePosition(stopped);
                SaveState();
                // The heard screen keeps its sound although the list shifts.
                var heard = activeAudio < slots.Count ? slots[activeAudio] : null;
                slots.Remove(stopped);
                activeAudio = Math.Max(0, slots.IndexOf(heard));
                ApplyVolumes();
                video.Children.Remove(stopped.Host);
                await Release(stopped);
            }));
            bar.Children.Add(label);
            Put(cell, bar, 1);
            return cell;
        }

        /// <summary>
        /// "Play on above / below" from the information overlay: slot 0 is Multiview's first screen
        /// and slot 1 its second, the program's only video slots besides the player's one. A series
        /// plays the episode its Continue or Play first button would.
        /// </summary>
        /// <summary>
        /// The episode after the last one finished in saved, the history of this account (or of
        /// the local library); null when there is none.
        /// </summary>
        Entry ContinueEpisode() { return episodeSequence.AfterLast(saved.History.Where(record => record.Completed).Select(record => record.Entry)); }

        async Task PlaySlot(int screen, Entry target)
        {
            if (target.Kind == "series") target = episodeSequence == null ? null : ContinueEpisode() ?? episodeSequence.Entries.FirstOrDefault();
            if (target == null) return;
            await ShowMultiview();
            await multiviewPlay[screen](target);
        }
    }
}
