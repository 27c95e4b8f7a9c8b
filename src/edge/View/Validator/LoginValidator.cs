using Xamarin.Forms;

namespace edge.View.Validator
{
    /// <summary>
    /// Holds the email and password entries of a login form.
    /// </summary>
    public class LoginValidator
    {
        readonly Entry emailControl;
        readonly Entry passwordControl;

        public LoginValidator(Entry emailControl, Entry passwordControl)
        {
            this.emailControl = emailControl;
            this.passwordControl = passwordControl;
        }
    }
}
