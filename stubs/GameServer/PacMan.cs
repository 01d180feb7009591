// The game server stand-in's PacMan: its Pacman walks and the maze bonus.
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class Server
	{
		JObject HandlePacMan(string file, Request request, GameData game, Player player, GameSession session)
		{
			return null;
		}

		void PacManRules(GameData game, GameSession session, string[][] window, JObject data, SpinKind kind)
		{
		}
	}
}
