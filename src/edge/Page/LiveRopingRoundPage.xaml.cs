/*
 * Code-behind for a content page whose constructor only loads its XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using edge.ViewModel;
using edge.Model;

namespace edge.Page
{
	public partial class LiveRopingRoundPage : ContentPage
	{
		public LiveRopingRoundPage()
		{
			InitializeComponent();
		}
	}
}
