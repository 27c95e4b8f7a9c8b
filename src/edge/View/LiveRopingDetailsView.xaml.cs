/*
 * Code-behind that only loads the compiled XAML layout of the live roping details view.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace edge.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LiveRopingDetailsView : ContentView
    {
        public LiveRopingDetailsView()
        {
            InitializeComponent();
        }
    }
}
