/*
 * Moves the player between states. Sign-in checks the form, authenticates a new client and only
 * then swaps it in for the old one, then saves or forgets the remembered account. Preparing a
 * section cancels the shared request token and tears down playback, overlays and browsers before
 * switching. Local files can be played without a signed-in account. SignIn authenticates with
 * whichever token the latest Prepare created.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace DrariRel {
  public sealed partial class PlayerApp {
    async Task SignIn() {
      if (!await EnsureActive(false)) return;
      string playlistName = C<System.Windows.Controls.TextBox>("PlaylistName").Text.Trim();
      string username = C<System.Windows.Controls.TextBox>("Username").Text.Trim();
      string password = C<System.Windows.Controls.PasswordBox>("Password").Password;
      if (playlistName.Length == 0 || username.Length == 0 || password.Length == 0) throw new PlayerException(UiText.Get("Enter a playlist name, username and password."));
      Account next = new Account { Name = playlistName, Server = XtreamClient.NormalizeServer(C<System.Windows.Controls.TextBox>("Server").Text), Username = username, Password = password };
      string notice = null;
      C<System.Windows.Controls.TextBlock>("LoginStatus").Text = UiText.Get("Connecting securely to your provider…");
      if (next.Server.StartsWith("http://")) C<System.Windows.Controls.TextBlock>("LoginStatus").Text = UiText.Get("Connecting to your provider…");
      XtreamClient connected = new XtreamClient(next);
      // If authentication fails, the new client is disposed and the error rethrown, so the current
      // client and account stay unchanged.
      try { await connected.AuthenticateAsync(request.Token); }
      catch { connected.Dispose(); throw; }
      // Downloads are closed before the old client is disposed and replaced by the connected one.
      await CloseDownloads();
      if (client != null) client.Dispose();
      client = connected; account = next;
      try {
        // A vault failure does not undo the sign-in; it only sets a notice that is shown once the
        // home view has loaded.
        if (C<System.Windows.Controls.CheckBox>("Remember").IsChecked == true) { Vault.Save(vaultPath, next); rememberedAccount = next; }
        else { Vault.Forget(vaultPath); rememberedAccount = null; }
      } catch (Exception) { notice = UiText.Get("Connected, but Windows could not update the saved sign-in."); }
      C<System.Windows.Controls.PasswordBox>("Password").Clear();
      BeginSession();
      if (downloads != null) downloads.RefreshProviderExpiry(account.ExpirationEpoch);
      await ShowHome();
      if (notice != null) status.Text = notice;
    }
    async Task Prepare(string value) {
      if (value != "player") downloadReturn = false;
      pendingSeek = -1; dragging = false; playerOpening = false; playerLoading = libraryLoading = null;
      // Cancelling the old token stops work started for the previous section before a fresh token
      // is issued.
      request.Cancel(); request.Dispose(); request = new System.Threading.CancellationTokenSource();
      if (fullscreen) ToggleFullscreen();
      await DisposeSlots();
      ResetEpisodeOffer();
      episodeOffer = null;
      if (informationOverlay != null) informationOverlay.Visibility = System.Windows.Visibility.Collapsed;
      ResetLiveBrowser();
      CancelArtwork();
      section = value;
      UpdateSidebar();
      UpdateHomeChrome();
      // Episodes highlight the series entry and programs the catchup entry; any other section
      // selects its own name.
      SelectNav(value == "episodes" ? "series" : value == "programs" ? "catchup" : value);
      searchTimer.Stop(); search = null; status = null; mainSlot = null; seek = null; clock = null; volume = null;
    }
    async Task OpenVideo() {
      var dialog = new Microsoft.Win32.OpenFileDialog { Title = UiText.Get("Open a video"), Filter = L("Media files") + "|*.mp4;*.mkv;*.avi;*.mov;*.ts;*.m2ts;*.webm;*.m3u8;*.mp3;*.wav|" + L("All files") + "|*.*" };
      if (dialog.ShowDialog(Window) == true) await OpenLocal(dialog.FileName);
    }
    async Task OpenLocal(string file) {
      // A file: URI is opened as the local path it names.
      if (Uri.TryCreate(file, UriKind.Absolute, out Uri uri) && uri.IsFile) file = uri.LocalPath;
      // When the shell is hidden, downloads are closed and a session begins with no account, so
      // local playback needs no sign-in.
      if (C<System.Windows.Controls.Grid>("Shell").Visibility != System.Windows.Visibility.Visible) { await CloseDownloads(); account = null; BeginSession(); }
      await ShowPlayer(new Entry { Id = file, Name = Path.GetFileNameWithoutExtension(file), Kind = "local", Detail = "LOCAL FILE" });
    }
  }
}
