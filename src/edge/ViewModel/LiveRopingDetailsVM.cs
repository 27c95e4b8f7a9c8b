using edge.Model;

namespace edge.ViewModel
{
	public class LiveRopingDetailsVM : BaseModel
	{
		WatchInfo data;

		public SimpleCommand OnBackCommand { get; } = new SimpleCommand();
		public WatchInfo Data { get { return data; } set { data = value; OnPropertyChanged(); } }
		/// <summary>
		/// Polling goes on while Poll is true.
		/// </summary>
		public int Ticks { get; set; }
		public bool Poll { get; set; } = true;
	}
}
