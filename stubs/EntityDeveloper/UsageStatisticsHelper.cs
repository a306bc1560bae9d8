// Stand-in for the maker's usage statistics service, which is not rebuilt: it sends nothing.
namespace EntityDeveloper
{
	static class UsageStatisticsHelper
	{
		public static void SendOpenModelEvent(ContextModel model)
		{
		}
	}
}
