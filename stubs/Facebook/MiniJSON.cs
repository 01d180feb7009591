// Stand-in for the Facebook SDK's Facebook.MiniJSON namespace, which the code names in a using directive and does not call.
namespace Facebook.MiniJSON
{
	internal static class Unused
	{
	}
}
