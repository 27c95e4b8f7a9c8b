/*
 * Content view whose XAML is compiled at build time by the XamlCompilation attribute.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace edge.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChooseRopingsView : ContentView
    {
        public ChooseRopingsView()
        {
            InitializeComponent();
        }
    }
}
