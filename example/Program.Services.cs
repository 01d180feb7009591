using System;
using System.Globalization;
using PMGameInfo;

namespace Example
{
	/// <summary>
	/// The tester's calls on the in-process server for the player services: "serve award &lt;id&gt;",
	/// "serve message &lt;subject&gt; &lt;text&gt;", "serve event &lt;kind&gt; &lt;data&gt;", "serve points &lt;n&gt;",
	/// "serve jackpot", "serve mystery &lt;coins&gt;", "serve balance &lt;coins&gt;", "serve bonus", "serve daily",
	/// "serve minibonus"; each is announced with the next reply.
	/// </summary>
	public static partial class Program
	{
		static void Serve(GameServer.Server server, string command)
		{
			var words = command.Split(new[] { ' ' }, 3);
			var shortName = GameInfo.GetGameShortName(PMCore.ActiveSceneName);
			var slug = shortName == null ? null : GameInfo.GetGameURL(shortName, "spin").Split('/')[1];
			if (server == null || server.Players.Count == 0)
			{
				Console.WriteLine("serve: needs a logged-in player on the in-process server");
				return;
			}
			var player = server.Players[server.Players.Count - 1];
			string arg = words.Length > 1 ? words[1] : "";
			string rest = words.Length > 2 ? words[2] : "";
			switch (words[0])
			{
				case "award":
				case "jackpot":
				case "event":
					if (slug == null)
					{
						Console.WriteLine("serve: needs a game open");
						return;
					}
					if (words[0] == "award")
						server.GrantAward(player, slug, arg);
					else if (words[0] == "jackpot")
						server.WinJackpot(player, slug);
					else
						server.QueueEvent(player, shortName, arg, rest);
					break;
				case "message":
					server.SendMessage(player, arg, rest);
					break;
				case "points":
					server.AddPoints(player, long.Parse(arg, CultureInfo.InvariantCulture));
					break;
				case "mystery":
					server.WinMysteryJackpot(player, double.Parse(arg, CultureInfo.InvariantCulture));
					break;
				case "balance":
					player.balance = double.Parse(arg, CultureInfo.InvariantCulture);
					break;
				case "bonus":
					server.FillPlayerBonus(player);
					break;
				case "daily":
					server.SetDailyBonusReady(player);
					break;
				case "minibonus":
					server.SetMiniBonusReady(player);
					break;
				default:
					Console.WriteLine("serve: award <id>, message <subject> <text>, event <kind> <data>, points <n>, jackpot, mystery <coins>, balance <coins>, bonus, daily, minibonus");
					break;
			}
		}
	}
}
