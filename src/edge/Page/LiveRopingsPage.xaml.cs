using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using edge.ViewModel;
using edge.Model;

namespace edge.Page
{
	public partial class LiveRopingsPage : CarouselPage
	{
		public LiveRopingsPage()
		{
			InitializeComponent();

			// Because we have an MVVM framework with a VM separate from the control we need to initialize
			//	the Carousel view with the pages in the VM.
			BindingContextChanged += (sender, e) =>
			{
				LiveRopingsVM viewModel = this.BindingContext as LiveRopingsVM;

				// Pages are rebuilt from the view model on every binding change; clearing first
				// keeps a rebound model from stacking duplicate pages.
				this.Children.Clear();
				// Assumes the binding context is a LiveRopingsVM; any other type leaves viewModel
				// null and this line throws.
				foreach (var page in viewModel.Pages)
				{
					this.Children.Add(page);
				}
			};
		}
	}
}
