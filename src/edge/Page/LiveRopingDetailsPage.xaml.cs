/*
 * Code-behind for a tabbed page; the constructor only loads its XAML-defined tabs.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using edge.ViewModel;

namespace edge.Page
{
	public partial class LiveRopingDetailsPage : TabbedPage
	{
		public LiveRopingDetailsPage()
		{
			InitializeComponent();
		}
	}
}
