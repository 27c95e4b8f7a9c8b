/*
 * Sizes the view model's buttons to fit the space this view is given, and sends a tap to the view
 * model's logout command.
 */
using System;
using edge.Util;
using edge.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace edge.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomeView : ContentView
    {
        public HomeView()
        {

            InitializeComponent();
        }

        private double currentWidth;
        private double currentHeight;

        private HomeVM VM => this.BindingContext as HomeVM;

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            if (VM == null)
                return;
            // Button sizes are recalculated only when the size actually changes.
            if (width != currentWidth || height != currentHeight)
            {
                currentWidth = width;
                currentHeight = height;
                // Example: 400 wide by 800 high gives width 182 and height 382; because the view
                // is taller than wide, the height then becomes 182.
                VM.ButtonHeight = height / 2 - 18;
                VM.ButtonWidth = width / 2 - 18;
                if (height > width)
                {
                    VM.ButtonHeight = VM.ButtonWidth;
                }
            }
        }


        void Handle_Tapped(object sender, System.EventArgs e)
        {
            VM.OnLogOutCommand.OnExecute.Invoke(null);
        }

    }
}
