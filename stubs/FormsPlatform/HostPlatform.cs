// Stand-in for the phone platform that Xamarin.Forms' Forms.Init and LoadApplication set up (no
// iOS or Android here): Init puts PlatformServices into Device.PlatformServices and a
// SystemResourcesProvider into DependencyService; LoadApplication treats the application's main
// page as shown (so its alerts are delivered) and starts it. Alerts are answered by AnswerAlert,
// as a person would press a button, and kept in Alerts.
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FormsPlatform
{
    public static class HostPlatform
    {
        static readonly object subscriber = new object();

        public static PlatformServices Services { get; private set; }

        /// <summary>"Title: message" of every alert shown.</summary>
        public static List<string> Alerts { get; } = new List<string>();

        /// <summary>The button pressed on an alert: true for accept; by default accept when there is one.</summary>
        public static Func<AlertArguments, bool> AnswerAlert { get; set; } = a => a.Accept != null;

        public static void Init()
        {
            if (Services != null)
                return;
            Services = new PlatformServices();
            Device.PlatformServices = Services;
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, (page, args) =>
            {
                lock (Alerts)
                    Alerts.Add(args.Title + ": " + args.Message);
                args.SetResult(AnswerAlert(args));
            });
        }

        public static void LoadApplication(Application application)
        {
            Init();
            Show(application.MainPage);
            application.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                    Show(application.MainPage);
            };
            application.SendStart();
        }

        static void Show(Page page)
        {
            if (page != null)
                ((IVisualElementController)page).IsPlatformEnabled = true;
        }
    }

    public class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
