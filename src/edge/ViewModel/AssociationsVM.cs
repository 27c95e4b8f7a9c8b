/*
 * Claimed ropings for a screen; assigning them notifies no binding.
 */
using System.Collections.Generic;
using edge.Model;

namespace edge.ViewModel
{
	public class AssociationsVM : BaseModel
	{
		public IEnumerable<RDMatchCowboyInfo> Associations { get; set; }
	}
}
