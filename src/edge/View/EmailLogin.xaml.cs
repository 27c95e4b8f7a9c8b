/*
 * Keeps a LoginVM taken from the binding context and validates the email and password controls
 * through a LoginValidator. The parameterless constructor subscribes to binding-context changes
 * and then loads the XAML, so vm is set before any caller uses the view. The two-argument
 * constructor chains to it and can then switch the form into sign-up mode.
 */
using edge.Util;
using edge.View.Validator;
using edge.ViewModel;
using System;
using Xamarin.Forms;

namespace edge.View
{
    public partial class EmailLogin : ContentView
    {
        LoginVM vm;

        public bool PopBackOnSignIn { get; set; } = true;
        public LoginValidator Validator { get; private set; }

        public EmailLogin()
        {
            // Subscribing before InitializeComponent means a binding context assigned while the
            // XAML loads still reaches the handler.
            BindingContextChanged += OnBindingContextChanged;
            this.InitializeComponent();
            // Uses the named controls, so it must come after InitializeComponent.
            Validator = new LoginValidator(emailControl, passwordControl);
        }
        #pragma warning disable CS0649 // Field 'EmailLogin.Bootstrap' is never assigned to, and will always have its default value null
        [Xamarin.Forms.Internals.Preserve(Conditional = true)]
        public edge.BootStrap Bootstrap;
        #pragma warning restore CS0649 // Field 'EmailLogin.Bootstrap' is never assigned to, and will always have its default value null
        /// <summary>
        /// Chaining to this() loads the controls and vm before SwitchLoginSignUp runs.
        /// </summary>
        public EmailLogin(Boolean SignUp, Boolean PopBackOnSignIn = true)
            : this()
        {
            this.PopBackOnSignIn = PopBackOnSignIn;
            if (SignUp)
            {
                SwitchLoginSignUp(SignUp);
            }
        }
        /// <summary>
        /// Passing true sets the flag on vm and swaps the password icon; passing false only clears
        /// both placeholders and leaves vm.IsSignup unchanged.
        /// </summary>
        public void SwitchLoginSignUp(bool signup)
        {
            if (signup)
            {
                vm.IsSignup = signup;
                passwordControl.Placeholder = "";
                passwordControl.RightIcon = "selgrad-slice2.png";
            }
            else
            {
                emailControl.Placeholder = "";
                passwordControl.Placeholder = "";
            }
        }

        // The XAML sets a LoginVM as the binding context; a later one replaces it.
        void OnBindingContextChanged(object sender, EventArgs e)
        {
            // The as cast gives null for any non-LoginVM context, and SwitchLoginSignUp(true)
            // needs vm to be set.
            vm = BindingContext as LoginVM;
        }
    }
}
