/*
 * Holds the main window loaded from XAML, the fields the other partial files of PlayerApp share,
 * small builders for text, rows, buttons, headers and loading indicators, and the start and end of
 * a session. The constructor loads the window, starts the VLC runtime, wires window events, both
 * timers and the named navigation buttons, then fills the sign-in form from the vault before
 * showing the startup screen. BeginSession loads the account's saved state and downloads, then
 * swaps the Login grid for the Shell grid. Logout reverses that through Prepare and
 * CloseDownloads, then forgets the stored sign-in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using LibVLCSharp.Shared;

namespace DrariRel
{
    // The window, the state the partial files share, the small UI builders and the session.
    public sealed partial class PlayerApp
    {
        /// <summary>
        /// BrandName is both the folder name under AppData for all stored data and the caption of
        /// every warning box shown by Error.
        /// </summary>
        const string BrandName = "Edge";
        const int PageSize = 12;
        // The badge starts at this scale and grows by 0.2 to full size as it fades in.
        const double StartupBadgeStartScale = .8;
        /// <summary>
        /// Header uses Auto for its action column; Rows takes these or any other heights, one per
        /// row.
        /// </summary>
        static readonly GridLength Auto = GridLength.Auto, Star = new GridLength(1, GridUnitType.Star);

        public Window Window { get; private set; }
        readonly string dataDirectory, vaultPath;
        string preferencesPath, statePath, section = "", priorSection, downloadTab = "movie", downloadSeries, downloadStorageError, downloadSignature, aspect = "";
        string rewardMessageDraft, rewardRequestId, subscriptionMessageDraft;
        Account account, rememberedAccount;
        XtreamClient client;
        EdgeLicense license;
        DownloadStore downloads;
        /// <summary>
        /// An empty UserState stands in until BeginSession loads the real one; SaveState writes it
        /// back only while statePath is set.
        /// </summary>
        UserState saved = new UserState();
        LibVLC runtime;
        CancellationTokenSource request = new CancellationTokenSource(), artworkRequest;
        /// <summary>
        /// timer ticks into TimerTick every 500 ms once the constructor starts it; searchTimer is
        /// wired to SearchTick on a 350 ms interval.
        /// </summary>
        readonly DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
        readonly DispatcherTimer searchTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(350) };
        DispatcherTimer downloadNoticeTimer;
        /// <summary>
        /// The semaphore admits at most three holders at once.
        /// </summary>
        readonly SemaphoreSlim durationRequests = new SemaphoreSlim(3);
        bool busy, closing, reallyClose, fullscreen, overlayTeardown, dragging, tickUpdating, muted, playerOpening, buildingLibrary, changingLanguage;
        bool launchSubscription, activationReturnToSettings, configLoading, licenseChecking, reportingOperations, episodeFinishedOffered;
        bool downloadReturn, downloadPendingOpen, applyingSettings, startupClicked;
        int busyGeneration, modalDepth, ticks, activeAudio, lastAudibleVolume, enrollmentStep, referralLoadGeneration, downloadSeason;
        long pendingSeek = -1;
        double startupSeconds, startupDuration = 1.6;
        DateTime lastMotion, seekCommitted, lastOperations, referralUpdated;

        // Playback.
        readonly List<VideoSlot> slots = new List<VideoSlot>();
        VideoSlot mainSlot;
        EpisodeSequence episodeSequence;
        ContentControl page, livePlayerHost;
        Grid playerLayout, playerControls, playerHeader, liveLayout, activationGate, overlayRoot, overlayChrome;
        FrameworkElement playerLoading, libraryLoading, fullscreenLoading;
        Slider seek, volume;
        TextBlock status, clock, nowTitle, count, pageLabel, activationMessage;
        Button playPause, seekBack, seekForward, fullscreenButton, muteButton, previousEpisodeButton, nextEpisodeButton;
        Button gridViewButton, listViewButton, previousPage, nextPage;
        Border episodeOffer, actionLoading, overlayControlCard;
        Window fullscreenOverlay;
        WindowStyle oldStyle;
        WindowState oldState;
        ResizeMode oldResize;
        Rect oldBounds;
        Point lastMouse;

        // Library, downloads, settings and activation.
        LibraryScreen currentLibrary, playbackReturn, liveLibrary;
        TextBox search, code, enrollmentName, enrollmentContact, enrollmentReferral;
        ComboBox enrollmentMethod, enrollmentCountry;
        CheckBox enrollmentConsent;
        ScrollViewer libraryScroll, downloadScroll;
        UniformGrid libraryTiles;
        readonly List<UniformGrid> favoriteGrids = new List<UniformGrid>();
        readonly List<DownloadButtonState> downloadButtons = new List<DownloadButtonState>();
        readonly Dictionary<string, Action<DownloadJob>> downloadRows = new Dictionary<string, Action<DownloadJob>>();
        StackPanel downloadPanel, settingsPanel;
        Popup downloadNotice;
        EnrollmentDraft enrollmentDraft;
        CheckoutConfig checkoutConfig;
        ReferralRewards referralSnapshot;

        // The startup animation.
        readonly TaskCompletionSource<bool> startupIntro = new TaskCompletionSource<bool>();
        HandwrittenWord startupWord;
        Canvas startupBadge;
        ScaleTransform startupBadgeScale;
        Ellipse startupRipple;
        EventHandler startupRendering;
        System.Media.SoundPlayer startupClick;

        /// <summary>
        /// Imported from the Desktop Window Manager; the value is passed by reference together with
        /// its size in bytes.
        /// </summary>
        [DllImport("dwmapi.dll")]
        static extern int DwmSetWindowAttribute(IntPtr window, int attribute, ref int value, int size);

        public PlayerApp(string[] args)
        {
            // Must run first, because C and every FindName lookup resolve names inside this
            // window.
            Window = (Window)Application.LoadComponent(new Uri("/Edge;component/MainWindow.xaml", UriKind.Relative));
            page = C<ContentControl>("Page");
            // With BrandName "Edge" this is the Edge folder under the roaming AppData folder, and
            // account.bin sits inside it.
            dataDirectory = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), BrandName);
            vaultPath = System.IO.Path.Combine(dataDirectory, "account.bin");
            // Core.Initialize loads the native libVLC before a LibVLC is created; any failure
            // becomes a PlayerException with a translated message, so the constructor itself
            // throws.
            try { Core.Initialize(); runtime = new LibVLC(); }
            catch (Exception) { throw new PlayerException(UiText.Get("The VLC runtime is missing. Extract the entire application folder from the ZIP.")); }
            Window.Closing += Closing;
            // SourceInitialized is raised once the window has its native handle, which the title
            // bar attribute call needs.
            Window.SourceInitialized += RefreshDarkTitleBar;
            Window.IsEnabledChanged += HideActionLoadingWhenDisabled;
            Window.PreviewKeyDown += Keys;
            C<TextBox>("Server").TextChanged += UpdateServerHint;
            C<Grid>("Login").KeyDown += ConnectOnEnter;
            timer.Tick += TimerTick;
            searchTimer.Tick += SearchTick;
            // On hands each named button's click to Run; LocalLogin and OpenNav both lead to
            // OpenVideo.
            On("Connect", SignIn); On("LocalLogin", OpenVideo); On("SignOut", Logout);
            On("HomeNav", () => Navigate("home")); On("LiveNav", ShowLive); On("MovieNav", ShowMovies); On("SeriesNav", ShowSeries); On("FavoriteNav", ShowFavorites);
            On("RecentNav", ShowRecent); On("CatchNav", ShowCatchup); On("OpenNav", OpenVideo); On("SettingsNav", Settings); On("MultiNav", ShowMultiview);
            InitializeLanguage();
            InitializeActivation(args);
            // A remembered sign-in fills the form, so it can be used again or forgotten.
            try { rememberedAccount = Vault.Load(vaultPath); } catch { rememberedAccount = null; }
            if (rememberedAccount != null)
            {
                C<TextBox>("PlaylistName").Text = rememberedAccount.Name;
                C<TextBox>("Server").Text = rememberedAccount.Server;
                C<TextBox>("Username").Text = rememberedAccount.Username;
                C<PasswordBox>("Password").Password = rememberedAccount.Password;
                C<CheckBox>("Remember").IsChecked = true;
            }
            // The startup screen is shown before the 500 ms timer begins ticking.
            ShowStartup();
            timer.Start();
        }

        /// <summary>
        /// The click delegate starts Run and does not await it, so the handler returns at once.
        /// </summary>
        void On(string name, Func<Task> action) { C<Button>(name).Click += delegate { Run(action); }; }

        /// <summary>
        /// The cast lets a missing name through as null but throws InvalidCastException when the
        /// element has another type.
        /// </summary>
        T C<T>(string name) where T : class { return (T)Window.FindName(name); }

        /// <summary>
        /// A new brush is parsed on each call from a string such as "#EEF2F8"; an unparsable string
        /// throws.
        /// </summary>
        static SolidColorBrush Brush(string hex) { return (SolidColorBrush)new BrushConverter().ConvertFromString(hex); }

        /// <summary>
        /// FindResource throws when the key is not found in the window's resources or the
        /// application's.
        /// </summary>
        Brush ThemeBrush(string key) { return (Brush)Window.FindResource(key); }

        /// <summary>
        /// Callers change wrapping or margin afterwards where one line or spacing is needed.
        /// </summary>
        static TextBlock Text(string text, double size, string hex)
        {
            return new TextBlock { Text = text, FontSize = size, Foreground = Brush(hex), TextWrapping = TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center };
        }

        static StackPanel Row() { return new StackPanel { Orientation = Orientation.Horizontal }; }

        /// <summary>
        /// Rows(Auto, Star) gives a grid whose first row fits its content and whose second takes
        /// the rest; Put places an element in a row.
        /// </summary>
        static Grid Rows(params GridLength[] heights)
        {
            var grid = new Grid();
            foreach (var height in heights) grid.RowDefinitions.Add(new RowDefinition { Height = height });
            return grid;
        }

        static void Put(Grid grid, UIElement element, int row) { Grid.SetRow(element, row); grid.Children.Add(element); }

        /// <summary>
        /// The action runs on click; a failure is reported, a cancellation is not.
        /// </summary>
        Button Button(string text, Func<Task> action, bool primary = false)
        {
            var button = new Button { Content = text, Margin = new Thickness(0, 0, 10, 0) };
            if (primary) button.Style = (Style)Window.FindResource("Primary");
            // An empty text sets no automation name, so IconButton and NavigationBack name the
            // button themselves.
            if (!string.IsNullOrEmpty(text)) AutomationProperties.SetName(button, text);
            // The handler is async void, so both catches sit inside it; an exception escaping it
            // would reach the dispatcher instead of Report.
            button.Click += async delegate
            {
                try { await action(); }
                catch (OperationCanceledException) { }
                catch (Exception error) { Report(error); }
            };
            return button;
        }

        Button IconButton(string icon, string label, Func<Task> action, bool primary = false)
        {
            var button = Button("", action, primary);
            // 42 minus 9 padding on each side leaves a 24 by 24 area for the icon.
            button.Width = button.Height = 42; button.Padding = new Thickness(9);
            Icons.Set(button, icon, label);
            return button;
        }

        Button IconButton(string icon, string label, Action action, bool primary = false)
        {
            // The synchronous action runs inside the lambda that the click handler awaits, so its
            // exceptions are still caught and reported.
            return IconButton(icon, label, () => { action(); return Task.FromResult(0); }, primary);
        }

        Button NavigationBack(string text, Func<Task> action)
        {
            var button = Button("", action);
            var content = Row();
            content.Children.Add(Icons.Make("back"));
            // NoWrap keeps the label on one line beside the back icon.
            var label = Text(text, 13, "#EEF2F8"); label.Margin = new Thickness(8, 0, 0, 0); label.TextWrapping = TextWrapping.NoWrap;
            content.Children.Add(label);
            button.Content = content; button.Padding = new Thickness(12, 8, 14, 8);
            // The name comes from text because the button was created with empty content text.
            AutomationProperties.SetName(button, text);
            return button;
        }

        /// <summary>
        /// The title block comes first, a StackPanel with the title and then the subtitle when there
        /// is one; the actions sit at the end of the row.
        /// </summary>
        static Grid Header(string title, string subtitle, UIElement actions)
        {
            // The first column takes the remaining width, so a long title is trimmed with an
            // ellipsis instead of pushing the actions out.
            var grid = new Grid { Margin = new Thickness(0, 0, 0, 22) };
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = Auto });
            var heading = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            var name = Text(title, 28, "#EEF2F8"); name.FontWeight = FontWeights.SemiBold; name.TextTrimming = TextTrimming.CharacterEllipsis;
            heading.Children.Add(name);
            if (!string.IsNullOrEmpty(subtitle)) { var line = Text(subtitle, 13, "#A0ADBF"); line.Margin = new Thickness(0, 6, 0, 0); heading.Children.Add(line); }
            grid.Children.Add(heading);
            if (actions != null) { Grid.SetColumn(actions, 1); grid.Children.Add(actions); }
            return grid;
        }

        FrameworkElement LoadingIndicator(string text, bool compact = false)
        {
            // compact puts the bar beside the label instead of above it; the panel ignores hit
            // testing, so clicks reach what lies beneath.
            var panel = new StackPanel { Orientation = compact ? Orientation.Horizontal : Orientation.Vertical, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, IsHitTestVisible = false };
            // Compact: a 40 px bar with 10 px to its right; otherwise a 180 px bar with 14 px
            // below it.
            panel.Children.Add(new ProgressBar { IsIndeterminate = true, Width = compact ? 40 : 180, Height = 4, BorderThickness = new Thickness(0), Foreground = ThemeBrush("Accent"), Background = Brush("#26313F"), Margin = compact ? new Thickness(0, 0, 10, 0) : new Thickness(0, 0, 0, 14) });
            var label = Text(text, compact ? 12 : 14, "#A0ADBF"); label.HorizontalAlignment = HorizontalAlignment.Center;
            panel.Children.Add(label);
            AutomationProperties.SetName(panel, text);
            return panel;
        }

        /// <summary>
        /// The pack URI resolves name against the application's own resources.
        /// </summary>
        static ImageSource LoadBrandImage(string name) { return new BitmapImage(new Uri("pack://application:,,,/" + name)); }

        void ShowModal(Window dialog)
        {
            // modalDepth counts the dialogs open right now; nested dialogs raise it above 1, and
            // finally restores it even when ShowDialog throws.
            modalDepth++;
            try { dialog.ShowDialog(); }
            finally { modalDepth--; }
        }

        void Error(string message) { MessageBox.Show(Window, message, BrandName, MessageBoxButton.OK, MessageBoxImage.Warning); }

        void Report(Exception error)
        {
            // A PlayerException's message goes through UiText.Error; any other exception gets the
            // generic sentence passed through L, followed by its raw message in parentheses, such
            // as "(Timeout)".
            Error(error is PlayerException ? UiText.Error(error.Message) : L("This action could not be completed. Please try again. (") + error.Message + ")");
        }

        /// <summary>
        /// Saves the artwork at url as a JPEG at path; null when there is none or it can't be written.
        /// </summary>
        static async Task<string> SavePoster(string path, string url)
        {
            // The fetch uses CancellationToken.None, so nothing can cancel it once started.
            var image = await ArtworkCache.GetAsync(url, CancellationToken.None);
            if (image == null) return null;
            try
            {
                // The folder is created first; only IO and access errors turn into null, any other
                // exception reaches the caller.
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
                var encoder = new JpegBitmapEncoder(); encoder.Frames.Add(BitmapFrame.Create(image));
                using (var file = File.Create(path)) encoder.Save(file);
                return path;
            }
            catch (IOException) { return null; }
            catch (UnauthorizedAccessException) { return null; }
        }

        /// <summary>
        /// The value after name on the command line: null when name is absent, "" when nothing
        /// follows it.
        /// </summary>
        static string ValueArg(string[] args, string name)
        {
            // A null args array is searched as an empty one, so the result is null.
            int index = Array.IndexOf(args ?? new string[0], name);
            // For {"-a"} the index is 0 and 1 < 1 fails, giving ""; for {"-a", "x"} it gives "x".
            // A following flag is returned as the value.
            return index < 0 ? null : index + 1 < args.Length ? args[index + 1] : "";
        }

        /// <summary>
        /// Starts the account's session, or the local library's when account is null: its saved
        /// state, its downloads and the shell. The account is also kept, without its password, for
        /// opening downloads offline at the next start.
        /// </summary>
        void BeginSession()
        {
            // The state file depends on the account, and a null account gives the local library's
            // file.
            statePath = UserState.FilePath(dataDirectory, account);
            saved = UserState.Load(statePath);
            // The aspect setting is restored from the loaded state.
            aspect = saved.Aspect;
            if (account != null)
            {
                // The copy leaves Password unset; a save failure is ignored and the session still
                // starts.
                try { Vault.Save(System.IO.Path.Combine(dataDirectory, "download-profile.bin"), new Account { Name = account.Name, Server = account.Server, Username = account.Username, LiveExtension = account.LiveExtension, Expiration = account.Expiration, ExpirationEpoch = account.ExpirationEpoch }); }
                catch { }
            }
            // Downloads are set up before the shell becomes visible.
            InitializeDownloads();
            C<Grid>("Login").Visibility = Visibility.Collapsed;
            C<Grid>("Shell").Visibility = Visibility.Visible;
            UpdateAccountLabels();
        }

        void SaveState()
        {
            // Without a session nothing is written; errors while saving are swallowed.
            if (statePath == null) return;
            try { saved.Save(statePath); } catch { }
        }

        /// <summary>
        /// Ends the session and forgets the saved sign-in, then shows the sign-in form.
        /// </summary>
        async Task Logout()
        {
            // Prepare saves the state while it releases the player.
            await Prepare("login");
            // Downloads close after Prepare has released the player; the client is disposed only
            // afterwards.
            await CloseDownloads();
            if (client != null) { client.Dispose(); client = null; }
            // Clearing page.Content drops the current page along with the library references.
            account = null; statePath = null; currentLibrary = playbackReturn = null; page.Content = null;
            // A failure to delete account.bin is ignored, yet the in-memory copy is still cleared;
            // download-profile.bin is left in place.
            try { Vault.Forget(vaultPath); } catch { }
            rememberedAccount = null;
            // Only the password and the Remember box are reset; name, server and username keep
            // their text.
            C<PasswordBox>("Password").Clear();
            C<CheckBox>("Remember").IsChecked = false;
            C<Grid>("Shell").Visibility = Visibility.Collapsed;
            C<Grid>("Login").Visibility = Visibility.Visible;
        }
    }
}
