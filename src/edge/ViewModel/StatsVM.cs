/*
 * Holds header and heeler MyEdgeStats for binding, and each of their setters calls
 * OnPropertyChanged. It also holds a PrimaryController reference, whose setter calls nothing.
 */
using edge.Controller;

namespace edge.ViewModel
{
	public class StatsVM : BaseModel
	{
		MyEdgeStats headerStats;
		MyEdgeStats heelerStats;

		public PrimaryController Controller { get; set; }
		public MyEdgeStats HeaderStats { get { return headerStats; } set { headerStats = value; OnPropertyChanged(); } }
		public MyEdgeStats HeelerStats { get { return heelerStats; } set { heelerStats = value; OnPropertyChanged(); } }
	}
}
