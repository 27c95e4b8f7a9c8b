using System;
using System.Windows;

namespace DrariRel
{
    // The program's start: one WPF application showing the player's window.
    public static class App
    {
        /// <summary>
        /// WPF requires the UI thread to run in a single-threaded apartment.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            var application = new Application();
            try
            {
                var player = new PlayerApp(args);
                player.Startup(args);
                return application.Run(player.Window);
            }
            catch (Exception error)
            {
                // Only PlayerException messages are shown as they are; any other start-up failure
                // gets the general setup message, and the process exits with 1.
                MessageBox.Show(error is PlayerException ? UiText.Error(error.Message) : UiText.Get("Edge could not start. Extract the entire ZIP, then run Edge.exe from its folder. Windows 10/11 (64-bit) and .NET Framework 4.8 are required."), "Edge", MessageBoxButton.OK, MessageBoxImage.Error);
                return 1;
            }
        }
    }
}
