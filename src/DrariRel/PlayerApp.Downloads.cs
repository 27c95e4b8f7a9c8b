/*
 * Drives the download parts of the player window: it creates the per-profile DownloadStore, reacts
 * to its Changed event on the UI thread, and keeps download buttons, the downloads page, notices
 * and dialogs in line with each job's status. Job state is always read through
 * downloads.Snapshot(), and each job's Status string ("queued", "downloading", "paused", "ready",
 * "error") picks what the user sees. InitializeDownloads has to run before the event handlers can
 * refresh anything, and a handler whose store has since been replaced does nothing. The
 * subscription and plan dialogs gate access, and ConfirmClose and DownloadRemovalDialog ask the
 * user before files or running work are affected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Documents;
namespace DrariRel {
public sealed partial class PlayerApp {
    /// <summary>
    /// Links one download button to its entry. The button is held through a WeakReference so this
    /// list does not keep discarded buttons alive. Original is the content to restore when no job
    /// is shown, and Icon marks a button that shows only an icon.
    /// </summary>
    sealed class DownloadButtonState {
        public WeakReference Button;
        public Entry Entry;
        public object Original;
        public bool Icon;
    }

    /// <summary>
    /// Restyles every registered button from one snapshot, matching jobs by Entry.Key. Ready and
    /// busy jobs disable the button. A job in any other status, such as paused or error, offers
    /// "Resume download", and no job means plain "Download".
    /// </summary>
    void UpdateDownloadButtons() {
        var downloadsNow = downloads == null ? new List<DownloadJob>() : downloads.Snapshot();
        // Iterates a copy so that bindings whose button was collected can be removed from the list
        // inside the loop.
        foreach(var binding in downloadButtons.ToArray()) {
            var button = binding.Button.Target as Button;
            if(button == null) { downloadButtons.Remove(binding); continue; }
            var job = downloadsNow.FirstOrDefault(x => x.Entry.Key == binding.Entry.Key);
            bool ready = job != null && job.Status == "ready";
            bool busy = job != null && (job.Status == "downloading" || job.Status == "queued");
            button.IsEnabled = !ready && !busy;
            button.Opacity = ready ? .75 : busy ? .55 : 1;
            string action = ready ? A("Downloaded","تم التنزيل") : busy ? A("Downloading","جارٍ التنزيل") : job != null ? A("Resume download","استكمال التنزيل") : A("Download","تنزيل");
            button.ToolTip = action + ": " + binding.Entry.Name;
            AutomationProperties.SetName(button, action + ": " + binding.Entry.Name);
            // Ready icon buttons get a green check, and ready text buttons get "✓ Downloaded".
            // Text buttons with a non-ready job show the action text. Every other case, including
            // icon buttons with a paused job, restores the original content.
            button.Content = ready ? (binding.Icon ? (object)Text("✓", 21, "#83DABB") : "✓ " + action) : (job != null && !binding.Icon ? action : binding.Original);
        }
    }

    /// <summary>
    /// Shows one floating notice near the top of the window that closes on its own after 12
    /// seconds. Any notice still open is closed and its timer stopped first, so only the latest
    /// notice stays visible.
    /// </summary>
    void DownloadNotice(string title, string message, bool error=false) {
        if(downloadNotice != null) downloadNotice.IsOpen = false;
        if(downloadNoticeTimer != null) downloadNoticeTimer.Stop();
        var stack = new StackPanel();
        var header = new DockPanel();
        var close = new Button { Content = "×", Width = 30, Height = 30, Padding = new Thickness(3), Background = System.Windows.Media.Brushes.Transparent };
        DockPanel.SetDock(close, Dock.Right);
        header.Children.Add(close);
        header.Children.Add(Text(title, 16, error ? "#FFB4A8" : "#A0E7C9"));
        stack.Children.Add(header);
        var msg = Text(message, 13, "#E4F0E9"); msg.Margin = new Thickness(0,6,0,12); stack.Children.Add(msg);
        var view = new Button { Content = A("View downloads", "عرض التنزيلات"), HorizontalAlignment = System.Windows.HorizontalAlignment.Left, Padding = new Thickness(14,7,14,7) };
        stack.Children.Add(view);
        // Width is clamped to 300–440: a 1000-pixel window gives 440, while a 320-pixel window
        // gives 300 even though that is wider than the window minus 60.
        var border = new Border { Width = Math.Min(440, Math.Max(300, Window.ActualWidth - 60)), Padding = new Thickness(18), Background = Brush(error ? "#422B29" : "#173A30"), BorderBrush = Brush(error ? "#AE7064" : "#459776"), BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(14), Child = stack, FlowDirection = Window.FlowDirection };
        // The popup is never placed inside the window's element tree, so the window's styles and
        // font are attached to the border directly.
        border.Resources.MergedDictionaries.Add(Window.Resources);
        border.SetValue(TextElement.FontFamilyProperty, Window.FontFamily);
        // Centres the popup horizontally but keeps it at least 16 pixels from the left edge when
        // the window is narrow.
        var popup = new Popup { Child = border, PlacementTarget = Window, Placement = PlacementMode.Relative, HorizontalOffset = Math.Max(16, (Window.ActualWidth - border.Width) / 2), VerticalOffset = 85, StaysOpen = true, AllowsTransparency = true };
        downloadNotice = popup;
        close.Click += delegate { popup.IsOpen = false; if(downloadNoticeTimer != null)downloadNoticeTimer.Stop(); };
        view.Click += delegate { popup.IsOpen = false; if(downloadNoticeTimer != null)downloadNoticeTimer.Stop(); _ = ShowDownloads(); };
        popup.IsOpen = true;
        downloadNoticeTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(12) };
        downloadNoticeTimer.Tick += delegate { popup.IsOpen = false; downloadNoticeTimer.Stop(); };
        downloadNoticeTimer.Start();
    }

    /// <summary>
    /// A negative ProgressPercent means unknown and yields no percentage. Only downloading jobs get
    /// a time estimate added after a " · " separator.
    /// </summary>
    string DownloadProgressText(DownloadJob j) {
        var percent = j.ProgressPercent < 0 ? "" : j.ProgressPercent.ToString("0") + "%";
        if (j.Status != "downloading") return percent;
        string eta;
        if (j.RemainingSeconds < 0) eta = A("Estimating remaining time…","جارٍ تقدير الوقت المتبقي…");
        else if (j.RemainingSeconds < 60) eta = A("Less than a minute remaining","متبقٍ أقل من دقيقة");
        else {
            // Rounds up to whole minutes: 150 seconds gives 3 min, and 3725 seconds gives 63
            // minutes, shown as "About 1 h 3 min remaining".
            var mins = (int)Math.Ceiling(j.RemainingSeconds / 60);
            eta = mins < 60 ? A("About ", "متبقٍ نحو ") + mins + A(" min remaining", " دقيقة")
                : A("About ", "متبقٍ نحو ") + (mins / 60) + A(" h ", " س ") + (mins % 60) + A(" min remaining", " د");
        }
        return (percent.Length > 0 ? percent + " · " : "") + eta;
    }

    /// <summary>
    /// Sizes under 1 GiB are shown in MB: 524288000 bytes gives "500.0 MB", and 1610612736 bytes
    /// gives "1.5 GB".
    /// </summary>
    static string DownloadSize(long n) { return n < 1073741824L ? (n / 1048576.0).ToString("0.0") + " MB" : (n / 1073741824.0).ToString("0.0") + " GB"; }

    /// <summary>
    /// Returns true at once when the license allows downloads. A null license counts as not
    /// allowed, so the offer dialog opens and false is returned. Nothing in it awaits, so it
    /// completes synchronously.
    /// </summary>
    async Task<bool> RequireDownloadSubscription() {
        if(license != null && license.DownloadsAllowed) return true;
        ShowDownloadSubscription();
        return false;
    }

    /// <summary>
    /// Modal offer dialog. The subscribe flag is read only after ShowModal returns, so activation
    /// starts after the dialog has fully closed, and only when "Subscribe now" was clicked.
    /// </summary>
    void ShowDownloadSubscription() {
        var dialog = new Window {
            Title=A("Watch offline","المشاهدة دون اتصال"), Width=480, SizeToContent=SizeToContent.Height, Owner=Window,
            WindowStartupLocation=WindowStartupLocation.CenterOwner, ResizeMode=ResizeMode.NoResize, Background=Brush("#0D151B"),
            Foreground=Brush("#EDF5F1"), FontFamily=Window.FontFamily, FlowDirection=Window.FlowDirection
        };
        dialog.Resources.MergedDictionaries.Add(Window.Resources);
        var panel = new StackPanel { Margin=new Thickness(28) };
        var icon = Icons.Make("download", "#70D4B3"); icon.Width = icon.Height = 38; icon.Margin = new Thickness(0,0,0,18);
        panel.Children.Add(icon);
        var message = Text(A("Downloads and offline viewing are exclusive to paid subscriptions of one year, two years or lifetime. They are not included in the free trial.","التحميل والمشاهدة دون اتصال متاحان حصريًا للاشتراك المدفوع سنة أو سنتين أو مدى الحياة. الميزة غير مشمولة في التجربة المجانية."), 14, "#ADC0B9");
        message.Margin = new Thickness(0,0,0,24);
        panel.Children.Add(message);
        bool subscribe = false;
        var now = new Button { Content=A("Subscribe now","اشترك الآن"), Style=(Style)Window.FindResource("Primary"), Margin=new Thickness(0,0,0,10) };
        now.Click += delegate { subscribe = true; dialog.Close(); };
        panel.Children.Add(now);
        var close = new Button { Content=A("Not now","ليس الآن") };
        close.Click += delegate { dialog.Close(); };
        panel.Children.Add(close);
        dialog.Content = panel;
        ShowModal(dialog);
        // Clears checkoutConfig before ShowActivation runs.
        if(subscribe) { checkoutConfig = null; ShowActivation(0, true); }
    }

    /// <summary>
    /// Shows the current plan and expiry. license must be non-null here because Claims is read
    /// without a check.
    /// </summary>
    void ShowDownloadPlan() {
        var dialog = new Window {
            Title=A("Your subscription","اشتراكك"), Width=420, SizeToContent=SizeToContent.Height, Owner=Window,
            WindowStartupLocation=WindowStartupLocation.CenterOwner, ResizeMode=ResizeMode.NoResize, Background=Brush("#142027"),
            Foreground=Brush("#EDF5F1"), FontFamily=Window.FontFamily, FlowDirection=Window.FlowDirection
        };
        dialog.Resources.MergedDictionaries.Add(Window.Resources);
        var panel = new StackPanel { Margin=new Thickness(26) };
        var claims = license.Claims;
        panel.Children.Add(Text(A("Plan","الباقة"),12,"#9AAFA8"));
        panel.Children.Add(Text(claims==null?A("No active plan","لا توجد باقة نشطة"):claims.plan=="trial"?A("Free trial","التجربة المجانية"):PlanText(claims.plan),18,"#EEF2F8"));
        var label = Text(A("Expires","تاريخ الانتهاء"),12,"#9AAFA8"); label.Margin=new Thickness(0,18,0,5); panel.Children.Add(label);
        // expires is taken as Unix seconds, converted from UTC to local time and shown as a short
        // date. A value of zero or less means no expiry.
        panel.Children.Add(Text(claims==null?"—":claims.expires<=0?A("No expiry date","دون تاريخ انتهاء"):new DateTime(1970,1,1,0,0,0,DateTimeKind.Utc).AddSeconds(claims.expires).ToLocalTime().ToString("d"),18,"#EEF2F8"));
        var close = new Button { Content=A("Close","إغلاق"), IsCancel=true, Margin=new Thickness(0,24,0,0) };
        close.Click += delegate { dialog.Close(); }; panel.Children.Add(close);
        dialog.Content = panel;
        ShowModal(dialog);
    }

    /// <summary>
    /// Maps a job's error code to a user message. "space" and "storage" share one message, and any
    /// unknown or null code falls to the generic "interrupted" text.
    /// </summary>
    string DownloadError(string code) {
        switch(code) {
            case "resume_unsupported":
                return A("The server does not support resuming this file. Your partial download was kept; it was not restarted.","الخادم لا يدعم استكمال هذا الملف. احتُفظ بالجزء المحفوظ ولم يبدأ التنزيل من جديد.");
            case "access":
                return A("Connect to the internet to verify your subscription, then try again. Your files are still saved.","اتصل بالإنترنت للتحقق من اشتراكك ثم أعد المحاولة. تبقى ملفاتك محفوظة.");
            case "space": case "storage": return A("Check free disk space and folder access, then resume.","راجع المساحة المتاحة وإمكانية الكتابة ثم استكمل.");
            case "changed": return A("The provider file changed. Delete this download and start again.","الملف عند المزود تغيّر. احذف التنزيل وابدأه من جديد.");
            case "format": return A("This source cannot be downloaded as a video file.","هذا المصدر غير متاح كملف فيديو قابل للتحميل.");
            case "missing": return A("The downloaded file is missing. Delete this entry and download again.","الملف المحفوظ غير موجود. احذف التنزيل وحمّله مجددًا.");
            case "provider": return A("Reconnect to your provider, then resume.","أعد الاتصال بمزود المشاهدة ثم استكمل.");
            default: return A("Download interrupted. Resume when connected.","التحميل غير مكتمل. استكمله عند عودة الاتصال.");
        }
    }

    /// <summary>
    /// Status takes priority over Error. The two HLS codes are only checked after the four named
    /// statuses, and every other error code goes through DownloadError.
    /// </summary>
    string DownloadStatus(DownloadJob j) {
        if(j.Status=="ready")return A("Ready offline","جاهز دون اتصال");
        if(j.Status=="downloading")return A("Downloading","جارٍ التحميل");
        if(j.Status=="queued")return A("Queued","في الانتظار");
        if(j.Status=="paused")return A("Paused","متوقف مؤقتًا");
        if(j.Error=="hls_live") return A("This is an ongoing live stream, not a complete movie or episode.","المصدر بث مباشر مستمر، وليس فيلمًا أو حلقة كاملة.");
        if(j.Error=="hls_protected") return A("This provider uses protection that does not permit offline saving.","حماية هذا المصدر لا تدعم حفظه دون اتصال.");
        return DownloadError(j.Error);
    }

    /// <summary>
    /// Each state file gets its own folder under dataDirectory/downloads, named after that file. If
    /// the current store already uses the same full path, nothing is rebuilt and no second Changed
    /// handler is attached.
    /// </summary>
    void InitializeDownloads() {
        var folder = Path.Combine(dataDirectory, "downloads", Path.GetFileNameWithoutExtension(statePath));
        if(downloads != null && downloads.Folder == Path.GetFullPath(folder)) return;
        // Captures the client that is current now, so the stream URL resolver keeps using it even
        // if the client field changes later. A missing client throws with the message "provider",
        // the same text as a code DownloadError handles.
        var sourceClient = client;
        try {
            // The third argument reads license.DownloadsAllowed on each call, so license changes
            // take effect without rebuilding the store.
            downloads = new DownloadStore(folder, e => { if(sourceClient == null) throw new InvalidDataException("provider"); return sourceClient.StreamUrl(e); }, () => license.DownloadsAllowed);
            downloadStorageError = null;
        } catch(Exception ex) {
            // If the store cannot be opened, downloads keeps its previous value and only the
            // message is stored. The method returns before any event is wired.
            downloadStorageError = ex is PlayerException ? UiText.Error(ex.Message) : A("Downloads are unavailable. Close other Edge windows and check access to the storage folder. Your files have not been deleted.","التنزيلات غير متاحة. أغلق نوافذ Edge الأخرى وتحقق من إمكانية الوصول إلى مجلد التخزين. لم تُحذف ملفاتك.");
            return;
        }
        var tracked = downloads;
        // Seeds the last-seen status of each job that exists now. Jobs that were already ready or
        // failed at startup therefore do not raise a notice.
        var previous = tracked.Snapshot().ToDictionary(j => j.Id, j => j.Status);
        // Changed may fire off the UI thread, so the work is queued to the dispatcher and skipped
        // while the app is closing.
        downloads.Changed += delegate { if(!closing) Window.Dispatcher.BeginInvoke((Action)(() => {
            // A handler left on an older store does nothing once InitializeDownloads has replaced
            // it.
            if(!ReferenceEquals(downloads, tracked)) return;
            foreach(var job in tracked.Snapshot()) {
                string old; previous.TryGetValue(job.Id, out old);
                // A job missing from previous has a null old status, so a newly added job that is
                // already ready or failed still gets a notice. Every change is recorded so each
                // transition is announced once.
                if(old != job.Status) {
                    if(job.Status == "ready") DownloadNotice(A("Download complete","اكتمل التنزيل"), job.Entry.Name + " — " + A("Ready to watch offline.","جاهز للمشاهدة دون اتصال."));
                    else if(job.Status == "error") DownloadNotice(A("Download needs attention","تعذّر إكمال التنزيل"), job.Entry.Name + " — " + DownloadStatus(job), true);
                    previous[job.Id]=job.Status;
                }
            }
            UpdateDownloadButtons();
            if(section=="downloads")UpdateDownloads();
        })); };
        UpdateDownloadButtons();
    }

    /// <summary>
    /// Downloads the poster in the background, then attaches it on the UI thread. The work is
    /// dropped if saving failed, the app is closing, the store was replaced, or the job was deleted
    /// while the download ran.
    /// </summary>
    async void CacheDownloadPoster(DownloadStore target, string id, string url) {
        var file = await SavePoster(Path.Combine(dataDirectory, "posters", id), url);
        if(file == null || closing) return;
        Window.Dispatcher.Invoke(() => {
            if(!ReferenceEquals(downloads,target)) return;
            var job = downloads.Snapshot().FirstOrDefault(j => j.Id==id);
            if(job == null) return;
            target.SetPoster(job, file);
            if(section=="downloads") DrawDownloads();
        });
    }

    FrameworkElement DownloadPoster(DownloadJob job, double width, double height) {
        var path = downloads.PosterPath(job);
        if(File.Exists(path)) {
            try {
                var image = new BitmapImage();
                // OnLoad caching reads the whole file during EndInit, so the image holds no file
                // handle afterwards. Load failures fall through to the icon below.
                image.BeginInit(); image.CacheOption = BitmapCacheOption.OnLoad; image.UriSource = new Uri(path); image.EndInit();
                return new Image { Source=image, Width=width, Height=height, Stretch=Stretch.UniformToFill, Margin=new Thickness(0,0,0,10) };
            } catch {}
        }
        // Fallback artwork: a film icon for movies and a series icon for any other kind.
        return new Viewbox { Width=38, Height=height, Child=Icons.Make(job.Entry.Kind=="movie"?"film":"series","#81B9A8"), Stretch=Stretch.Uniform, Margin=new Thickness(0,0,0,10) };
    }

    /// <summary>
    /// Returns false only when the user cancels a prompt. Active jobs get a warning that work is
    /// still running, and any other saved jobs get a reminder that files stay on the device. With
    /// no jobs, or no store, it closes without asking.
    /// </summary>
    bool ConfirmClose() {
        var target = downloads;
        if(target != null) {
            bool active = target.Snapshot().Any(j => j.Status == "downloading" || j.Status == "queued");
            if(active) {
                var answer = MessageBox.Show(Window, A("A download is still running. Downloaded files and progress stay on this device and can be resumed with this subscription. Close Edge?","لا يزال تنزيل قيد العمل. ستبقى الملفات والتقدم محفوظة في هذا الجهاز ويمكن استكمالها باشتراكك الحالي. هل تريد إغلاق Edge؟"), BrandName, MessageBoxButton.OKCancel, MessageBoxImage.Question);
                if(answer != MessageBoxResult.OK) return false;
            } else if(target.Snapshot().Count > 0) {
                var answer = MessageBox.Show(Window, A("Your downloaded files remain on this device and can be opened the next time Edge starts. Close Edge now?","ستبقى ملفاتك المحفوظة في هذا الجهاز ويمكن فتحها عند تشغيل Edge مرة أخرى. هل تريد الإغلاق الآن؟"), BrandName, MessageBoxButton.OKCancel, MessageBoxImage.Question);
                if(answer != MessageBoxResult.OK) return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Builds but does not show the delete confirmation. DialogResult becomes true only through the
    /// delete button, and the caller decides what to do with it.
    /// </summary>
    Window DownloadRemovalDialog(DownloadJob job) {
        var dialog = new Window {
            Title=A("Delete download?","حذف التنزيل؟"), Width=Math.Min(460, Math.Max(340, Window.ActualWidth - 48)), SizeToContent=SizeToContent.Height, Owner=Window,
            WindowStartupLocation=WindowStartupLocation.CenterOwner, WindowStyle=WindowStyle.None, ResizeMode=ResizeMode.NoResize,
            AllowsTransparency=true, Background=System.Windows.Media.Brushes.Transparent, ShowInTaskbar=false,
            UseLayoutRounding=true, SnapsToDevicePixels=true, FontFamily=Window.FontFamily, FlowDirection=Window.FlowDirection,
            Foreground=Brush("#EDF5F1")
        };
        dialog.Resources.MergedDictionaries.Add(Window.Resources);
        var panel = new StackPanel();
        var header = new DockPanel { LastChildFill=true };
        var close = new Button { Content=Icons.Make("close", "#93A9A2"), Width=30, Height=30, Padding=new Thickness(6), Background=System.Windows.Media.Brushes.Transparent,
                                 BorderThickness=new Thickness(0), VerticalAlignment=VerticalAlignment.Top, ToolTip=A("Cancel","إلغاء") };
        AutomationProperties.SetName(close, A("Cancel","إلغاء"));
        // Setting DialogResult also closes a window shown with ShowDialog.
        close.Click += delegate { dialog.DialogResult=false; };
        DockPanel.SetDock(close, Dock.Right);
        header.Children.Add(close);
        var iconBorder = new Border { Width=44, Height=44, CornerRadius=new CornerRadius(13), Background=Brush("#302026"), BorderBrush=Brush("#513137"), BorderThickness=new Thickness(1), Child=Icons.Make("delete", "#E9A1A6"), Margin=new Thickness(0,0,14,0) };
        DockPanel.SetDock(iconBorder, Dock.Left);
        header.Children.Add(iconBorder);
        var titleText = Text(A("Delete download?","حذف التنزيل؟"), 20, "#F1F6F4");
        titleText.FontWeight=FontWeights.SemiBold; titleText.VerticalAlignment=VerticalAlignment.Center; header.Children.Add(titleText);
        panel.Children.Add(header);
        var title = Text(job.Entry.Name, 15, "#DCE8E3");
        title.FontWeight=FontWeights.SemiBold; title.TextWrapping=TextWrapping.NoWrap; title.TextTrimming=TextTrimming.CharacterEllipsis; title.ToolTip=job.Entry.Name;
        // The name is always laid out left to right so mixed titles keep their order, but it is
        // aligned to the right in the Arabic interface.
        title.FlowDirection = FlowDirection.LeftToRight; title.TextAlignment = UiText.IsArabic ? TextAlignment.Right : TextAlignment.Left;
        panel.Children.Add(new Border { Background=Brush("#101A20"), BorderBrush=Brush("#26383F"), BorderThickness=new Thickness(1), CornerRadius=new CornerRadius(10),
                                        Padding=new Thickness(14,12,14,12), Margin=new Thickness(0,22,0,12), Child=title });
        var question = Text(A("This removes the saved video from this device. You’ll need the internet to download it again.","سيُحذف الفيديو المحفوظ من الجهاز. ستحتاج إلى الاتصال بالإنترنت لتنزيله مجددًا."), 14, "#A7BAB2");
        question.Padding=new Thickness(0,3,0,3);
        panel.Children.Add(question);
        var buttons = new Grid { Margin=new Thickness(0,24,0,0) };
        buttons.ColumnDefinitions.Add(new ColumnDefinition());
        buttons.ColumnDefinitions.Add(new ColumnDefinition { Width=new GridLength(12) });
        buttons.ColumnDefinitions.Add(new ColumnDefinition());
        var remove = new Button { Content=A("Delete download","حذف التنزيل"), Height=42, HorizontalAlignment=HorizontalAlignment.Stretch, HorizontalContentAlignment=HorizontalAlignment.Center, Background=Brush("#B64F59"), Foreground=Brush("#FFFFFF") };
        remove.Click += delegate { dialog.DialogResult=true; };
        buttons.Children.Add(remove);
        // Cancel is both the default and the cancel button, so Enter and Esc both decline the
        // deletion. The Loaded handler also gives it focus.
        var cancel = new Button { Content=A("Cancel","إلغاء"), Height=42, HorizontalAlignment=HorizontalAlignment.Stretch, HorizontalContentAlignment=HorizontalAlignment.Center, Background=Brush("#23323A"), IsCancel=true, IsDefault=true };
        cancel.Click += delegate { dialog.DialogResult=false; };
        Grid.SetColumn(cancel, 2);
        buttons.Children.Add(cancel);
        panel.Children.Add(buttons);
        // The outer margin leaves room inside the transparent, borderless window for the drop
        // shadow.
        dialog.Content = new Border {
            Background=Brush("#142027"), BorderBrush=Brush("#34464E"), BorderThickness=new Thickness(1), CornerRadius=new CornerRadius(18), Padding=new Thickness(24), Margin=new Thickness(14),
            Effect=new DropShadowEffect { BlurRadius=24, ShadowDepth=5, Opacity=.32, Color=Colors.Black }, Child=panel
        };
        // A borderless window has no title bar, so dragging starts from the header text or
        // background. Clicks on the close button or icon do not move the window.
        header.MouseLeftButtonDown += delegate(object s,MouseButtonEventArgs e){ if(e.OriginalSource is TextBlock || e.OriginalSource==header) { dialog.DragMove(); e.Handled=true; } };
        dialog.Loaded += delegate { cancel.Focus(); };
        return dialog;
    }

    /// <summary>
    /// The signature joins every job's id, status and error in snapshot order. Any added, removed
    /// or reordered job, or any status or error change, forces a full redraw through DrawDownloads.
    /// Otherwise only the row updaters registered in downloadRows run, for cheap progress
    /// refreshes.
    /// </summary>
    void UpdateDownloads() {
        if(downloadPanel == null || downloads == null) return;
        var jobs = downloads.Snapshot();
        string signature=string.Join("|",jobs.Select(j=>j.Id+":"+j.Status+":"+j.Error));
        if(signature!=downloadSignature) { DrawDownloads(); return; }
        foreach(var j in jobs) { Action<DownloadJob>action; if(downloadRows.TryGetValue(j.Id,out action)) action(j); }
    }
}
}
