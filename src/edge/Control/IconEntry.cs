using Xamarin.Forms;

namespace edge.Control
{
    /// <summary>
    /// Entry that shows an image file at its right end.
    /// </summary>
    public class IconEntry : Entry
    {
        public static readonly BindableProperty RightIconProperty = BindableProperty.Create(nameof(RightIcon), typeof(string), typeof(IconEntry));

        public string RightIcon { get => (string)GetValue(RightIconProperty); set => SetValue(RightIconProperty, value); }
    }
}
