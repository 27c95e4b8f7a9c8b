/*
 * Holds a RatingsCowboyAdjustment list for binding; only replacing the whole list calls
 * OnPropertyChanged.
 */
using System.Collections.Generic;

namespace edge.ViewModel
{
	public class RatingTrendVM : BaseModel
	{
		List<RatingsCowboyAdjustment> ratingTrendData;

		public List<RatingsCowboyAdjustment> RatingTrendData { get { return ratingTrendData; } set { ratingTrendData = value; OnPropertyChanged(); } }
	}
}
