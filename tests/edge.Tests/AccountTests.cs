/*
 * Drives the edge app's sign-in flows through Host, which starts the app, or a test drive signed
 * in as the demo cowboy, against a server whose sent texts the tests read. Tests take the view
 * model from the top of the controller's view stack, set its fields and execute commands. Where
 * results arrive later, they poll with Host.Until for the resulting view or alert. Covered: good
 * and refused login, test drive, sign-up, the live ropings list, logout and device activation by a
 * texted code.
 */
using System;
using System.Linq;
using edge.View;
using edge.ViewModel;
using FormsPlatform;
using Xamarin.Forms;
using Xunit;

namespace edge.Tests
{
    // The login view at the bottom of the view stack and what it leads to.
    public class AccountTests
    {
        /// <summary>
        /// Right after Host.Start the top of the view stack is the login view.
        /// </summary>
        static LoginVM Login() => (LoginVM)App.Controller.ViewStack.Top.BindingContext;

        [Fact]
        public void LoginWithGoodPasswordShowsHome()
        {
            Host.Start();
            var vm = Login();
            vm.UserName = "sam";
            vm.Password = "lariat";
            vm.OnLoginCommand.Execute(null);

            Host.Until(() => App.Controller.ViewStack.Top is HomeView);
            // A new PrimaryModel loaded from storage sees the same token, so the login was saved
            // and not only held in memory.
            Assert.Equal(31252, App.Controller.Model.LoginToken.MasterCowboyID);
            var model = new PrimaryModel();
            model.InitializeModel();
            Assert.Equal(31252, model.LoginToken.MasterCowboyID);
        }

        [Fact]
        public void LoginRefusedAlertsAndStays()
        {
            Host.Start();
            var vm = Login();
            vm.UserName = "sam";
            vm.Password = "wrong";
            vm.OnLoginCommand.Execute(null);

            // Alerts are recorded as single strings, title and message joined by ": ".
            Host.Until(() => HostPlatform.Alerts.Count > 0);
            Assert.Equal("Login Failed: Invalid username or password", HostPlatform.Alerts.Single());
            // A refused login leaves the login view on top and no token in the model.
            Assert.IsType<LoginView>(App.Controller.ViewStack.Top);
            Assert.Null(App.Controller.Model.LoginToken);
        }

        [Fact]
        public void TestDriveShowsHomeAsTheDemoCowboy()
        {
            var controller = Host.TestDrive();
            Assert.IsType<HomeView>(controller.ViewStack.Top);
            Assert.Equal(31252, controller.Model.LoginToken.MasterCowboyID);
        }

        [Fact]
        public void SignUpStaysDisabledUntilPasswordsMatch()
        {
            Host.Start();
            Login().OnSignUpCommand.Execute(null);
            var view = (RegisterView)Host.Top(App.Controller);
            var vm = (RegisterVM)view.BindingContext;
            // The Register button is found by its text among the StackLayout children inside the
            // ScrollView.
            var register = ((StackLayout)((ScrollView)view.Content).Content).Children.OfType<Button>().First(b => b.Text == "Register");

            vm.Password = "rope";
            vm.PasswordConfirm = "heel";
            // The button's IsEnabled follows whether the two passwords match, with no command run.
            Assert.False(register.IsEnabled);
            vm.PasswordConfirm = "rope";
            Assert.True(register.IsEnabled);

            vm.FirstName = "Ada";
            vm.LastName = "Cole";
            // A GUID-suffixed user name keeps each run from clashing with an account registered
            // earlier.
            vm.UserName = "ada" + Guid.NewGuid().ToString("N");
            vm.OnRegisterCommand.Execute(null);
            Host.Until(() => App.Controller.ViewStack.Top is HomeView);
            // The new account gets an id above the demo cowboy's.
            Assert.True(App.Controller.Model.LoginToken.MasterCowboyID > 31252);
        }

        [Fact]
        public void FollowLiveRopingsShowsTheList()
        {
            Host.Start();
            Login().OnFollowLiveRopingsCommand.Execute(null);
            var vm = (LiveRopingsVM)App.Controller.ViewStack.Top.BindingContext;
            Host.Until(() => !vm.IsBusy);
            Assert.Equal(3, vm.LiveRopings.Count);
        }

        [Fact]
        public void LogoutForgetsTheLoginAndReturnsToLogin()
        {
            var controller = Host.TestDrive();
            ((HomeVM)controller.ViewStack.Top.BindingContext).OnLogOutCommand.Execute(null);

            // The confirmation alert is recorded, and the logout takes effect in the same call.
            Assert.Equal("Logout: Are you sure you want to log out?", HostPlatform.Alerts.Single());
            Assert.Null(controller.Model.LoginToken);
            Assert.IsType<LoginView>(controller.ViewStack.Top);
            // Reloading from storage still gives no token, so logout cleared the saved login as
            // well.
            controller.Model.LoadLogin();
            Assert.Null(controller.Model.LoginToken);
        }

        [Fact]
        public void ActivationCodeTextedThenClaimedRegistersTheDevice()
        {
            var controller = Host.TestDrive();
            // A RootPage is installed as MainPage so the test can count the pages the activation
            // flow adds to it.
            var root = new RootPage();
            Application.Current.MainPage = root;
            var vm = (RegisterLandingVM)controller.CreateRegisterLandingView().BindingContext;
            vm.CellNumber = "5550100123";
            vm.OnRequestActivationToken.Execute(null);
            // Requesting a code adds one page, bound to the same view model.
            Host.Until(() => root.Children.Count == 1);
            Assert.Same(vm, root.Children[0].BindingContext);

            vm.DeviceName = "Sam's phone";
            // The code is the last text the server sent to this number.
            vm.Token = Host.Server.TextsSent.Last(t => t.Key == "5550100123").Value;
            vm.OnCompleteActivation.Execute(null);
            // Completing activation replaces the page with three tabs.
            Host.Until(() => root.Children.Count == 3);
            Assert.Equal(new[] { "Stats", "Ratings", "Find Ropings" }, root.Children.Select(p => p.Title));
            controller.Model.InitializeModel();
            // The stored device id must parse as a GUID after reloading the model.
            Assert.True(Guid.TryParse(controller.Model.Registration.DeviceID, out _));
        }
    }
}
