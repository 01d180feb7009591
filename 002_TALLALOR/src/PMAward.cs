using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The player's awards: the list from the server (or, offline, from the string table), the
/// auto-awards that winning symbols earn, and the queue of awards won, each shown in this pop-up
/// one at a time; spins wait while any is queued or showing.
/// </summary>
[PMPrefab("prefabs/Award/Award")]
[PMModalComponent(true)]
public class PMAward : PMComponent
{
	public class AwardData
	{
		public string id;
		public string name;
		public string description;
		public string sprite;
		public float coins;
		public int stars;
		public bool won;
	}

	public class AwardsData : Dictionary<string, AwardData> {}
	public class AwardsDataSS : Dictionary<string, AwardData> {}

	public class AwardInfo
	{
	}

	public static List<AwardData> awards;
	public static int awardsWon;
	public static Action verifyAwards;
	public static IEnumerable<string> autoAwards;

	static Queue<string> queue = new Queue<string>();
	static bool showing;

	public UILabel titleLabel;
	public UILabel descriptionLabel;

	[HideInInspector]
	public string awardKey;

	/// <summary>
	/// Awards waiting to be shown, and the one on screen.
	/// </summary>
	public static int QueuedAwards
	{
		get { return queue.Count + (showing ? 1 : 0); }
	}

	public static void BuildAwardsList(AwardsData data)
	{
		SetAwards(data == null ? null : data.Values);
	}

	public static void BuildAwardsListSS(AwardsDataSS data)
	{
		SetAwards(data == null ? null : data.Values);
	}

	/// <summary>
	/// Offline: the string table's awards, the entries that name a winning symbol and count.
	/// </summary>
	public static void BuildAwardsListStrings()
	{
		var keys = AutoAwardKeys();
		SetAwards(keys.Select(key => new AwardData {
			id = key,
			name = PMStrings.stringFromKey(key) ?? key,
			description = PMStrings.itemValueFromKey(key, "description"),
			won = PMPlayerPrefs.HasKey("award-" + key)
		}));
	}

	static List<string> AutoAwardKeys()
	{
		var keys = new List<string>();
		foreach (var table in PMStrings.stringTables.Values)
			foreach (var entry in table)
				if (entry.Value.ContainsKey("symbol") && entry.Value.ContainsKey("count") && !keys.Contains(entry.Key))
					keys.Add(entry.Key);
		return keys;
	}

	static void SetAwards(IEnumerable<AwardData> list)
	{
		awards = list == null ? new List<AwardData>() : list.ToList();
		awardsWon = awards.Count(a => a.won);
		autoAwards = AutoAwardKeys();
	}

	/// <summary>
	/// Queues an award won (a string-table key or a name); it shows once no other dialog is up.
	/// An award already won is not won again.
	/// </summary>
	public static void QueueAward(string key)
	{
		if (string.IsNullOrEmpty(key) || queue.Contains(key))
			return;

		var award = Find(key);
		if (award != null && award.won)
			return;

		queue.Enqueue(key);

		if (queue.Count == 1 && !showing)
			PMStaticCoroutineInstance.Instance.StartCoroutine(ShowQueued());
	}

	static AwardData Find(string key)
	{
		return awards == null ? null : awards.FirstOrDefault(a => a.id == key || a.name == key);
	}

	/// <summary>
	/// Counts the listed award as won, once, and returns it (null when the list has no such award).
	/// </summary>
	static AwardData Won(string key)
	{
		var award = Find(key);
		if (award != null && !award.won)
		{
			award.won = true;
			awardsWon++;
		}
		return award;
	}

	static IEnumerator ShowQueued()
	{
		while (queue.Count > 0)
		{
			while (ModalExists || PMCore.loadingScene)
				yield return new WaitForSeconds(0.1f);

			string key = queue.Dequeue();
			showing = true;

			var award = Won(key);
			PMPlayerPrefs.SetString("award-" + key, "won");

			var popup = GetInstance<PMAward>(true, true);
			if (popup)
			{
				popup.Show(key, award);

				while (popup)
					yield return 0;
			}

			showing = false;

			if (verifyAwards != null)
				verifyAwards();
		}
	}

	void Show(string key, AwardData award)
	{
		awardKey = key;

		if (titleLabel)
			titleLabel.text = award != null ? award.name : (PMStrings.stringFromKey(key) ?? key);
		if (descriptionLabel)
			descriptionLabel.text = award != null ? award.description : PMStrings.itemValueFromKey(key, "description");
	}

	/// <summary>
	/// Dismisses the pop-up; an award of the server's list is claimed, its coins arrive with the
	/// reply, and once claimed it counts as won in whatever list the client holds by then.
	/// </summary>
	void OnClick()
	{
		var award = Find(awardKey);
		if (award != null && PMNetwork.Instance && PMNetwork.Instance.online)
			PMNetwork.Instance.StartCoroutine(PMNetwork.Instance.ClaimAward(award.id, award.name, () => Won(award.id), null));
		Release();
	}
}
