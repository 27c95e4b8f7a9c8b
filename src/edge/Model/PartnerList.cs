/*
 * A list of Partner entries that also carries a team name.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace edge.Model
{
	public class PartnerList : List<Partner>
	{
		public PartnerList ()
		{
		}
		public string TeamName { get; set; }
	}
}
