using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace DrariRel
{
    // One video surface: the WinForms panel LibVLC draws into, its WPF host, and the playback
    // bookkeeping of the entry it shows.
    public sealed class VideoSlot
    {
        public WindowsFormsHost Host;
        public Panel Surface;
        public VlcEngine Engine;
        public Entry Entry;
        public long PendingResume, Duration;
        public bool RestartFromBeginning, WasPlaying, Starting, CompletionRecorded;
    }
}
