/*
 * Turns a string from XAML into an ImageSource. It tries an embedded resource of this assembly
 * first, then a local file path, then a remote URI. A null value converts to null, and any value
 * that is not a string raises InvalidOperationException.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

using Xamarin.Forms;

namespace XLabs.Forms.Controls
{
	public class ImageSourceConverter 
		: Xamarin.Forms.TypeConverter
	{
		public override bool CanConvertFrom(Type sourceType)
		{
			return sourceType == typeof(string);
		}

		public override object ConvertFrom(CultureInfo culture, object value)
		{
			if (value == null)
			{
				return null;
			}
			else if (value is string)
			{
				var imageValue = value.ToString();

				Uri uri = null;
				// Xamarin.Forms 5 builds a resource image for any name, so only a resource this assembly holds is taken as one.
				var image = typeof(ImageSourceConverter).Assembly.GetManifestResourceInfo(imageValue) != null ? ImageSource.FromResource(imageValue, typeof(ImageSourceConverter)) : null;
				if (image == null && (!Uri.TryCreate(imageValue, UriKind.Absolute, out uri) || uri.Scheme == "file"))
				{
					return ImageSource.FromFile(imageValue);
				}

				if (image == null) 
				{
					image = ImageSource.FromUri(uri);
				}

				if (image != null)
				{
					return image;
				}
			}

			throw new InvalidOperationException(string.Format("Cannot convert \"{0}\" into {1}", value, typeof(ImageSource)));
		}
	}
}
