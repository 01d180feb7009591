// Stand-in for the Facebook SDK's FB: a sign-in stand-in. Init succeeds; a login is cancelled unless a test has set the user who signs in; callbacks run on the frame loop.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace Facebook.Unity
{
	public static class FB
	{
		static readonly object gate = new object();
		static string userId, token, userName;
		static readonly List<KeyValuePair<string, string[]>> appRequests = new List<KeyValuePair<string, string[]>>();
		static int requestCount;

		public static string AppId
		{
			get { return "stand-in-app"; }
		}

		public static bool IsLoggedIn
		{
			get { return AccessToken.CurrentAccessToken != null; }
		}

		public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null, string authResponse = null)
		{
			EngineLoop.Post(() =>
			{
				if (onInitComplete != null)
					onInitComplete();
			});
		}

		/// <summary>Nothing is reported anywhere.</summary>
		public static void ActivateApp()
		{
		}

		/// <summary>Signs in the user a test has set with StandInSignIn; otherwise the login is cancelled.</summary>
		public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			string id, tokenString, name;
			lock (gate)
			{
				id = userId;
				tokenString = token;
				name = userName;
			}
			StandInResult result;
			if (id == null)
				result = new StandInResult(JsonConvert.SerializeObject(new { cancelled = true }), null);
			else
			{
				var granted = permissions == null ? new string[0] : permissions.ToArray();
				result = new StandInResult(JsonConvert.SerializeObject(new { user_id = id, access_token = tokenString, name = name, permissions = granted }), null);
			}
			EngineLoop.Post(() =>
			{
				if (id != null)
					AccessToken.CurrentAccessToken = new AccessToken(tokenString);
				if (callback != null)
					callback(result);
			});
		}

		public static void LogOut()
		{
			AccessToken.CurrentAccessToken = null;
		}

		/// <summary>Records the request (read it with StandInAppRequests) and answers it as sent.</summary>
		public static void AppRequest(string message, IEnumerable<string> to, FacebookDelegate<IAppRequestResult> callback = null)
		{
			var recipients = to == null ? new string[0] : to.ToArray();
			string id;
			lock (gate)
			{
				appRequests.Add(new KeyValuePair<string, string[]>(message, recipients));
				id = (++requestCount).ToString();
			}
			var result = new StandInResult(JsonConvert.SerializeObject(new { request = id, to = recipients }), null);
			if (callback != null)
				EngineLoop.Post(() => callback(result));
		}

		/// <summary>There is no app link: the answer carries an empty result.</summary>
		public static void GetAppLink(FacebookDelegate<IAppLinkResult> callback)
		{
			if (callback != null)
				EngineLoop.Post(() => callback(new StandInResult("{}", null)));
		}

		public static class Mobile
		{
			/// <summary>There is no deferred app link: the answer carries an empty result.</summary>
			public static void FetchDeferredAppLinkData(FacebookDelegate<IAppLinkResult> callback = null)
			{
				GetAppLink(callback);
			}
		}

		/// <summary>For tests only: the user who signs in at the next logins, until cleared.</summary>
		public static void StandInSignIn(string userId, string token, string name)
		{
			lock (gate)
			{
				FB.userId = userId;
				FB.token = token;
				userName = name;
			}
		}

		/// <summary>For tests only: forgets the user set with StandInSignIn and the recorded app requests, and signs out; later logins are cancelled.</summary>
		public static void StandInClearSignIn()
		{
			lock (gate)
			{
				userId = null;
				token = null;
				userName = null;
				appRequests.Clear();
			}
			AccessToken.CurrentAccessToken = null;
		}

		/// <summary>For tests only: the app requests sent, as (message, recipients), oldest first.</summary>
		public static IList<KeyValuePair<string, string[]>> StandInAppRequests
		{
			get
			{
				lock (gate)
					return appRequests.ToList();
			}
		}
	}
}
