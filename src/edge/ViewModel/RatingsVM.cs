/*
 * Holds header and heeler ratings as strings and a rating trend list, each setter calling
 * OnPropertyChanged. UpdateRatings copies both ratings from a MyEdge and leaves the trend list as
 * it is.
 */
using System.Collections.Generic;

namespace edge.ViewModel
{
	public class RatingsVM : BaseModel
	{
		string headerRating;
		string heelerRating;
		List<RatingsCowboyAdjustment> ratingTrendData;

		public string HeaderRating { get { return headerRating; } set { headerRating = value; OnPropertyChanged(); } }
		public string HeelerRating { get { return heelerRating; } set { heelerRating = value; OnPropertyChanged(); } }
		public List<RatingsCowboyAdjustment> RatingTrendData { get { return ratingTrendData; } set { ratingTrendData = value; OnPropertyChanged(); } }

		/// <summary>
		/// Takes the ratings from the stats; nothing changes while there are none.
		/// </summary>
		public void UpdateRatings(MyEdge edge)
		{
			if (edge == null)
				return;
			// Both assignments go through the property setters, so each one calls
			// OnPropertyChanged on its own.
			HeaderRating = edge.HeaderRating;
			HeelerRating = edge.HeelerRating;
		}
	}
}
