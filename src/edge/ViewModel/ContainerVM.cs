using Xamarin.Forms;

namespace edge.ViewModel
{
	/// <summary>
	/// A pushed view together with the command that takes it away again.
	/// </summary>
	public class ContainerVM : BaseModel
	{
		public ContainerVM(SimpleCommand back, ContentView content)
		{
			OnBackCommand = back;
			Content = content;
		}

		public SimpleCommand OnBackCommand { get; }
		public ContentView Content { get; }
	}
}
