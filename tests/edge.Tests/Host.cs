using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using edge;
using edge.Controller;
using edge.Model;
using edge.ViewModel;
using FormsPlatform;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace edge.Tests
{
    class FileHelper : IFileHelper
    {
        public string Folder = Path.Combine(Path.GetTempPath(), "edge-tests-" + Guid.NewGuid().ToString("N"));
        public string GetLocalFilePath(string fileName) => Path.Combine(Folder, fileName);
    }

    // Starts the app the way a phone does, on a fresh database, against one roping server, with no
    // alert or claim hook left from an earlier test.
    static class Host
    {
        public static readonly RopingServer.RopingServer Server = new RopingServer.RopingServer(RopingServer.RopingServer.FreePort());

        public static App Start(bool termsAccepted = true)
        {
            HostPlatform.Init();
            RDMatchCowboyInfo.ClaimRoping = null;
            PrimaryModel.ServerAddress = Server.Address;
            var files = new FileHelper();
            Directory.CreateDirectory(files.Folder);
            DependencyService.RegisterSingleton<IFileHelper>(files);
            if (termsAccepted)
                new EdgeDatabase(files.GetLocalFilePath("edge.db3")).SaveAcceptTerms(new AcceptTerms() { AcceptTermsID = 1 });
            var app = new App();
            HostPlatform.LoadApplication(app);
            HostPlatform.Alerts.Clear();
            return app;
        }

        /// <summary>Starts the app and takes the test drive to the home view.</summary>
        public static PrimaryController TestDrive()
        {
            Start();
            var controller = App.Controller;
            ((LoginVM)controller.ViewStack.Top.BindingContext).OnTestDriveCommand.Execute(null);
            return controller;
        }

        /// <summary>The top view, out of its container when it was pushed with a Back command.</summary>
        public static ContentView Top(PrimaryController controller)
        {
            var top = controller.ViewStack.Top;
            return (top?.BindingContext as ContainerVM)?.Content ?? top;
        }

        public static void Until(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10), "timed out");
                Thread.Sleep(20);
            }
        }
    }
}
