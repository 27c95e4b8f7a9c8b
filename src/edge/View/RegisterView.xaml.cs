/*
 * Code-behind that only loads the compiled XAML layout of the register view.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace edge.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegisterView : ContentView
    {
        public RegisterView()
        {
            InitializeComponent();
        }
    }
}
