/*
 * Holds one result row of a roping: where and when (the date may be absent), the header and
 * heeler, placing, time, money and the uploaded roping it belongs to.
 */
using System;

namespace edge.Model
{
	public class ComprehensiveResults
	{
		public string City { get; set; }
		public DateTime? Date { get; set; }
		public string Header { get; set; }
		public string Heeler { get; set; }
		public double IndividualMoney { get; set; }
		public int NumberOfRounds { get; set; }
		public int NumberOfTeams { get; set; }
		public int Place { get; set; }
		public int Rounds { get; set; }
		public double Time { get; set; }
		public string Title { get; set; }
		public int UploadedRopingID { get; set; }
	}
}
