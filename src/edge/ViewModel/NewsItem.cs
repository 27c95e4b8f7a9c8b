/*
 * Declares NewsItem as an internal class with no members.
 */
namespace edge.ViewModel
{
	class NewsItem
	{
	}
}
