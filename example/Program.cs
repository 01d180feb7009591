using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using PMGameInfo;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Example
{
	/// <summary>
	/// The start: `dotnet run --project example -- [GameName] [--server URL] [--seed N] [--webgl]`.
	/// Starts the game server stand-in (unless a server is given), runs as a WebGL player on the page
	/// stand-in if asked (prefs in the page's localStorage), points the client at it, loads the lobby,
	/// opens the named game from its tile, then reads commands: click &lt;object path&gt;, frames &lt;n&gt;,
	/// show, outcome, serve (what the server announces next), quit.
	/// </summary>
	public static partial class Program
	{
		public static int Main(string[] args)
		{
			string game = null, url = null;
			int seed = 1;
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--server" && i + 1 < args.Length)
					url = args[++i];
				else if (args[i] == "--seed" && i + 1 < args.Length)
					seed = int.Parse(args[++i]);
				else if (args[i] == "--webgl")
					WebPage.Open();
				else
					game = args[i];
			}

			if (game != null && !GameInfo.Data.Values.Any(g => g.GameName == game))
			{
				Console.Error.WriteLine("Unknown game " + game + "; the games: " + string.Join(", ", GameInfo.Data.Values.Select(g => g.GameName)));
				return 2;
			}

			Debug.verbose = Environment.GetEnvironmentVariable("UNITY_VERBOSE") != null;
			GameServer.Server server = null;
			if (url == null)
			{
				server = new GameServer.Server(seed);
				url = server.Url;
			}

			Start(url);
			Console.WriteLine(Show());

			if (game != null)
			{
				OpenGame(game);
				Console.WriteLine(Show());
			}

			string line;
			while ((line = Console.ReadLine()) != null)
			{
				var words = line.Trim().Split(new[] { ' ' }, 2);
				switch (words[0])
				{
					case "click":
						Click(words.Length > 1 ? words[1] : "");
						break;
					case "frames":
						EngineLoop.RunFrames(words.Length > 1 ? int.Parse(words[1]) : 1);
						break;
					case "hold":
						Hold(words.Length > 1 ? words[1] : "");
						break;
					case "show":
						Console.WriteLine(Show());
						break;
					case "outcome":
						Outcome(server, words.Length > 1 ? words[1] : "");
						break;
					case "serve":
						Serve(server, words.Length > 1 ? words[1] : "");
						break;
					case "quit":
						Environment.Exit(0);
						break;
					case "":
						break;
					default:
						Console.WriteLine("Commands: click <object path>, hold <key or object path> <frames>, frames <n>, show, outcome <stops>, serve <what> [args], quit");
						break;
				}
				if (Application.quitRequested)
					break;
			}

			Environment.Exit(0);
			return 0;
		}

		/// <summary>The tester's call: the stops of the current game's next spin ("3,14,7,0,22").</summary>
		static void Outcome(GameServer.Server server, string stops)
		{
			var shortName = GameInfo.GetGameShortName(PMCore.ActiveSceneName);
			if (server == null || shortName == null)
			{
				Console.WriteLine("outcome: needs a game open on the in-process server");
				return;
			}
			var slug = GameInfo.GetGameURL(shortName, "spin").Split('/')[1];
			server.SetNextStops(slug, stops.Split(',').Select(int.Parse).ToArray());
		}

		/// <summary>Points the client at the server, loads the lobby and runs frames until the player is logged in.</summary>
		public static bool Start(string serverUrl)
		{
			PMNetworkCore.ForceTestServer(serverUrl);
			Scenes.Register();
			SceneManager.LoadScene(PMSharedData.LobbyScene);
			return EngineLoop.RunUntil(() => PMNetworkCore.playerAuthed && !PMComponent.InstanceExists<PMLoadingIndicator>() && PMSharedData.currentLevel.Value != "", 20000);
		}

		/// <summary>Lets the lobby's tiles settle (each checks its lock and bundle on every sixth fixed
		/// step), clicks the game's tile and runs frames until its scene has started.</summary>
		public static bool OpenGame(string gameName)
		{
			EngineLoop.RunFrames(6);
			Click("UI Root/Games/" + gameName);
			return EngineLoop.RunUntil(() => PMCore.ActiveSceneName == gameName && GameObject.Find("UI Root/Gameplay") != null && Time.timeSinceLevelLoad > 0.5f, 20000);
		}

		/// <summary>Sends OnClick to the object at the path, as a tap does, and runs a frame; a greyed-out
		/// button (IsInactive, its collider off) takes no tap.</summary>
		public static bool Click(string path)
		{
			var target = GameObject.Find(path);
			if (target == null)
			{
				Console.WriteLine("No active object " + path);
				return false;
			}
			var button = target.GetComponent<UIImageButton>();
			if (button != null && button.IsInactive)
			{
				Console.WriteLine("Inactive object " + path + ": the tap is not taken");
				return false;
			}
			Tap(target);
			return true;
		}

		/// <summary>A tap on the object: OnClick, then a frame.</summary>
		public static void Tap(GameObject target)
		{
			target.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
			EngineLoop.Frame();
		}

		/// <summary>
		/// Holds a key (a KeyCode name, such as Escape) or presses an object (OnPress) for the given
		/// frames; a pressed object is then released and clicked, as a tap ends.
		/// </summary>
		static void Hold(string args)
		{
			int split = args.LastIndexOf(' ');
			string what = split < 0 ? args : args.Substring(0, split);
			int frames = split < 0 ? 60 : int.Parse(args.Substring(split + 1));
			KeyCode key;
			if (Enum.TryParse(what, out key))
			{
				Input.keysHeld.Add(key);
				EngineLoop.RunFrames(frames);
				Input.keysHeld.Remove(key);
				return;
			}
			var target = GameObject.Find(what);
			if (target == null)
			{
				Console.WriteLine("No active object " + what);
				return;
			}
			target.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
			EngineLoop.RunFrames(frames);
			target.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
			Tap(target);
		}

		/// <summary>The scene, the player's balance, level and win, the reels (and the symbols animating) and the overlays in view, the music playing, the labels, open dialogs, a big-win banner and a transition under way.</summary>
		public static string Show()
		{
			var text = new StringBuilder();
			text.AppendLine("Scene: " + PMCore.ActiveSceneName);
			text.AppendLine("Balance: " + PMSharedData.playerBalance.Value.ToString("0.00") + "  Level: " + PMSharedData.currentLevel.Value + "  Win: " + PMSharedData.playerWin.Value.ToString("0.00") + "  Free games: " + PMSharedData.freeGames);

			if (PMSharedData.GetAllReelsets != null)
			{
				// The gameplay's reelsets, then the overlays in view (reelsets that show a symbol over them).
				var reelsets = PMSharedData.GetAllActiveReelsets().Where(r => r).ToList();
				var gameplay = PMSharedData.GetAllReelsets();
				reelsets.AddRange(UnityEngine.Object.FindObjectsOfType<Reelset>().Where(r => !gameplay.Contains(r)
					&& Enumerable.Range(0, r.ReelsCount).Any(reel => Enumerable.Range(0, r.GetVisibleSymbols(reel)).Any(row => Symbol(r, reel, row) != "EMPTY"))));
				foreach (var reelset in reelsets)
				{
					text.AppendLine("Reelset " + reelset.name + " (stops " + reelset.currentSpinStops + ", reels " + reelset.currentReelIDs + "):");
					for (int row = 0; row < reelset.GetMaxVisibleSymbols(); row++)
						text.AppendLine("  " + string.Join(" ", Enumerable.Range(0, reelset.ReelsCount).Select(reel => Symbol(reelset, reel, row).PadRight(4))));
					var animating = Animating(reelset);
					if (animating.Length > 0)
						text.AppendLine("  Animating: " + animating);
				}
			}

			var music = PMMusicSource.instance ? PMMusicSource.instance.GetComponents<AudioSource>().Take(2).Where(s => s.isPlaying).Select(s => s.clip.name + " " + s.volume.ToString("0.00")).ToList() : new List<string>();
			if (music.Count > 0)
				text.AppendLine("Music: " + string.Join(", ", music));

			foreach (var label in UnityEngine.Object.FindObjectsOfType<UILabel>().Where(l => !string.IsNullOrEmpty(l.text)))
				text.AppendLine("  " + Path(label.transform) + ": " + label.text.Replace("\n", " "));
			foreach (var progress in UnityEngine.Object.FindObjectsOfType<PMPlayerProgress>())
				text.AppendLine("  " + Path(progress.transform) + "/Progress Bar: " + progress.transform.Find("Progress Bar").GetComponent<UISlider>().sliderValue.ToString("0.000"));

			var dialogs = PMComponent.GetInstancesWithAttribute<PMModalComponentAttribute>().Select(d => d.GetType().Name).Distinct().ToList();
			if (dialogs.Count > 0)
				text.AppendLine("Dialogs: " + string.Join(", ", dialogs));
			if (PMComponent.InstanceExists<PMBigWin>())
				text.AppendLine("Banner: " + PMComponent.GetInstance<PMBigWin>(false).GetType().Name);
			if (PMComponent.InstanceExists<PMTransition>())
				text.AppendLine("Transition: " + PMComponent.GetInstance<PMTransition>(false).GetType().Name);
			return text.ToString();
		}

		/// <summary>The symbols in view that play their win animation, with the sprite-sheet frame each shows.</summary>
		static string Animating(Reelset reelset)
		{
			var reels = (List<ReelsetTypes.ReelData>)typeof(ReelsetCore).GetField("reels", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(reelset);
			return string.Join(", ", reels.SelectMany(reel => Enumerable.Range(0, reel.visibleSymbols).Select(row => reel.symbols[reel.VisibleToReel(row)]))
				.Where(s => s.animated).Select(s => reelset.symbols.GetSymbolData(s.symbolID).name + " frame " + (int)s.frameID));
		}

		static string Symbol(Reelset reelset, int reel, int row)
		{
			if (row >= reelset.GetVisibleSymbols(reel))
				return "";
			var data = reelset.symbols.GetSymbolData(reelset.GetSymbolID(reel, row));
			return data == null ? "?" : data.name;
		}

		static string Path(Transform t)
		{
			return t.parent == null ? t.name : Path(t.parent) + "/" + t.name;
		}
	}
}
