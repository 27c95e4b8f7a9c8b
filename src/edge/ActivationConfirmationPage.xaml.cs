/*
 * Code-behind for a content page whose layout comes entirely from its XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace edge
{
    public partial class ActivationConfirmationPage : ContentPage
    {
        public ActivationConfirmationPage()
        {
            InitializeComponent();
        }

    }
}
