using edge.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace edge.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LiveRopingsView : ContentView
    {
        public LiveRopingsView()
        {
            InitializeComponent();
        }

        // A tapped roping is handed to the view model's select command.
        void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            (BindingContext as LiveRopingsVM).OnSelectRopingCommand.Execute(e.Item);
        }
    }
}
