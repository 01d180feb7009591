using System.Collections;

namespace PMGameInfo {
	/// <summary>Loads a game's paytables from its paytable path.</summary>
	public delegate IEnumerator CustomPaytableURLSS(PMNetwork netObj, string paytableURL);

	/// <summary>Starts a game's server session.</summary>
	public delegate IEnumerator CustomGameSessionSS(PMNetwork netObj, string gameShortName, System.Action onSuccess, System.Action<string> onFailure);

	/// <summary>Maps an endpoint kind ("spin", "paytable"...) to the game's server path.</summary>
	public delegate string CustomGameURLSS(string type);

	/// <summary>
	/// One game of the registry: its id, scene name, title, award art and the delegates that
	/// start its session, build its paths and load its paytables.
	/// </summary>
	public class GameData {
		public int GameIndex;
		public string GameName;
		public string GameTitle;
		public string AwardGraphic;
		public CustomGameSessionSS GameSessionSS;
		public CustomGameURLSS GameURLSS;
		public CustomPaytableURLSS GamePaytableSS;
	}
}
