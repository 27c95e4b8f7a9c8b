/*
 * Carousel root that rebuilds its pages each time it appears: a single login page while no token
 * is loaded, otherwise the pages the controller configures.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace edge
{
    public partial class RootPage : CarouselPage
    {
        public RootPage()
        {
            InitializeComponent();


        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Clearing first keeps pages from piling up each time the page appears again.
            Children.Clear();

            App.Controller.Model.InitializeModel();
            if (App.Controller.Model.LoginToken == null)
            {
                // not logged in
                Children.Add(App.Controller.createPage("Login", App.Controller.CreateLoginView()));
            }
            else
            {
                App.Controller.ConfigureMainPage(this);

            }
        }
    }
}
