/*
 * Client-side player networking: each public coroutine posts a form through the inherited
 * TalkToServer call and captures the typed response into a local through a callback. It acts only
 * if that local ends up non-null. RetrieveUserData drives the startup path: it fetches bundle info
 * and splits it into the special offer, sidebar bundles and game bundles, then starts their
 * download coroutines on the shared PMStaticCoroutineInstance. After that it chains the friend
 * list request into the invitable friend request. Friend data lands in the static FriendsInGame,
 * FriendsNotInGame and FriendsRequests dictionaries, and player thumbnails pass through
 * PMSharedData.thumbnailCache before an UpdatePlayerThumbnail callback hands them to a UI list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using JsonFx.Json;
using Facebook.MiniJSON;
using System.Xml.Serialization;
using System.Text;
using System.Security;

public class Notifications : PMComponent
{
}

public class PMNetworkPlayer : PMNetworkCore
{
	// This class handles complex info about the player
	#region Static References
	public static Dictionary<string, FacebookFriendInfo> FriendsInGame;
	/// <summary>
	/// Built either by GetFriendsNotInGameInfo or by GetInvitableFriendList, and keyed by the
	/// friend's external ID; each rebuild replaces the whole dictionary rather than merging into
	/// it.
	/// </summary>
	public static Dictionary<string, FacebookFriendInfo> FriendsNotInGame;
	/// <summary>
	/// Holds both incoming and outgoing pending requests keyed by Friend_Player_ID, told apart only
	/// by the Status text that GetFriendList writes.
	/// </summary>
	public static Dictionary<string, FriendInfo> FriendsRequests;
	#endregion

	/// <summary>
	/// Shared by the mini game and incremental bonus responses; the claim methods pass only outcome
	/// on to their callbacks.
	/// </summary>
	public class MiniGameResponseData
	{
		public int multiplier;
		public int outcome;
		public int total;
	}

	public class MiniGameResponse
	{
		public MiniGameResponseData res;
	}

	public class DailyBonusResponse
	{
		public MiniGameResponseData bonus;
	}

	public class LevelUnlockItem
	{
		public int level;
		public string level_label = null;
		public bool unlocked = false;
	}

	public class LevelUnlockData:Dictionary<string, LevelUnlockItem>
	{
	}

	public class LevelUnlockResponse
	{
		public LevelUnlockData level_unlocks = null;
	}

	/// <summary>
	/// Maps server bundle keys to bundle metadata; RetrieveUserData sorts these keys into the
	/// special offer, sidebar bundles and game bundles.
	/// </summary>
	public class BundleResponseData:Dictionary<string, PMBundleLoader.BundleData>{}
	public class BundleResponse
	{
		public BundleResponseData bundles = null;
	}

	public class FriendInfo
	{
		public string Friend_Player_ID;
		public string Status;
		public long Last_Active_Time;
		public string Name;
	}

	/// <summary>
	/// Player_ID is the in-game account and ID the external social ID; FriendsInGame is keyed by
	/// ID, while the friends list UI looks entries up by Player_ID.
	/// </summary>
	public class FacebookFriendInfo
	{
		public string Player_ID;
		public string ID;
		public string FB_Name;
		public string URL;
		public long Last_Active_Time;
		public string Coins;
		public string Level_Value;
	}

	public class FriendResponse
	{
		public Dictionary<string, FriendInfo> friends;
		public Dictionary<string, FriendInfo> game_friends;
		public Dictionary<string, FriendInfo> game_friends_waiting_on_me;
		public Dictionary<string, FriendInfo> game_friends_waiting_on_them;
		public Dictionary<string, FacebookFriendInfo> facebook_friends_not_in_game;
		public Dictionary<string, FacebookFriendInfo> facebook_friends_in_game;
	}

	public bool joinNewsletter = false;

	static string specialOffersKey = "client.purchase_specials";
	/// <summary>
	/// Matched by substring rather than equality, so any bundle key containing this text counts as
	/// a sidebar special.
	/// </summary>
	static string sidebarSpecialsKey = "client.sidebar_special";
	/// <summary>
	/// Rebuilt on each RetrieveUserData call and keyed by game name from PMGameInfo, not by the
	/// server's bundle key.
	/// </summary>
	public static Dictionary<string, PMBundleLoader.BundleData> gameBundles = new Dictionary<string, PMBundleLoader.BundleData>();
	/// <summary>
	/// Static, so the special offer coroutine is started at most once for as long as static state
	/// lives, even if RetrieveUserData runs again.
	/// </summary>
	static bool retrievedSpecialOffers = false;

	System.Collections.IEnumerator LoadSpecialOffers(PMBundleLoader.BundleData specialOffers)
	{
		if(specialOffers == null)
			yield break;

		// The reminder stays suppressed while the offer loads; both exits after this point set it
		// back to true, while the null check above leaves it untouched.
		PlatinumRoomReminder.canShow = false;

		if(Analytics.Instance != null)
			Analytics.Instance.SendEventHit("specialoffer.download", "Special Offer Events");

		var offers = new Dictionary<string, PMBundleLoader.BundleData>();
		offers.Add(specialOffersKey, specialOffers);
		// Registers the offer under specialOffersKey with the loader before GetBundle and
		// IsAvailable are asked about that key.
		PMBundleLoader.Update(offers, false, false);

		PMBundleLoader.GetBundle(specialOffersKey, null);
		
		// Polls every 0.1 s with no timeout, so the coroutine waits for as long as the bundle
		// stays unavailable.
		while(!PMBundleLoader.IsAvailable(specialOffersKey))
		{
			yield return new WaitForSeconds(0.1f);
		}
		
		var bundle = PMBundleLoader.GetBundleData(specialOffersKey);
		// Unity's implicit bool on the loaded object decides here; without a usable bundle no
		// dialog is shown.
		if(!bundle)
		{
			PlatinumRoomReminder.canShow = true;
			yield break;
		}
		
		var dialog = bundle.LoadAsset<GameObject>("SpecialOffer");
		
		// Holds the dialog back until no PMFBConnect instance exists and the lobby scene is
		// active, checking every half second.
		while(PMComponent.InstanceExists<PMFBConnect>() || PMCore.ActiveSceneName != PMSharedData.LobbyScene)
		{
			yield return new WaitForSeconds(0.5f);
		}
		
		var root = GameObject.FindWithTag("RuntimeUI");
		PMComponent.InstantiatePrefab(dialog, root.transform);
		
		yield return new WaitForSeconds(1.0f); // give the dialog time to open and assets to load into memory
		
		PMBundleLoader.ReleaseBundle(specialOffersKey);

		PlatinumRoomReminder.canShow = true;
	}

	System.Collections.IEnumerator LoadSidebarBundles(Dictionary<string, PMBundleLoader.BundleData> bundles)
	{
		// RetrieveUserData always passes a freshly created dictionary, so an empty one is the only
		// early exit here.
		if(bundles.Count == 0)
			yield break;
		
		if(Analytics.Instance != null)
			Analytics.Instance.SendEventHit("sidebarspecial.download", "Sidebar Specials Events");
		
		PMBundleLoader.Update(bundles, false, false);

		// Bundles are handled one at a time: each is fetched, waited for, shown and released
		// before the next starts, so one slow bundle delays all that follow it.
		foreach(KeyValuePair<string, PMBundleLoader.BundleData> kv in bundles) 
		{
			PMBundleLoader.GetBundle(kv.Key, null);
			
			while (!PMBundleLoader.IsAvailable(kv.Key))
			{
				yield return new WaitForSeconds(0.1f);
			}
			
			var bundle = PMBundleLoader.GetBundleData(kv.Key);
			if(!bundle)
				continue;
			
			var dialog = bundle.LoadAsset<GameObject>("00.SidebarBundle");
			var sidebarBundle = dialog.GetComponent<PMSidebarBundle>();
			
			while(PMCore.ActiveSceneName != PMSharedData.LobbyScene)
			{
				yield return new WaitForSeconds(0.5f);
			}

			// Compares bundleID against sidebar bundles already in the scene so that the same
			// special is not shown twice; a duplicate still waits one second and is released
			// before the loop moves on.
			var existingBundles = PMComponent.GetInstances<PMSidebarBundle>();
			if(existingBundles != null)
			{
				var exists = false;
				for(var a = 0; a < existingBundles.Count; a++)
				{
					if(existingBundles[a].bundleID == sidebarBundle.bundleID)
					{
						Debug.LogError("already exists");
						exists = true;
						break;
					}
				}
			
				if(exists)
				{
					yield return new WaitForSeconds(1.0f); // give the dialog time to open and assets to load into memory
					
					PMBundleLoader.ReleaseBundle(kv.Key);
					continue;	
				}
			}

			// Sidebar bundles go under the object tagged BUNDLE_CONTAINER, while the special offer
			// dialog uses the RuntimeUI root.
			var root = GameObject.FindWithTag("BUNDLE_CONTAINER");

			PMComponent.InstantiatePrefab(dialog, root.transform);
			
			yield return new WaitForSeconds(1.0f); // give the dialog time to open and assets to load into memory
			
			PMBundleLoader.ReleaseBundle(kv.Key);
		}
	}

	public class PlayerDetails
	{
		// string values because we don't want to enforce what the player sends (if you want to change your gender to 'Interior Designer', you can)
		public string First_Name;
		public string Last_Name;
		public string Name_Private;
		public string Name_Public;
		public string Send_Emails;
		public string Country;
		public string DOB;
		public string Gender;
		public string Sound_Volume;
		public string Music_Volume;
	}

	public class PlayerDetailsResponse:Dictionary<string, PlayerDetails> {}

	protected override IEnumerator RetrieveUserData()
	{
		gameBundles = new Dictionary<string, PMBundleLoader.BundleData>();
		PMBundleLoader.BundleData special_offers = null;
		Dictionary<string, PMBundleLoader.BundleData> sidebar_specials = new Dictionary<string, PMBundleLoader.BundleData>();
		// Bundle info is awaited first because every bundle step below reads the three collections
		// this callback fills.
		yield return StartCoroutine(GetBundleInfo((BundleResponseData r) => {
			// Checks run in order: the exact special offer key first, then the sidebar substring,
			// and only the remaining keys known to PMGameInfo become game bundles, stored under
			// their GameName; any other key is ignored.
			foreach(var kv in r)
			{
				if(kv.Key == specialOffersKey)
				{
					special_offers = kv.Value;
				}
				else if(kv.Key.Contains(sidebarSpecialsKey))
				{
					sidebar_specials.Add(kv.Key, kv.Value);
				}
				else if(PMGameInfo.GameInfo.Data.ContainsKey(kv.Key))
					gameBundles.Add(PMGameInfo.GameInfo.Data[kv.Key].GameName, kv.Value);
			}
		}));

		PMBundleLoader.Update(gameBundles, false, true);

		if(!retrievedSpecialOffers)
		{
			// Runs on the shared static coroutine instance rather than on this component.
			PMStaticCoroutineInstance.Instance.StartCoroutine(LoadSpecialOffers(special_offers));
			retrievedSpecialOffers = true;
		}

		// Sidebar bundles are loaded on every call, unlike the once-only special offer.
		PMStaticCoroutineInstance.Instance.StartCoroutine(LoadSidebarBundles(sidebar_specials));
		// The friend list skips the external name lookup (notInGame false) because the invitable
		// friend request that follows rebuilds FriendsNotInGame anyway;
		// ShowOnlineFriends.PopulateFriendsList runs only after both requests succeed.
		StartCoroutine(GetFriendList(() => { 
			StartCoroutine(GetInvitableFriendList(ShowOnlineFriends.PopulateFriendsList));}
		, false));

		yield break;
	}

	public IEnumerator AddFriend(string friendID, Action onSuccess)
	{
		WWWForm form = new WWWForm();
		form.AddField("friend_player_id", friendID);
		// onSuccess is handed straight to TalkToServer; the FriendResponse body is not read here.
		yield return StartCoroutine(TalkToServer<FriendResponse>("a/add_my_friend.php", form, null, null, onSuccess));
	}
	
	public IEnumerator RemoveFriend(string friendID, Action onSuccess)
	{
		WWWForm form = new WWWForm();
		form.AddField("friend_player_id", friendID);
		yield return StartCoroutine(TalkToServer<FriendResponse>("a/remove_my_friend.php", form, null, null, onSuccess));
	}

	public void UpdateFriendThumbnail(IFriendsList list, string friendID, Texture texture)
	{
		// Casting to Component makes the comparison use Unity's overloaded equality, which also
		// treats a destroyed list as null, so a list closed during a thumbnail download is
		// ignored.
		if(list as Component == null)
			return;

		var listitem = list.GetFriend(friendID);
		if(listitem == null)
			return;

		listitem.FriendImage = texture;
	}

	public IEnumerator GetFriendsNotInGameInfo(string idlist)
	{
		// idlist is the comma-separated external ID list that GetFriendList builds, placed inside
		// the query's IN clause.
		string url = "https://graph.facebook.com/v2.0/fql?q=SELECT+uid,name+FROM+user+WHERE+uid+IN+(" + idlist + ")";
		WWW www = new WWW(url);
		yield return www;
		
		if (www.error == null)
		{
			if (Debug.isDebugBuild)
			{
				Debug.Log("FACEBOOK GET:" + www.text);
			}
			
			FriendDataFromFacebook result = JsonReader.Deserialize<FriendDataFromFacebook>(www.text);

			// Each entry is keyed by its uid text and gets a 74 by 74 picture URL built from that
			// ID; FriendsNotInGame must already exist, and GetFriendList creates it just before
			// calling.
			foreach (FriendDataFromFacebookItem item in result.data)
			{
				FacebookFriendInfo info = new FacebookFriendInfo();
				info.ID = item.uid.ToString();
				info.FB_Name = item.name;
				info.URL = "https://graph.facebook.com/" + info.ID + "/picture?type=square&width=74&height=74";
				FriendsNotInGame.Add(info.ID, info);
			}
		}
		else
		{
			Debug.LogError("Error retrieving user names from facebook");
		}
	}

	public IEnumerator GetFriendList(System.Action onSuccess = null, bool notInGame = true)
	{
		FriendResponse result = null;
		// result stays null unless TalkToServer invokes the callback; in that case nothing below
		// runs and onSuccess is not called.
		yield return StartCoroutine(TalkToServer<FriendResponse>("a/my_friends.php", null, null, (FriendResponse value) => { result = value; }));

		if(result != null)
		{
			FriendsInGame = new Dictionary<string, FacebookFriendInfo>();
			foreach(KeyValuePair<string, FacebookFriendInfo> kv in result.facebook_friends_in_game)
			{
				// Keyed by the external ID in the value, not by the response's own dictionary key.
				FriendsInGame.Add(kv.Value.ID, kv.Value);
			}

			FriendsRequests = new Dictionary<string, FriendInfo>();
			foreach(KeyValuePair<string, FriendInfo> kv in result.game_friends_waiting_on_me)
			{
				// Status is overwritten so that both request directions can share one dictionary.
				kv.Value.Status = "Waiting on You";
				FriendsRequests.Add(kv.Value.Friend_Player_ID, kv.Value);
			}

			foreach(KeyValuePair<string, FriendInfo> kv in result.game_friends_waiting_on_them)
			{
				kv.Value.Status = "Waiting on Them";
				FriendsRequests.Add(kv.Value.Friend_Player_ID, kv.Value);
			}

			if(notInGame)
			{
				FriendsNotInGame = new Dictionary<string, FacebookFriendInfo>();
				// IDs are joined with commas, for example 11 and 22 give "11,22"; an empty result
				// skips the lookup.
				string idlist = string.Empty;
				foreach(KeyValuePair<string, FacebookFriendInfo> kv in result.facebook_friends_not_in_game)
				{
					if(idlist != string.Empty)
						idlist += ",";

					idlist += kv.Value.ID;
				}

				if(idlist != string.Empty)
				{
					// Awaited, so FriendsNotInGame is filled before onSuccess runs.
					yield return StartCoroutine(GetFriendsNotInGameInfo(idlist));
				}
			}

			// update the friends list
			var friendsList = PMComponent.GetInstance<PMFriendsList>(false, true);
			if(friendsList != null)
			{ 
				// The list is cleared and rebuilt from this response, with every entry in the
				// "Friends" tab.
				friendsList.ClearList();

				string allFriends = string.Empty;

				// get players who have an in game account first
				if(result.game_friends != null)
				{
					string tab = "Friends";
					foreach(KeyValuePair<string, FriendInfo> kv in result.game_friends)
					{
						var active = true;
						// A friend counts as active if last seen within 300 seconds of the current
						// UTC time: last active 200 s ago stays active, 400 s ago does not.
						var activeTime = PMCore.UTCNow().Subtract(PMNetworkCore.ServerTimeToDateTime(kv.Value.Last_Active_Time));
						if(activeTime.TotalSeconds > 60 * 5) // 5 minutes
							active = false;

						friendsList.AddItem(kv.Value.Name, kv.Value.Friend_Player_ID, tab, active);
						allFriends += kv.Value.Friend_Player_ID + ",";
					}
					
					// Adds in-game contacts from the social list that game_friends has not already
					// added, matched by Player_ID; this pass runs only when game_friends is not
					// null.
					foreach(KeyValuePair<string, FacebookFriendInfo> kv in result.facebook_friends_in_game)
					{
						if(friendsList.GetFriend(kv.Value.Player_ID) != null)
							continue;

						var active = true;
						var activeTime = PMCore.UTCNow().Subtract(PMNetworkCore.ServerTimeToDateTime(kv.Value.Last_Active_Time));
						if(activeTime.TotalSeconds > 60 * 5) // 5 minutes
							active = false;

						friendsList.AddItem(kv.Value.FB_Name, kv.Value.Player_ID, tab, active);
						allFriends += kv.Value.Player_ID + ",";
					}
				}

				if(allFriends != string.Empty)
				{
					// Drops the trailing comma the loops leave, so "5,9," becomes "5,9"; the
					// thumbnail request is started without waiting.
					allFriends = allFriends.Substring(0, allFriends.Length - 1);
					StartCoroutine(GetPlayerThumbnails(allFriends, PMComponent.GetInstance<PMFriendsList>(true, true), UpdateFriendThumbnail));
				}
			}

			if(onSuccess != null)
			{
				onSuccess();
			}
		}
	}

	public class InvitableFriendResponse
	{
		public class InvitableFriendInfo
		{
			public string id = null;
			public string name = null;
			public string url = null;	
		}

		public Dictionary<string, InvitableFriendInfo> invitable_friends = null;
	}

	private class FriendDataFromFacebookItem
	{
		public string name = string.Empty;
		public long  uid = 0;
		
	}
	
	private class FriendDataFromFacebook
	{
		public FriendDataFromFacebookItem[] data;
	}

	public IEnumerator GetInvitableFriendList(System.Action onSuccess = null)
	{
		InvitableFriendResponse result = null;
		yield return StartCoroutine(TalkToServer<InvitableFriendResponse>("a/fb_invitable_friends.php", null, null, (InvitableFriendResponse value) => { result = value; }));
		
		if(result != null)
		{
			// Replaces FriendsNotInGame entirely, discarding names stored by
			// GetFriendsNotInGameInfo; here the server supplies the picture URL directly.
			FriendsNotInGame = new Dictionary<string, FacebookFriendInfo>();
			foreach(KeyValuePair<string, InvitableFriendResponse.InvitableFriendInfo> kv in result.invitable_friends)
			{
				FacebookFriendInfo info = new FacebookFriendInfo();
				info.ID = kv.Value.id;
				info.FB_Name = kv.Value.name;
				info.URL =  kv.Value.url;
				FriendsNotInGame.Add(info.ID, info);
			}

			if(onSuccess != null)
			{
				onSuccess();
			}
		}
	}

	public class PlayerInfo
	{
		public string Player_ID;
		public string Name_Public;
		public string Level_Label;	
	}

	public class PlayerResponse
	{
		public Dictionary<string, PlayerInfo> players;	
	}
	
	public IEnumerator FindFriends(IFriendsList list, int start, int number)
	{
		var form = new WWWForm();
		// An empty search term with start and number asks the server for one window of players.
		form.AddField("search", string.Empty);
		form.AddField("start", start.ToString());
		form.AddField("number", number.ToString());
		
		PlayerResponse result = null;
		yield return StartCoroutine(TalkToServer<PlayerResponse>("a/find_friends.php", form, null, (PlayerResponse value) => { result = value; }));
		
		if(result != null)
		{
			// Checked after the request because the list may have been destroyed while waiting.
			if((list as Component) == null)
				yield break;

			list.ClearList();
			
			var friendIDs = string.Empty;
			foreach(KeyValuePair<string, PlayerInfo> kv in result.players)
			{
				// Found players get no tab and are always shown as active.
				list.AddItem(kv.Value.Name_Public, kv.Value.Player_ID, null, true);
				friendIDs += kv.Value.Player_ID + ",";
			}

			// if found friends are not empty then request their avatars
			if (friendIDs != string.Empty)
			{
				friendIDs = friendIDs.Substring(0, friendIDs.Length - 1);
				// Unlike in GetFriendList, the thumbnail fetch is awaited here, so this coroutine
				// ends only after the avatars arrive.
				yield return StartCoroutine(GetPlayerThumbnails(friendIDs, list, UpdateFriendThumbnail));
			}
		}
	}

	public class AvatarResponse
	{
		public Dictionary<string, string> avatars;
	}

	public class ThumbnailResponse
	{
		public Dictionary<string, string> thumbnails;	
	}

	/// <summary>
	/// UpdateFriendThumbnail matches this signature; GetPlayerThumbnails calls it once for each ID
	/// it resolves.
	/// </summary>
	public delegate void UpdatePlayerThumbnail(IFriendsList list, string playerID, Texture texture);
	public IEnumerator GetFriendAvatars(string friendIDs)
	{
		var form = new WWWForm();
		form.AddField("player_ids", friendIDs);
		
		AvatarResponse result = null;
		yield return StartCoroutine(TalkToServer<AvatarResponse>("a/get_avatars.php", form, null, (AvatarResponse value) => { result = value; }));
		
		if(result != null)
		{
			foreach(KeyValuePair<string, string> kv in result.avatars)
			{
				if(kv.Value == null || kv.Value == string.Empty) continue;
				byte[] textureByteArray = System.Convert.FromBase64String(kv.Value) ;
				Texture2D tex = new Texture2D(128, 128);
				tex.LoadImage(textureByteArray);
			}
		}
	}

	public IEnumerator GetPlayerThumbnails(string friendIDs, IFriendsList list, UpdatePlayerThumbnail onSuccess)
	{
		var form = new WWWForm();

		// check the cache first
		string[] split = friendIDs.Split(',');
		friendIDs = string.Empty;
		for(int a = 0; a < split.Length; a++)
		{
			string id = split[a];
			if(PMSharedData.thumbnailCache.ContainsKey(id))
			{
				if(onSuccess != null)
				{
					onSuccess(list, id, PMSharedData.thumbnailCache[id]);
				}

				continue;
			}
			
			// if player's own thumbnail, load it straight from player prefs
			if(id == PMSharedData.currentPlayerID && !string.IsNullOrEmpty(PMPlayerPrefs.GetString("thumbnail", null))) 
			{
				byte[] textureByteArray = System.Convert.FromBase64String(PMPlayerPrefs.GetString("thumbnail", null)) ;
				Texture2D tex = new Texture2D(128, 128, TextureFormat.ARGB32, false);
				tex.LoadImage(textureByteArray);
				tex.filterMode = FilterMode.Bilinear;		// have to force individually since we aren't compressing to DXT

				// Caching here lets later calls take the first branch instead of decoding again.
				PMSharedData.thumbnailCache[id] = tex;

				if(onSuccess != null)
				{
					onSuccess(list, id, tex);
				}

				continue;
			}
			
			// For example, "3,7,9" with 7 cached leaves "3,9," to request, and the trailing comma
			// is trimmed below.
			friendIDs += split[a] + ",";
		}
		
		if(friendIDs == string.Empty)
			yield break;

		friendIDs = friendIDs.Substring(0, friendIDs.Length - 1);

		form.AddField("player_ids", friendIDs);
		
		ThumbnailResponse result = null;
		yield return StartCoroutine(TalkToServer<ThumbnailResponse>("a/get_thumbnails.php", form, null, (ThumbnailResponse value) => { result = value; }));
		
		if(result != null)
		{
			foreach(KeyValuePair<string, string> kv in result.thumbnails)
			{
				// The response pairs each ID key with an ID+"-type" key that names its format;
				// type keys are skipped here and read through the indexer, which throws if an ID
				// has no matching type key.
				if(kv.Key.Contains("-type"))
					continue;

				string thumbtype = result.thumbnails[kv.Key + "-type"];
				var tex = new Texture2D(128, 128);
				// "none" loads the default_thumb resource, "url" downloads the image and waits for
				// it, and "base64" decodes into the new texture; any other type keeps the blank
				// 128 by 128 texture. URL downloads make the entries resolve one after another.
				switch(thumbtype)
				{
				case "none":
					GameObject.Destroy(tex);
					tex = (Texture2D)Resources.Load("default_thumb");
				break;

				case "url":
					GameObject.Destroy(tex);
					var www = new WWW(kv.Value);
					yield return www;
					tex = www.texture;
				break;

				case "base64":
					byte[] textureByteArray = System.Convert.FromBase64String(kv.Value);
					tex.LoadImage(textureByteArray);
				break;
					
				}

				var id = kv.Key;
				PMSharedData.thumbnailCache[id] = tex;

				// Saving the player's own image lets the next call use the prefs branch above
				// instead of the server.
				if(id == PMSharedData.currentPlayerID)
					PMPlayerPrefs.SetString("thumbnail", System.Convert.ToBase64String(tex.EncodeToPNG()));

				if(onSuccess != null)
				{
					onSuccess(list, id, tex);
				}
			}
		}
	}
	
	public IEnumerator GetBundleInfo(Action<BundleResponseData> onSuccess = null)
	{
		BundleResponse result = null;
		yield return StartCoroutine(TalkToServer<BundleResponse>("a/get_game_bundles.php", null, null, (BundleResponse value) => { result = value; }));		
		
		if(result != null)
		{
			if(onSuccess != null)
			{
				// Passes the bundles dictionary on as received, without checking it for null.
				onSuccess(result.bundles);
			}
		}
	}	

	public class PlayerInfoData
	{
		public string Name_Public;
		public string First_Name;
		public string Last_Name;
		public long Joined_Time;
		public long Last_Active_Time;
		public long User_Points;
		public int Total_Spins;
		public long Points_To_Advance;
		public long Starting_Points;
		public string Level_Label;
		public string Next_Label;
		public float Coins;
		public int Red_Gems;
		public string Game_ID;
		public string Game_Name;
		public string Last_Played;
		public string Last_Played_Time;
		public string Friends;				// structured - <ID>=<Name>,[...]
	}
	
	public class PlayerInfoResponse
	{
		public PlayerInfoData player_info;
	}
	
	public IEnumerator GetPlayerInfo(string playerID, Action<PlayerInfoData> onSuccess)
	{
		var form = new WWWForm();
		form.AddField("player_id", playerID);
		
		PlayerInfoResponse result = null;
		yield return StartCoroutine(TalkToServer<PlayerInfoResponse>("a/get_player_info.php", form, null, (PlayerInfoResponse value) => { result = value; }));		
		
		if(result != null)
		{
			if(onSuccess != null)
			{
				// Only the player_info object reaches the callback.
				onSuccess(result.player_info);
			}
		}
	}

	public IEnumerator NewsletterOptIn()
	{
		WWWForm form = new WWWForm();
		yield return StartCoroutine(TalkToServer<httpGenericData>("a/email_opt_in.php", form));
	}

	public IEnumerator ClaimPlayerBonus()
	{
		WWWForm form = new WWWForm();
		
		httpGenericData result = null;
		yield return StartCoroutine(TalkToServer<httpGenericData>("a/claim_player_bonus.php", form, null, (httpGenericData r) => { result = r; }));	
		
		if(result != null)
		{
			// Analytics is recorded only when a response came back.
			if(Analytics.Instance)
				Analytics.Instance.SendEventHit("Bonus claims", "24/7 Collect");
		}
	}

	public IEnumerator ClaimDailyBonus()
	{
		WWWForm form = new WWWForm();
		yield return StartCoroutine(TalkToServer<httpGenericData>("a/claim_daily_bonus.php", form));
	}

	public IEnumerator ClaimIncrementalBonus(System.Action<int> onSuccess)
	{
		WWWForm form = new WWWForm();
		DailyBonusResponse result = null;
		yield return StartCoroutine(TalkToServer<DailyBonusResponse>("a/claim_player_incremental_bonus.php", form, null, (DailyBonusResponse r) => { result = r; }));	

		if(result != null)
		{
			// analytics
			if(Analytics.Instance)
				Analytics.Instance.SendEventHit("Bonus claims", "Loyalty bonus, day " + (PMSharedData.dailyBonusData.Value.days_consecutive + 1));
			
			if(onSuccess != null)
				onSuccess(result.bonus.outcome);
		}
	}

	public IEnumerator ClaimMiniGameBonus(string miniGameName, System.Action<int> onSuccess)
	{
		WWWForm form = new WWWForm();
		form.AddField("game", miniGameName);
		MiniGameResponse result = null;
		yield return StartCoroutine(TalkToServer<MiniGameResponse>("a/claim_mini_bonus.php", form, null, (MiniGameResponse r) => { result = r; }));	
		
		if(result != null)
		{
			// analytics
			if(Analytics.Instance)
				Analytics.Instance.SendEventHit("Bonus claims", "Mini game: " + miniGameName);
			
			if(onSuccess != null)
				onSuccess(result.res.outcome);
		}
	}
}
