/*
 * Drives the player's downloads and its playback settings panel. All download work goes through
 * the store held in the shared `downloads` field: StartDownload checks for a finished copy, the
 * subscription and the provider connection before it adds a job and caches its poster.
 * DownloadRowState ties one job's row to play, pause or resume and removal, and redraws its label,
 * estimate and progress bar. PlaybackSettings writes slider and combo box changes into the shared
 * `saved` preferences, applies them, and reports them through PreferenceChanged.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DrariRel
{
    public sealed partial class PlayerApp
    {
        async Task CloseDownloads()
        {
            if (downloads == null) return;
            // The field is cleared before the await, so a second call made while Close is running
            // returns early instead of closing the same store twice.
            DownloadStore store=downloads; downloads=null; await store.Close();
        }

        async Task StartDownload(Entry e)
        {
            // A finished copy short-circuits everything, including the subscription check; only
            // the buttons are refreshed and a notice shown.
            if (downloads != null && downloads.Ready(e)!=null) { UpdateDownloadButtons(); DownloadNotice(A("Already downloaded","تم تنزيل الفيديو بالفعل"),e.Name,false); return; }
            if (!await RequireDownloadSubscription()) return;
            if (client == null) throw new PlayerException(A("Connect your provider before downloading.","اربط خدمة المشاهدة قبل التنزيل."));
            // Movie details are loaded with the current request token before the job is added,
            // only when they are not loaded yet.
            if (e.Kind=="movie" && !e.InformationLoaded) await client.LoadMovieInformation(e, request.Token);
            InitializeDownloads();
            // InitializeDownloads can leave the store null, and then the stored storage error is
            // raised.
            if (downloads == null) throw new PlayerException(downloadStorageError);
            // When a library with a source entry is open, its name is passed; otherwise the
            // entry's own name is. The account expiry epoch goes with the job.
            string id = downloads.Add(e,currentLibrary!=null && currentLibrary.SourceEntry!=null ? currentLibrary.SourceEntry.Name : e.Name, account.ExpirationEpoch);
            CacheDownloadPoster(downloads, id, e.Artwork);
            UpdateDownloadButtons();
            DownloadNotice(A("Download started","بدأ التنزيل"), e.Name + " — " + A("You can follow its progress in Downloads.","يمكنك متابعة النسبة والوقت المتبقي في التنزيلات."));
        }

        async Task ShowDownloads()
        {
            if (statePath==null) BeginSession(); if (downloads==null) InitializeDownloads();
            // Clearing the return targets keeps the next navigation from going back to a library
            // or to the player.
            await Prepare("downloads"); currentLibrary=playbackReturn=null; downloadReturn=false; C<Grid>("Shell").Visibility=Visibility.Visible; C<Grid>("Login").Visibility=Visibility.Collapsed;
            downloadPanel=new StackPanel{MaxWidth=1100,Margin=new Thickness(0,8,0,20)}; downloadScroll=new ScrollViewer{Content=downloadPanel,VerticalScrollBarVisibility=ScrollBarVisibility.Auto};
            page.Content=downloadScroll;
            DrawDownloads();
            // License errors are ignored. The list is drawn before the check and redrawn after it
            // only if the user is still in the downloads section, since the await lets them move
            // elsewhere.
            try { await license.Ensure(true); } catch {}
            if (section=="downloads") DrawDownloads();
        }

        async Task PlayDownload(DownloadJob j)
        {
            // The flag is set before ShowPlayer runs and cleared again if it throws, so a failed
            // start does not leave playback set to return to downloads.
            downloadReturn=true;
            try { await ShowPlayer(j.Entry); } catch { downloadReturn=false; throw; }
        }

        sealed class DownloadRowState
        {
            public bool running;
            public TextBlock label, estimate;
            public ProgressBar progress;
            public PlayerApp app;
            public DownloadJob j;

            public async Task Start()
            {
                // One button serves three cases: a ready job plays, a running one pauses, and any
                // other resumes after the subscription check.
                if (j.Status=="ready") await app.PlayDownload(j);
                else if (running) { await app.downloads.Pause(j.Id); app.DownloadNotice(A("Download paused","أُوقف التنزيل مؤقتًا"), A("Your progress is saved: ","حُفظ التقدم: ")+j.Entry.Name); }
                else { if (!await app.RequireDownloadSubscription()) return; app.downloads.Resume(j.Id); app.DownloadNotice(A("Resuming download","جارٍ استكمال التنزيل"), A("Continuing from saved progress: ","المتابعة من الجزء المحفوظ: ")+j.Entry.Name); }
                if (app.section=="downloads") app.DrawDownloads();
            }

            public async Task Remove()
            {
                Window dialog=app.DownloadRemovalDialog(j); app.ShowModal(dialog);
                // Only an explicit true result removes the job; cancelling or closing the dialog
                // leaves it.
                if (dialog.DialogResult==true) { await app.downloads.Remove(j.Id); app.DrawDownloads(); }
            }

            public void Refresh(DownloadJob x)
            {
                // When Total is zero or less, only the received size is shown.
                label.Text=app.DownloadStatus(x)+" · "+DownloadSize(x.Received)+(x.Total>0?" / "+DownloadSize(x.Total):"");
                estimate.Text=app.DownloadProgressText(x);
                // A negative percent means progress is unknown. While downloading, it shows a
                // moving bar, and the value is clamped to 0 in every case.
                progress.IsIndeterminate=x.Status=="downloading" && x.ProgressPercent<0;
                progress.Maximum=100; progress.Value=Math.Max(0,x.ProgressPercent);
            }
        }

        sealed class PlaybackSettings
        {
            public TextBlock boostValue;
            public Slider boost;
            public ComboBox buffer;
            public TextBlock networkHint;
            public Action updateHint;
            public ComboBox shape;
            public TextBlock savedLabel;
            public Button forget;
            public PlayerApp app;

            public void BoostChanged(object sender, RoutedPropertyChangedEventArgs<double> args)
            {
                // Rounding feeds the flag: 100.4 gives 100 and SoundBoost false, while 101 sets it
                // true.
                app.saved.AudioBoostPercent=(int)Math.Round(boost.Value);
                app.saved.SoundBoost=app.saved.AudioBoostPercent>100;
                boostValue.Text=app.saved.AudioBoostPercent.ToString(CultureInfo.InvariantCulture)+"%";
                app.ApplyVolumes();
                // While the slider holds mouse capture, the volume still updates but the
                // preference change is not reported.
                if (!boost.IsMouseCaptureWithin) app.PreferenceChanged();
            }

            public Task ResetBoost()
            {
                // Setting Value raises ValueChanged when the value differs, so BoostChanged does
                // the saving and applying.
                boost.Value=100;
                return Task.FromResult(0);
            }

            public void UpdateNetworkHint()
            {
                string[] hints={A("For a stable connection and the shortest delay.","للاتصال المستقر وأقل تأخير ممكن."),A("A good balance between startup speed and stability.","توازن مناسب بين سرعة التشغيل واستقراره."),A("Try this if playback pauses on a weak connection.","جرّب هذا الخيار إذا توقف البث على اتصال ضعيف."),A("For frequent interruptions; starting a stream takes longer.","للانقطاعات المتكررة؛ قد يستغرق بدء البث وقتًا أطول.")};
                // Math.Max turns a missing selection (-1) into the first hint; the hints follow
                // the order of the buffer choices.
                networkHint.Text=hints[Math.Max(0,buffer.SelectedIndex)]+A(" Applies to the next stream."," يُطبق على البث التالي.");
            }

            public void BufferChanged(object sender, SelectionChangedEventArgs args)
            {
                if (buffer.SelectedIndex<0) return;
                // The index picks a buffer length, for example index 2 gives 3000 ms.
                app.saved.BufferMs=new[]{500,1400,3000,6000}[buffer.SelectedIndex];
                updateHint();
                app.PreferenceChanged();
            }

            public void ShapeChanged(object sender, SelectionChangedEventArgs args)
            {
                if (shape.SelectedIndex<0) return;
                // The first choice is stored as an empty string; every other choice stores the
                // selected item itself.
                app.aspect=shape.SelectedIndex==0?"":(string)shape.SelectedItem;
                app.saved.Aspect=app.aspect;
                app.PreferenceChanged();
            }

            public Task ForgetSignIn()
            {
                // Only the stored sign-in and the remembered form fields are cleared; the live
                // session is left connected.
                Vault.Forget(app.vaultPath);
                app.rememberedAccount=null;
                app.C<PasswordBox>("Password").Clear();
                app.C<CheckBox>("Remember").IsChecked=false;
                savedLabel.Text=A("Saved sign-in removed. Your current session is still connected.","تمت إزالة بيانات الدخول. جلستك الحالية ما زالت متصلة.");
                forget.IsEnabled=false;
                return Task.FromResult(0);
            }
        }
    }
}
