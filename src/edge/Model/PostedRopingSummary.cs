/*
 * Declares PostedRopingSummary as an internal class with no members.
 */
using Newtonsoft.Json;
using System.Net.Http;

namespace edge.Model
{
	class PostedRopingSummary
	{
	}
}
