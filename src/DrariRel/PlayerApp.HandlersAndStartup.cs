/*
 * Connects the player window's timer, seek-bar and menu handlers, and drives startup and shutdown.
 * Startup waits for the window to load, then runs OpenStartup inside Run. Run owns the shared busy
 * flag, disables the sidebar and connect buttons while an action runs, and reports failures.
 * OpenStartup picks the first screen: an offline download library, activation, a local file from
 * --open, the remembered account, or home. Closing cancels the first close request, waits for busy
 * to clear, disposes resources, saves state, then closes again.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace DrariRel
{
    public sealed partial class PlayerApp
    {
        private void TimerTick(object s, EventArgs e) { Tick(); }
        /// <summary>
        /// Stopping the timer first means each tick filters the library once; it filters again only
        /// if the timer is restarted.
        /// </summary>
        private void SearchTick(object s, EventArgs e) { searchTimer.Stop(); ApplyLibraryFilter(); }
        private async void Closing(object s, System.ComponentModel.CancelEventArgs e)
        {
            if (reallyClose) return;
            // The first close request is always cancelled so the async cleanup can run. When it is
            // done, reallyClose is set and Close is called again, and that second call passes
            // through the reallyClose check above.
            e.Cancel = true;
            // A second close request during the awaited cleanup is cancelled and ignored.
            if (closing) return;
            // If the user declines, the close stays cancelled and no state changes.
            if (!ConfirmClose()) return;
            closing = true;
            // Cancelling the shared request token makes a running action end with
            // OperationCanceledException, so Run clears busy and the polling loop below can
            // finish.
            request.Cancel();
            CancelArtwork();
            timer.Stop(); searchTimer.Stop(); CancelStartupAnimation();
            while (busy) await Task.Delay(50);
            await DisposeSlots();
            await CloseDownloads();
            SaveState();
            if (client != null) client.Dispose();
            // Set before closing again, so the re-entered handler returns at the top without
            // cancelling.
            reallyClose = true;
            await Window.Dispatcher.InvokeAsync(() => Window.Close());
        }
        /// <summary>
        /// Committing on press makes a plain click jump to the pointer. Mouse capture keeps move
        /// and release events coming while the pointer is outside the slider.
        /// </summary>
        private void SeekStart(object sender, MouseButtonEventArgs e) { if (!seek.IsEnabled) return; dragging = true; seek.Focus(); seek.CaptureMouse(); UpdateSeekPointer(e); CommitSeek(); e.Handled = true; }
        private void SeekMove(object sender, MouseEventArgs e) { if (dragging && e.LeftButton == MouseButtonState.Pressed) { UpdateSeekPointer(e); e.Handled = true; } }
        private void SeekEnd(object sender, MouseButtonEventArgs e) { if (!dragging) return; UpdateSeekPointer(e); CommitSeek(); dragging = false; seek.ReleaseMouseCapture(); e.Handled = true; }
        /// <summary>
        /// Ends an active drag with a final commit but does not release capture.
        /// </summary>
        private void SeekMouseUp(object s, MouseEventArgs e) { if (dragging) { CommitSeek(); dragging = false; } }
        /// <summary>
        /// Value changes seek only when the slider has keyboard focus. Changes while tickUpdating
        /// is set, or during a mouse drag, are ignored.
        /// </summary>
        private void SeekValue(object s, RoutedPropertyChangedEventArgs<double> e) { if (!tickUpdating && !dragging && seek.IsKeyboardFocusWithin) CommitSeek(); }

        private Task AudioTracks() { return Tracks(false); }
        private Task SubtitleTracks() { return Tracks(true); }
        /// <summary>
        /// Task.FromResult wraps these synchronous actions so they match the Task-returning form
        /// that actions such as RestoreSavedLibrary and Logout are passed in.
        /// </summary>
        private Task FullscreenAction() { ToggleFullscreen(); return Task.FromResult(0); }
        private Task SkipBack() { Skip(-10000); return Task.FromResult(0); }
        private Task SkipForward() { Skip(10000); return Task.FromResult(0); }
        private static void NoOp() { }
        private Task NavigateLive() { return Navigate("live"); }
        private Task NavigateMovies() { return Navigate("movie"); }
        private Task NavigateSeries() { return Navigate("series"); }
        private Task NavigateFavorites() { return Navigate("favorites"); }
        private Task NavigateRecent() { return Navigate("recent"); }
        private Task NavigateContinue() { return Navigate("continue"); }
        private Task UseEnglish() { return ChangeLanguage("en"); }
        private Task UseArabic() { return ChangeLanguage("ar"); }
        private Task ShowSubscriptionCenter() { ShowActivation(2, true); return Task.FromResult(0); }
        private Task ShowReferralCenter() { ShowActivation(4, true); return Task.FromResult(0); }
        private void PreferenceDragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e) { PreferenceChanged(); }

        public void Startup(string[] args)
        {
            // The animation starts before Run. Run returns at once if busy or closing is already
            // set.
            Window.Loaded += delegate { StartStartupAnimation(); Run(async delegate
            {
                Exception startupError = null;
                try { await OpenStartup(args); }
                catch (Exception ex) { startupError = ex; }
                // Runs even when OpenStartup threw, so the login grid appears whenever the shell
                // is not visible.
                if (C<Grid>("Shell").Visibility != Visibility.Visible) C<Grid>("Login").Visibility = Visibility.Visible;
                await FinishStartup();
                // Rethrowing after FinishStartup lets Run report the error while the UI is already
                // settled.
                if (startupError != null) throw startupError;
            }); };
        }

        private async Task OpenStartup(string[] args)
        {
            // The offline shortcut is skipped for a subscription launch, for either argument, or
            // when the license is inactive.
            if (!launchSubscription && ValueArg(args, "--open") == null && ValueArg(args, "--test-server") == null && license.Active)
            {
                // A valid paid install with a ready download should be useful offline
                // immediately rather than waiting for a playlist/subscription refresh or login.
                var restored = rememberedAccount;
                // A vault load failure is ignored. restored stays null and startup falls through
                // to the normal path.
                if (restored == null) { try { restored = Vault.Load(Path.Combine(dataDirectory, "download-profile.bin")); } catch { } }
                // The download index folder is named after the stem of the account's user-state
                // file name.
                if (restored != null && File.Exists(Path.Combine(dataDirectory, "downloads", Path.GetFileNameWithoutExtension(UserState.FilePath(dataDirectory, restored)), "index.bin")))
                {
                    account = restored;
                    // An empty password leaves client null, so the session works from downloads
                    // only.
                    if (!String.IsNullOrEmpty(restored.Password)) client = new XtreamClient(account);
                    BeginSession();
                    // With no ready download job, startup continues to the activation check with
                    // account already set.
                    if (downloads != null && downloads.Snapshot().Any(j => j.Status == "ready")) { await ShowHome(); return; }
                }
            }
            // A false result returns and leaves whatever screen EnsureActive chose. An exception
            // shows activation with code -1.
            try { if (!await EnsureActive(true)) return; }
            catch { ShowActivation(-1, false); return; }
            if (launchSubscription) { ShowActivation(0, false); return; }
            var open = ValueArg(args, "--open");
            if (open != null && File.Exists(open))
            {
                // The local file opens only after the intro finishes.
                await startupIntro.Task;
                await OpenLocal(open);
            }
            else if (rememberedAccount != null) await RestoreSavedLibrary();
            else await ShowHome();
        }
        private async Task RestoreSavedLibrary()
        {
            // The Try again button also reaches this method, so activation is checked again each
            // time.
            if (rememberedAccount == null || !await EnsureActive(false)) return;
            // Disposes any earlier client, such as one created by the offline shortcut.
            if (client != null) client.Dispose();
            account = rememberedAccount;
            client = new XtreamClient(account);
            BeginSession();
            page.Content = LoadingIndicator(A("Opening your library…", "جارٍ فتح مكتبتك…"), false);
            try
            {
                // Cancellation is rethrown so Run swallows it quietly instead of this method
                // showing the offline panel.
                await client.AuthenticateAsync(request.Token);
                UpdateAccountLabels(); await ShowHome();
            }
            catch (OperationCanceledException) { throw; }
            catch (Exception ex)
            {
                var panel = new StackPanel { VerticalAlignment = VerticalAlignment.Center, MaxWidth = 560 };
                panel.Children.Add(Text(A("Your library is saved", "مكتبتك محفوظة"), 27, "#EEF2F8"));
                // PlayerException messages go through UiText.Error; any other error gets the
                // generic offline text.
                var note = Text(ex is PlayerException ? UiText.Error(ex.Message) : A("Unable to connect right now. Try again when you are online.", "تعذر الاتصال حاليًا. حاول مجددًا عند عودة الإنترنت."), 15, "#A0ADBF");
                note.Margin = new Thickness(0, 14, 0, 22); panel.Children.Add(note);
                panel.Children.Add(Button(A("Try again", "حاول مجددًا"), RestoreSavedLibrary, true));
                var signIn = Button(L("Sign out"), Logout, false); signIn.Margin = new Thickness(0, 12, 0, 0); panel.Children.Add(signIn);
                page.Content = panel;
            }
        }

        private async Task Run(Func<Task> action)
        {
            // A request that arrives while busy or closing is dropped, not queued.
            if (busy || closing) return;
            busy = true;
            ScheduleActionLoading(++busyGeneration);
            C<FrameworkElement>("Sidebar").IsEnabled = false;
            C<Button>("Connect").IsEnabled = false;
            C<Button>("LocalLogin").IsEnabled = false;
            try
            {
                // Neither cancellation nor any other exception escapes, so the finally block
                // always restores the controls.
                try { await action(); } catch (OperationCanceledException) { }
                catch (Exception ex) { Report(ex); }
            }
            finally
            {
                busy = false;
                if (actionLoading != null) actionLoading.Visibility = Visibility.Collapsed;
                // While closing, the controls stay disabled so no new action starts during
                // shutdown.
                if (!closing)
                {
                    C<FrameworkElement>("Sidebar").IsEnabled = true;
                    C<Button>("Connect").IsEnabled = true;
                    C<Button>("LocalLogin").IsEnabled = true;
                }
            }
        }
    }
}
