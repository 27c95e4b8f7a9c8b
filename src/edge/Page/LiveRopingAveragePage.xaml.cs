/*
 * Code-behind for a content page whose constructor only loads its XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using edge.ViewModel;

namespace edge.Page
{
	public partial class LiveRopingAveragePage : ContentPage
	{
		public LiveRopingAveragePage()
		{
			InitializeComponent();
		}
	}
}
