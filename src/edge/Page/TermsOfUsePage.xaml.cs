/*
 * Code-behind for a page whose XAML is compiled at build time; its back-button override keeps the
 * default handling.
 */
namespace edge.Page {
   using edge.ViewModel;

   using Xamarin.Forms;
   using Xamarin.Forms.Xaml;

   [XamlCompilation(XamlCompilationOptions.Compile)]
   public partial class TermsOfUsePage : ContentPage {
      public TermsOfUsePage()
      {
         InitializeComponent();
      }

      protected override bool OnBackButtonPressed()
      {
         return base.OnBackButtonPressed();
      }
   }
}
