/*
 * Carries aggregate statistics for one cowboy, keyed by cowboyID: entry and placing counts,
 * top-finish tallies, catch and round-depth percentages held as whole numbers, average run time
 * and total money.
 */
namespace edge.Model
{
	public class CowboyStats
	{
		public decimal avgTimePerRun { get; set; }
		public int catchPercentrage { get; set; }
		public int cowboyID { get; set; }
		public int firstRoundMiss { get; set; }
		public int placeToEntries { get; set; }
		public int roundDepthPercentage { get; set; }
		public int timesInShort { get; set; }
		public int top5 { get; set; }
		public int top10 { get; set; }
		public int top20 { get; set; }
		public int totalEntries { get; set; }
		public decimal totalMoney { get; set; }
		public int totalPlaces { get; set; }
		public int totalSteersCaught { get; set; }
	}
}
