namespace edge.ViewModel
{
	/// <summary>
	/// Device activation: request a code for a cell number, then claim it with the code texted.
	/// </summary>
	public class RegisterLandingVM : BaseModel
	{
		public string CellNumber { get; set; }
		public string CorrelationID { get; set; }
		public string DeviceName { get; set; }
		public string Token { get; set; }
		public string DeviceID { get; set; }
		public SimpleCommand OnRequestActivationToken { get; } = new SimpleCommand();
		public SimpleCommand OnContinueWithoutActivation { get; } = new SimpleCommand();
		public SimpleCommand OnCompleteActivation { get; } = new SimpleCommand();
	}
}
