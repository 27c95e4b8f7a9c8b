/*
 * Exposes a single activation command, created once with the view model.
 */
namespace edge.ViewModel
{
	public class RegisterDeviceVM : BaseModel
	{
		public SimpleCommand OnActivateDevice { get; } = new SimpleCommand();
	}
}
