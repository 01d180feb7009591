// The game server stand-in: a plain HTTP server on 127.0.0.1 (a free port) that answers the paths
// the client asks for with {"meta": ..., "data": ...} computed from the request and its own state
// (devices, players, balances, levels, game sessions). It is not the real game server.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class Server : IDisposable
	{
		readonly HttpListener listener = new HttpListener();
		readonly Thread thread;
		readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
		readonly Dictionary<string, Player> playersByKey = new Dictionary<string, Player>();
		readonly object sync = new object();
		int nextPlayerID = 1000;
		long nextRequestID = 1;

		/// <summary>The address the client is pointed at, ending in "/".</summary>
		public string Url { get; private set; }

		/// <summary>The draws of stops and cards; the seed is a setting, so runs repeat.</summary>
		public System.Random Random { get; private set; }

		/// <summary>The draws of ids, apart from the stops' and cards', whose number depends on timing.</summary>
		readonly System.Random ids;

		/// <summary>The app id the client signs its device login with.</summary>
		public string AppID = "YOUR_APP_ID";

		/// <summary>The balance of a new player.</summary>
		public double StartBalance = 10000;

		/// <summary>When set, player logins are refused as a disabled account.</summary>
		public bool RefuseLogins;

		/// <summary>The requests answered, as their paths, in order.</summary>
		public readonly List<string> Requests = new List<string>();

		public Server(int seed = 1, string dataFolder = null)
		{
			Random = new System.Random(seed);
			ids = new System.Random(seed);
			LoadGames(dataFolder ?? Path.Combine(AppContext.BaseDirectory, "games"));

			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();

			Url = "http://127.0.0.1:" + port + "/";
			listener.Prefixes.Add(Url);
			listener.Start();
			thread = new Thread(Serve) { IsBackground = true, Name = "GameServer" };
			thread.Start();
		}

		public void Dispose()
		{
			try
			{
				listener.Stop();
				listener.Close();
			}
			catch (ObjectDisposedException)
			{
			}
		}

		/// <summary>The players, in the order they were made.</summary>
		public List<Player> Players
		{
			get { lock (sync) return playersByKey.Values.OrderBy(p => int.Parse(p.id)).ToList(); }
		}

		void Serve()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				ThreadPool.QueueUserWorkItem(_ => Answer(context));
			}
		}

		void Answer(HttpListenerContext context)
		{
			int status = 200;
			string body;
			try
			{
				var request = new Request(context.Request);
				lock (sync)
				{
					Requests.Add(request.Path);
					var session = SessionFor(context);
					body = Route(request, session, ref status);
				}
			}
			catch (Exception e)
			{
				status = 500;
				body = e.ToString();
			}

			var bytes = Encoding.UTF8.GetBytes(body);
			try
			{
				context.Response.StatusCode = status;
				context.Response.ContentType = body.StartsWith("{") ? "application/json" : "text/plain";
				context.Response.ContentLength64 = bytes.Length;
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				context.Response.Close();
			}
			catch (Exception)
			{
				// The server was stopped while it answered.
			}
		}

		Session SessionFor(HttpListenerContext context)
		{
			var cookie = context.Request.Cookies["SID"];
			Session session;
			if (cookie == null || !sessions.TryGetValue(cookie.Value, out session))
			{
				session = new Session { id = Hex(16) };
				sessions[session.id] = session;
				context.Response.AppendHeader("Set-Cookie", "SID=" + session.id + "; Path=/");
			}
			return session;
		}

		string Route(Request request, Session session, ref int status)
		{
			string path = request.Path;

			if (path == "o/device_salt.php")
			{
				session.salt = Hex(16);
				session.deviceAuthed = false;
				return session.salt;
			}
			if (path == "o/login_d.php")
				return LoginDevice(request, session);
			if (path == "o/slots_log.php")
				return Reply(session, new JObject());
			if (path.StartsWith("bundles/"))
				return BundleFile(path, ref status);

			if (!session.deviceAuthed || (request.Signed && !request.SignedWith(session.salt)))
			{
				status = 401;
				return "Invalid Device Session";
			}

			if (path == "d/login_device_player_key.php")
				return LoginPlayer(request, session, ref status);

			if (session.player == null)
			{
				status = 401;
				return "Invalid Device Session";
			}
			Acknowledge(request, session.player);

			JObject data;
			try
			{
				data = Handle(request, session);
			}
			catch (Refused refused)
			{
				var meta = Meta(session);
				meta["status"] = "fail";
				meta["status_reason"] = refused.Message;
				return Json(new JObject { ["meta"] = meta, ["data"] = new JObject() });
			}
			if (data == null)
			{
				status = 404;
				return "Not Found";
			}
			return Reply(session, data);
		}

		/// <summary>The paths of a logged-in player; null for a path the server does not know.</summary>
		JObject Handle(Request request, Session session)
		{
			var player = session.player;
			player.lastActive = DateTime.UtcNow;
			switch (request.Path)
			{
				case "a/tick.php":
					return new JObject();
				case "a/get_reels.php":
					return new JObject { ["reels"] = ReelStrips(request.Field("reels")) };
			}

			if (request.Path.StartsWith("games/"))
				return HandleGame(request, player);

			return HandleClassic(request, player) ?? HandleClassicGamble(request, player) ?? HandleServices(request, player) ?? HandleStore(request, session);
		}

		string LoginDevice(Request request, Session session)
		{
			bool valid = request.Field("salt") == session.salt && session.salt != null
				&& request.Field("pass") == Hash(MD5.Create(), session.salt + AppID);
			session.deviceAuthed = valid;
			if (!valid)
				return Json(new JObject { ["meta"] = new JObject { ["status"] = "fail", ["status_reason"] = "Invalid Device Login" }, ["data"] = new JObject() });
			return Reply(session, new JObject { ["version"] = "1.0.0" });
		}

		string LoginPlayer(Request request, Session session, ref int status)
		{
			if (RefuseLogins)
			{
				status = 401;
				return "Disabled User Account";
			}

			string key = request.Field("device_player_key");
			Player player;
			if (string.IsNullOrEmpty(key) || !playersByKey.TryGetValue(key, out player))
			{
				player = new Player
				{
					id = (nextPlayerID++).ToString(CultureInfo.InvariantCulture),
					key = Hex(20),
					balance = StartBalance,
					level = 1
				};
				player.name = "Player " + player.id;
				playersByKey[player.key] = player;
			}

			session.player = player;
			return Reply(session, new JObject { ["auth"] = new JObject { ["player_id"] = player.id, ["device_player_key"] = player.key } });
		}

		string Reply(Session session, JObject data)
		{
			return Json(new JObject { ["meta"] = Meta(session), ["data"] = data });
		}

		static string Json(JObject o)
		{
			return o.ToString(Newtonsoft.Json.Formatting.None);
		}

		JObject Meta(Session session)
		{
			var meta = new JObject
			{
				["status"] = "ok",
				["time"] = (DateTime.UtcNow - new DateTime(1970, 1, 1)).Ticks / 10,
				["next_request_id"] = nextRequestID++
			};
			var player = session.player;
			if (player == null)
				return meta;

			meta["player_id"] = player.id;
			meta["stats"] = Levels.Stats(player);
			meta["info"] = new JObject
			{
				["Name"] = player.name,
				["Facebook_Connected"] = player.facebookID != null ? "1" : "0",
				["Facebook_Logged_In"] = player.facebookLoggedIn ? "1" : "0",
				["Facebook_Email_Opt_In"] = "0"
			};
			var list = new JObject();
			foreach (var game in games.Values.Where(g => g.shortName != null))
				list[game.shortName] = new JObject
				{
					["available"] = true,
					["unlocked"] = player.level >= game.minLevel,
					["enabled"] = true,
					["min_level"] = game.minLevel,
					["min_level_name"] = Levels.Name(game.minLevel),
					["priority"] = 0
				};
			meta["games_list"] = list;
			AddServiceMeta(meta, player);
			return meta;
		}

		string Hex(int bytes)
		{
			var buffer = new byte[bytes];
			lock (ids)
				ids.NextBytes(buffer);
			return string.Concat(buffer.Select(b => b.ToString("x2")));
		}

		internal static string Hash(HashAlgorithm algorithm, string text)
		{
			return string.Concat(algorithm.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
		}
	}

	/// <summary>A request the server refuses: the reply's meta carries status "fail" and the reason.</summary>
	class Refused : Exception
	{
		public Refused(string reason) : base(reason)
		{
		}
	}

	class Session
	{
		public string id, salt;
		public bool deviceAuthed;
		public Player player;
	}

	/// <summary>A player of the stand-in: balance, level and points, and a session per game.</summary>
	public partial class Player
	{
		public string id, key, name;
		public double balance;
		public int level;
		public long points;
		public int totalSpins;
		public readonly Dictionary<string, GameSession> Sessions = new Dictionary<string, GameSession>();
	}

	/// <summary>A request's path (after the server's root) and its form fields; a repeated field keeps its last value.</summary>
	class Request
	{
		public readonly string Path;
		readonly Dictionary<string, string> fields = new Dictionary<string, string>(StringComparer.Ordinal);

		public Request(HttpListenerRequest request)
		{
			Path = request.Url.AbsolutePath.TrimStart('/');
			if (!request.HasEntityBody)
				return;
			string body;
			using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
				body = reader.ReadToEnd();
			foreach (var pair in body.Split('&'))
			{
				int eq = pair.IndexOf('=');
				if (eq <= 0)
					continue;
				fields[Unescape(pair.Substring(0, eq))] = Unescape(pair.Substring(eq + 1));
			}
		}

		static string Unescape(string s)
		{
			return Uri.UnescapeDataString(s.Replace('+', ' '));
		}

		public string Field(string name)
		{
			string value;
			return fields.TryGetValue(name, out value) ? value : null;
		}

		public bool Signed { get { return fields.ContainsKey("post_hash"); } }

		/// <summary>The client's signature: SHA-256 of the salt and the sorted "key=value\n" lines.</summary>
		public bool SignedWith(string salt)
		{
			var text = new StringBuilder();
			foreach (var pair in fields.OrderBy(p => p.Key, StringComparer.Ordinal))
				if (pair.Key != "post_hash" && pair.Key != "post_text")
					text.Append(pair.Key).Append('=').Append(pair.Value).Append('\n');
			return Server.Hash(SHA256.Create(), salt + text) == Field("post_hash");
		}
	}
}
