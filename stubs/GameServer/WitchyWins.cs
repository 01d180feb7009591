// The game server stand-in's the WW game (witchy wins): its feature substitutions, bottle bonus and hi-lo gamble.
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class Server
	{
		JObject HandleWitchyWins(string file, Request request, GameData game, Player player, GameSession session)
		{
			return null;
		}

		void WitchyWinsRules(GameData game, GameSession session, string[][] window, JObject data, SpinKind kind)
		{
		}
	}
}
