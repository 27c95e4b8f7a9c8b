/*
 * Loads the XAML-compiled login layout, and the constructor also creates a local Button that
 * carries the shared icon image.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace edge.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginView : ContentView
    {
        public LoginView()
        {
            this.InitializeComponent();
            Button b = new Button();
            b.Image = new FileImageSource { File = "selgrad-slice2.png" };

        }
    }
}
