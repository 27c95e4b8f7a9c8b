/*
 * Chart content view that hands itself to the app controller for setup once layout first gives it
 * a size.
 */
using System;
using Xamarin.Forms;
using edge.ViewModel;
using edge.Control;
using Syncfusion.SfChart.XForms;

namespace edge.View
{
  public partial class ResultsChartView : ContentView
  {

    public ResultsChartView()
    {
      InitializeComponent();
      SizeChanged += OnSizeChanged;
    }

    void OnSizeChanged(object sender, EventArgs e)
    {
      // This check runs on every resize until a binding context exists, so the controller is
      // called only while none is set.
      if (BindingContext == null)
        App.Controller.InitializeView(this);
    }
  }
}
