/*
 * Search name and matching ropings for a find screen; neither raises notifications.
 */
using System.Collections.ObjectModel;
using edge.Model;

namespace edge.ViewModel
{
	public class FindRopingsVM : BaseModel
	{
		public string Name { get; set; }
		public ObservableCollection<RDMatchCowboyInfo> PossibleMatches { get; set; }
	}
}
