/*
 * Code-behind for a content view whose layout comes entirely from its XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace edge
{
    public partial class ActivateView : ContentView
    {
        public ActivateView()
        {
            InitializeComponent();

        }
    }
}
