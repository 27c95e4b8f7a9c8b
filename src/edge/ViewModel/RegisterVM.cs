namespace edge.ViewModel
{
	/// <summary>
	/// Sign-up form; a change to either password asks the Register command again whether it can run.
	/// </summary>
	public class RegisterVM : BaseModel
	{
		string password;
		string passwordConfirm;

		public string FirstName { get; set; }
		public string LastName { get; set; }
		public string CellPhone { get; set; }
		public string Email { get; set; }
		public string UserName { get; set; }
		public string Password { get { return password; } set { password = value; OnRegisterCommand.ChangeCanExecute(); } }
		public string PasswordConfirm { get { return passwordConfirm; } set { passwordConfirm = value; OnRegisterCommand.ChangeCanExecute(); } }
		public SimpleCommand OnRegisterCommand { get; } = new SimpleCommand();
		public SimpleCommand OnCancelCommand { get; } = new SimpleCommand();
	}
}
