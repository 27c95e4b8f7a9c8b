using System.Windows.Controls;
using System.Windows.Forms.Integration;

namespace DrariRel
{
    // One video surface: the WinForms panel LibVLC draws into, its WPF host, and the playback
    // bookkeeping of the entry it shows; a multiview screen also has its status line and play button.
    public sealed class VideoSlot
    {
        public WindowsFormsHost Host;
        public System.Windows.Forms.Panel Surface;
        public TextBlock Status;
        public Button PauseButton;
        public VlcEngine Engine;
        public Entry Entry;
        public long PendingResume, Duration;
        public bool RestartFromBeginning, WasPlaying, Starting, CompletionRecorded;
    }
}
