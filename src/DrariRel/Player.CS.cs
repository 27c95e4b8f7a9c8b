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
using TaskDialog = System.Windows.MessageBox;
using TaskDialogStandardButtons = System.Windows.MessageBoxButton;
using TaskDialogStandardIcon = System.Windows.MessageBoxImage;
using TaskDialogResult = System.Windows.MessageBoxResult;

namespace DrariRel {
  public sealed partial class PlayerApp {
    #region Commands, source flow and player
    private async Task Prepare(string value){
      if(busy)return;
      try{
        SavePosition(mainSlot);
        if(ProviderStudio.IsProviderUri(value))value=await ProviderStudio.GeneratePlayable(value);
        else if(value.StartsWith("http://",StringComparison.OrdinalIgnoreCase)||value.StartsWith("https://",StringComparison.OrdinalIgnoreCase))return;
        else if(value.StartsWith("m3u+http://",StringComparison.OrdinalIgnoreCase)||value.StartsWith("m3u+https://",StringComparison.OrdinalIgnoreCase))value=value.Substring(5);
        if(!Uri.IsWellFormedUriString(value,UriKind.Absolute)){ if(!File.Exists(value))throw new Exception(L("Enter an existing file or an http(s) URL.")); value=new Uri(Path.GetFullPath(value)).AbsoluteUri;}
        Run(delegate{return OpenLocal(value);});
      }catch(Exception x){Show(x.Message,"Source");}
    }

    private async Task OpenFile(){
      OpenFileDialog dialog=new OpenFileDialog{Title=L("Open"),CheckFileExists=true,Multiselect=false,Filter=L("All files")+"|*.*"};
      if(dialog.ShowDialog(Window)==true)await OpenLocal(dialog.FileName);
    }
    /// <summary>
    /// The busy flag blocks a second open while this one runs and is cleared in finally, even on
    /// error.
    /// </summary>
    private async Task OpenLocal(string file){if(busy)return;busy=true;try{SavePosition(mainSlot);EnlargeWindowIfCramped();await ShowPlayer(new Entry(Path.GetFileNameWithoutExtension(file),Uri.TryCreate(file,UriKind.Absolute,out Uri u)&&u.IsFile?u.LocalPath:file,"file","",false,""));}catch(Exception x){Show(x.Message,"Open");}finally{busy=false;}}
    private VideoSlot CreateVideo(){
      System.Windows.Forms.Panel surface=new System.Windows.Forms.Panel{BackColor=System.Drawing.Color.FromArgb(15,18,25),Dock=System.Windows.Forms.DockStyle.Fill};
      WindowsFormsHost host=new WindowsFormsHost{Child=surface,FlowDirection=FlowDirection.LeftToRight};
      VideoSlot slot=new VideoSlot{Host=host,Surface=surface}; slots.Add(slot); return slot;
    }

    /// <summary>
    /// The finally block clears the opening flag and recomputes the loading state, even if building
    /// the player throws.
    /// </summary>
    private async Task ShowPlayer(Entry entry){playerOpening=true;InvalidateMain();UpdatePlayerLoading(true);try{await BuildAndPlayPlayer(entry,false);}finally{playerOpening=false;UpdatePlayerLoading(!string.IsNullOrWhiteSpace(mainSlot==null?null:mainSlot.Entry==null?null:mainSlot.Entry.Url)&&mainSlot.Engine!=null&&(mainSlot.Engine.State==1||mainSlot.Engine.State==2));}}
    private async Task BuildAndPlayPlayer(Entry entry, bool inlineLive){
      await StopAll();
      // The first slot is reused when one exists.
      if(slots.Count==0)CreateVideo();
      mainSlot=slots[0];
      int savedTime=inlineLive?0:saved.Time(entry);
      SetPrimary(Prepare);
      Grid grid=new Grid();grid.Children.Add(mainSlot.Host);
      mainSlot.OverlayHost=new System.Windows.Controls.Grid{Background=(System.Windows.Media.Brush)Brush("#000000"),Visibility=System.Windows.Visibility.Visible};grid.Children.Add(mainSlot.OverlayHost);
      CreateActivationGate();grid.Children.Add(activationGate);UpdateActivationGate(entry,inlineLive);
      Border bar=new Border{Background=(System.Windows.Media.Brush)Brush("#0D1118"),BorderBrush=(System.Windows.Media.Brush)Brush("#39475E"),BorderThickness=new Thickness(0,1,0,0),Margin=new Thickness(0),CornerRadius=new CornerRadius(0),HorizontalAlignment=System.Windows.HorizontalAlignment.Stretch,VerticalAlignment=System.Windows.VerticalAlignment.Bottom};
      StackPanel controls=new StackPanel{Margin=new Thickness(14,10,14,12)};bar.Child=controls;grid.Children.Add(bar);
      if(inlineLive)bar.Visibility=Visibility.Collapsed;
      status=Text("",12,"#A0ADBF");controls.Children.Add(status);
      Grid sliderGrid=new Grid();sliderGrid.ColumnDefinitions.Add(new ColumnDefinition{Width=new GridLength(1,GridUnitType.Star)});sliderGrid.ColumnDefinitions.Add(new ColumnDefinition{Width=new GridLength(70)});
      seek=new Slider{Minimum=0,Maximum=1000,Value=0,Height=28,IsEnabled=false};System.Windows.Automation.AutomationProperties.SetName(seek,L("Timeline"));Grid.SetColumn(seek,0);sliderGrid.Children.Add(seek);
      clock=Text("00:00",11,"#F4F8FF");clock.HorizontalAlignment=System.Windows.HorizontalAlignment.Right;Grid.SetColumn(clock,1);sliderGrid.Children.Add(clock);controls.Children.Add(sliderGrid);
      // While dragging, only the slider and clock move. The engine is sought once, on release.
      seek.PreviewMouseLeftButtonDown+=delegate(object s,MouseButtonEventArgs e){dragging=true;UpdateSeekPointer(e);};seek.PreviewMouseMove+=delegate(object s,MouseEventArgs e){if(dragging)UpdateSeekPointer(e);};seek.PreviewMouseLeftButtonUp+=delegate(object s,MouseButtonEventArgs e){dragging=false;CommitSeek();};
      MouseButtonEventHandler preventThumbJump=delegate(object s,MouseButtonEventArgs e){e.Handled=true;};
      // Marks presses on the thumb as handled so the slider does not jump by a page. The drag is
      // still tracked by the slider's preview handlers above.
      Track track=seek.Template.FindName("PART_Track",seek) as Track;if(track!=null&&track.Thumb!=null)track.Thumb.PreviewMouseLeftButtonDown+=preventThumbJump;
      StackPanel buttons=Row();Icons.Add(buttons,L("Open"),delegate{return OpenFile();});playPause=AddIconButton(buttons,Icons.Play,L("Play (Space)"),delegate{return TogglePause();});seekBack=AddIconButton(buttons,Icons.Back,L("Back 10s"),delegate{Skip(-10000);return StaticTask();});seekForward=AddIconButton(buttons,Icons.Forward,L("Forward 10s"),delegate{Skip(10000);return StaticTask();});Icons.Add(buttons,L("Full screen"),delegate{ToggleFullscreen();return StaticTask();});Icons.Add(buttons,L("Close"),delegate{return ReturnToLibrary();},true);
      StackPanel audioVolume=CreateVolumeControls(inlineLive);
      // Adds to the handler set in CreateVolumeControls. It also stores the audio language, except
      // for inline live playback.
      volume.ValueChanged+=delegate{saved.Volume=(int)volume.Value;if(!inlineLive)saved.AudioLanguage=MainWindow.AudioLanguage;if(saved.Volume>0)lastAudibleVolume=saved.Volume;muted=false;ApplyVolumes();RefreshMuteButton();};
      Border audioVolumeShell=CreateVolumeDisclosure(inlineLive,audioVolume);
      Grid bottomControls=new Grid();Grid leftControls=new Grid();
      leftControls.ColumnDefinitions.Add(new ColumnDefinition{Width=new GridLength(1,GridUnitType.Star)});leftControls.ColumnDefinitions.Add(new ColumnDefinition{Width=GridLength.Auto});
      buttons.Margin=new Thickness(0);Grid.SetColumn(buttons,0);leftControls.Children.Add(buttons);
      Border audioShell=CreateAudioShell(inlineLive);
      StackPanel audioOptions=new StackPanel();audioShell.Child=audioOptions;
      Border nowShell=CreateNow(inlineLive);
      StackPanel now=new StackPanel();nowShell.Child=now;
      now.Orientation=System.Windows.Controls.Orientation.Horizontal;nowTitle=Text(inlineLive?"LIVE":"00:00",11,"#A0ADBF");nowShell.Margin=new Thickness(0,0,10,0);
      now.Children.Add(nowTitle);UpdateImmersiveIdleChildren(now);
      Grid.SetColumn(nowShell,1);leftControls.Children.Add(nowShell);
      Border network=CreateNetworkIndicator(inlineLive);Grid.SetColumn(network,2);leftControls.Children.Add(network);
      Grid.SetColumn(leftControls,0);bottomControls.Children.Add(leftControls);
      audioShell.Visibility=inlineLive?Visibility.Collapsed:Visibility.Visible;
      Grid.SetColumn(audioShell,1);bottomControls.Children.Add(audioShell);
      StackPanel right=Row();right.Children.Add(audioVolumeShell);Grid.SetColumn(right,2);bottomControls.Children.Add(right);
      controls.Children.Add(bottomControls);
      BuildAudioOptions(audioOptions,entry,inlineLive);
      Page page=new Page{Title=L("Player"),Background=(System.Windows.Media.Brush)Brush("#000000"),FlowDirection=Window.FlowDirection,Content=grid};
      page.KeyDown+=new System.Windows.Input.KeyEventHandler(Keys);page.Focusable=true;
      mainSlot.StackIndex=0;await PlaySlot(mainSlot,entry);
      // The remembered position is applied after Play starts the engine. Live entries opened
      // inline always start at 0.
      mainSlot.Engine.Time=savedTime;
      SetMainContent(page);
      page.Focus();
      // Loading stays shown during promotion and afterwards while the engine is in state 1 or 2 or
      // absent.
      playerOpening=true;UpdateImmersiveIdle();UpdatePlayerLoading(true);try{await PromoteIfReady(mainSlot);}finally{playerOpening=false;UpdatePlayerLoading(mainSlot==null||mainSlot.Engine==null||mainSlot.Engine.State==1||mainSlot.Engine.State==2);}
    }
    private async Task PlaySlot(VideoSlot slot, Entry entry){
      slot.Reset();slot.Entry=entry;metricsUrl=entry.Url;
      Func<string,Task<string>> resolve=ProviderStudio.IsProviderUri(entry.Url)?new Func<string,Task<string>>(ProviderStudio.GeneratePlayable):null;
      // A local gateway session is opened only for provider URIs or when at least one mapping is
      // enabled. Otherwise the engine plays the entry URL directly.
      slot.Session=(resolve!=null||mappings.Any(item=>item.Enabled))?await HttpGateway.Start(entry.Url,resolve):null;
      slot.Engine=new VlcEngine(slot.Surface,slot.Session==null?entry.Url:slot.Session.StreamUrl,slot.Entry.Kind=="live");
      // Any engine reaching state 3 or 4 counts as having played, unless it is waiting for a
      // restart from the beginning. A secondary slot (StackIndex below zero) reaching that state
      // while more than one slot exists stops the window's timer and closes the window. Otherwise
      // a 200 ms timer waits until the state leaves 3/4 or six ticks (about 1.2 s) pass, then
      // promotes the slot.
      slot.Engine.StateChanged+=delegate{if(closing)return;if(slot.Engine!=null&&(slot.Engine.State==3||slot.Engine.State==4)&&!slot.RestartFromBeginning){slot.WasPlaying=true;slot.Starting=false;if(mainSlot!=null&&slot.StackIndex<0&&slots.Count>1){((DispatcherTimer)Window.Tag).Stop();Window.Tag=null;closing=true;LeaveImmersive();Window.Close();return;}slot.LayoutTimer=new DispatcherTimer{Interval=TimeSpan.FromMilliseconds(200)};int ticks=0;slot.LayoutTimer.Tick+=delegate{ticks++;if(slot.Engine==null||(slot.Engine.State!=3&&slot.Engine.State!=4)||ticks==6){slot.LayoutTimer.Stop();PromoteIfReady(slot);}};slot.LayoutTimer.Start();}};
      StackPanel transport=new StackPanel{Orientation=System.Windows.Controls.Orientation.Horizontal,Margin=new Thickness(12,8,12,8),Background=(System.Windows.Media.Brush)Brush("#11161F")};
      Panel.SetZIndex(transport,5);
      Icons.Add(transport,L("Close player"),delegate{return StopPlayback();});
      TextBlock transportStatus=Text(entry.Name,13,"#EEF2F8");slot.Status=transportStatus;transportStatus.Margin=new Thickness(8,0,0,0);transport.Children.Add(transportStatus);
      slot.OverlayHost=new System.Windows.Controls.Grid{Background=(System.Windows.Media.Brush)Brush("#000000"),Visibility=Visibility.Collapsed};
      Grid container=new Grid();container.Children.Add(slot.Host);slot.OverlayHost.Children.Add(transport);container.Children.Add(slot.OverlayHost);
      slot.Container=container;slot.PauseButton=AddIconButton(null,Icons.Play,L("Play"),delegate{return TogglePause();});transport.Children.Add(slot.PauseButton);
      EventHandler fillHandler=delegate{SwapToMain(slot);};
      slot.Surface.DoubleClick+=fillHandler;slot.Fill=delegate{slot.Surface.DoubleClick-=fillHandler;};
      await slot.Engine.Play();if(slot.Session!=null)ResizeNetworkWindow();metricsUrl=entry.Url;
      // A gateway session whose stream URL does not look like a real stream is stopped right after
      // Play. Provider URIs are exempt because their URL is resolved inside the session.
      if(slot.Session!=null&&!ProviderStudio.IsProviderUri(entry.Url)&&!LooksLikeRealStream(slot.Session.StreamUrl))slot.Engine.StopAsync();
      if(mainSlot!=null&&slot.StackIndex<0&&slots.Count==1)
      {
        // Yields once so state changes raised during Play can run before the state is checked.
        await Task.Delay(0);
        // Re-checks closing and the engine, since the yield above may have let the window close or
        // the slot reset.
        if(!closing&&slot.Engine!=null&&(slot.Engine.State==3||slot.Engine.State==4))await PromoteIfReady(slot);
      }
    }
    private async Task StopPlayback(){
      // A slot marked for restart keeps its remembered position untouched.
      if(mainSlot!=null&&!mainSlot.RestartFromBeginning)SavePosition(mainSlot);
      EnlargeWindowIfCramped();
      // With several slots, only the first is kept and promoted back to main. Audio goes to index
      // 0, and the library is not shown.
      if(slots.Count>1){VideoSlot v=slots[0];slots.Clear();slots.Add(v);activeAudio=0;mainSlot=v;mainSlot.StackIndex=-1;await PromoteIfReady(mainSlot);return;}
      ExitPictureInPicture();NavigateLibrary();await StopAll();
    }
    private async Task TogglePause(){
      if(mainSlot==null||mainSlot.Engine==null)return;
      // A slot marked for restart is cleared back to a fresh start and its timeline zeroed. It is
      // then promoted before Play is called, so Play runs on the promoted slot.
      if(mainSlot.RestartFromBeginning){mainSlot.RestartFromBeginning=false;mainSlot.PendingResume=0;mainSlot.WasPlaying=false;mainSlot.Starting=false;seek.Value=0;await Task.Delay(10).ContinueWith(delegate{if(mainSlot!=null)PromoteIfReady(mainSlot).ContinueWith(delegate{mainSlot.Engine.Play();});});return;}
      // Within 1.5 s of the end of a non-live item, Play restarts the item instead of resuming.
      // For example, with Length 600000 any Time from 598500 restarts.
      if(mainSlot.Engine.State==3)await mainSlot.Engine.Pause();else if(mainSlot.Engine.PlaybackEnded||(mainSlot.Entry!=null&&mainSlot.Entry.Kind!="live"&&mainSlot.Engine.Length>0&&mainSlot.Engine.Time>=mainSlot.Engine.Length-1500))await RestartMain(true);else await mainSlot.Engine.Play();
    }
    /// <summary>
    /// Maps the pointer to the 0–1000 slider range and previews the matching time in the clock
    /// without seeking.
    /// </summary>
    private void UpdateSeekPointer(MouseEventArgs e){Track track=seek.Template.FindName("PART_Track",seek) as Track;if(track==null||track.ActualWidth<=0)return;double adjusted=Timeline.Fraction(e.GetPosition(track).X,track.ActualWidth,track.Thumb==null?0:track.Thumb.ActualWidth);seek.Value=seek.Minimum+adjusted*(seek.Maximum-seek.Minimum);if(mainSlot!=null&&mainSlot.Engine!=null)clock.Text=Format((long)(seek.Value/seek.Maximum*mainSlot.Engine.Length));}
    /// <summary>
    /// Records the target and the commit time so Tick keeps the slider steady until the engine
    /// catches up. It also cancels any pending resume so that resume cannot override the user's
    /// seek.
    /// </summary>
    private void CommitSeek(){if(mainSlot==null||mainSlot.Engine==null||!mainSlot.Engine.Seekable||mainSlot.Engine.Length<=0)return;mainSlot.PendingResume=0;long target=Timeline.Time((seek.Value-seek.Minimum)/(seek.Maximum-seek.Minimum),mainSlot.Engine.Length);pendingSeek=target;seekCommitted=DateTime.UtcNow;mainSlot.Engine.Time=target;}
    /// <summary>
    /// Clamps to between 0 and 100 ms before the end. For example, with Length 60000 and Time
    /// 55000, skipping +10000 lands on 59900.
    /// </summary>
    private void Skip(long ms){if(mainSlot==null||mainSlot.Engine==null||!mainSlot.Engine.Seekable)return;mainSlot.Engine.Time=Math.Max(0,Math.Min(mainSlot.Engine.Length-100,mainSlot.Engine.Time+ms));}
    #endregion
    #region Volume and positions
    private StackPanel CreateVolumeControls(bool inlineLive){
      StackPanel row=Row();
      muteButton=new Button{Width=42,Height=42,Padding=new Thickness(8),HorizontalContentAlignment=System.Windows.HorizontalAlignment.Center,VerticalContentAlignment=System.Windows.VerticalAlignment.Center,Margin=new Thickness(inlineLive?4:16,0,8,0),VerticalAlignment=System.Windows.VerticalAlignment.Center,Cursor=System.Windows.Input.Cursors.Hand};
      muteButton.Click+=delegate{if(!closing)ToggleMute();};AutomationProperties.SetAutomationId(muteButton,"PlaybackMute");
      row.Children.Add(muteButton);
      if(saved.Volume>0)lastAudibleVolume=saved.Volume;
      volume=new Slider{Minimum=0,Maximum=100,Value=saved.Volume,Width=inlineLive?64:100,VerticalAlignment=System.Windows.VerticalAlignment.Center,ToolTip=UiText.Get("Volume")};AutomationProperties.SetName(volume,UiText.Get("Volume"));
      volume.ValueChanged+=delegate{saved.Volume=(int)volume.Value;if(saved.Volume>0)lastAudibleVolume=saved.Volume;muted=false;ApplyVolumes();RefreshMuteButton();};
      RefreshMuteButton();
      row.Children.Add(volume);return row;
    }
    private void ToggleMute(){muted=!muted;ApplyVolumes();RefreshMuteButton();if(status!=null)status.Text=UiText.Get(muted?"Sound muted. Press M to unmute.":"Sound on.");}
    /// <summary>
    /// A saved volume of 0 shows as muted even when the mute flag is off.
    /// </summary>
    private void RefreshMuteButton(){if(muteButton==null)return;bool effectivelyMuted=muted||saved.Volume==0;Icons.Set(muteButton,effectivelyMuted?"mute":"volume",UiText.Get(effectivelyMuted?"Unmute (M)":"Mute (M)"));muteButton.Background=(System.Windows.Media.Brush)Brush("#202C3E");muteButton.Foreground=(System.Windows.Media.Brush)Brush("#EEF2F8");AutomationProperties.SetHelpText(muteButton,UiText.Get(effectivelyMuted?"Sound muted. Press M to unmute.":"Sound on."));}
    /// <summary>
    /// Only the slot at activeAudio gets the saved volume. Every other slot, and every slot while
    /// muted, is set to 0. Tick reapplies this each time it runs.
    /// </summary>
    private void ApplyVolumes(){for(int i=0;i<slots.Count;i++)if(slots[i].Engine!=null){slots[i].Engine.Volume=!muted&&i==activeAudio?saved.Volume:0;slots[i].Engine.SetAudioBoost(saved.AudioBoostPercent);}}
    /// <summary>
    /// Skips slots that never played or are waiting to restart, so an untouched or reset item does
    /// not overwrite its remembered position.
    /// </summary>
    private void SavePosition(VideoSlot slot){if(slot==null||slot.Engine==null||slot.Entry==null||!slot.WasPlaying||slot.RestartFromBeginning)return;long time=slot.Engine.Time,length=slot.Engine.Length;if(time>=0)saved.Remember(slot.Entry,time,length,false);}
    /// <summary>
    /// Each slot's position is saved before it stops, while its engine still reports time. The slot
    /// list is copied because it is cleared afterwards.
    /// </summary>
    private async Task StopAll(){await InputAutomation.End();foreach(VideoSlot slot in slots.ToArray()){SavePosition(slot);await slot.Stop(true);}slots.Clear();mainSlot=null;}
    #endregion
    #region Time format, tick, keyboard and tracks

    private static string Format(long ms)
    {
      if (ms < 0) ms = 0;
      TimeSpan time = TimeSpan.FromMilliseconds(ms);
      // From one hour on, the hours are written without padding. For example, 3725000 ms gives
      // "1:02:05" and 65000 ms gives "01:05". Negative values show as 00:00.
      return time.TotalHours >= 1 ? (int)time.TotalHours + time.ToString(@"\:mm\:ss") : time.ToString(@"mm\:ss");
    }
    private void Tick()
    {
      if(closing)return;ticks++;
      // Activation and operations are checked every fifth tick, positions are saved every 15th,
      // and full state every 45th.
      if(ticks%5==0){MonitorActivation();MonitorOperations();}
      UpdateImmersiveIdle();ApplyVolumes();
      foreach(var slot in slots.ToArray())
      {
        var e=slot.Engine;if(e==null)continue;
        // Whole seconds by integer division. For example, 125900 ms gives 125.
        if(slot.Entry!=null&&slot.Entry.Kind!="live"&&e.Length>0)slot.Entry.DurationSeconds=e.Length/1000;
        int state=e.State;if(state==3||state==4){if(!slot.RestartFromBeginning)slot.WasPlaying=true;}
        if(e.Length>0)slot.Duration=e.Length;
        // Completion is recorded once per slot, and only if the slot actually played.
        if(state==6&&slot.WasPlaying&&!slot.CompletionRecorded){saved.Remember(slot.Entry,Math.Max(0,e.Length),e.Length,true);slot.CompletionRecorded=true;SaveState();}
        // A pending resume is applied only once the engine is seekable and longer than the resume
        // point, then cleared so it runs once.
        if(slot.PendingResume>0&&e.Seekable&&e.Length>slot.PendingResume){e.Time=slot.PendingResume;slot.PendingResume=0;}
        if(slot.Status!=null)slot.Status.Text=slot.Entry==null?UiText.Get("Choose a channel"):slot.Entry.Name+(state==7?UiText.Get(" · Unavailable"):(state==1||state==2)?UiText.Get(" · Loading"):"");
        if(slot.PauseButton!=null)Icons.Set(slot.PauseButton,state==3?"pause":"play",UiText.Get(state==3?"Pause":"Play"));
        if(slot==mainSlot&&seek!=null)
        {
          bool seekable=!slot.RestartFromBeginning&&e.Seekable&&e.Length>0;seek.IsEnabled=seekable;seekBack.IsEnabled=seekable;seekForward.IsEnabled=seekable;
          // Clears a pending seek once the engine is within 800 ms of it, after 2 s, or when
          // seeking is no longer possible. This stops the slider from snapping back to the old
          // time meanwhile.
          if(pendingSeek>=0&&(Math.Abs(e.Time-pendingSeek)<800||(DateTime.UtcNow-seekCommitted).TotalSeconds>2||!seekable))pendingSeek=-1;
          // The slider holds per-mille of the length. For example, Time 30000 of Length 120000
          // gives 250. tickUpdating marks this as a programmatic change.
          if(!dragging&&pendingSeek<0){tickUpdating=true;seek.Value=seekable?Math.Max(0,Math.Min(1000,1000.0*e.Time/e.Length)):0;tickUpdating=false;}
          // While dragging or waiting on a seek, the clock shows the slider's time rather than the
          // engine's.
          clock.Text=slot.RestartFromBeginning?"00:00":Format(dragging||pendingSeek>=0?Timeline.Time((double)seek.Value/seek.Maximum,e.Length):e.Length>0?Math.Min(e.Time,e.Length):e.Time);
          nowTitle.Text=slot.Entry.Kind=="live"?UiText.Get("LIVE"):(slot.Duration>0?Format(slot.Duration):"--:--");
          bool playing=state==3&&!slot.RestartFromBeginning;Icons.Set(playPause,playing?"pause":"play",UiText.Get(playing?"Pause (Space)":"Play (Space)"));
          UpdatePlayerLoading(playerOpening||slot.Starting||state==1||state==2);
          if(state==7)status.Text=UiText.Get("This stream could not be played. Check the provider, format and connection limit, then press Play to retry.");
          else if(state==6){status.Text="";if(!busy&&slot.WasPlaying)OfferNextEpisode();}else status.Text="";
          status.ToolTip=status.Text;status.Visibility=fullscreen?Visibility.Collapsed:(string.IsNullOrEmpty(status.Text)?Visibility.Hidden:Visibility.Visible);
        }
        // Saves positions periodically during playback so a crash loses at most 15 ticks.
        if(ticks%15==0&&(state==3||state==4))SavePosition(slot);
      }
      if(ticks%45==0&&slots.Count>0)SaveState();
    }

    private void ToggleFullscreen(){if(fullscreen)ExitImmersive();else EnterImmersive();}
    private void Keys(object sender,System.Windows.Input.KeyEventArgs e)
    {
      // Keys are ignored while the activation gate is showing, including Escape.
      if(activationGate!=null&&activationGate.Visibility==Visibility.Visible)return;
      if(e.Key==Key.Escape&&fullscreen){ToggleFullscreen();e.Handled=true;return;}
      // Escape still leaves full screen from a text box, but other shortcuts are left to focused
      // input controls.
      if(Keyboard.FocusedElement is TextBox||Keyboard.FocusedElement is PasswordBox||Keyboard.FocusedElement is ComboBox||Keyboard.FocusedElement is Slider)return;
      if(mainSlot==null)return;
      if(e.Key==Key.M){ToggleMute();e.Handled=true;return;}
      // Mute works while busy; play, seek, full screen and close wait until the open finishes.
      if(busy)return;
      if(e.Key==Key.Space){e.Handled=true;Run(TogglePause);}
      else if(e.Key==Key.Left){Skip(-10000);e.Handled=true;}
      else if(e.Key==Key.Right){Skip(10000);e.Handled=true;}
      else if(e.Key==Key.F){ToggleFullscreen();e.Handled=true;}
      else if(e.Key==Key.Escape){e.Handled=true;Run(ReturnToLibrary);}
    }

    private Task Tracks(bool subtitles)
    {
      if(mainSlot==null||mainSlot.Engine==null)return Task.FromResult(0);
      Window tracksDialog=new Window{Title=UiText.Get(subtitles?"Subtitles":"Audio track"),Width=420,SizeToContent=System.Windows.SizeToContent.Height,ResizeMode=ResizeMode.NoResize,WindowStartupLocation=WindowStartupLocation.CenterOwner,Owner=Window,Background=(System.Windows.Media.Brush)Brush("#0D1118"),Foreground=(System.Windows.Media.Brush)Brush("#EEF2F8"),FontFamily=Window.FontFamily,FontSize=13,FlowDirection=Window.FlowDirection};
      tracksDialog.Resources.MergedDictionaries.Add(Window.Resources);tracksDialog.SourceInitialized+=delegate{ApplyDarkTitleBar(tracksDialog);};
      StackPanel panel=new StackPanel{Margin=new Thickness(25)};tracksDialog.Content=panel;
      TextBlock header=Text(UiText.Get(subtitles?"Subtitles":"Audio track"),13,"#EEF2F8");header.Margin=new Thickness(0,10,0,8);panel.Children.Add(header);
      Dictionary<int,string> tracks=mainSlot.Engine.Tracks(subtitles);
      // Key -1 is shown as "Off". Only keys of 0 or more count as real tracks when deciding
      // whether the list is empty.
      if(!tracks.Any(track=>track.Key>=0)){Border empty=new Border{Background=(System.Windows.Media.Brush)Brush("#1B2431"),BorderBrush=(System.Windows.Media.Brush)Brush("#303A49"),BorderThickness=new Thickness(1),CornerRadius=new CornerRadius(8),MinHeight=38,Padding=new Thickness(12,8,12,8),Child=Text(UiText.Get(subtitles?"No subtitle tracks available":"No audio tracks available"),13,"#A0ADBF")};panel.Children.Add(empty);}
      else {List<KeyValuePair<int,string>> trackItems=tracks.ToList();ComboBox choices=new ComboBox{ItemsSource=trackItems.Select(track=>track.Key==-1?L("Off"):track.Value).ToList(),MinHeight=38,Tag=UiText.Get(subtitles?"Select subtitles":"Select audio track")};AutomationProperties.SetName(choices,UiText.Get(subtitles?"Subtitles":"Audio track"));int currentTrack=mainSlot.Engine.SelectedTrack(subtitles);choices.SelectedIndex=trackItems.FindIndex(track=>track.Key==currentTrack);choices.SelectionChanged+=delegate{if(choices.SelectedIndex>=0)mainSlot.Engine.SelectTrack(subtitles,trackItems[choices.SelectedIndex].Key);};panel.Children.Add(choices);}
      if(subtitles)
      {
        Button load=new Button{Content=UiText.Get("Load subtitle file…"),Margin=new Thickness(0,20,0,0),Padding=new Thickness(10)};
        load.Click+=delegate{OpenFileDialog d=new OpenFileDialog{Title=L("Load subtitle file…"),Filter=L("Subtitle files")+"|*.srt;*.ass;*.ssa;*.vtt;*.sub"};if(d.ShowDialog(tracksDialog)==true){mainSlot.Engine.AddSubtitle(d.FileName);tracksDialog.Close();}};panel.Children.Add(load);
      }
      ShowModal(tracksDialog);return Task.FromResult(0);
    }
    #endregion
    #region Dark title bar
    private static void ApplyDarkTitleBar(Window window)
    {
      // Failures from a missing DWM library are ignored, so the dialog keeps its default title
      // bar.
      try { int dark = 1; DwmSetWindowAttribute(new System.Windows.Interop.WindowInteropHelper(window).Handle, 20, ref dark, 4); }
      catch (DllNotFoundException) { }
    }
    #endregion
  }
}
