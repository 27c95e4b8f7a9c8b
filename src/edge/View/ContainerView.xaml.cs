/*
 * Code-behind that only loads the compiled XAML layout of the container view.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace edge.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContainerView : ContentView
    {
        public ContainerView()
        {
            InitializeComponent();
        }
    }
}
