using System;
using System.Globalization;
using edge.Model;
using Xamarin.Forms;

namespace edge.Util
{
    /// <summary>
    /// True becomes false and false becomes true, both ways.
    /// </summary>
    public class BooleanNegationConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }
    }

    /// <summary>
    /// Gives the selected image when the bound OwnRoping is the one the parameter names
    /// (RDMatchCowboyInfo.BELONGS_YES, _NO or _UNKNOWN), the unselected image otherwise.
    /// </summary>
    public class YNMImageSelectorConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            string belongs = RDMatchCowboyInfo.BELONGS_EMPTY;
            if (value is OwnRoping own)
                belongs = own == OwnRoping.Yes ? RDMatchCowboyInfo.BELONGS_YES : own == OwnRoping.No ? RDMatchCowboyInfo.BELONGS_NO : RDMatchCowboyInfo.BELONGS_UNKNOWN;
            return SegmentedButtonImageSelectorConverter.Image(belongs == parameter as string);
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Gives the selected image when the bound value is the segment the parameter names, e.g.
    /// "Header" for a bound "Header", the unselected image otherwise.
    /// </summary>
    public class SegmentedButtonImageSelectorConverter : IValueConverter
    {
        internal static ImageSource Image(bool selected)
        {
            return ImageSource.FromResource(selected ? "edge.Resources.selgrad-slice3.png" : "edge.Resources.unselgrad-slice3.png", typeof(ImagePathResources).Assembly);
        }

        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            return Image(value != null && value.ToString() == parameter as string);
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
