/*
 * Code-behind for a XAML page whose constructor only builds the compiled markup, adding no logic.
 */
using Syncfusion.DataSource;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.ListView.XForms;

namespace edge.Page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LiveRopingTeamListPage : ContentPage
    {
        public LiveRopingTeamListPage()
        {
            // Builds the controls declared in the page's XAML, so named elements stay null until
            // this runs.
            InitializeComponent();
        }
    }
}
