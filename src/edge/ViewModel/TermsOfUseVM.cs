/*
 * Holds terms-of-use text, an acceptance flag and agree and disagree commands; these
 * auto-properties call no OnPropertyChanged.
 */
namespace edge.ViewModel
{
	public class TermsOfUseVM : BaseModel
	{
		public string TermsOfUseTitle { get; set; }
		public string TermsOfUseText { get; set; }
		public bool TermsAccepted { get; set; }
		public SimpleCommand OnAgreeCommand { get; } = new SimpleCommand();
		public SimpleCommand OnDisagreeCommand { get; } = new SimpleCommand();
	}
}
