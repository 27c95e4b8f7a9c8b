/*
 * Code-behind for a chart page that only loads its XAML-defined layout and adds no behavior.
 */
namespace edge.Page {
   using edge.Model;
   using edge.ViewModel;
   using Syncfusion.SfChart.XForms;
   using Xamarin.Forms;

   public partial class ResultsChartPage : ContentPage {
      public ResultsChartPage()
        {
            InitializeComponent();
        }
   }
}
