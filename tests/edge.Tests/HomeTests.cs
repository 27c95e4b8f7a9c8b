/*
 * Exercises the home view after Host.TestDrive has signed in the demo cowboy. Press takes the
 * HomeVM from the top of the view stack, runs one button's OnClick and returns the view Host.Top
 * reports. Each test casts that view's BindingContext to the expected view model and polls with
 * Host.Until until its data arrives. The tests cover navigation and back for five buttons, the
 * ratings, trend, profile, stats and find-ropings data, a claim posted to the server, and a second
 * cowboy starting without the first one's matches.
 */
using System.Linq;
using edge.Model;
using edge.View;
using edge.ViewModel;
using Xamarin.Forms;
using Xunit;

namespace edge.Tests
{
    // The home view's buttons, after a test drive.
    public class HomeTests
    {
        /// <summary>
        /// The selector gets the current HomeVM, so callers can name a button before the home view
        /// model is fetched.
        /// </summary>
        static ContentView Press(edge.Controller.PrimaryController controller, System.Func<HomeVM, HomeButton> button)
        {
            var home = (HomeVM)controller.ViewStack.Top.BindingContext;
            button(home).OnClick.Execute(null);
            return Host.Top(controller);
        }

        [Fact]
        public void EachHomeButtonPushesItsViewAndBackPopsIt()
        {
            var controller = Host.TestDrive();
            var home = (HomeVM)controller.ViewStack.Top.BindingContext;
            var buttons = new[] { home.RatingsButton, home.FindRopingsButton, home.ResultsButton, home.ProfileButton, home.StatsButton };
            var views = new[] { typeof(RatingsView), typeof(FindRopingsView), typeof(ResultsChartView), typeof(ProfileView), typeof(MyEdgeView) };
            // The lambda captures i, but Press calls it before the loop moves on, so each press
            // uses the current button.
            for (int i = 0; i < buttons.Length; i++)
            {
                var shown = Press(controller, h => buttons[i]);
                Assert.IsType(views[i], shown);
                ((ContainerVM)controller.ViewStack.Top.BindingContext).OnBackCommand.Execute(null);
                // Back must pop exactly the pushed view, leaving home on top again.
                Assert.IsType<HomeView>(controller.ViewStack.Top);
            }
        }

        [Fact]
        public void RatingsShowTheCowboysRatings()
        {
            var controller = Host.TestDrive();
            var view = Press(controller, h => h.RatingsButton);
            // OfType and Select are lazy, so the label texts are read in the assertion, after
            // Cowboy has loaded.
            var labels = ((StackLayout)view.Content).Children.OfType<Label>();
            Host.Until(() => controller.Model.Cowboy != null);
            Assert.Equal(new[] { "Sam", "Header rating: 5.5", "Heeler rating: 5" }, labels.Select(l => l.Text));
        }

        [Fact]
        public void ResultsChartGetsTheRatingTrend()
        {
            var controller = Host.TestDrive();
            // The Results button's view is bound to RatingsVM, not a view model of its own.
            var vm = (RatingsVM)Press(controller, h => h.ResultsButton).BindingContext;
            Host.Until(() => vm.RatingTrendData != null);
            Assert.Equal(new[] { 50, 53, 55 }, vm.RatingTrendData.Select(a => a.runningRating));
        }

        [Fact]
        public void ProfileShowsTheCowboy()
        {
            var controller = Host.TestDrive();
            var vm = (ProfileVM)Press(controller, h => h.ProfileButton).BindingContext;
            Host.Until(() => vm.City != null);
            Assert.Equal("Sam Ridgeway 12 Arena Rd 555-010-0199", $"{vm.FirstName} {vm.LastName} {vm.Street1} {vm.MobilePhone}");
        }

        [Fact]
        public void FindRopingsListsMatchesAndAClaimReachesTheServer()
        {
            var controller = Host.TestDrive();
            var vm = (FindRopingsVM)Press(controller, h => h.FindRopingsButton).BindingContext;
            Host.Until(() => !vm.IsBusy);
            Assert.Equal(new[] { 5001, 5002 }, vm.PossibleMatches.Select(m => m.ropingId));

            var match = vm.PossibleMatches[0];
            // The count is taken first, so the wait below detects the new claim whatever earlier
            // tests posted.
            int claims = Host.Server.Claims.Count;
            match.OnSelectYes.Execute(match);
            Host.Until(() => Host.Server.Claims.Count > claims);
            var claim = Host.Server.Claims.Last();
            // The claim carries the demo cowboy's id, the association fields of the match and 1
            // for Own.
            Assert.Equal("31252 3 8801 1", $"{claim["MasterCowboyID"]} {claim["AssocId"]} {claim["AssocCowboyId"]} {claim["Own"]}");
            // The same match object is kept as the model's only association.
            Assert.Same(match, controller.Model.Associations.Single());
        }

        [Fact]
        public void StatsShowHeadingAndHeelingStats()
        {
            var controller = Host.TestDrive();
            var vm = (StatsVM)Press(controller, h => h.StatsButton).BindingContext;
            Host.Until(() => vm.HeelerStats != null);
            Assert.Equal("My Heading Stats", vm.HeaderStats.Title);
            Assert.Equal(24, vm.HeaderStats.totalEntries);
            Assert.Equal("My Heeling Stats", vm.HeelerStats.Title);
            Assert.Equal("5.5", controller.Model.MyEdge.HeaderRating);
        }

        [Fact]
        public void AfterLogoutTheNextCowboyStartsWithoutTheOldMatchesAndGetsStats()
        {
            var controller = Host.TestDrive();
            var find = (FindRopingsVM)Press(controller, h => h.FindRopingsButton).BindingContext;
            Host.Until(() => !find.IsBusy);
            // A match is claimed before logging out, so the next check can show it is not carried
            // over.
            find.PossibleMatches[0].OnSelectYes.Execute(find.PossibleMatches[0]);
            ((ContainerVM)controller.ViewStack.Top.BindingContext).OnBackCommand.Execute(null);
            ((HomeVM)controller.ViewStack.Top.BindingContext).OnLogOutCommand.Execute(null);
            var login = (LoginVM)controller.ViewStack.Top.BindingContext;
            login.UserName = "cole";
            login.Password = "dally";
            login.OnLoginCommand.Execute(null);
            Host.Until(() => controller.ViewStack.Top is HomeView);
            // The second cowboy starts with no possible matches left from the first.
            Assert.Empty(controller.Model.PossibleMatches);

            var stats = (StatsVM)Press(controller, h => h.StatsButton).BindingContext;
            Host.Until(() => stats.HeelerStats != null);
            // The second cowboy's heading stats show 0 entries of his own against 310 ropers
            // overall.
            Assert.Equal("0 310", $"{stats.HeaderStats.totalEntries} {stats.HeaderStats.allStats.totalRopers}");
        }
    }
}
