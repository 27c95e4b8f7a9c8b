/*
 * Switches the player between a normal window and an immersive full-screen mode, and builds, pages
 * and filters the library screens. EnterImmersive saves the window's style, state and bounds and
 * stretches the window over its monitor. It then moves the player controls into an owned,
 * borderless overlay window. ExitImmersive reverses those steps and puts the controls back into
 * the player layout. The library methods route through BuildBrowser, which wires a screen's
 * controls, and every change ends in ApplyLibraryFilter. That method filters, pages and renders
 * tiles, sharing the currentLibrary, buildingLibrary and artworkRequest fields.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WinForms = System.Windows.Forms;
using Wpf = System.Windows;
using WpfControls = System.Windows.Controls;

namespace DrariRel {
    public sealed partial class PlayerApp {
        void EnterImmersive() {
            // Without a main slot, player layout and controls there is nothing to move into the
            // overlay, so the call does nothing and fullscreen stays false.
            if (mainSlot == null || playerLayout == null || playerControls == null) return;
            oldStyle = Window.WindowStyle;
            oldState = Window.WindowState;
            oldResize = Window.ResizeMode;
            // When the window is maximized or minimized, Left/Top/Width/Height do not describe its
            // normal size, so RestoreBounds is saved instead; ExitImmersive applies these bounds
            // in Normal state and then reapplies the saved state.
            oldBounds = Window.WindowState == Wpf.WindowState.Normal
                ? new Wpf.Rect(Window.Left, Window.Top, Window.Width, Window.Height)
                : Window.RestoreBounds;
            // Screen bounds come from WinForms in device pixels for the monitor holding the
            // window; TransformFromDevice turns them into WPF units, so at 150% scaling a
            // 1920x1080 monitor becomes 1280x720.
            var screenBounds = WinForms.Screen.FromHandle(new Wpf.Interop.WindowInteropHelper(Window).Handle).Bounds;
            var fromDevice = Wpf.PresentationSource.FromVisual(Window).CompositionTarget.TransformFromDevice;
            var origin = fromDevice.Transform(new Wpf.Point(screenBounds.Left, screenBounds.Top));
            var size = fromDevice.Transform(new Wpf.Point(screenBounds.Width, screenBounds.Height));
            // Set before the window changes so the overlay's Closing handler and ExitImmersive's
            // guard see the immersive state.
            fullscreen = true;
            // The window is made Normal before restyling because a maximized window does not move
            // or resize to explicit bounds.
            Window.WindowState = Wpf.WindowState.Normal;
            Window.WindowStyle = Wpf.WindowStyle.None;
            Window.ResizeMode = Wpf.ResizeMode.NoResize;
            Window.Left = origin.X;
            Window.Top = origin.Y;
            Window.Width = size.X;
            Window.Height = size.Y;
            UpdateSidebar();
            page.Margin = new Wpf.Thickness(0);
            Window.Background = Wpf.Media.Brushes.Black;
            // A player hosted inline in the live browser is lifted onto the page itself so it
            // fills the screen; Content is cleared first because an element can have only one
            // parent, and ExitImmersive moves it back.
            if (livePlayerHost != null && livePlayerHost.Content == playerLayout) {
                livePlayerHost.Content = null;
                page.Content = playerLayout;
            }
            playerHeader.Visibility = Wpf.Visibility.Collapsed;
            status.Visibility = Wpf.Visibility.Collapsed;
            // The controls leave the layout here because they become the Child of the overlay card
            // below, and they cannot be added there while still parented.
            playerLayout.Children.Remove(playerControls);
            playerControls.Margin = new Wpf.Thickness(0);
            Window.UpdateLayout();

            // The overlay is a second window over the same screen rectangle; as an owned window it
            // stays above the main window, which keeps showing the video underneath.
            fullscreenOverlay = new Wpf.Window {
                Owner = Window,
                Title = UiText.Get("Edge — Fullscreen"),
                WindowStyle = Wpf.WindowStyle.None,
                AllowsTransparency = true,
                Background = Wpf.Media.Brushes.Transparent,
                ShowInTaskbar = false,
                ResizeMode = Wpf.ResizeMode.NoResize,
                Left = origin.X,
                Top = origin.Y,
                Width = size.X,
                Height = size.Y,
                FlowDirection = Window.FlowDirection,
                FontFamily = Window.FontFamily,
                FontSize = 14,
                Foreground = Brush("#EEF2F8")
            };
            // The main window's resources are merged in so the moved controls still find their
            // styles and theme brushes.
            fullscreenOverlay.Resources.MergedDictionaries.Add(Window.Resources);
            overlayRoot = new WpfControls.Grid { Background = Brush("#01000000"), Focusable = true };
            overlayChrome = new WpfControls.Grid();
            overlayRoot.Children.Add(overlayChrome);

            var topBar = Row();
            topBar.Margin = new Wpf.Thickness(28, 24, 28, 0);
            topBar.VerticalAlignment = Wpf.VerticalAlignment.Top;
            topBar.Children.Add(IconButton("back", UiText.Get("Exit full screen (Esc)"), () => {
                ExitImmersive();
                return Task.FromResult(0);
            }));
            var title = Text(mainSlot.Entry.Name, 17, "#F4F7FC");
            title.Margin = new Wpf.Thickness(10, 0, 0, 0);
            title.TextTrimming = Wpf.TextTrimming.CharacterEllipsis;
            title.TextWrapping = Wpf.TextWrapping.NoWrap;
            // The title leaves room for the back button and margins but never drops below 200
            // units; on a 1280-unit screen it may use 1100.
            title.MaxWidth = Math.Max(200, size.X - 180);
            topBar.Children.Add(title);
            overlayChrome.Children.Add(topBar);

            // The card takes the player controls as its Child; ExitImmersive sets Child to null
            // before putting them back into playerLayout.
            overlayControlCard = new WpfControls.Border {
                Background = Brush("#EB111A28"),
                BorderBrush = Brush("#553B4C64"),
                BorderThickness = new Wpf.Thickness(1),
                CornerRadius = new Wpf.CornerRadius(15),
                Padding = new Wpf.Thickness(22, 15, 22, 6),
                Margin = new Wpf.Thickness(28, 0, 28, 24),
                VerticalAlignment = Wpf.VerticalAlignment.Bottom,
                Child = playerControls
            };
            overlayChrome.Children.Add(overlayControlCard);
            fullscreenLoading = LoadingIndicator(L("Opening media…"));
            fullscreenLoading.Visibility = Wpf.Visibility.Collapsed;
            // The loading indicator is a sibling of the chrome rather than inside it, so it stays
            // visible when the idle timeout collapses the chrome.
            overlayRoot.Children.Add(fullscreenLoading);
            // The loading indicator starts in step with the player, showing while media is opening
            // or the engine is opening or buffering.
            UpdatePlayerLoading(playerOpening
                || mainSlot.Engine != null && (mainSlot.Engine.State == PlaybackState.Opening || mainSlot.Engine.State == PlaybackState.Buffering));
            fullscreenOverlay.Content = overlayRoot;
            // PreviewKeyDown sees keys before any focused control inside the overlay can handle
            // them.
            fullscreenOverlay.PreviewKeyDown += Keys;
            fullscreenOverlay.MouseMove += (sender, e) => {
                var position = e.GetPosition(overlayRoot);
                // Only a move of more than one unit counts, so MouseMove events raised without
                // real motion do not keep the controls awake; lastMouse starts off-screen so the
                // first real move always counts.
                if (Math.Abs(position.X - lastMouse.X) > 1 || Math.Abs(position.Y - lastMouse.Y) > 1) {
                    lastMouse = position;
                    RevealImmersiveControls();
                }
            };
            overlayRoot.MouseLeftButtonDown += (sender, e) => {
                // Only a double-click on the bare background exits; double-clicks on buttons or
                // the control card have another OriginalSource and pass through.
                if (e.ClickCount == 2 && e.OriginalSource == overlayRoot) {
                    e.Handled = true;
                    ExitImmersive();
                }
            };
            fullscreenOverlay.Closing += (sender, e) => {
                // Closing the overlay any other way while immersive is cancelled and turned into
                // ExitImmersive, so the main window is restored too; the call is posted because a
                // window cannot be closed again from inside its own Closing event.
                if (!overlayTeardown && !closing && fullscreen) {
                    e.Cancel = true;
                    Window.Dispatcher.BeginInvoke(new Action(ExitImmersive));
                }
            };
            // Resetting lastMotion keeps the chrome visible for the full idle period after
            // entering.
            lastMotion = DateTime.UtcNow;
            lastMouse = new Wpf.Point(-100, -100);
            Icons.Set(fullscreenButton, "collapse", UiText.Get("Exit full screen (F / Esc)"));
            fullscreenOverlay.Show();
            fullscreenOverlay.Activate();
            // The root is Focusable so keyboard focus lands inside the overlay and shortcuts reach
            // Keys.
            overlayRoot.Focus();
        }

        /// <summary>
        /// Records motion, shows the chrome and brings the cursor back; Mouse.OverrideCursor
        /// applies to the whole application, so it must be cleared here as well as the overlay's
        /// own cursor.
        /// </summary>
        void RevealImmersiveControls() {
            if (!fullscreen || fullscreenOverlay == null) return;
            lastMotion = DateTime.UtcNow;
            if (overlayChrome.Visibility != Wpf.Visibility.Visible) {
                overlayChrome.Visibility = Wpf.Visibility.Visible;
            }
            Wpf.Input.Mouse.OverrideCursor = null;
            fullscreenOverlay.ForceCursor = false;
            fullscreenOverlay.Cursor = Wpf.Input.Cursors.Arrow;
        }

        /// <summary>
        /// Hides the chrome and cursor once the pointer has been still for 2.5 seconds: with the
        /// last motion at 0 s, a call at 2.4 s returns early and a call at 2.6 s hides them.
        /// Nothing happens while the overlay is not the active window.
        /// </summary>
        void UpdateImmersiveIdle() {
            if (!fullscreen || fullscreenOverlay == null || overlayChrome == null
                || !fullscreenOverlay.IsActive) {
                return;
            }
            if (EpisodeOfferVisible) {
                // While the episode offer is shown, the controls are kept visible and the idle
                // clock keeps restarting.
                RevealImmersiveControls();
                return;
            }
            if (dragging || Wpf.Input.Mouse.Captured != null) {
                // During a drag or any mouse capture, such as holding a slider, the clock is
                // pushed forward so the chrome cannot vanish under the pointer; the 2.5 seconds
                // count from release.
                lastMotion = DateTime.UtcNow;
                return;
            }
            if ((DateTime.UtcNow - lastMotion).TotalSeconds < 2.5) return;
            if (overlayChrome.Visibility != Wpf.Visibility.Collapsed) {
                overlayChrome.Visibility = Wpf.Visibility.Collapsed;
                // Focus returns to the root because a control inside the collapsed chrome can no
                // longer hold it, and keys must still reach the overlay.
                overlayRoot.Focus();
            }
            // ForceCursor stops child elements from showing their own cursors, and the
            // application-wide override also hides the pointer.
            fullscreenOverlay.ForceCursor = true;
            fullscreenOverlay.Cursor = Wpf.Input.Cursors.None;
            Wpf.Input.Mouse.OverrideCursor = Wpf.Input.Cursors.None;
        }

        void ExitImmersive() {
            // The guard makes repeated calls harmless; Esc, the back button, a double-click, the
            // Closing handler and Navigate can all reach here.
            if (!fullscreen) return;
            fullscreen = false;
            Wpf.Input.Mouse.OverrideCursor = null;
            if (overlayControlCard != null) {
                // Detaching the controls before the overlay closes frees them to be put back into
                // playerLayout below.
                overlayControlCard.Child = null;
            }
            if (fullscreenOverlay != null) {
                // overlayTeardown is set only around this Close so the Closing handler lets it
                // through instead of cancelling it.
                overlayTeardown = true;
                fullscreenOverlay.Cursor = Wpf.Input.Cursors.Arrow;
                fullscreenOverlay.Close();
                overlayTeardown = false;
            }
            // The fields are cleared even when no overlay existed, so the null checks in
            // RevealImmersiveControls and UpdateImmersiveIdle stop any later idle work.
            fullscreenOverlay = null;
            overlayRoot = null;
            overlayChrome = null;
            overlayControlCard = null;
            fullscreenLoading = null;
            if (playerControls != null) {
                playerControls.Margin = new Wpf.Thickness(0, 18, 0, 0);
                // The controls go back into row 2 of the layout with the top spacing they use in a
                // window.
                Put(playerLayout, playerControls, 2);
            }
            if (playerHeader != null) playerHeader.Visibility = Wpf.Visibility.Visible;
            if (status != null) {
                // An empty status is Hidden rather than Collapsed, so it keeps its row height.
                status.Visibility = string.IsNullOrEmpty(status.Text)
                    ? Wpf.Visibility.Hidden
                    : Wpf.Visibility.Visible;
            }
            // Bounds are applied in Normal state and the saved state comes last; a window that was
            // maximized comes back maximized, with the saved bounds as its restore size.
            Window.WindowState = Wpf.WindowState.Normal;
            Window.WindowStyle = oldStyle;
            Window.ResizeMode = oldResize;
            Window.Left = oldBounds.Left;
            Window.Top = oldBounds.Top;
            Window.Width = oldBounds.Width;
            Window.Height = oldBounds.Height;
            Window.WindowState = oldState;
            Window.Background = Brush("#0D1118");
            // The sidebar stays collapsed on the player screen, which has none, and comes back
            // on any other, such as the live browser's inline player.
            UpdateSidebar();
            // When a live layout exists, the player goes back into the live browser's host,
            // reversing the move made on entry.
            if (liveLayout != null && livePlayerHost != null) {
                page.Content = liveLayout;
                livePlayerHost.Content = playerLayout;
            }
            page.Margin = new Wpf.Thickness(30, 26, 30, 26);
            if (fullscreenButton != null) {
                Icons.Set(fullscreenButton,
                    "expand",
                    UiText.Get("Enter full screen (F)"));
            }
            // The main window is activated because the closed overlay had held activation.
            Window.Activate();
        }

        /// <summary>
        /// Cancels and disposes the current artwork token source; the field is nulled, so a second
        /// call does nothing.
        /// </summary>
        void CancelArtwork() {
            if (artworkRequest != null) {
                artworkRequest.Cancel();
                artworkRequest.Dispose();
                artworkRequest = null;
            }
        }

        /// <summary>
        /// Maps a section key to its heading; any key not listed, for example "xyz", falls through
        /// to "Catch up".
        /// </summary>
        static string LibraryTitle(string value) {
            switch (value) {
                case "live": return UiText.Get("Channels");
                case "movie": return UiText.Get("Movies");
                case "series": return UiText.Get("Series");
                case "continue": return A("Continue watching", "متابعة");
                case "favorites": return A("My library", "مكتبتي");
                case "recent": return UiText.Get("Recently watched");
                default: return UiText.Get("Catch up");
            }
        }

        /// <summary>
        /// Leaving the player drops out of full-screen, which brings the sidebar back, before
        /// opening the library.
        /// </summary>
        async Task Navigate(string value) {
            // section is changed before ExitImmersive so the sidebar update inside it no longer
            // treats the screen as the player.
            if (section == "player") {
                section = value;
                ExitImmersive();
                await OpenAsync(value);
                return;
            }
            section = value;
            applyingSettings = true;
            settingsPanel = null;
            page.Content = null;
            // Only the settings page is built here; every other value is opened through OpenAsync
            // after the page is cleared.
            if (value == "settings") {
                BuildSettings();
            } else {
                await OpenAsync(value);
            }
        }

        async Task OpenCategory(Category category, LibraryScreen parent) {
            // The child screen inherits the parent's kind, query and list mode and is shown at
            // once with Loading set, so the spinner appears while its items are fetched.
            await Prepare(parent.Kind);
            var screen = new LibraryScreen(parent.Kind);
            screen.CategoryId = category.Id;
            screen.Title = category.Name;
            screen.Subtitle = LibraryTitle(parent.Kind);
            screen.Query = parent.Query;
            screen.Parent = parent;
            screen.ListView = parent.IsCatchUp || parent.ListView;
            // The first entry records the parent's scroll offset, with 0 for zero or negative
            // offsets; an offset of 312.5 gives "categories:312.5", culture-independent.
            screen.Started.Add("categories:" + (parent.Offset <= 0 ? "0" : parent.Offset.ToString(CultureInfo.InvariantCulture)));
            // The second entry's prefix marks where the items come from: the catch-up archive, the
            // all-title search, or an ordinary category.
            screen.Started.Add((parent.IsCatchUp ? "catchup:" : parent.SearchAllTitles ? "allitems:" : "items:") + category.Id);
            screen.Loading = true;
            BuildBrowser(screen);
            try {
                // When all titles are searched the parent already holds every title, so the category
                // is filtered locally; an empty category id keeps all items. Catch-up browses the
                // live channels and keeps only those with at least one archive day.
                var items = parent.SearchAllTitles ? parent.Items.Where(x => string.IsNullOrEmpty(category.Id) || x.Category == category.Id).ToList()
                    : await client.EntriesAsync(parent.IsCatchUp ? "live" : parent.Kind, category.Id, request.Token);
                // Catch-up keeps only channels with at least one archive day; a channel with
                // ArchiveDays 0 is dropped.
                screen.Items.AddRange(parent.IsCatchUp ? items.Where(x => x.ArchiveDays > 0) : items);
            } finally {
                // Loading is cleared even if the fetch fails or is cancelled; the exception still
                // propagates, and the screen is redrawn only if the user has not moved to another
                // one.
                screen.Loading = false;
                if (currentLibrary == screen) ApplyLibraryFilter();
            }
        }

        /// <summary>
        /// Rebuilds a saved screen with its own query, page and offset, and clears playbackReturn
        /// so it is not used again. A pending refresh runs in the background only if categories
        /// were already loaded.
        /// </summary>
        async Task RestoreLibrary(LibraryScreen screen) {
            playbackReturn = null;
            StopPreview();
            section = screen.Kind;
            UpdateSidebar();
            BuildBrowser(screen);
            if (screen.NeedsRefresh && screen.Categories.Count > 0) {
                // The flag is cleared before the refresh starts, so rebuilding the screen again
                // does not start a second one.
                screen.NeedsRefresh = false;
                if (screen.Parent == null) {
                    _ = RefreshOpenLibraryAsync(screen);
                } else {
                    // A child screen refreshes by reopening its category through its parent, which
                    // builds a fresh screen.
                    _ = OpenCategory(new Category { Id = screen.CategoryId, Name = screen.Title }, screen.Parent);
                }
            }
        }

        Task ReturnToLibrary() {
            // Downloads take precedence, then the live browser, then the saved library screen, and
            // Home is the fallback.
            if (downloadReturn) return ShowDownloads();
            if (liveLibrary != null) return ReturnFromLive();
            return playbackReturn != null ? RestoreLibrary(playbackReturn) : ShowHome();
        }

        async Task OpenEntry(Entry entry) {
            if (entry.IsCategory) {
                // A category entry opens as a child of the current library screen.
                await OpenCategory(new Category { Id = entry.Id, Name = entry.Name }, currentLibrary);
                return;
            }

            // The return target is kept when opening a series, so going back after an episode
            // lands on the library the user came from.
            // Catch-up channels open their archived programmes the same way.
            if (entry.Kind == "series" || currentLibrary != null && currentLibrary.IsCatchUp && entry.Kind == "live") {
                await OpenEntryAsync(entry);
            } else {
                // A ready download needs the offline-downloads licence; when it is missing, the
                // subscription prompt is shown once and the check repeated, and a second failure
                // stops playback. Streaming instead needs EnsureActive(false) to succeed.
                if (downloads != null && downloads.Ready(entry) != null) { if (!license.CheckOfflineDownloads()) { await RequireDownloadSubscription(); if (!license.CheckOfflineDownloads()) return; } }
                else { if (!await EnsureActive(false)) return; }
                if (entry.Kind == "live") await OpenLiveEntry(entry);
                else { playbackReturn = currentLibrary; await ShowPlayer(entry); }
            }
        }

        void BuildBrowser(LibraryScreen screen) {
            // Live channel lists use the separate live browser; live category lists use this one.
            if (screen.Kind == "live" && !screen.IsCategories) {
                BuildLiveBrowser(screen);
                return;
            }
            if (screen.IsCatchUp) screen.ListView = true;
            currentLibrary = screen;
            // buildingLibrary stops ScrollChanged from overwriting the saved Offset while the page
            // is assembled and refilled.
            buildingLibrary = true;
            // The rows hold the header, toolbar, scrolling tiles (taking the spare height), footer
            // and status line.
            var grid = Rows(Auto, Auto, Star, Auto, Auto);
            page.Content = grid;

            var actions = Row();
            if (screen.Parent != null) {
                actions.Children.Add(NavigationBack(UiText.Get("Back to ") + screen.Parent.Title,
                    () => RestoreLibrary(screen.Parent)));
            } else {
                // Refresh reruns Navigate for the same kind, which clears the page and opens the
                // library again.
                actions.Children.Add(IconButton("refresh", UiText.Get("Refresh library"), () => Navigate(screen.Kind)));
            }
            if (screen.Kind == "episodes" && screen.SourceEntry != null) {
                actions.Children.Add(Button(A("About", "عن العمل"), () =>
                    ShowWorkInformation(screen.SourceEntry)));
            }
            Put(grid, Header(screen.Title, screen.Subtitle, actions), 0);

            var toolbar = new WpfControls.Grid { Margin = new Wpf.Thickness(0, 0, 0, 20) };
            toolbar.ColumnDefinitions.Add(new WpfControls.ColumnDefinition());
            toolbar.ColumnDefinitions.Add(new WpfControls.ColumnDefinition { Width = Auto });
            search = new WpfControls.TextBox {
                Text = screen.Query,
                Tag = screen.SearchAllTitles
                    ? screen.Kind == "movie" ? A("Search all movies…", "ابحث في كل الأفلام…")
                        : A("Search all series…", "ابحث في كل المسلسلات…")
                    : screen.IsCategories ? UiText.Get("Search categories…") : UiText.Get("Search titles…"),
                Margin = new Wpf.Thickness(0, 0, 14, 0),
                VerticalContentAlignment = Wpf.VerticalAlignment.Center
            };
            System.Windows.Automation.AutomationProperties.SetName(search, Convert.ToString(search.Tag));
            toolbar.Children.Add(search);
            // Every edit resets the page, group pages and scroll offset; Stop then Start restarts
            // the timer, so rapid typing keeps postponing it.
            search.TextChanged += (sender, args) => {
                screen.Query = search.Text;
                screen.Page = 0;
                screen.GroupPages.Clear();
                screen.Offset = 0;
                searchTimer.Stop();
                searchTimer.Start();
            };

            var viewButtons = Row();
            viewButtons.SetValue(WpfControls.Grid.ColumnProperty, 1);
            toolbar.Children.Add(viewButtons);
            // The season list starts with a null "all seasons" choice followed by each distinct
            // season in ascending order; seasons 2, 1, 2 give All, 1, 2. A season missing from
            // Seasons gets a null label.
            if (screen.Kind == "episodes" && screen.Items.Count > 0) {
                var choices = new List<KeyValuePair<int?, string>> {
                    new KeyValuePair<int?, string>(null, A("All seasons", "كل المواسم"))
                };
                foreach (var season in screen.Items.Select(e => e.SeasonNumber).Distinct().OrderBy(n => n)) {
                    string label;
                    screen.Seasons.TryGetValue(season, out label);
                    choices.Add(new KeyValuePair<int?, string>(season, SeasonLabel(season, label)));
                }
                var seasons = new WpfControls.ComboBox { ItemsSource = choices.Select(x => x.Value).ToList(),
                    SelectedIndex = choices.FindIndex(x => x.Key == screen.SelectedSeason),
                    MinWidth = 175, MaxWidth = 255, Margin = new Wpf.Thickness(0, 0, 12, 0) };
                System.Windows.Automation.AutomationProperties.SetName(seasons, A("Season or part",
                    "الموسم أو الجزء"));
                seasons.SelectionChanged += (sender, args) => {
                    if (seasons.SelectedIndex < 0) return;
                    screen.SelectedSeason = choices[seasons.SelectedIndex].Key;
                    screen.Page = 0;
                    screen.Offset = 0;
                    ApplyLibraryFilter();
                };
                viewButtons.Children.Add(seasons);
            }
            // Both buttons are nulled so ApplyLibraryFilter skips highlighting on screens without
            // a view switch, such as catch-up and all-title search.
            gridViewButton = listViewButton = null;
            if (!screen.IsCatchUp && !screen.SearchAllTitles) {
                gridViewButton = IconButton("grid", UiText.Get("Grid view"), () => ChangeLibraryView(false));
                viewButtons.Children.Add(gridViewButton);
                listViewButton = IconButton("list", UiText.Get("List view"), () => ChangeLibraryView(true));
                viewButtons.Children.Add(listViewButton);
            }
            Put(grid, toolbar, 1);

            favoriteGrids.Clear();
            libraryTiles = new WpfControls.Primitives.UniformGrid {
                Columns = 4, HorizontalAlignment = Wpf.HorizontalAlignment.Stretch,
                VerticalAlignment = Wpf.VerticalAlignment.Top };
            libraryScroll = new WpfControls.ScrollViewer {
                Content = libraryTiles,
                VerticalScrollBarVisibility = WpfControls.ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = WpfControls.ScrollBarVisibility.Disabled,
                CanContentScroll = false
            };
            libraryScroll.SizeChanged += (sender, args) => SizeLibraryColumns();
            // The scroll position is saved into the screen as the user scrolls, so returning
            // restores it.
            libraryScroll.ScrollChanged += (sender, args) => { if (!buildingLibrary) screen.Offset = libraryScroll.VerticalOffset; };
            Put(grid, libraryScroll, 2);
            libraryLoading = LoadingIndicator(L("Loading your library…"));
            // The loading indicator shares row 2 with the scroll viewer and is drawn above it.
            Put(grid, libraryLoading, 2);

            var footer = new WpfControls.Grid { Margin = new Wpf.Thickness(0, 14, 0, 5) };
            footer.ColumnDefinitions.Add(new WpfControls.ColumnDefinition());
            footer.ColumnDefinitions.Add(new WpfControls.ColumnDefinition { Width = Auto });
            count = Text("", 12, "#A0ADBF");
            footer.Children.Add(count);
            var pagination = Row();
            previousPage = IconButton("back", UiText.Get("Previous page"), () => ChangeLibraryPage(-1));
            pagination.Children.Add(previousPage);
            pageLabel = Text("", 12, "#A0ADBF");
            pageLabel.FlowDirection = Wpf.FlowDirection.LeftToRight;
            pageLabel.Margin = new Wpf.Thickness(7, 0, 15, 0);
            pagination.Children.Add(pageLabel);
            nextPage = IconButton("next", UiText.Get("Next page"), () => ChangeLibraryPage(1));
            pagination.Children.Add(nextPage);
            pagination.SetValue(WpfControls.Grid.ColumnProperty, 1);
            footer.Children.Add(pagination);
            Put(grid, footer, 3);
            status = Text("", 12, "#A0ADBF");
            status.Margin = new Wpf.Thickness(0, 4, 0, 0);
            Put(grid, status, 4);
            buildingLibrary = false;
            ApplyLibraryFilter();
        }

        Task ChangeLibraryView(bool asList) {
            // Catch-up screens always stay in list view; a view change scrolls back to the top.
            currentLibrary.ListView = currentLibrary.IsCatchUp ? true : asList;
            currentLibrary.Offset = 0;
            ApplyLibraryFilter();
            return Task.FromResult(0);
        }

        Task ChangeLibraryPage(int delta) {
            // The page is not checked here; ApplyLibraryFilter clamps it, so page 0 with delta -1
            // becomes 0 again.
            currentLibrary.Page += delta;
            currentLibrary.Offset = 0;
            ApplyLibraryFilter();
            return Task.FromResult(0);
        }

        void SizeLibraryColumns() {
            if (libraryTiles == null || libraryScroll == null || currentLibrary == null) return;
            // A list uses one column; otherwise the width minus 14 is divided by the tile width,
            // so 1000 units give 5 title columns (986/180) or 4 category columns (986/230), never
            // fewer than 1.
            libraryTiles.Columns = currentLibrary.DisplayList ? 1
                : Math.Max(1, (int)(Math.Max(1, libraryScroll.ActualWidth - 14) / (currentLibrary.ShowingCategories ? 230 : 180)));
            // Favourite group grids subtract 28 instead and follow ListView rather than
            // DisplayList.
            foreach (var grid in favoriteGrids)
                grid.Columns = currentLibrary.ListView ? 1 : Math.Max(1, (int)(Math.Max(1, libraryScroll.ActualWidth - 28) / 180));
        }

        void ApplyLibraryFilter() {
            // Matches live category and channel searches without disturbing VOD/series behaviour.
            if (liveLibrary != null) { RenderLiveChannels(); return; }
            // Nothing is drawn while the player is showing, or before BuildBrowser has created the
            // search box and tile grid.
            if (currentLibrary == null || search == null || libraryTiles == null || section == "player") return;
            var screen = currentLibrary;
            var query = (screen.Query ?? "").Trim();
            if (libraryLoading != null) {
                libraryLoading.Visibility = screen.Loading ? Wpf.Visibility.Visible : Wpf.Visibility.Collapsed;
            }
            // The query is trimmed and matched as a case-insensitive substring in the current
            // culture; a null name counts as empty. Only one of the two lists is filled, depending
            // on whether categories are showing.
            var categories = screen.ShowingCategories
                ? screen.Categories.Where(x => string.IsNullOrEmpty(query) || (x.Name ?? "").IndexOf(query, StringComparison.CurrentCultureIgnoreCase) >= 0).ToList()
                : new List<Category>();
            var items = screen.ShowingCategories
                ? new List<Entry>()
                : screen.Items.Where(x => (screen.Kind != "episodes" || !screen.SelectedSeason.HasValue || x.SeasonNumber == screen.SelectedSeason.Value)
                    && (string.IsNullOrEmpty(query) || (x.Name ?? "").IndexOf(query, StringComparison.CurrentCultureIgnoreCase) >= 0)).ToList();
            int total = screen.ShowingCategories ? categories.Count : items.Count;
            // This is ceiling division with at least one page: with a page size of 50, 101 items
            // give 3 pages and 0 items give 1.
            int pages = Math.Max(1, (total + PageSize - 1) / PageSize);
            // The page is clamped into range, which also absorbs over-large or negative values
            // from ChangeLibraryPage.
            screen.Page = Math.Max(0, Math.Min(screen.Page, pages - 1));
            // Artwork loads from the previous render are cancelled, and each new tile gets the new
            // token.
            CancelArtwork();
            artworkRequest = new CancellationTokenSource();
            var token = artworkRequest.Token;
            buildingLibrary = true;
            libraryTiles.Children.Clear();
            favoriteGrids.Clear();
            // Favourites render as groups on a single page; other kinds put libraryTiles back as
            // the scroll content.
            if (screen.Kind == "favorites") {
                BuildFavoriteGroups(screen, items, token);
                pages = 1;
                screen.Page = 0;
            } else {
                libraryScroll.Content = libraryTiles;
            }
            if (screen.ShowingCategories) {
                foreach (var category in categories.Skip(screen.Page * PageSize).Take(PageSize)) {
                    libraryTiles.Children.Add(CategoryTile(category, screen));
                }
            } else if (screen.Kind != "favorites") {
                foreach (var item in items.Skip(screen.Page * PageSize).Take(PageSize)) {
                    libraryTiles.Children.Add(EntryTile(item, screen.DisplayList, token));
                }
            }
            SizeLibraryColumns();
            if (gridViewButton != null) {
                gridViewButton.Background = screen.DisplayList ? Brush("#252D3B") : ThemeBrush("Accent");
                listViewButton.Background = screen.DisplayList ? ThemeBrush("Accent") : Brush("#252D3B");
            }
            // The count shows every filtered match, not just the current page.
            count.Text = total.ToString("N0") + (screen.ShowingCategories ? UiText.Get(" categories") : UiText.Get(" titles"));
            pageLabel.Text = (screen.Page + 1) + " / " + pages;
            previousPage.IsEnabled = screen.Page > 0;
            nextPage.IsEnabled = screen.Page < pages - 1;
            count.Visibility = screen.Loading ? Wpf.Visibility.Hidden : Wpf.Visibility.Visible;
            // The paging controls are collapsed for favourites and only hidden while loading, so
            // the footer keeps its layout.
            previousPage.Visibility = nextPage.Visibility = pageLabel.Visibility = screen.Kind == "favorites" ? Wpf.Visibility.Collapsed : screen.Loading ? Wpf.Visibility.Hidden : Wpf.Visibility.Visible;
            status.Foreground = Brush("#A0ADBF");
            // While loading the status is empty. With no results, an active search explains the
            // lack of matches before any other message.
            status.Text = screen.Loading ? ""
                : total == 0 ? (query.Length > 0 ? UiText.Get("No matches. Try a different search.") : screen.Kind == "catchup" && !screen.ShowingCategories ? UiText.Get("Your provider has no archived channels in this category.") : UiText.Get("Nothing here yet."))
                : screen.ShowingCategories ? UiText.Get("Choose a category.") : UiText.Get("Click a title to ") + (screen.Kind == "series" ? UiText.Get("browse episodes.") : screen.Kind == "catchup" ? UiText.Get("browse catch-up programs.") : UiText.Get("watch."));
            // Let the grid finish its layout, then restore the saved scroll position.
            var returnOffset = screen.Offset;
            var returnScroll = libraryScroll;
            // Deferred so the rebuilt grid finishes layout before scrolling; if another screen or
            // scroll viewer replaced this one in the meantime, the old offset is not applied.
            Window.Dispatcher.BeginInvoke(new Action(() => {
                if (currentLibrary == screen && libraryScroll == returnScroll) {
                    returnScroll.ScrollToVerticalOffset(returnOffset);
                    buildingLibrary = false;
                }
            }));
        }
    }
}
