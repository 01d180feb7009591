using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using PMGameInfo;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Example
{
	/// <summary>
	/// The scenes Unity would load, as builders: each creates the objects and components that the
	/// code looks up or a job needs, from the project's own classes. "Lobby" holds the game tiles;
	/// "&lt;Game&gt;Loader" the game's Preloader; "&lt;Game&gt;" the game, found by its classes' namespace and
	/// its symbols from the game server's data file. Art and sound are blank placeholders.
	/// </summary>
	public static partial class Scenes
	{
		// What each area adds to the scenes, in files of their own.
		static partial void LobbyServices(Transform ui);
		static partial void LobbyStore(Transform ui);
		static partial void LobbyPresentation(Transform ui);
		static partial void GameServices(Transform ui, string shortName);
		static partial void GamePresentation(Transform ui, string shortName);
		// Each game family's own scene objects, and the gamble screen.
		static partial void WhopperGame(Transform ui, Component gameplay, GameServer.GameData data, string shortName);
		static partial void PacManGame(Transform ui, Component gameplay, GameServer.GameData data, string shortName);
		static partial void WitchyWinsGame(Transform ui, Component gameplay, GameServer.GameData data, string shortName);
		static partial void GambleGame(Transform ui, string shortName);

		/// <summary>The game data files (the server's), for the games' symbols.</summary>
		public static string DataFolder = Path.Combine(AppContext.BaseDirectory, "games");

		public static void Register()
		{
			SceneManager.Register(PMSharedData.LobbyScene, Lobby);
			SceneManager.Register(PMSharedData.LobbyScene + "Loader", () => Loader(null));

			foreach (var entry in GameInfo.Data)
			{
				string shortName = entry.Key;
				SceneManager.Register(entry.Value.GameName + "Loader", () => Loader(shortName));
				SceneManager.Register(entry.Value.GameName, () => Game(shortName));
			}
		}

		public static GameObject Node(string name, Transform parent, params Type[] components)
		{
			var go = new GameObject(name);
			if (parent != null)
				go.transform.SetParent(parent, false);
			foreach (var type in components)
				go.AddComponent(type);
			return go;
		}

		static UILabel Label(string name, Transform parent)
		{
			return Node(name, parent, typeof(UILabel)).GetComponent<UILabel>();
		}

		/// <summary>The music, the UI root that dialogs go under (inactive until built) and the network.</summary>
		static Transform Common(Type network)
		{
			Node("Music", null, typeof(PMMusicSource));
			var ui = new GameObject("UI Root");
			ui.SetActive(false);
			ui.tag = "RuntimeUI";
			ui.AddComponent<UIRoot>();
			Node("Network", ui.transform, network);
			return ui.transform;
		}

		static void Lobby()
		{
			var ui = Common(typeof(PMNetwork));
			PlayerProgress(ui);

			var tiles = Node("Games", ui);
			foreach (var entry in GameInfo.Data)
			{
				// A tile goes by its game's short name.
				var tile = Node(entry.Value.GameName, tiles.transform, typeof(StartGame)).GetComponent<StartGame>();
				tile.GameShortName = entry.Key;

				var status = Node("Status", tile.transform);
				Node("Dark", status.transform, typeof(UISprite));
				Node("Level", status.transform, typeof(UISprite));
				Label("LevelLabel", status.transform);
				Label("LevelNameLabel", status.transform);
				var bar = Node("ProgressBar", status.transform, typeof(UISlider));
				var get = Node("Button", bar.transform, typeof(DownloadBundleButton), typeof(UIImageButton));
				Label("Label", get.transform).text = "Get";
				Label("Text", bar.transform).text = "Downloading";
				status.AddComponent<PMDownloadProgress>().startGame = tile;
			}

			LobbyServices(ui);
			LobbyStore(ui);
			LobbyPresentation(ui);
			ui.gameObject.SetActive(true);
		}

		static void PlayerProgress(Transform ui)
		{
			var progress = Node("PlayerProgress", ui);
			progress.SetActive(false);
			Node("Progress Bar", progress.transform, typeof(UISlider)).GetComponent<UISlider>().sliderValue = 0;
			Label("Progress Text", progress.transform);
			progress.AddComponent<PMPlayerProgress>();
			progress.SetActive(true);
		}

		static void Loader(string shortName)
		{
			var ui = Common(typeof(PMNetwork));
			var preloader = shortName == null ? null : GameType(shortName, "Preloader");
			Node("Preloader", ui, preloader ?? typeof(PMLevelLoader));
			ui.gameObject.SetActive(true);
		}

		/// <summary>
		/// A game's own class: its network's namespace first (an SAP variant has only its network),
		/// then the base game's; the WW game's classes are global and start with "WW".
		/// </summary>
		public static Type GameType(string shortName, string kind)
		{
			var network = NetworkType(shortName);
			if (kind == "GameNetwork")
				return network;

			string ns = network.Namespace;
			var names = ns == null ? new[] { "WW" + kind } : new[] { ns + "." + kind, ns.Replace("_SAP", "") + "." + kind };
			return names.Select(n => typeof(PMComponent).Assembly.GetType(n)).FirstOrDefault(t => t != null);
		}

		static Type NetworkType(string shortName)
		{
			return GameInfo.Data[shortName].GameURLSS.Method.DeclaringType;
		}

		/// <summary>A game's data file, by its registry short name.</summary>
		public static GameServer.GameData GameData(string shortName)
		{
			foreach (var file in Directory.GetFiles(DataFolder, "*.json"))
			{
				var data = JsonConvert.DeserializeObject<GameServer.GameData>(File.ReadAllText(file));
				if (data.names.ContainsKey(shortName))
					return data;
			}
			throw new FileNotFoundException("No game data for " + shortName);
		}

		static void Game(string shortName)
		{
			var data = GameData(shortName);
			var ui = Common(GameType(shortName, "GameNetwork"));

			var screens = Node("Screens", ui);
			screens.SetActive(false);
			var screensType = GameType(shortName, "Screens");
			screens.AddComponent(screensType);
			((PMBaseScreens)screens.GetComponent(screensType)).featureDialog = Resources.Load<FeatureDialog>("prefabs/Games/FeatureDialog");
			screens.SetActive(true);

			var reels = Node("Reels", ui);
			var handler = GameType(shortName, "EventHandler");
			var reelset = BuildReelset("Reelset", reels.transform, data, handler);
			SugarFrenzyGame(ui, (PMBaseScreens)screens.GetComponent(screensType), reelset, data, shortName);

			var gameplay = Node("Gameplay", ui);
			gameplay.SetActive(false);
			var play = gameplay.AddComponent(GameType(shortName, "Gameplay"));
			var list = (List<Reelset>)play.GetType().GetField("reelsets").GetValue(play);
			list.Add(reelset);
			if (data.trigger != null)
				SweetZoneGame(play, reels.transform, data, handler);
			WhopperGame(ui, play, data, shortName);
			PacManGame(ui, play, data, shortName);
			gameplay.SetActive(true);

			var spin = Node("SpinButton", ui, typeof(UIImageButton));
			Label("TextBig", spin.transform).text = "SPIN";
			Label("TextSmall", spin.transform).text = "HOLD FOR\nAUTOPLAY";
			Node("Background", spin.transform, typeof(UISprite));
			spin.AddComponent(GameType(shortName, "SpinReelset"));

			var autoplay = Node("Autoplay", ui, typeof(UIImageButton));
			Node("Background", autoplay.transform, typeof(UISprite));
			autoplay.AddComponent<ToggleAutoplay>();

			BetLines(ui, GameInfo.Data[shortName].GameSessionSS == null);

			var win = Node("PlayerWin", ui);
			win.SetActive(false);
			Node("Value", win.transform, typeof(UILabel), typeof(PMCounter));
			win.AddComponent<PMPlayerWin>();
			win.SetActive(true);

			var freeGames = Node("FreeGames", ui);
			Label("Label", freeGames.transform);
			freeGames.AddComponent<FreeGamesLabel>();

			Node("Gamble", ui, typeof(UIImageButton), GameType(shortName, "PlayGamble"));
			Node("Lobby", ui, typeof(UIImageButton), typeof(SceneLoader)).GetComponent<SceneLoader>().sceneName = PMSharedData.LobbyScene;
			PlayerProgress(ui);
			WitchyWinsGame(ui, play, data, shortName);

			GameServices(ui, shortName);
			GamePresentation(ui, shortName);
			GambleGame(ui, shortName);
			ui.gameObject.SetActive(true);
		}

		/// <summary>The bet buttons; the line buttons only in a classic game, as an SS spin sends only its line bet and plays every line.</summary>
		static void BetLines(Transform ui, bool lineButtons)
		{
			var lines = Node("PlayerBetLines", ui);
			lines.SetActive(false);
			var total = Node("TotalBet", lines.transform);
			Label("Value", total.transform);
			Node("IncBet", lines.transform, typeof(UIImageButton), typeof(IncreaseBet));
			Node("DecBet", lines.transform, typeof(UIImageButton), typeof(DecreaseBet));
			Label("Bet Value", lines.transform);
			Label("Lines Value", lines.transform);
			if (lineButtons)
			{
				Node("IncLines", lines.transform, typeof(UIImageButton), typeof(IncreaseLines));
				Node("DecLines", lines.transform, typeof(UIImageButton), typeof(DecreaseLines));
			}
			Node("MaxBet", lines.transform, typeof(UIImageButton), typeof(MaxBet));
			lines.AddComponent<PlayerBetLines>();
			lines.SetActive(true);
		}

		/// <summary>
		/// A sweet-zone game: the normal reelset's trigger and overlay reelset, and the feature's
		/// reelsets (one per entry of the feature reply, the first with its own overlays) shown only
		/// in the feature.
		/// </summary>
		static void SweetZoneGame(Component gameplay, Transform reels, GameServer.GameData data, Type handler)
		{
			var overlays = new List<string> { "EMPTY", "3x1", "3x3", "3x5" };
			if (data.wallSymbol != null)
				overlays.Add("RESPIN");

			var main = ((List<Reelset>)gameplay.GetType().GetField("reelsets").GetValue(gameplay))[0];
			var zone = BuildOverlayReelset("SweetZone", reels, overlays, 5, data.rows);
			SetFields(main.GetComponent(handler), "sweetZoneTrigger", data.trigger, "sweetZoneReelset", zone);

			var feature = Node("Feature", reels);
			feature.SetActive(false);
			var featureReelsets = new List<Reelset>();
			for (int index = 0; index < data.featureReelSets.Length; index++)
			{
				var featureData = JsonConvert.DeserializeObject<GameServer.GameData>(JsonConvert.SerializeObject(data));
				featureData.gameReels = data.featureReelSets[index];
				var r = BuildReelset("FeatureReelset" + index, feature.transform, featureData, handler);
				r.multiReelsetIndex = index;
				SetFields(r.GetComponent(handler), "sweetZoneTrigger", data.trigger,
					"sweetZoneReelset", index == 0 ? BuildOverlayReelset("FeatureSweetZone", feature.transform, overlays, 5, data.rows) : null);
				featureReelsets.Add(r);
			}

			SetFields(gameplay, "normalPlayObjects", new List<GameObject> { main.gameObject, zone.gameObject }, "featureObjects", new List<GameObject> { feature });
			((List<Reelset>)gameplay.GetType().GetField("reelsets").GetValue(gameplay)).AddRange(featureReelsets);
		}

		static void SetFields(object target, params object[] namesAndValues)
		{
			for (int i = 0; i < namesAndValues.Length; i += 2)
				target.GetType().GetField((string)namesAndValues[i]).SetValue(target, namesAndValues[i + 1]);
		}

		/// <summary>A reelset that only shows overlay symbols over another one: it never spins and starts empty.</summary>
		static Reelset BuildOverlayReelset(string name, Transform parent, List<string> symbolNames, int reelCount, int rows)
		{
			var go = Node(name, parent);
			go.SetActive(false);
			var reelset = go.AddComponent<Reelset>();
			reelset.randomizeOnAwake = false;
			var symbols = go.GetComponent<SymbolManager>();
			symbols.UpdateReelset();
			symbols.SymbolCount = symbolNames.Count;
			for (int i = 0; i < symbolNames.Count; i++)
			{
				symbols.GetSymbolData(i).owner = symbols;
				symbols.GetSymbolData(i)._name = symbolNames[i];
				symbols.GetSymbolData(i).material = new Material(Shader.Find("Unlit/Transparent")) { name = symbolNames[i] };
			}
			symbols.UpdateQuickAccess();
			reelset.UpdateLinks();
			reelset.ReelsCount = reelCount;
			go.GetComponent<PaylineManager>().AddPaylineConfig("None");
			go.GetComponent<PaylineManager>().GetPaylineConfig(0).fromServerColors = new List<Color>();
			for (int reel = 0; reel < reelCount; reel++)
			{
				reelset.SetVisibleSymbols(reel, rows);
				for (int pos = 0; pos < reelset.GetReelHeight(reel); pos++)
					reelset.SetDirectReelItem(reel, pos, 0, true);
			}
			go.SetActive(true);
			return reelset;
		}

		/// <summary>
		/// A reelset of the data file's symbols (blank materials), reels and rows, its paylines and
		/// paytable taken from the server, with the game's event handler and the payline animator.
		/// </summary>
		public static Reelset BuildReelset(string name, Transform parent, GameServer.GameData data, Type eventHandler)
		{
			var go = Node(name, parent);
			go.SetActive(false);

			var reelset = go.AddComponent<Reelset>();
			var symbols = go.GetComponent<SymbolManager>();
			symbols.UpdateReelset();
			var names = data.symbols.Concat(data.extraSymbols).ToArray();
			symbols.SymbolCount = names.Length;
			for (int i = 0; i < names.Length; i++)
			{
				var symbol = symbols.GetSymbolData(i);
				symbol.owner = symbols;
				symbol._name = names[i];
				symbol.wildcard = data.IsWild(names[i]);
				symbol.scatter = names[i] == data.scatter;
				symbol.material = new Material(Shader.Find("Unlit/Transparent")) { name = names[i] };
			}
			symbols.UpdateQuickAccess();

			reelset.paylineBox = new Material(Shader.Find("Unlit/Transparent")) { name = "PaylineBox" };
			reelset.paylineLine = new Material(Shader.Find("Unlit/Transparent")) { name = "PaylineLine" };
			reelset.UpdateLinks();
			int reelCount = data.gameReels.Split(',').Length;
			reelset.ReelsCount = reelCount;
			for (int i = 0; i < reelCount; i++)
				reelset.SetVisibleSymbols(i, data.rows);

			var paylines = go.GetComponent<PaylineManager>();
			paylines.AddPaylineConfig("Online");
			var config = paylines.GetPaylineConfig(0);
			config.fromServer = true;
			config.fromServerColors = new List<Color> { Color.yellow };
			foreach (var line in data.paylines)
			{
				var payline = new PaylineData();
				payline.elements.AddRange(line.Split(',').Select(row => int.Parse(row) + 1));
				config.AddPayline(payline);
			}

			var payouts = go.GetComponent<PayoutManager>();
			payouts.MaxInstances = reelCount;
			payouts.UpdatePays();

			if (eventHandler != null)
				go.AddComponent(eventHandler);
			go.AddComponent<PaylineAnimator>();

			go.SetActive(true);
			return reelset;
		}
	}
}
