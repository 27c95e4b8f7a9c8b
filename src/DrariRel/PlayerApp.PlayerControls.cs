/*
 * Hosts video playback and drives its controls: video slots, the seek bar, volume and mute,
 * keyboard shortcuts and the audio and subtitle track dialog. Tick is the periodic heartbeat that
 * reads each slot's engine state into the UI, applies deferred resumes and saves positions and
 * state on a tick-count cadence. The slots list, mainSlot, the saved settings and the seek fields
 * are shared by every method here. CommitSeek and Tick cooperate: a committed seek sets
 * pendingSeek and seekCommitted, and Tick then leaves the slider alone until the engine catches up
 * or gives up.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Forms.Integration;
using Microsoft.Win32;

namespace DrariRel {
  public sealed partial class PlayerApp {
    #region Commands, source flow and player

    /// <summary>
    /// Wraps a dark WinForms panel in a WindowsFormsHost so an engine can render into a native
    /// surface. The host is forced left-to-right so the window's flow direction does not apply to
    /// the video. Adding the slot to slots is what makes Tick and ApplyVolumes process it.
    /// </summary>
    private VideoSlot CreateVideo(){
      System.Windows.Forms.Panel surface=new System.Windows.Forms.Panel{BackColor=System.Drawing.Color.FromArgb(15,18,25),Dock=System.Windows.Forms.DockStyle.Fill};
      WindowsFormsHost host=new WindowsFormsHost{Child=surface,FlowDirection=FlowDirection.LeftToRight};
      VideoSlot slot=new VideoSlot{Host=host,Surface=surface}; slots.Add(slot); return slot;
    }

    /// <summary>
    /// playerOpening keeps the loading indicator on for the whole Play call. The finally block
    /// clears it even if Play throws, and leaves the indicator showing only while the main engine
    /// is still opening or buffering.
    /// </summary>
    private async Task ShowPlayer(Entry entry){await Prepare("player");playerOpening=true;UpdatePlayerLoading(true);try{await Play(entry,false);}finally{playerOpening=false;UpdatePlayerLoading(mainSlot!=null&&mainSlot.Engine!=null&&(mainSlot.Engine.State==PlaybackState.Opening||mainSlot.Engine.State==PlaybackState.Buffering));}}
    /// <summary>
    /// Maps the pointer's X within the slider's track, allowing for thumb width, to a slider value,
    /// and previews that time on the clock. For example, with Minimum 0, Maximum 1000, value 250
    /// and a 3,600,000 ms length, the clock shows 15:00.
    /// </summary>
    private void UpdateSeekPointer(MouseEventArgs e){Track track=seek.Template.FindName("PART_Track",seek) as Track;if(track==null||track.ActualWidth<=0)return;double adjusted=Timeline.Fraction(e.GetPosition(track).X,track.ActualWidth,track.Thumb==null?0:track.Thumb.ActualWidth);seek.Value=seek.Minimum+adjusted*(seek.Maximum-seek.Minimum);if(mainSlot!=null&&mainSlot.Engine!=null)clock.Text=Format((long)(seek.Value/seek.Maximum*mainSlot.Engine.Length));}
    /// <summary>
    /// Clearing PendingResume stops Tick from jumping back to a stored resume point after the user
    /// seeks. pendingSeek and seekCommitted stop Tick snapping the slider back before the engine
    /// reports the new time.
    /// </summary>
    private void CommitSeek(){if(mainSlot==null||mainSlot.Engine==null||!mainSlot.Engine.Seekable||mainSlot.Engine.Length<=0)return;mainSlot.PendingResume=0;long target=Timeline.Time((seek.Value-seek.Minimum)/(seek.Maximum-seek.Minimum),mainSlot.Engine.Length);pendingSeek=target;seekCommitted=DateTime.UtcNow;mainSlot.Engine.Time=target;}
    /// <summary>
    /// Clamps the target to between 0 and 100 ms before the end. For example, with length 60,000
    /// and time 55,000, +10,000 gives 59,900, and -10,000 from time 5,000 gives 0.
    /// </summary>
    private void Skip(long ms){if(mainSlot==null||mainSlot.Engine==null||!mainSlot.Engine.Seekable)return;mainSlot.Engine.Time=Math.Max(0,Math.Min(mainSlot.Engine.Length-100,mainSlot.Engine.Time+ms));}
    #endregion
    #region Volume and positions
    /// <summary>
    /// inlineLive gives a tighter left margin and a 64-wide slider instead of 100.
    /// lastAudibleVolume is seeded only from a non-zero saved volume.
    /// </summary>
    private StackPanel CreateVolumeControls(bool inlineLive){
      StackPanel row=Row();
      muteButton=new Button{Width=42,Height=42,Padding=new Thickness(8),HorizontalContentAlignment=System.Windows.HorizontalAlignment.Center,VerticalContentAlignment=System.Windows.VerticalAlignment.Center,Margin=new Thickness(inlineLive?4:16,0,8,0),VerticalAlignment=System.Windows.VerticalAlignment.Center,Cursor=System.Windows.Input.Cursors.Hand};
      muteButton.Click+=delegate{if(!closing)ToggleMute();};AutomationProperties.SetAutomationId(muteButton,"PlaybackMute");
      row.Children.Add(muteButton);
      if(saved.Volume>0)lastAudibleVolume=saved.Volume;
      volume=new Slider{Minimum=0,Maximum=100,Value=saved.Volume,Width=inlineLive?64:100,VerticalAlignment=System.Windows.VerticalAlignment.Center,ToolTip=UiText.Get("Volume")};AutomationProperties.SetName(volume,UiText.Get("Volume"));
      // Any slider move persists the volume and clears muted; dragging to 0 leaves
      // lastAudibleVolume at its previous audible value.
      volume.ValueChanged+=delegate{saved.Volume=(int)volume.Value;if(saved.Volume>0)lastAudibleVolume=saved.Volume;muted=false;ApplyVolumes();RefreshMuteButton();};
      RefreshMuteButton();
      row.Children.Add(volume);return row;
    }
    private void ToggleMute(){muted=!muted;ApplyVolumes();RefreshMuteButton();if(status!=null)status.Text=UiText.Get(muted?"Sound muted. Press M to unmute.":"Sound on.");}
    /// <summary>
    /// The button shows as muted when either the mute flag is set or the saved volume is 0, so both
    /// routes give the same icon, tooltip and help text.
    /// </summary>
    private void RefreshMuteButton(){if(muteButton==null)return;bool effectivelyMuted=muted||saved.Volume==0;Icons.Set(muteButton,effectivelyMuted?"mute":"volume",UiText.Get(effectivelyMuted?"Unmute (M)":"Mute (M)"));muteButton.Background=(System.Windows.Media.Brush)Brush("#202C3E");muteButton.Foreground=(System.Windows.Media.Brush)Brush("#EEF2F8");AutomationProperties.SetHelpText(muteButton,UiText.Get(effectivelyMuted?"Sound muted. Press M to unmute.":"Sound on."));}
    /// <summary>
    /// Only the slot at index activeAudio gets the saved volume; every other slot is set to 0, so
    /// at most one slot is audible. Audio boost is applied to every slot with an engine.
    /// </summary>
    private void ApplyVolumes(){for(int i=0;i<slots.Count;i++)if(slots[i].Engine!=null){slots[i].Engine.Volume=!muted&&i==activeAudio?saved.Volume:0;slots[i].Engine.SetAudioBoost(saved.AudioBoostPercent);}}
    /// <summary>
    /// Slots never seen playing or paused, and slots flagged RestartFromBeginning, are skipped. A
    /// negative engine time is not stored, and the position is remembered as not finished.
    /// </summary>
    private void SavePosition(VideoSlot slot){if(slot==null||slot.Engine==null||slot.Entry==null||!slot.WasPlaying||slot.RestartFromBeginning)return;long time=slot.Engine.Time,length=slot.Engine.Length;if(time>=0)saved.Remember(slot.Entry,time,length,false);}
    #endregion
    #region Time format, tick, keyboard and tracks

    /// <summary>
    /// Negative input clamps to zero. Under an hour the format is mm:ss, so 65,000 ms gives 01:05.
    /// From one hour up, unpadded total hours are prefixed, so 3,725,000 ms gives 1:02:05.
    /// </summary>
    private static string Format(long ms)
    {
      if (ms < 0) ms = 0;
      TimeSpan time = TimeSpan.FromMilliseconds(ms);
      return time.TotalHours >= 1 ? (int)time.TotalHours + time.ToString(@"\:mm\:ss") : time.ToString(@"mm\:ss");
    }
    /// <summary>
    /// The tick counter sets the cadence. Every 5th tick checks the subscription and watch
    /// reporting, every 15th saves positions of playing or paused slots, and every 45th saves
    /// state. Volumes are reapplied on every tick.
    /// </summary>
    private void Tick()
    {
      if(closing)return;ticks++;
      if(ticks%5==0){CheckSubscriptionStatus();WatchReportingLoop();}
      UpdateImmersiveIdle();ApplyVolumes();
      foreach(var slot in slots.ToArray())
      {
        var e=slot.Engine;if(e==null)continue;
        if(slot.Entry!=null&&slot.Entry.Kind!="live"&&e.Length>0)slot.Entry.DurationSeconds=e.Length/1000;
        // WasPlaying gates both completion recording and position saves, and stays unset while a
        // slot is marked RestartFromBeginning.
        int state=e.State;if(state==PlaybackState.Playing||state==PlaybackState.Paused){if(!slot.RestartFromBeginning)slot.WasPlaying=true;}
        if(e.Length>0)slot.Duration=e.Length;
        // CompletionRecorded makes the finished record happen once per slot. It stores the full
        // length as the position.
        if(state==PlaybackState.Ended&&slot.WasPlaying&&!slot.CompletionRecorded){saved.Remember(slot.Entry,Math.Max(0,e.Length),e.Length,true);slot.CompletionRecorded=true;SaveState();}
        // A resume point waits until the engine is seekable and its length exceeds the target,
        // then it is cleared so it applies once.
        if(slot.PendingResume>0&&e.Seekable&&e.Length>slot.PendingResume){e.Time=slot.PendingResume;slot.PendingResume=0;}
        if(slot.Status!=null)slot.Status.Text=slot.Entry==null?UiText.Get("Choose a channel"):slot.Entry.Name+(state==PlaybackState.Error?UiText.Get(" · Unavailable"):(state==PlaybackState.Opening||state==PlaybackState.Buffering)?UiText.Get(" · Loading"):"");
        if(slot.PauseButton!=null)Icons.Set(slot.PauseButton,state==PlaybackState.Playing?"pause":"play",UiText.Get(state==PlaybackState.Playing?"Pause":"Play"));
        if(slot==mainSlot&&seek!=null)
        {
          bool seekable=!slot.RestartFromBeginning&&e.Seekable&&e.Length>0;seek.IsEnabled=seekable;seekBack.IsEnabled=seekable;seekForward.IsEnabled=seekable;
          // A pending seek ends when the engine time is within 800 ms of it, when 2 seconds have
          // passed since the commit, or when seeking is no longer possible.
          if(pendingSeek>=0&&(Math.Abs(e.Time-pendingSeek)<800||(DateTime.UtcNow-seekCommitted).TotalSeconds>2||!seekable))pendingSeek=-1;
          // The slider uses a fixed 0 to 1000 scale here. For example, 30,000 ms of 120,000 gives
          // 250. The tickUpdating flag is raised only around this programmatic change.
          if(!dragging&&pendingSeek<0){tickUpdating=true;seek.Value=seekable?Math.Max(0,Math.Min(1000,1000.0*e.Time/e.Length)):0;tickUpdating=false;}
          // While dragging or waiting on a seek, the clock shows the slider's time rather than the
          // engine's.
          clock.Text=slot.RestartFromBeginning?"00:00":Format(dragging||pendingSeek>=0?Timeline.Time(seek.Value/seek.Maximum,e.Length):e.Length>0?Math.Min(e.Time,e.Length):e.Time);
          nowTitle.Text=slot.Entry.Kind=="live"?UiText.Get("LIVE"):(slot.Duration>0?Format(slot.Duration):"--:--");
          bool playing=state==PlaybackState.Playing&&!slot.RestartFromBeginning;Icons.Set(playPause,playing?"pause":"play",UiText.Get(playing?"Pause (Space)":"Play (Space)"));
          UpdatePlayerLoading(playerOpening||slot.Starting||state==PlaybackState.Opening||state==PlaybackState.Buffering);
          if(state==PlaybackState.Error)status.Text=UiText.Get("This stream could not be played. Check the provider, format and connection limit, then press Play to retry.");
          else if(state==PlaybackState.Ended){status.Text="";if(!busy&&slot.WasPlaying)OfferNextEpisode();}else status.Text="";
          // An empty status is hidden rather than collapsed, so it keeps its space in the layout;
          // in fullscreen it is collapsed.
          status.ToolTip=status.Text;status.Visibility=fullscreen?Visibility.Collapsed:(string.IsNullOrEmpty(status.Text)?Visibility.Hidden:Visibility.Visible);
        }
        if(ticks%15==0&&(state==PlaybackState.Playing||state==PlaybackState.Paused))SavePosition(slot);
      }
      if(ticks%45==0&&slots.Count>0)SaveState();
    }

    private void ToggleFullscreen(){if(fullscreen)ExitImmersive();else EnterImmersive();}
    /// <summary>
    /// An open activation gate blocks every shortcut. Escape still leaves fullscreen even when an
    /// input control has focus. M works while busy, but the other keys do not.
    /// </summary>
    private void Keys(object sender,System.Windows.Input.KeyEventArgs e)
    {
      if(activationGate!=null&&activationGate.Visibility==Visibility.Visible)return;
      if(e.Key==Key.Escape&&fullscreen){ToggleFullscreen();e.Handled=true;return;}
      if(Keyboard.FocusedElement is TextBox||Keyboard.FocusedElement is PasswordBox||Keyboard.FocusedElement is ComboBox||Keyboard.FocusedElement is Slider)return;
      if(mainSlot==null)return;
      if(e.Key==Key.M){ToggleMute();e.Handled=true;return;}
      if(busy)return;
      if(e.Key==Key.Space){e.Handled=true;Run(TogglePause);}
      else if(e.Key==Key.Left){Skip(-10000);e.Handled=true;}
      else if(e.Key==Key.Right){Skip(10000);e.Handled=true;}
      else if(e.Key==Key.F){ToggleFullscreen();e.Handled=true;}
      else if(e.Key==Key.Escape){e.Handled=true;Run(ReturnToLibrary);}
    }

    /// <summary>
    /// Lists the engine's tracks for the chosen kind in a modal dialog. Key -1 is shown as Off, and
    /// if no key is 0 or above, a notice replaces the list. The combo box items follow the same
    /// order as trackItems, so a selected index maps back to its track key. A completed task is
    /// returned because ShowModal blocks until the dialog closes.
    /// </summary>
    private Task Tracks(bool subtitles)
    {
      if(mainSlot==null||mainSlot.Engine==null)return Task.FromResult(0);
      Window tracksDialog=new Window{Title=UiText.Get(subtitles?"Subtitles":"Audio track"),Width=420,SizeToContent=System.Windows.SizeToContent.Height,ResizeMode=ResizeMode.NoResize,WindowStartupLocation=WindowStartupLocation.CenterOwner,Owner=Window,Background=(System.Windows.Media.Brush)Brush("#0D1118"),Foreground=(System.Windows.Media.Brush)Brush("#EEF2F8"),FontFamily=Window.FontFamily,FontSize=13,FlowDirection=Window.FlowDirection};
      tracksDialog.Resources.MergedDictionaries.Add(Window.Resources);tracksDialog.SourceInitialized+=delegate{ApplyDarkTitleBar(tracksDialog);};
      StackPanel panel=new StackPanel{Margin=new Thickness(25)};tracksDialog.Content=panel;
      TextBlock header=Text(UiText.Get(subtitles?"Subtitles":"Audio track"),13,"#EEF2F8");header.Margin=new Thickness(0,10,0,8);panel.Children.Add(header);
      Dictionary<int,string> tracks=mainSlot.Engine.Tracks(subtitles);
      if(!tracks.Any(track=>track.Key>=0)){Border empty=new Border{Background=(System.Windows.Media.Brush)Brush("#1B2431"),BorderBrush=(System.Windows.Media.Brush)Brush("#303A49"),BorderThickness=new Thickness(1),CornerRadius=new CornerRadius(8),MinHeight=38,Padding=new Thickness(12,8,12,8),Child=Text(UiText.Get(subtitles?"No subtitle tracks available":"No audio tracks available"),13,"#A0ADBF")};panel.Children.Add(empty);}
      else {List<KeyValuePair<int,string>> trackItems=tracks.ToList();ComboBox choices=new ComboBox{ItemsSource=trackItems.Select(track=>track.Key==-1?L("Off"):track.Value).ToList(),MinHeight=38,Tag=UiText.Get(subtitles?"Select subtitles":"Select audio track")};AutomationProperties.SetName(choices,UiText.Get(subtitles?"Subtitles":"Audio track"));int currentTrack=mainSlot.Engine.SelectedTrack(subtitles);choices.SelectedIndex=trackItems.FindIndex(track=>track.Key==currentTrack);choices.SelectionChanged+=delegate{if(choices.SelectedIndex>=0)mainSlot.Engine.SelectTrack(subtitles,trackItems[choices.SelectedIndex].Key);};panel.Children.Add(choices);}
      if(subtitles)
      {
        Button load=new Button{Content=UiText.Get("Load subtitle file…"),Margin=new Thickness(0,20,0,0),Padding=new Thickness(10)};
        // A chosen file is added to the engine and the dialog closes. Cancelling leaves the dialog
        // open.
        load.Click+=delegate{OpenFileDialog d=new OpenFileDialog{Title=L("Load subtitle file…"),Filter=L("Subtitle files")+"|*.srt;*.ass;*.ssa;*.vtt;*.sub"};if(d.ShowDialog(tracksDialog)==true){mainSlot.Engine.AddSubtitle(d.FileName);tracksDialog.Close();}};panel.Children.Add(load);
      }
      ShowModal(tracksDialog);return Task.FromResult(0);
    }
    #endregion
    #region Dark title bar
    /// <summary>
    /// Sets window attribute 20 to a 4-byte value of 1 on the native handle; callers run it from
    /// SourceInitialized, when the handle exists. DllNotFoundException is swallowed so the window
    /// still opens if the native library is absent.
    /// </summary>
    private static void ApplyDarkTitleBar(Window window)
    {
      try { int dark = 1; DwmSetWindowAttribute(new System.Windows.Interop.WindowInteropHelper(window).Handle, 20, ref dark, 4); }
      catch (DllNotFoundException) { }
    }
    #endregion
  }
}
