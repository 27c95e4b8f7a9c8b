// Stand-in for Syncfusion's SfListView (not served): only the members the app's XAML and code use.
// It holds its items and hands them to its DataSource, which groups them as the list shows them;
// drawing rows and raising taps is a renderer's work, and there is none here.
using System;
using System.Collections;
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    public enum AutoFitMode { None, Height }

    public class ItemTappedEventArgs : EventArgs { }

    public class SfListView : Xamarin.Forms.View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource),
            typeof(IEnumerable), typeof(SfListView), null, propertyChanged: (b, o, n) => ((SfListView)b).Refresh());

        Syncfusion.DataSource.DataSource dataSource;

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public Syncfusion.DataSource.DataSource DataSource { get => dataSource; set { dataSource = value; Refresh(); } }
        public DataTemplate ItemTemplate { get; set; }
        public DataTemplate GroupHeaderTemplate { get; set; }
        public AutoFitMode AutoFitMode { get; set; }
        public object SelectedItem { get; set; }

        #pragma warning disable CS0067 // raised by a renderer on a device
        public event EventHandler<ItemTappedEventArgs> ItemTapped;
        #pragma warning restore CS0067

        void Refresh()
        {
            if (dataSource != null)
                dataSource.Source = ItemsSource;
        }
    }
}
