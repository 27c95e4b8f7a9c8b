/*
 * Checks that the XLabs ImageSourceConverter turns relative paths and file URIs into
 * FileImageSource and HTTP URIs into UriImageSource, keeping the input text, returns null for
 * null, and throws InvalidOperationException for an integer.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Xunit;

namespace XLabs.Tests
{
	public class ImageSourceConverterTests
	{
		readonly Forms.Controls.ImageSourceConverter converter = new Forms.Controls.ImageSourceConverter();

		public ImageSourceConverterTests()
		{
			// Set in the constructor, which xUnit runs before each test, so the services are in
			// place whenever an image source is created.
			Device.PlatformServices = new FormsPlatform.PlatformServices();
		}

		[Theory]
		[InlineData("images/logo.png", typeof(FileImageSource))]
		[InlineData("file:///tmp/logo.png", typeof(FileImageSource))]
		[InlineData("http://127.0.0.1/logo.png", typeof(UriImageSource))]
		public void StringBecomesFileOrUriImage(string value, Type expected)
		{
			var image = converter.ConvertFromInvariantString(value);

			Assert.IsType(expected, image);
			// The original text must survive: File for file images, Uri.OriginalString for web
			// images.
			Assert.Equal(value, (image as FileImageSource)?.File ?? ((UriImageSource)image).Uri.OriginalString);
		}

		[Fact]
		public void NullGivesNullAndOtherTypesThrow()
		{
			Assert.Null(converter.ConvertFrom(CultureInfo.InvariantCulture, null));
			Assert.Throws<InvalidOperationException>(() => converter.ConvertFrom(CultureInfo.InvariantCulture, 42));
		}
	}
}
