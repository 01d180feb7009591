using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// Player bet lines functionality for the Unity NGUI states
/// </summary>
public class PlayerBetLines : PMComponent
{

	/// <summary>
	/// A list of all valid bets
	/// </summary>
	public List<float> Bets = new List<float>();

	/// <summary>
	/// Gets or sets the index of the active bet in the Bet list
	/// </summary>
	/// <value>The index of the bet row.</value>
	public int ActiveBet
	{
		get
		{
			return activeBet;
		}

		set
		{
			SetActiveBet(value);
		}
	}

	/// <summary>
	/// Gets the Minimum Bet based on the lowest Bets value and 
	/// the current bet lines value.
	/// </summary>
	/// <value>The minimum bet.</value>
	public float MinBet
	{
		get
		{
			// Needs at least one entry in Bets.
			return Bets[0] * BetLines;
		}
	}

	/// <summary>
	/// If True the GUI will display the Bet prefix
	/// </summary>
	public bool betText = true;

	/// <summary>
	/// A text string prefix for the displayed numbers
	/// </summary>
	public string prefixString = "$";

	/// <summary>
	/// Toggle increase bet button state to disabled
	/// </summary>
	private bool incBetState;

	/// <summary>
	/// Toggle decrease bet button state to disabled
	/// </summary>
	private bool decBetState;

	/// <summary>
	/// Toggle increase lines button state to disabled
	/// </summary>
	private bool incLinesState;

	/// <summary>
	/// Toggle decrease lines button state to disabled
	/// </summary>
	private bool decLinesState;

	/// <summary>
	/// Gets or sets the number of bet lines, and updates the total bet amount
	/// </summary>
	/// <value>The bet lines.</value>
	public int BetLines
	{
		get
		{
			return betLines;
		}

		set
		{
			SetBetLines(value);
		}
	}

	/// <summary>
	/// Updates the total bet value
	/// </summary>
	private void UpdateTotalBet()
	{
		// With an empty Bets, the labels and totals keep their previous values.
		if (Bets.Count == 0)
		{
			return;
		}

		betValue = Bets[activeBet];
		totalBet = betValue * BetLines;

		if (betValueLabel)
		{
			// Values below 1 show as 1, and fractions are rounded to whole numbers.
			betValueLabel.text = Mathf.Max(1.0f, betValue).ToString("###,###,###,##0");
		}

		if (totalBetLabel)
		{

			if (betText)
			{
				totalBetLabel.text = "BET ";
			}
			else
			{
				totalBetLabel.text = prefixString;
			}

			if (noComma)
			{
				totalBetLabel.text += totalBet.ToString("###########0");
			}
			else
			{
				// Shows up to two decimals. For example, 12.5 shows as "12.5".
				totalBetLabel.text += totalBet.ToString("###,###,###,##0.##");
			}

			// Manual rescaling applies only when NGUI shrinkToFit is off. Totals of 100000 or
			// more, then 1000000 or more, get narrower glyphs.
			if (!totalBetLabel.shrinkToFit)
			{
				if (totalBet >= 1000000 && useBigFormat)
				{
					totalBetLabel.transform.localScale = new Vector3(32.0f, 40.0f, 1.0f);
					totalBetLabel.lineWidth = 200;
				}
				else if (totalBet >= 100000 && useBigFormat)
				{
					totalBetLabel.transform.localScale = new Vector3(36.0f, 40.0f, 1.0f);
					totalBetLabel.lineWidth = 200;
				}
				else
				{
					totalBetLabel.transform.localScale = new Vector3(40.0f, 40.0f, 1.0f);
					totalBetLabel.lineWidth = 200;
				}
			}
		}

		// UpdateValues reads this back to restore the step.
		PMSharedData.lastTotalBet.Value = totalBet;
	}

	/// <summary>
	/// Toggles the state of given payline buttons
	/// </summary>
	/// <param name="buttons">Buttons.</param>
	/// <param name="buttonName">Name of the button.</param>
	/// <param name="state">Turn on or off.</param>
	private void SetButtonState(GameObject buttons, string buttonName, bool state)
	{
		for (int i = 0; i < buttons.transform.childCount; i++)
		{
			var child = buttons.transform.GetChild(i).gameObject;
			var button = child.transform.Find(buttonName);

			if (button == null)
			{
				continue;
			}

			button.gameObject.SetActive(state);
		}
	}

	/// <summary>
	/// The total bet value
	/// </summary>
	public float TotalBet
	{
		get
		{
			return totalBet;
		}
	}

	/// <summary>
	/// The amount the bet was set to
	/// </summary>
	public float BetValue
	{
		get
		{
			return betValue;
		}
	}

	/// <summary>
	/// A static copy of the server bets
	/// </summary>
	public static string server_bets = null;

	/// <summary>
	/// A static copy of the server total bet
	/// </summary>
	public static float server_total_bet;

	/// <summary>
	/// Updates the bet values using the server bets value
	/// </summary>
	public void UpdateFromServer()
	{
		if (server_bets == null)
		{
			return;
		}

		// Expects comma-separated integers. int.Parse throws on a blank or non-integer entry,
		// after Bets has already been cleared.
		var splits = server_bets.Split(',');

		// Server steps replace the whole list set in the inspector.
		Bets.Clear();

		for (int i = 0; i < splits.Length; i++)
		{
			Bets.Add(int.Parse(splits[i]));
		}

		// A step beyond the server's steps moves to their last one.
		activeBet = Mathf.Min(activeBet, Bets.Count - 1);
	}

	/// <summary>
	/// Checks if its now possible to change the bet or winlines
	/// </summary>
	/// <returns><c>true</c> if this instance can change; otherwise, <c>false</c>.</returns>
	private bool CanChange()
	{
		// Free games lock changes before reelsets are checked.
		if (PMSharedData.freeGames > 0)
		{
			return false;
		}

		// With no reelset accessor, changes are allowed.
		if (PMSharedData.GetAllReelsets == null && Application.isPlaying)
		{
			return true;
		}

		bool result = true;

		// Can only update the values outside of a spin
		if (PMSharedData.GetAllReelsets != null && Application.isPlaying)
		{
			var reelsets = PMSharedData.GetAllReelsets();

			PMCore.ForEachReelset(reelsets,
				(Reelset r) =>
				{
					if (r.Spinning())
					{
						result = false;
						return false;
					}

					return true;
				});
		}

		return result;
	}

	/// <summary>
	/// If true then the max allowed bet does not limit the available bets
	/// </summary>
	public bool ignoreMaxBet;

	/// <summary>
	/// Limits the bet to the players max bet amount
	/// </summary>
	/// <returns>The bet.</returns>
	/// <param name="bet">Bet.</param>
	public int LimitBet(int bet)
	{
		if (Bets.Count == 0)
		{
			return 0;
		}

		// bet must be a valid index into Bets. For example, with Bets {1, 2, 5}, 20 lines and a
		// max bet of 50, index 2 gives 100, so it steps down to index 1, which gives 40.
		float amount = Bets[bet] * BetLines;

		// This never goes below index 0, so step 0 is returned even when its total is over the max
		// bet.
		while (amount > PMSharedData.playerMaxBet && ignoreMaxBet == false && bet > 0)
		{
			bet--;
			amount = Bets[bet] * BetLines;
		}

		return bet;
	}

	/// <summary>
	/// Sets the active bet using an index value
	/// </summary>
	/// <param name="value">The index value starting from 0</param>
	/// <param name="force">Ignore the spinning state</param>
	public void SetActiveBet(int value, bool force = false, bool betsound = true)
	{
		if (!CanChange() && !force)
		{
			return;
		}

		int lastBet = activeBet;

		// The index is clamped to 0..Count-1. With an empty Bets, Min gives -1 and Max raises it
		// to 0.
		activeBet = Mathf.Max(0, Mathf.Min(value, Bets.Count - 1));

		if (!force)
		{
			activeBet = LimitBet(activeBet);
		}

		decBetState = activeBet == 0;
		// The end-of-list check must stay first. At the last step, activeBet + 1 is out of range,
		// and the short-circuit keeps LimitBet from indexing it. Otherwise increase is disabled
		// when the next step would be cut back by the max bet.
		incBetState = activeBet == Bets.Count - 1 || (LimitBet(activeBet + 1) != activeBet + 1);

		if (betsound == true)
		{
			if (lastBet < activeBet && betUpSound)
			{
				NGUITools.PlaySound(betUpSound);
			}
			else if (lastBet > activeBet && betDownSound)
			{
				NGUITools.PlaySound(betDownSound);
			}
		}

		UpdateTotalBet();

		// Any change stops autoplay, including a step lowered by the max-bet limit.
		if (lastBet != activeBet)
		{
			var spinner = PMComponent.GetInstance<BaseSpinReelset>(true, true);
			spinner.DisableAutoPlay();
		}
	}

	/// <summary>
	/// Sets the bet lines value which is limited to the current payline button sets
	/// </summary>
	/// <param name="value">The payline button sets bet lines value</param>
	/// <param name="force">Force the update</param>
	private void SetBetLines(int value, bool force = false)
	{
		// We dont care to update if = previous value
		if (betLines == value && force == false)
		{
			return;
		}

		if (!CanChange() && !force)
		{
			return;
		}

		// At least one line, and decrease is disabled at one.
		value = Mathf.Max(1, value);

		incLinesState = false;
		decLinesState = value == 1;

		// Get the payline limit from the payline buttons
		var reelsets = PMSharedData.GetAllReelsets != null ? PMSharedData.GetAllReelsets() : null;

		PMCore.ForEachReelset(reelsets,
			(Reelset r) =>
			{
				// Only main reelsets need to control this value
				if (r.paylines == null || r.offline)
				{
					return true;
				}

				var config = r.paylines.GetPaylineConfig(r.paylines.activeConfig);

				if (config == null)
				{
					return true;
				}

				// Dynamic configs count as a single line.
				int payLines = config.Dynamic == true ? 1 : config.PaylineCount;

				// value ends as the smallest line count among the main reelsets. For example,
				// asking for 25 lines on a 20-line config gives 20 and disables increase.
				if (payLines <= value)
				{
					value = payLines;
					incLinesState = true;
				}

				return true;
			});

		// Update the bet lines variable
		betLines = value > 0 ? value : 1;

		if (!force)
		{
			// Adding lines raises the total, so the step is limited again against the max bet, and
			// whether the next step fits is checked again.
			activeBet = LimitBet(activeBet);
			decBetState = activeBet == 0;
			incBetState = activeBet == Bets.Count - 1 || (LimitBet(activeBet + 1) != activeBet + 1);
		}

		// Update bet lines label text
		if (linesValueLabel)
		{
			linesValueLabel.text = betLines.ToString();
		}

		// Always update the total bet value
		UpdateTotalBet();

		// Update the payline sprites for all reelsets
		PMCore.ForEachReelset(reelsets,
			(Reelset r) =>
			{
				// Only main reelsets need to control this value
				if (r.paylines == null)
				{
					return true;
				}

				var config = r.paylines.GetPaylineConfig(r.paylines.activeConfig);

				if (config == null)
				{
					return true;
				}

				var group = config.PaylineButtons;

				if (group == null)
				{
					return true;
				}

				for (var i = 0; i < betLines; i++)
				{
					var data = config.GetPaylineData(i);

					if (data == null)
						break;

					data.Enabled = true;
					// Payline buttons are found by their 1-based line number.
					SetButtonState(group, (i + 1).ToString(), true);
				}

				for (var i = betLines; i < config.PaylineCount; i++)
				{
					var data = config.GetPaylineData(i);

					data.Enabled = false;
					SetButtonState(group, (i + 1).ToString(), false);
				}


				return true;
			});
	}

	/// <summary>
	/// The index of the active bet in the Bets list
	/// </summary>
	[SerializeField]
	private int activeBet;

	/// <summary>
	/// Reference to the total bet amount label
	/// </summary>
	[SerializeField]
	private UILabel totalBetLabel;

	/// <summary>
	/// Reference to the bet lines value amount label
	/// </summary>
	[SerializeField]
	private UILabel linesValueLabel;

	/// <summary>
	/// Reference to the bet value amount label
	/// </summary>
	[SerializeField]
	private UILabel betValueLabel;

	/// <summary>
	/// Reference to the increase bet button
	/// </summary>
	[SerializeField]
	private UIImageButton incBet;

	/// <summary>
	/// Reference to the decrease bet button
	/// </summary>
	[SerializeField]
	private UIImageButton decBet;

	/// <summary>
	/// Reference to the increase lines button
	/// </summary>
	[SerializeField]
	private UIImageButton incLines;

	/// <summary>
	/// Reference to the decrease lines button
	/// </summary>
	[SerializeField]
	private UIImageButton decLines;

	/// <summary>
	/// Reference to the max bet button
	/// </summary>
	[SerializeField]
	private UIImageButton maxBet;


	/// <summary>
	/// The amount the Bet Value buttons change the bet by
	/// </summary>
	[SerializeField]
	private float betValue = 10;

	/// <summary>
	/// Number of bet lines
	/// </summary>
	[SerializeField]
	private int betLines = 20;
	/// <summary>
	/// Calculated value as the final total bet amount
	/// </summary>
	[SerializeField]
	private float totalBet = 200; // linesValue * betValue
	/// <summary>
	/// If true comma separator will be removed from bet
	/// </summary>
	public bool noComma = false;
	/// <summary>
	/// If true the total bet label is scaled down for large values
	/// </summary>
	public bool useBigFormat = true;
	/// <summary>
	/// Reference to the sound played after when ActiveBet is adjusted to a larger bet size 
	/// than the current
	/// </summary>
	public AudioClip betUpSound;

	/// <summary>
	/// Reference to the sound played after when ActiveBet is adjusted to a smaller bet size 
	/// than the current
	/// </summary>
	public AudioClip betDownSound;

	/// <summary>
	/// Updates all links prior to making any value changes
	/// </summary>
	public void UpdateLinks()
	{
		// TotalBet/Value, IncBet and DecBet must exist, since Find returns null for a missing
		// child. The other children are optional.
		totalBetLabel = gameObject.transform.Find("TotalBet").transform.Find("Value").GetComponent<UILabel>();
		incBet = gameObject.transform.Find("IncBet").GetComponent<UIImageButton>();
		decBet = gameObject.transform.Find("DecBet").GetComponent<UIImageButton>();

		if (gameObject.transform.Find("Bet Value"))
		{
			betValueLabel = gameObject.transform.Find("Bet Value").GetComponent<UILabel>();
		}

		if (gameObject.transform.Find("Lines Value"))
		{
			linesValueLabel = gameObject.transform.Find("Lines Value").GetComponent<UILabel>();
		}

		if (gameObject.transform.Find("IncLines"))
		{
			incLines = gameObject.transform.Find("IncLines").GetComponent<UIImageButton>();
		}

		if (gameObject.transform.Find("DecLines"))
		{
			decLines = gameObject.transform.Find("DecLines").GetComponent<UIImageButton>();
		}

		if (gameObject.transform.Find("MaxBet"))
		{
			maxBet = gameObject.transform.Find("MaxBet").GetComponent<UIImageButton>();
		}
	}

	/// <summary>
	/// Update all bet and line values
	/// </summary>
	public void UpdateValues()
	{
		// Read the saved total before SetBetLines, because SetBetLines calls UpdateTotalBet, which
		// overwrites PMSharedData.lastTotalBet with the current total.
		float lastTotalBet = PMSharedData.lastTotalBet;
		int bet = activeBet;

		if (PMSharedData.lastActivePaylines != 0)
		{
			SetBetLines(PMSharedData.lastActivePaylines, true);
			// Reset so the saved line count is applied only once.
			PMSharedData.lastActivePaylines = 0;
		}
		else
		{
			SetBetLines(betLines, true);
		}

		if (lastTotalBet != 0)
		{
			for (int i = 0; i < Bets.Count; i++)
			{
				if (Bets[i] * betLines == lastTotalBet)
				{
					// Force during free games, otherwise CanChange would block the restore. If no
					// step times the line count equals the saved total exactly, the step is left
					// as it was.
					SetActiveBet(i, PMSharedData.freeGames > 0, false);
					break;
				}
			}

			// The saved total is consumed once whether or not a step matched.
			PMSharedData.lastTotalBet.Value = 0;
		}
		else
		{
			SetActiveBet(bet, true, false);
		}
	}

	/// <summary>
	/// Start this instance, starts the initialization coroutine
	/// </summary>
	void Start()
	{
		StartCoroutine(Initialize());
	}

	/// <summary>
	/// Executes all the initialization methods
	/// </summary>
	IEnumerator Initialize()
	{
		// Wait until the end of the frame to make sure everything has been initialized properly
		yield return new WaitForEndOfFrame();

		// Update the bets and the links to UIElements
		UpdateFromServer();
		// Links must be set before UpdateValues writes the labels, and the server steps must be
		// loaded before a step is chosen.
		UpdateLinks();
		UpdateValues();

		// These reassign the current step so LimitBet runs again when the max bet or balance
		// changes. Because the setter goes through CanChange, nothing changes during a spin or
		// free games.
		PMSharedData.playerMaxBet.RegisterListener(this, (float value) => { ActiveBet = activeBet; });
		PMSharedData.playerBalance.RegisterListener(this, (double value) => { ActiveBet = activeBet; });
	}

	/// <summary>
	/// Checks if the UI Buttons should be locked and thus not showing the hover effect
	/// </summary>
	void FixedUpdate()
	{
		// Buttons are greyed out at their limits, and all of them during a spin or free games.
		bool canChange = CanChange();

		if (incBet != null)
		{
			incBet.IsInactive = incBetState || canChange == false;
		}

		if (decBet != null)
		{
			decBet.IsInactive = decBetState || canChange == false;
		}

		if (incLines != null)
		{
			incLines.IsInactive = incLinesState || canChange == false;
		}

		if (decLines != null)
		{
			decLines.IsInactive = decLinesState || canChange == false;
		}

		if (maxBet != null)
		{
			// Max bet is greyed out only when both bet and lines are at their upper limits.
			maxBet.IsInactive = (incBetState && incLinesState) || canChange == false;
		}
	}
}
