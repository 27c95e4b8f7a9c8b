using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using edge.Controller;


namespace edge
{
    public partial class App : Application
    {
        /// <summary>
        /// Resolves through Application.Current, so it is only usable once the App instance exists;
        /// a cast failure or null yields a NullReferenceException.
        /// </summary>
        public static PrimaryController Controller { get => (Current as App).controller; }


        PrimaryController controller = new PrimaryController();


        public App()
        {
            InitializeComponent();

            MainPage = controller.CreateRootPage();
        }

        protected override void OnStart()
        {
            // Analytics and crash reporting start before the main page is initialized, so a
            // failure there can still be reported.
            AppCenter.Start("ios={IOS_APP_SECRET};" +
              "uwp={UWP_APP_SECRET};" +
              "android={ANDROID_APP_SECRET}",
              typeof(Analytics), typeof(Crashes));

            try
            {
                // Any exception from main-page setup is reported to crash reporting, and startup
                // continues with whatever page CreateRootPage produced.
                controller.InitializeMainPage();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
            controller.Model.LoadLogin();
        }
    }
}
