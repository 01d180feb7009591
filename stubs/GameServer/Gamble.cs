// The game server stand-in's the gamble (colour or suit) of every game: its spin and finish paths.
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class Server
	{
		JObject HandleGamble(string file, Request request, GameData game, Player player, GameSession session)
		{
			return null;
		}
	}
}
