/*
 * Each test starts the app through Host.Start on a fresh database and roping server, reads the
 * view model off the current page or the controller, and waits with Host.Until before asserting on
 * anything loaded in the background. Polling is driven by hand through
 * HostPlatform.Services.FireTimers, so tick counts are exact.
 */
using System.Linq;
using edge.Model;
using edge.Page;
using edge.View;
using edge.ViewModel;
using FormsPlatform;
using Xamarin.Forms;
using Xunit;

namespace edge.Tests
{
    // The screens a person reaches from the start: terms, current ropings, a roping's carousel.
    public class RopingsTests
    {
        /// <summary>
        /// This cast only holds while the terms page is on top, so the test must start the app with
        /// termsAccepted set to false.
        /// </summary>
        static TermsOfUseVM Terms(App app) => (TermsOfUseVM)((NavigationPage)app.MainPage).CurrentPage.BindingContext;

        [Fact]
        public void AgreeingStoresTheTermsAndShowsCurrentRopings()
        {
            // No terms row is saved, so the app opens on the terms page.
            var app = Host.Start(termsAccepted: false);
            Terms(app).OnAgreeCommand.Execute(null);

            var page = (ContentPage)((NavigationPage)app.MainPage).CurrentPage;
            Assert.Equal("Current Ropings", page.Title);
            Assert.IsType<LiveRopingsView>(page.Content);
            // A second PrimaryModel reads the database again, which shows that agreeing stored the
            // terms and did not just keep them in memory.
            var model = new PrimaryModel();
            model.InitializeModel();
            Assert.NotNull(model.AcceptTerms);
        }

        [Fact]
        public void DisagreeingAlertsAndKeepsTheTerms()
        {
            var app = Host.Start(termsAccepted: false);
            Terms(app).OnDisagreeCommand.Execute(null);

            // Single also checks that exactly one alert was raised, which works because Host.Start
            // cleared the alerts beforehand.
            Assert.Equal("Terms of Use: You cannot use this application without agreeing to the terms of use", HostPlatform.Alerts.Single());
            Assert.IsType<TermsOfUsePage>(((NavigationPage)app.MainPage).CurrentPage);
            Assert.Null(App.Controller.Model.AcceptTerms);
        }

        [Fact]
        public void CurrentRopingsLoadAndRefresh()
        {
            var app = Host.Start();
            var vm = (LiveRopingsVM)((ContentPage)((NavigationPage)app.MainPage).CurrentPage).Content.BindingContext;
            // The list loads in the background, so assertions must wait until IsBusy clears.
            Host.Until(() => !vm.IsBusy);
            Assert.Equal(new[] { "Active", "Complete", "Pending" }, vm.LiveRopings.Select(r => r.IsCompleteText));

            // Refreshing loads the list again, and the test then checks the keys rather than the
            // status text.
            vm.OnRefreshCommand.Execute(null);
            Host.Until(() => !vm.IsBusy);
            Assert.Equal(new[] { "R100", "R101", "R102" }, vm.LiveRopings.Select(r => r.RopingKey));
        }

        [Fact]
        public void PickingARopingShowsItsCarouselAndPollsUntilStopped()
        {
            var app = Host.Start();
            var list = (LiveRopingsVM)((ContentPage)((NavigationPage)app.MainPage).CurrentPage).Content.BindingContext;
            Host.Until(() => !list.IsBusy);
            // Selecting the first roping replaces the current page with a four-page carousel.
            list.OnSelectRopingCommand.Execute(list.LiveRopings[0]);

            var carousel = (LiveRopingsPage)((NavigationPage)app.MainPage).CurrentPage;
            var vm = (LiveRopingsVM)carousel.BindingContext;
            Assert.Equal(new[] { typeof(LiveRopingTeamPage), typeof(LiveRopingAveragePage), typeof(LiveRopingRoundPage), typeof(LiveRopingTeamListPage) },
                carousel.Children.Select(p => p.GetType()));
            // Waiting on IsBusy alone is not enough, because the test also needs Partners to be
            // filled.
            Host.Until(() => !vm.IsBusy && vm.Partners != null);
            Assert.Equal("Spring Classic #4", vm.Data.RopingTitle);
            Assert.Equal(4, vm.TeamsInRoping);
            Assert.Equal(new[] { "Sam Ridgeway", "Cole Baker" }, vm.PartnerLists.Select(l => l.TeamName));
            Assert.Equal("Sam Ridgeway", vm.Partners[1].TeamName);

            // The first Data object is kept so the wait can tell when a timer-driven poll has
            // replaced it.
            var first = vm.Data;
            HostPlatform.Services.FireTimers();
            Host.Until(() => vm.Data != first);
            Assert.Equal(1, vm.Ticks);

            // With Poll off, only one of the next two firings counts, so Ticks stops at 2 rather
            // than reaching 3.
            vm.Poll = false;
            HostPlatform.Services.FireTimers();
            HostPlatform.Services.FireTimers();
            Assert.Equal(2, vm.Ticks);
        }

        [Fact]
        public void LiveRopingDetailsLoadPollAndGoBack()
        {
            var controller = Host.TestDrive();
            // The details view is pushed onto the stack on top of the test-drive home view.
            var view = controller.CreateLiveRopingsDetailsView("R100");
            controller.Push(view);
            var vm = (LiveRopingDetailsVM)view.BindingContext;
            Host.Until(() => vm.Data != null);
            Assert.Equal(new[] { "1st", "2nd", "3rd" }, vm.Data.AverageLeaders.Select(p => p.Position));
            HostPlatform.Services.FireTimers();
            // The tick is checked straight after the firing, with no wait.
            Assert.Equal(1, vm.Ticks);
            vm.OnBackCommand.Execute(null);
            // Host.Top unwraps the container, so this checks that Back popped the view and left
            // the home view showing.
            Assert.IsType<HomeView>(Host.Top(controller));

            // The page form is never pushed, but it still loads its own data; R101 is complete,
            // and the page then has two children.
            var page = controller.CreateLiveRopingsDetailsPage("R101");
            var pageVm = (LiveRopingDetailsVM)page.BindingContext;
            Host.Until(() => pageVm.Data != null);
            Assert.True(pageVm.Data.IsRopingComplete);
            Assert.Equal(2, page.Children.Count);
        }
    }
}
