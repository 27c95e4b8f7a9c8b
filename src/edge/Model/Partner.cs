/*
 * Describes one partner entry for display; the derived properties turn the raw fields into bound
 * text and font, bracketing and bolding the number when Free is set.
 */
using System;
using Xamarin.Forms;
using Newtonsoft.Json;

namespace edge.Model
{
	public class Partner
	{
		public bool Free { get; set; }
		public int Number { get; set; }
		public string NumberTxt { get; set; }
		public string NumberText
		{
			// For NumberTxt "12" this gives "[#12]" when Free is true and "#12" otherwise.
			get { return Free ? $"[#{NumberTxt}]" : $"#{NumberTxt}"; }
		}
		public FontAttributes FontAttributes
		{
			get { return Free ? FontAttributes.Bold : FontAttributes.None; }
		}
		public string Rotation { get; set; }
		public string Type { get; set; }
		public string Name { get; set; }
		public string PartnerText
		{
			get { return $"{Type} with {Name}"; }
		}

		public string TeamName { get; internal set; }
	}
}
