/*
 * Code-behind that only loads the compiled XAML layout of the event details page.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace edge.Page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EventDetailsPage : ContentPage
    {
        public EventDetailsPage()
        {
            InitializeComponent();
        }
    }
}
