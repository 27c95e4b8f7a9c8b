using System;
using System.IO;
using Xamarin.Forms;

namespace XLabsExample
{
	class Program
	{
		static void Main(string[] args)
		{
			// UriImageSource needs Device.PlatformServices (for its cache storage); the others need nothing.
			Device.PlatformServices = new FormsPlatform.PlatformServices();
			var converter = new XLabs.Forms.Controls.ImageSourceConverter();
			var file = Path.Combine(AppContext.BaseDirectory, "XLabsExample.dll");
			// Each line shows which ImageSource type the converter picked for the value, with its
			// File or Uri when it is one of those two.
			foreach (var value in new[] { file, "http://127.0.0.1/logo.png", "XLabs.Images.logo.png" })
			{
				var image = (ImageSource)converter.ConvertFromInvariantString(value);
				Console.WriteLine("{0} -> {1} {2}{3}", value, image.GetType().Name, (image as FileImageSource)?.File, (image as UriImageSource)?.Uri);
			}
		}
	}
}
