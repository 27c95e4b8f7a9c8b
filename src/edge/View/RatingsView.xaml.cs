/*
 * Ratings content view whose constructor loads its XAML-defined layout.
 */
using Xamarin.Forms;
using edge.Control;
using edge.ViewModel;

namespace edge.View
{
  public partial class RatingsView : ContentView
  {

    public RatingsView()
    {
      InitializeComponent();
      SizeChanged += OnSizeChanged;
    }

    void OnSizeChanged(object sender, System.EventArgs e)
    {
    }
  }
}
