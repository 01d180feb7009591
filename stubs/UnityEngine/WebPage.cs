// Stand-in for the web page that hosts a WebGL player, a stand-in API of its own: it runs the two
// localStorage scripts that the code sends through Application.ExternalEval (read an item and send it
// to an object's method; write an item), keeps localStorage in a file under
// Application.persistentDataPath, and answers through SendMessage as the page's script does.
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace UnityEngine
{
	public static class WebPage
	{
		const string Literal = @"'((?:[^'\\]|\\.)*)'";
		static readonly Regex getItem = new Regex(@"^if \(localStorage\.getItem\(" + Literal + @"\)\) SendMessage\(" + Literal + ", " + Literal + @", localStorage\.getItem\(" + Literal + @"\)\)$");
		static readonly Regex setItem = new Regex(@"^localStorage\.setItem\(" + Literal + ", " + Literal + @"\)$");

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "localStorage.json"); } }

		/// <summary>The page's localStorage, as the file holds it.</summary>
		public static Dictionary<string, string> LocalStorage
		{
			get { return File.Exists(FilePath) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>(); }
		}

		/// <summary>Makes the program a WebGL player on this page.</summary>
		public static void Open()
		{
			Application.platform = RuntimePlatform.WebGLPlayer;
			Application.externalEvalHandler = Eval;
		}

		/// <summary>Runs a script of the code's; an item read goes to the object's method at once, as the
		/// page's SendMessage calls into the player inside the script.</summary>
		public static void Eval(string script)
		{
			var storage = LocalStorage;
			var m = getItem.Match(script);
			if (m.Success)
			{
				string value;
				var target = GameObject.Find(Unescape(m.Groups[2].Value));
				if (storage.TryGetValue(Unescape(m.Groups[1].Value), out value) && target != null)
					target.SendMessage(Unescape(m.Groups[3].Value), value);
				return;
			}
			m = setItem.Match(script);
			if (!m.Success)
			{
				Debug.LogWarning("The page does not run: " + script);
				return;
			}
			storage[Unescape(m.Groups[1].Value)] = Unescape(m.Groups[2].Value);
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllText(FilePath, JsonConvert.SerializeObject(storage));
		}

		static string Unescape(string literal)
		{
			return Regex.Replace(literal, @"\\(.)", e => e.Groups[1].Value == "n" ? "\n" : e.Groups[1].Value == "r" ? "\r" : e.Groups[1].Value);
		}
	}
}
