/*
 * A tabbed page whose constructor only loads its XAML-defined layout.
 */
using edge.Model;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;

namespace edge.View
{
    public partial class MainPage : TabbedPage
    {
        public MainPage()
        {
            InitializeComponent();
        }
    }

}
