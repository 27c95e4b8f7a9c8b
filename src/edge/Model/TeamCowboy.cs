/*
 * Pairs a cowboy name with the list of that cowboy's partners.
 */
using System.Collections.Generic;

namespace edge.Model
{
	public class TeamCowboy
	{
		public string Name { get; set; }
		public List<Partner> Partners { get; set; }
	}
}
