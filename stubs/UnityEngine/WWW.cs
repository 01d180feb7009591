// Stand-in for Unity's WWW and WWWForm: real HTTP through HttpClient, form fields url-encoded.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;

namespace UnityEngine
{
	public class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString(System.Globalization.CultureInfo.InvariantCulture)); }

		/// <summary>The fields as (name, value) pairs, in the order they were added.</summary>
		public IList<KeyValuePair<string, string>> Fields { get { return fields.AsReadOnly(); } }

		public byte[] data
		{
			get { return System.Text.Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => WWW.EscapeURL(f.Key) + "=" + WWW.EscapeURL(f.Value)))); }
		}
	}

	public class WWW
	{
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
		static int inFlight;
		volatile bool finished;
		byte[] body = new byte[0];
		string failure;

		internal static int InFlight { get { return inFlight; } }

		public WWW(string url) : this(url, (byte[])null, null) { }

		public WWW(string url, byte[] postData, Dictionary<string, string> requestHeaders = null)
		{
			Interlocked.Increment(ref inFlight);
			System.Threading.Tasks.Task.Run(async () =>
			{
				try
				{
					HttpResponseMessage response;
					if (postData == null)
						response = await client.GetAsync(url);
					else
					{
						var content = new ByteArrayContent(postData);
						content.Headers.TryAddWithoutValidation("Content-Type", requestHeaders != null && requestHeaders.ContainsKey("Content-Type") ? requestHeaders["Content-Type"] : "application/x-www-form-urlencoded");
						response = await client.PostAsync(url, content);
					}
					body = await response.Content.ReadAsByteArrayAsync();
					if (!response.IsSuccessStatusCode)
						failure = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
				catch (Exception e)
				{
					failure = e.Message;
				}
				finally
				{
					finished = true;
					Interlocked.Decrement(ref inFlight);
				}
			});
		}

		public bool isDone { get { return finished; } }
		/// <summary>
		/// Jumps from 0 to 1 when the request ends; Unity reports progress along the way.
		/// </summary>
		public float progress { get { return finished ? 1f : 0f; } }
		public string error { get { return finished ? failure : null; } }
		public byte[] bytes { get { return finished ? body : new byte[0]; } }
		public string text { get { return finished ? System.Text.Encoding.UTF8.GetString(body) : ""; } }

		/// <summary>A blank texture of the placeholder size (no image decoding).</summary>
		public Texture2D texture
		{
			get
			{
				var t = new Texture2D(8, 8);
				t.LoadImage(bytes);
				return t;
			}
		}

		public static string EscapeURL(string s) { return Uri.EscapeDataString(s ?? "").Replace("%20", "+"); }
		public static string UnEscapeURL(string s) { return Uri.UnescapeDataString((s ?? "").Replace("+", " ")); }
	}
}
