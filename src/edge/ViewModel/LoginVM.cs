/*
 * Bindable login form: the user name, password and sign-up mode, with four commands for login,
 * test drive, following live ropings and sign-up, each empty until assigned.
 */
namespace edge.ViewModel
{
	public class LoginVM : BaseModel
	{
		string userName;
		bool isSignup;

		public string UserName { get { return userName; } set { userName = value; OnPropertyChanged(); } }
		/// <summary>
		/// Unlike UserName, this raises no change notification.
		/// </summary>
		public string Password { get; set; }
		public bool IsSignup { get { return isSignup; } set { isSignup = value; OnPropertyChanged(); } }
		public SimpleCommand OnLoginCommand { get; } = new SimpleCommand();
		public SimpleCommand OnTestDriveCommand { get; } = new SimpleCommand();
		public SimpleCommand OnFollowLiveRopingsCommand { get; } = new SimpleCommand();
		public SimpleCommand OnSignUpCommand { get; } = new SimpleCommand();
	}
}
