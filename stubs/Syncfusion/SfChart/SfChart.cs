// Stand-in for Syncfusion's SfChart (not served): only the members the app's XAML uses. The chart
// passes its binding context to its series, and each line series holds the bound items and the
// property names it plots; drawing them is a renderer's work, and there is none here.
using System.Collections;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    public class SfChart : Xamarin.Forms.View
    {
        public ObservableCollection<LineSeries> Series { get; } = new ObservableCollection<LineSeries>();

        public SfChart()
        {
            Series.CollectionChanged += (s, e) => PassBindingContext();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            PassBindingContext();
        }

        void PassBindingContext()
        {
            foreach (var series in Series)
                SetInheritedBindingContext(series, BindingContext);
        }
    }

    public class LineSeries : BindableObject
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(LineSeries));

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public string XBindingPath { get; set; }
        public string YBindingPath { get; set; }
    }
}
