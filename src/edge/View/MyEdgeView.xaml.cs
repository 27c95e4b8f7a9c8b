/*
 * Code-behind for a XAML view whose markup is compiled at build time.
 */
using Xamarin.Forms.Xaml;

namespace edge.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyEdgeView
    {
        public MyEdgeView()
        {
            // Builds the elements declared in the markup.
            InitializeComponent();
        }
    }
}
