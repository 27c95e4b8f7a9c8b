/*
 * Home screen state: five labelled buttons and a log-out command, each a SimpleCommand that does
 * nothing until its action is assigned, plus the controller and the current button size.
 */
using edge.Controller;

namespace edge.ViewModel
{
	/// <summary>
	/// A home screen button: its caption and what it does.
	/// </summary>
	public class HomeButton
	{
		public string Label { get; set; }
		/// <summary>
		/// With no test assigned, this command can always run.
		/// </summary>
		public SimpleCommand OnClick { get; } = new SimpleCommand();
	}

	public class HomeVM : BaseModel
	{
		double buttonHeight;
		double buttonWidth;

		/// <summary>
		/// A plain property, so changing it raises no notification.
		/// </summary>
		public PrimaryController Controller { get; set; }
		public HomeButton RatingsButton { get; } = new HomeButton() { Label = "Ratings" };
		public HomeButton FindRopingsButton { get; } = new HomeButton() { Label = "Find Ropings" };
		public HomeButton ResultsButton { get; } = new HomeButton() { Label = "Results" };
		public HomeButton ProfileButton { get; } = new HomeButton() { Label = "Profile" };
		public HomeButton StatsButton { get; } = new HomeButton() { Label = "Stats" };
		public SimpleCommand OnLogOutCommand { get; } = new SimpleCommand();
		/// <summary>
		/// Both size setters notify, so bound buttons pick up a new height or width.
		/// </summary>
		public double ButtonHeight { get { return buttonHeight; } set { buttonHeight = value; OnPropertyChanged(); } }
		public double ButtonWidth { get { return buttonWidth; } set { buttonWidth = value; OnPropertyChanged(); } }
	}
}
