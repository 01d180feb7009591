// The game server stand-in's whopper games (MayanGold, MotzaMagic, PurePlatinum, WildFireRiches): cash roses, sticky symbols and whopper substitutions.
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class Server
	{
		void WhopperRules(GameData game, GameSession session, string[][] window, JObject data, SpinKind kind)
		{
		}
	}
}
