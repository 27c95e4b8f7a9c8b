/*
 * Three content views (profile, associations and results) whose constructors only load their XAML
 * layouts; the XamlCompilation attribute compiles the profile view's XAML at build time.
 */
using Xamarin;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using edge.ViewModel;
using edge.Model;
using edge.Control;

namespace edge.View
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class ProfileView : ContentView
  {
    public ProfileView()
    {
      InitializeComponent();
    }
  }

  public partial class AssociationsView : ContentView
  {
    public AssociationsView()
    {
      InitializeComponent();
    }
  }

  public partial class ResultsView : ContentView
  {

    public ResultsView()
    {
      InitializeComponent();
    }
  }
}
