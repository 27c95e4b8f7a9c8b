/*
 * Builds every screen of the app and wires each view model's commands to navigation and to one
 * shared PrimaryModel, which carries the login name, token, profile and roping data between
 * screens. Navigation runs two ways. A ViewStack of ContentViews begins at the login view, and a
 * NavigationPage held in rootPage receives pushed live roping pages. rootPage stays null until
 * CreateRootPage assigns it, so DisplayAlert and roping selection depend on that call coming
 * first. Many factories return their view at once and fill its view model later from Task.Run
 * fetches, and some start timers that keep refreshing while the view model's Poll is true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using edge.Model;
using edge.Page;
using edge.Type;
using edge.View;
using edge.ViewModel;
using edge.Util;
using Xamarin.Forms;

namespace edge.Controller
{
	public class PrimaryController : IController<PrimaryModel>
	{
		/// <summary>
		/// Created once in the constructor; every factory reads and writes this same instance, so a
		/// login or a profile fetched in one view is seen by the others.
		/// </summary>
		public PrimaryModel Model { get; private set; }
		/// <summary>
		/// Not created by the constructor; InitializeMainPage creates it, and Push, Pop and the
		/// login handlers assume it exists.
		/// </summary>
		ViewStack viewStack;

		// This is a convenience function that produces a page containing a background image from the resources declared in
		// ImagePathResources and an embedded view. The page is returned.
		internal System.Func<string, ContentView, ContentPage> createPage;

		// The master page of the application
		private Xamarin.Forms.Page rootPage = null;

		// This says whether or not terms of use for the application have been accepted.
		static bool termsAccepted = false;

		// The view stack starts from the login view; logout and popping an empty stack come back
		// here.
		internal void InitializeMainPage()
		{
			if (this.viewStack == null)
				this.viewStack = new ViewStack();
			// Seeds the login view only when the stack has no top, so a repeat call on a filled
			// stack does nothing, while a call after Clear starts over at login.
			if (this.viewStack.Top == null)
				this.viewStack.Push(CreateLoginView());
		}

		public ViewStack ViewStack { get => this.viewStack; }

		public PrimaryController()
		{
			this.Model = new PrimaryModel();
			// A Grid with no row or column definitions puts both children in the same cell, and
			// the later child draws above, so the image sits behind the view.
			this.createPage = (title, View) =>
			{

				ContentPage page = new ContentPage() { Title = title, Padding = DoubleResources.PagePadding, BackgroundColor = Color.Transparent };
				Image image = new Image() { Aspect = Aspect.AspectFill, Source = ImagePathResources.BackgroundImagePath, };
				Grid grid = new Grid();
				grid.Children.Add(image);
				grid.Children.Add(View);
				page.Content = grid;
				return page;
			};
		}

		public void Push(ContentView view)
		{
			// Gives each pushed view back navigation without the view knowing the controller: the
			// container's back command calls Pop. Views pushed straight onto viewStack elsewhere
			// in this class don't get this wrapper.
			ContainerView containerView = new ContainerView();
			ContainerVM containerVM = new ContainerVM(new SimpleCommand(), view);
			containerVM.OnBackCommand.OnExecute = (p) =>
			{
				Pop();
			};

			containerView.BindingContext = containerVM;
			this.viewStack.Push(containerView);
		}

		public ContentView Pop()
		{
			// When ViewStack.Pop yields null, the login view is pushed again so the stack regains
			// a top view; the null is still returned to the caller.
			ContentView page = this.viewStack.Pop();
			if (page == null)
				InitializeMainPage();
			return page;
		}

	    public async Task<bool> DisplayAlert(string title, string message, string okLabel, string cancelLabel)
	    {
	        // Resolves to true when the user picks okLabel and false for cancelLabel, as
	        // Page.DisplayAlert does.
	        return await this.rootPage.DisplayAlert(title, message, okLabel, cancelLabel);
	    }

	    public async Task DisplayAlert(string title, string message, string cancelLabel)
	    {
	        await this.rootPage.DisplayAlert(title, message, cancelLabel);
	    }

	    public Xamarin.Forms.Page CreateRootPage()
	    {
	        // Model state is loaded first so AcceptTerms reflects what was stored. A null
	        // AcceptTerms takes the terms branch, which returns the terms page inside a
	        // NavigationPage without assigning MainPage. The other branch goes straight to live
	        // ropings and sets MainPage itself.
	        this.Model.InitializeModel();

	        if (this.Model.AcceptTerms == null)
	        {
		        var navigationPage = new NavigationPage(CreateTermsOfUsePage(() =>
		        {
		            this.Model.TermsAccepted();
		            var liveRopingsPage = new ContentPage
		            {
		                Title = "Current Ropings",
		                Content = this.CreateLiveRopingsView()
		            };

                    // rootPage is replaced before MainPage switches, so later alerts and roping
                    // pushes go to the live ropings navigation page and not to the discarded terms
                    // page.
                    this.rootPage = new NavigationPage(liveRopingsPage);

                    Application.Current.MainPage = rootPage;
		        }, async () =>
		        {
		            // Declining only shows this alert over the terms page; the terms page stays up
		            // so the user can still agree.
		            await DisplayAlert("Terms of Use", "You cannot use this application without agreeing to the terms of use",
		                "OK");
		        }));
                this.rootPage = navigationPage;
	            return this.rootPage;
	        }
		    else
		    {
		        var liveRopingsPage = new ContentPage
		        {
		            Title = "Current Ropings",
		            Content = this.CreateLiveRopingsView()
		        };

                var navigationPage = new NavigationPage(liveRopingsPage);

                this.rootPage = navigationPage;
		        Application.Current.MainPage = navigationPage;

		        return this.rootPage;
		    }
	    }

		public HomeView CreateHomeView()
		{
			HomeView homeView = new HomeView();
			HomeVM homeVM = new HomeVM();
			homeVM.Controller = this;

			// Each home button builds a fresh view on every click and goes through Push, so the
			// new view gets a back command.
			homeVM.RatingsButton.OnClick.OnExecute = (p) =>
			{
				this.Push(CreateRatingsView());
			};

			homeVM.FindRopingsButton.OnClick.OnExecute = (p) =>
			{
				this.Push(CreateFindRopingsView());
			};

			homeVM.ResultsButton.OnClick.OnExecute = (p) =>
			{
				this.Push(CreateResultsChartView());
			};

			homeVM.ProfileButton.OnClick.OnExecute = (p) =>
			{
				this.Push(CreateProfileView());
			};

			homeVM.StatsButton.OnClick.OnExecute = (p) =>
			{
				this.Push(CreateStatsView());
			};




			// Logs out only on "Yes". Clearing the stack and then reseeding leaves the login view
			// as the only entry.
			homeVM.OnLogOutCommand.OnExecute = async (p) =>
			{
				var response = await DisplayAlert("Logout", "Are you sure you want to log out?", "Yes", "No");
				if (response)
				{
					this.Model.Logout();
					this.viewStack.Clear();
					InitializeMainPage();
				}
			};
			homeView.BindingContext = homeVM;
			return homeView;
		}

		public LoginView CreateLoginView()
		{
			LoginView loginView = new LoginView();
			LoginVM loginVM = new LoginVM();
			loginVM.IsBusy = false;
			// Prefills the name kept in the model from the last successful login.
			loginVM.UserName = this.Model.UserName;

			loginVM.OnLoginCommand.OnExecute = async (parameter) =>
			{
				// IsBusy is reset before the result is checked, so the busy state ends on both
				// success and failure.
				loginVM.IsBusy = true;
				var loginToken = await this.Model.Login(loginVM.UserName, loginVM.Password );
				loginVM.IsBusy = false;
				// Success needs both a non-null token object and a non-null Token. A null result
				// or a null Token both show the alert, and the user name is stored only on
				// success.
				if (loginToken?.Token != null)
				{
					this.Model.UserName = loginVM.UserName;
					viewStack.Push(CreateHomeView());
				}
				else
				{
					await this.DisplayAlert("Login Failed", "Invalid username or password", "OK");
				}
			};

			loginVM.OnTestDriveCommand.OnExecute = (parameter) =>
			{
				loginVM.IsBusy = false;
				// Skips Model.Login: it puts a fixed LoginToken on the model and opens the home
				// view as a signed-in user would.
				Model.LoginToken = new LoginToken() { MasterCowboyID=31252, Token = "magic" };
				viewStack.Push(CreateHomeView());
			};

			loginVM.OnFollowLiveRopingsCommand.OnExecute = (parameter) =>
			{
				loginVM.IsBusy = false;
				viewStack.Push(CreateLiveRopingsView());
			};

			loginVM.OnSignUpCommand.OnExecute = (parameter) =>
			{
				loginVM.IsBusy = true;
				viewStack.Push(CreateSignUpView());
				loginVM.IsBusy = false;

			};
			loginView.BindingContext = loginVM;

			return loginView;
		}

		public LiveRopingsView CreateLiveRopingsView()
		{
			var liveRopingsView = new LiveRopingsView();

			var vm = new LiveRopingsVM();

			// The parameter is the tapped LiveRoping. Its page is pushed on the rootPage
			// navigation stack, not the view stack, and PushAsync is not awaited.
			vm.OnSelectRopingCommand.OnExecute = (parameter) =>
			{
			    var liveRoping = parameter as LiveRoping;
			    var page = CreateLiveRopingsPage(liveRoping.RopingKey);
			    (this.rootPage as NavigationPage).PushAsync(page);
			};

			// The collection is cleared wherever the await resumes, while each item is queued to
			// the main thread. The list therefore fills after this lambda has returned.
			vm.OnRefreshCommand = new Command(async (parameter) =>
			{
				vm.IsBusy = true;
				var list = await this.Model.GetLiveRopings();
				vm.LiveRopings.Clear();

				foreach (var item in list)
				{
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        vm.LiveRopings.Add(item);

                    });
				}
				vm.IsBusy = false;
			});

			// Runs one refresh at once, so the list starts loading as soon as the view is built.
			vm.OnRefreshCommand.Execute(null);

			liveRopingsView.BindingContext = vm;

			return liveRopingsView;
		}

	    public TermsOfUsePage CreateTermsOfUsePage(Action onAgree, Action onDisagree)
	    {
	        var view = new TermsOfUsePage();
	        var vm = new TermsOfUseVM();

	        vm.TermsOfUseTitle = "Terms of Use";

		    // Paragraphs that end in \n get a blank line after them because AppendLine adds one
		    // more break; clauses (a) and (b) lack it, so they sit on consecutive lines.
		    var strb = new StringBuilder();
		    strb.AppendLine(
		        "Use of this application does not confer ownership of binary code or any of the data displayed in the application. \n");
		    strb.AppendLine(
		        "You MAY NOT copy, distribute, adapt, display or use the data in this application for ANY commercial or ANY noncommercial purposes without explicit written consent of Northwind Rodeo Systems, Inc. (NRS)\n");
		    strb.AppendLine(
		        "If you choose not to accept these terms of use, you agree to remove the application from  your device.\n");
		    strb.AppendLine(
		        "You agree that you will not reverse engineer, decompile, disassemble or otherwise attempt to derive the source code, techniques, processes, algorithms, know-how or other information from the binary code portions of this application (collectively, 'Reverse Engineering') or permit or induce the foregoing. If however, directly applicable law prohibits enforcement of the foregoing, you may engage in Reverse Engineering solely for purposes of obtaining such information as is necessary to achieve interoperability of independently created software with the application, or as otherwise and to the limited extent permitted by directly applicable law, but only if: ");
		    strb.AppendLine("  (a) Reverse Engineering is strictly necessary to obtain such information; and");
		    strb.AppendLine(
		        "  (b) Licensee has first requested such information from NRS and NRS failed to make such information available (for a fee or otherwise) under reasonable terms and conditions. \n");
		    strb.AppendLine(
		        "Any information supplied to or obtained by you under these conditions is confidential information of NRS and may only be used by you for the purpose described in this document, and will not be disclosed to any third party or used to create any software which is substantially similar to the expression of this application.");

	        vm.TermsOfUseText = strb.ToString();

	        // The flag is set on the view model before the callback, so bindings see the choice
	        // even when the callback replaces the page.
	        vm.OnAgreeCommand.OnExecute = (p) =>
	        {
	            vm.TermsAccepted = true;
	            onAgree();
	        };

	        vm.OnDisagreeCommand.OnExecute = (p) =>
	        {
	            vm.TermsAccepted = false;
	            onDisagree();
	        };

	        view.BindingContext = vm;

	        return view;
	    }

	    /// <summary>
	    /// One view model backs the container page and all four tab pages, so each fetch or timer
	    /// refresh updates every tab at once.
	    /// </summary>
	    public LiveRopingsPage CreateLiveRopingsPage(string ropingKey)
		{
			var liveRopingsPage = new LiveRopingsPage();
			var vm = new LiveRopingsVM();
			vm.Pages = new List<ContentPage>();
            vm.Theme = this.Model.CurrentTheme;
            vm.IsBusy = true;

			//get initial data
			Task.Run(async () =>
			 {
				// The details fetch and the team fetch below run in parallel on the thread pool,
				// and either may finish first.
				var data = await this.Model.GetLiveRopingDetails(ropingKey);
				vm.Data = data;
				vm.IsBusy = false;
			});

			//get initial team info
			Task.Run(async () =>
			{
				var teamList = await this.Model.GetLiveRopingTeams(ropingKey);
				vm.TeamList = teamList;
				// The "h:mm:ss tt" format gives a 12-hour time such as 3:07:05 PM.
				vm.LastUpdated = DateTime.Now.ToString("h:mm:ss tt");
				var partners = new List<Partner>();
				var partnersByTeam = new List<PartnerList>();

				// Each team becomes a PartnerList group named after it, and its partners are also
				// added to one flat list with TeamName set. For example, team A with two partners
				// and team B with one yields two groups and three flat entries.
				foreach (var team in teamList)
				{
					var partnerList = new PartnerList() { TeamName = team.Name };
					partnerList.AddRange(team.Partners);
					partnersByTeam.Add(partnerList);
					foreach (var p in team.Partners)
						p.TeamName = team.Name;
					partners.AddRange(team.Partners);
				}


				vm.PartnerLists = partnersByTeam;
				vm.Partners = partners;
			});


			// Device.StartTimer repeats the callback while it returns true, so refreshing every 15
			// seconds goes on until vm.Poll turns false. The fetch is not awaited, so Ticks counts
			// callbacks, not finished fetches.
			Device.StartTimer(TimeSpan.FromSeconds(15), () =>
			{
				Task.Run(async () =>
				{
					var data = await this.Model.GetLiveRopingDetails(ropingKey);
					vm.Data = data;
					vm.LastUpdated = DateTime.Now.ToString("h:mm:ss tt");
				});

				vm.Ticks = vm.Ticks + 1;
				return vm.Poll;
			});

			vm.Pages.Add(new LiveRopingTeamPage() { BindingContext = vm });
			vm.Pages.Add(new LiveRopingAveragePage() { BindingContext = vm });
			vm.Pages.Add(new LiveRopingRoundPage() { BindingContext = vm });
			vm.Pages.Add(new LiveRopingTeamListPage() { BindingContext = vm });




			liveRopingsPage.BindingContext = vm;
			return liveRopingsPage;
		}

		public LiveRopingDetailsView CreateLiveRopingsDetailsView(string ropingKey)
		{
			var liveRopingsDetailsView = new LiveRopingDetailsView();
			var vm = new LiveRopingDetailsVM();

			// Back pops viewStack directly, without Pop's fallback to the login view.
			vm.OnBackCommand.OnExecute = (p) =>
			{
				viewStack.Pop();
			};

			Task.Run(async () =>
			{
				var data = await this.Model.GetLiveRopingDetails(ropingKey);
				vm.Data = data;
				vm.IsBusy = false;
			});



			// Refreshes every 10 seconds while vm.Poll is true. Unlike the page variant below, it
			// doesn't set IsBusy true before each refresh.
			Device.StartTimer(TimeSpan.FromSeconds(10), () =>
			{
				Task.Run(async () =>
				{
					var data = await this.Model.GetLiveRopingDetails(ropingKey);
					vm.Data = data;
					vm.IsBusy = false;
				});

				vm.Ticks = vm.Ticks + 1;
				return vm.Poll;
			});


			liveRopingsDetailsView.BindingContext = vm;
			return liveRopingsDetailsView;
		}

		ContentView CreateSignUpView()
		{
			RegisterView registerView = new RegisterView();
			RegisterVM registerVM = new RegisterVM();

			registerVM.OnCancelCommand.OnExecute = (p) =>
			{
				viewStack.Pop();
			};

			registerVM.OnRegisterCommand.OnCanExecute = (p) =>
	{
		// True only when Password has non-whitespace content and equals PasswordConfirm. For
		// example, "abc"/"abc" gives true, "abc"/"abd" gives false, and a blank password gives
		// false even when both fields match.
		if (!String.IsNullOrWhiteSpace(registerVM.Password) && registerVM.Password == registerVM.PasswordConfirm)
			return true;
		else if (String.IsNullOrWhiteSpace(registerVM.Password))
		{
			return false;
		}
		else
			return false;
	};

			registerVM.OnRegisterCommand.OnExecute = async (p) =>
			{
				registerVM.IsBusy = true;
				// The home view is pushed only when SignUp returns true. On false the register
				// view stays up with IsBusy cleared and no message.
				var signedUp = await this.Model.SignUp(registerVM.FirstName, registerVM.LastName, registerVM.CellPhone, registerVM.Email, registerVM.UserName, registerVM.Password);
				registerVM.IsBusy = false;
				if (signedUp)
					this.viewStack.Push(this.CreateHomeView());
			};

			registerVM.OnCancelCommand.OnExecute = (p) =>
			{
				this.viewStack.Pop();
			};




			registerView.BindingContext = registerVM;

			return registerView;
		}

		public RegisterLandingView CreateRegisterLandingView()
		{

			var registerLandingView = new RegisterLandingView();
			var vm = new RegisterLandingVM();

			vm.IsBusy = false;

			vm.OnRequestActivationToken.OnExecute = async (parameter) =>
			{
				vm.IsBusy = true;
				// A blank or null correlation id is treated as failure: IsBusy is cleared on the
				// main thread and the landing view stays. Otherwise the confirmation view replaces
				// the root page's children, and IsBusy stays true.
				var ropingAssocId = await this.Model.RequestActivationToken(vm.CellNumber);
				vm.CorrelationID = ropingAssocId;
				if (String.IsNullOrWhiteSpace(vm.CorrelationID))
					Device.BeginInvokeOnMainThread(() => { vm.IsBusy = false; });
				else
					ShowActivationConfirmation(vm);
			};

			vm.OnContinueWithoutActivation.OnExecute = (parameter) =>
			{
				vm.IsBusy = false;

				// Stores a Registration built from fixed values on the model, with no activation
				// claim. The carousel is then filled, which needs MainPage to be a CarouselPage.
				var reg = new Registration();
				reg.DeviceID = "DAB307F8-0FCD-479F-817A-0167D95C9A72";
				reg.DeviceName = "Testing";
				reg.CellNumber = "5555550100";
				Model.Registration = reg;

				var masterPage = Application.Current.MainPage as CarouselPage;

				// Create statically configured pages in the master carousel page.
				ConfigureMainPage(masterPage);
			};

			vm.OnCompleteActivation.OnExecute = async (parameter) =>
			{
				var correlationId = vm.CorrelationID;
				Guid newGuid;
				var newDevice = "";

				newDevice = await this.Model.ClaimActivationToken(vm.DeviceName, vm.Token, correlationId);
				vm.DeviceID = newDevice;
				// Activation completes only when the returned id parses as a GUID that isn't all
				// zeros. A null, empty or malformed id leaves the view as it is, with no message.
				if (Guid.TryParse(vm.DeviceID, out newGuid) && newGuid != Guid.Empty)
				{
					var reg = new Registration();
					reg.DeviceID = vm.DeviceID;
					reg.DeviceName = vm.DeviceName;
					reg.CellNumber = vm.CellNumber;

					this.Model.CompleteActivation(reg);
					var masterPage = Application.Current.MainPage as CarouselPage;
					// Create statically configured pages in the master carousel page.
					ConfigureMainPage(masterPage);
				}
			};

			registerLandingView.WidthRequest = 200;
			registerLandingView.HeightRequest = 200;
			registerLandingView.BindingContext = vm;

			return registerLandingView;
		}

		public LiveRopingDetailsPage CreateLiveRopingsDetailsPage(string ropingKey)
		{
			var liveRopingsDetailsPage = new LiveRopingDetailsPage();
			var vm = new LiveRopingDetailsVM();

			vm.IsBusy = true;

			Task.Run(async () =>
			{
				var data = await this.Model.GetLiveRopingDetails(ropingKey);
				vm.Data = data;
				vm.IsBusy = false;
			});


			// This page variant sets IsBusy true on each 10-second refresh, so the busy state
			// shows during every poll.
			Device.StartTimer(TimeSpan.FromSeconds(10), () =>
			{
				Task.Run(async () =>
				{
					vm.IsBusy = true;
					var data = await this.Model.GetLiveRopingDetails(ropingKey);
					vm.Data = data;
					vm.IsBusy = false;
				});

				vm.Ticks = vm.Ticks + 1;
				return vm.Poll;
			});


			liveRopingsDetailsPage.BindingContext = vm;
			return liveRopingsDetailsPage;
		}

		public async Task<ContentPage> CreateResultsChartPage()
		{
		    var page = new ResultsChartPage();

			var vm = new RatingsVM();
	        // The trend data is awaited before the page is returned, with vm.UpdateRatings passed
	        // to the model as a callback.
	        await Model.UpdateLatestRatingTrendData(vm.UpdateRatings);
	        vm.RatingTrendData = Model.RatingTrendData;

			page.BindingContext = vm;

		    return page;
		}

		ResultsChartView CreateResultsChartView()
		{
			ResultsChartView resultsChartView = new ResultsChartView();

			var RatingsChartVM = new RatingsVM();

	        // Returns the view at once. The trend data and MyEdge ratings are pushed into the view
	        // model on the main thread after the model update finishes.
	        Task.Run(async () => 
            {
                await Model.UpdateLatestRatingTrendData(null);
                Device.BeginInvokeOnMainThread(()=> 
                {
                    RatingsChartVM.RatingTrendData = Model.RatingTrendData;
                    RatingsChartVM.UpdateRatings(Model.MyEdge);
                }); 
            });

			resultsChartView.BindingContext = RatingsChartVM;
			return resultsChartView;
	    }

		RatingsView CreateRatingsView()
		{
			RatingsView r = new RatingsView();
			// Binds the model itself, not a view model. The profile is fetched in the background
			// only when none is cached.
			r.BindingContext = this.Model;




			if (Model.Cowboy == null)
			{
				Task.Run(async () =>
				{
					await this.Model.GetProfile();
				});
			}

			return r;
		}

		FindRopingsView CreateFindRopingsView()
		{
			// The delegate is static and set only when null, so the first controller to build this
			// view stays the one whose model handles every claim.
			if (RDMatchCowboyInfo.ClaimRoping == null)
			{
				RDMatchCowboyInfo.ClaimRoping = async (RDMatchCowboyInfo info) =>
				{
					await this.Model.ClaimRoping(info.mainAssocId, info.mainAssocCowboyId, info.OwnThisRoping);
				};
			}

			FindRopingsView findRopingsView = new FindRopingsView();

			FindRopingsVM vm = new FindRopingsVM();
			vm.IsBusy = true;
			vm.Name = "FindRopingsView";

			// Shares the model's collection by reference, so the clear-and-refill on the main
			// thread below updates the bound list in place.
			vm.PossibleMatches = this.Model.PossibleMatches;

			Task.Run(async () =>
			 {
				 var rps = await this.Model.GetMatchingCowboys(null, null);
				 Device.BeginInvokeOnMainThread(() =>
				 {
					 this.Model.PossibleMatches.Clear();
					 foreach (var rp in rps)
					 {
						 this.Model.PossibleMatches.Add(rp);
					 }
					 vm.IsBusy = false;
				 });
			 });


			findRopingsView.BindingContext = vm;
			return findRopingsView;
		}

		private EventDetailsPage CreateEventDetailsPage(object arg)
		{
			return new EventDetailsPage { BindingContext = arg };
		}

		public MyEdgeView CreateStatsView()
		{
			var statsView = new MyEdgeView();
			var vm = new StatsVM();

			vm.Controller = this;

			Task.Run(async () =>
			{
				// The profile is fetched first when it is missing, and then MyEdge. The header and
				// heeler stats reach the view model on the main thread after both calls finish.
				if (this.Model.Cowboy == null)
				{
					vm.IsBusy = true;
					await this.Model.GetProfile();
				    vm.IsBusy = false;
				}
			    vm.IsBusy = true;
			    var edge = await this.Model.GetMyEdge();
				 
				 edge.headerStats.Title = "My Heading Stats";
				 edge.heelerStats.Title = "My Heeling Stats";

	            Device.BeginInvokeOnMainThread(() =>
	            {
	                vm.HeaderStats = this.Model.MyEdge.headerStats;
	                vm.HeelerStats = this.Model.MyEdge.heelerStats;
	                vm.IsBusy = false;
	            });
	        });

			statsView.BindingContext = vm;
			return statsView;
		}

		private ProfileView CreateProfileView()
		{
			ProfileView profileView = new ProfileView();


			var pvvm = new ProfileVM();
			profileView.BindingContext = pvvm;

			// When a profile is cached, the fields are copied at once and the view returned.
			// Otherwise they are copied after a background GetProfile, and stay empty if it still
			// yields no Cowboy.
			if (this.Model.Cowboy != null)
			{
				var cowboy = this.Model.Cowboy;
				pvvm.FirstName = cowboy.FirstName;
				pvvm.LastName = cowboy.LastName;
				pvvm.Street1 = cowboy.Street1;
				pvvm.Street2 = cowboy.Street2;
				pvvm.City = cowboy.City;
				pvvm.State = cowboy.State;
				pvvm.PostalCode = cowboy.PostalCode;
				pvvm.Country = cowboy.Country;
				pvvm.DateOfBirth = cowboy.DateOfBirth;
				pvvm.MobilePhone = cowboy.MobilePhone;
				pvvm.Email = cowboy.Email;
				pvvm.HeaderRating = cowboy.HeaderRating;
				pvvm.HeelerRating = cowboy.HeelerRating;

				return profileView;
			}
			Task.Run(async () =>
			{
				await this.Model.GetProfile();
				var cowboy = this.Model.Cowboy;
				if (cowboy != null)
				{
					pvvm.FirstName = cowboy.FirstName;
					pvvm.LastName = cowboy.LastName;
					pvvm.Street1 = cowboy.Street1;
					pvvm.Street2 = cowboy.Street2;
					pvvm.City = cowboy.City;
					pvvm.State = cowboy.State;
					pvvm.PostalCode = cowboy.PostalCode;
					pvvm.Country = cowboy.Country;
					pvvm.DateOfBirth = cowboy.DateOfBirth;
					pvvm.MobilePhone = cowboy.MobilePhone;
					pvvm.Email = cowboy.Email;
					pvvm.HeaderRating = cowboy.HeaderRating;
					pvvm.HeelerRating = cowboy.HeelerRating;
				}
			});
			return profileView;
		}

		public ContentPage CreateActivationConfirmationPage(RegisterLandingVM vm)
		{
			var view = new ActivationConfirmationPage() { BindingContext = vm };
			return view;
		}

		// Replaces the pages of the root page with a page based on the activation confirmation view.
		public void ShowActivationConfirmation(RegisterLandingVM vm)
		{
			var activationConfirmationPage = createPage("Complete Activation", new ActivationConfirmationView() { });
			activationConfirmationPage.BindingContext = vm;

			// Only a RootPage main page is changed; any other kind of MainPage leaves the screen
			// as it is.
			RootPage masterPage = Application.Current.MainPage as RootPage;
			if (masterPage != null)
			{
				masterPage.Children.Clear();
				masterPage.Children.Add(activationConfirmationPage);
			}
		}


		// Defines the static main page of the application. Currently this includes three pages.
		internal void ConfigureMainPage(CarouselPage page)
		{
			// Clearing first means a repeat call replaces the pages instead of appending more.
			// Each view is wrapped by createPage so it gets the background image.
			page.Children.Clear();
			page.Children.Add(createPage.Invoke("Stats", CreateStatsView()));
			page.Children.Add(createPage.Invoke("Ratings", CreateRatingsView()));
			page.Children.Add(createPage.Invoke("Find Ropings", CreateFindRopingsView()));
		}


		internal void InitializeProfileView(ProfileView view)
		{
			ProfileVM profile = new ProfileVM();
			view.BindingContext = profile;
		}

		internal void InitializeView(FindRopingsView view)
		{
			RatingsVM ratings = new RatingsVM();
			view.BindingContext = ratings;
		}

		internal void InitializeView(RatingsView view)
		{
			// Fixed rating values, not read from the model.
			RatingsVM ratings = new RatingsVM
			{
				HeaderRating = "5+",
				HeelerRating = "5"
			};


			view.BindingContext = ratings;
		}

		internal void InitializeView(ResultsChartView view)
		{
			var vm = new RatingTrendVM();
			view.BindingContext = vm;
			vm.IsBusy = true;
			// The trend data loads in the background; IsBusy stays true until it has been
			// assigned.
			Task.Run(async () =>
			{
				await Model.UpdateLatestRatingTrendData(null);
				vm.RatingTrendData = Model.RatingTrendData;
				vm.IsBusy = false;
			});
		}

		async Task<AssociationsView> CreateAssociationsView()
		{
			AssociationsView view = new AssociationsView();
			AssociationsVM viewModel = new AssociationsVM();
			// Shares the model's Associations object, not a copy.
			viewModel.Associations = this.Model.Associations;
			view.BindingContext = viewModel;
			return view;
		}

		public async Task InitializeView(ResultsView view)
		{
			ResultsVM results = new ResultsVM();

			// The binding context is set only after the results update is awaited, so the view has
			// no context until the data arrives.
			await this.Model.UpdateMyResults();
			results.MyResults = this.Model.MyResults;

			view.BindingContext = results;
		}


	}
}
