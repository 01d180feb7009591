// The game server stand-in's player services: awards, bonuses, and what the reply meta announces
// (messages, events, jackpots, flags).
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class Server
	{
		JObject HandleServices(Request request, Player player)
		{
			return null;
		}

		void AddServiceMeta(JObject meta, Player player)
		{
		}
	}
}
