/*
 * Checks the client's own payline and scatter pays on a SafariSunset reelset built from the
 * example's game data. The constructor copies the game's pay table into the static
 * PayoutManager.server_payouts, loads it into the reelset, and clears the lines so each test adds
 * only its own. Dispose clears server_payouts again, since the static outlives the test.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The client's own line and scatter evaluation (classic and offline play).</summary>
public class PaylineTests : EngineTest
{
	readonly Reelset reelset;
	readonly PaylineConfig config;

	public PaylineTests()
	{
		var data = Example.Scenes.GameData("safari_sunset");
		PayoutManager.server_payouts = new PMNetworkGame.PaytableContent();
		foreach (var pay in data.paytable)
			PayoutManager.server_payouts[pay.Key] = pay.Value;
		reelset = Example.Scenes.BuildReelset("Reelset", null, data, typeof(TALLALOR.safarisunsetSS.EventHandler));
		reelset.GetComponent<PayoutManager>().UpdateFromServer();
		config = reelset.paylines.CurrentConfig;
		config.ClearPaylines();
	}

	public override void Dispose()
	{
		PayoutManager.server_payouts = null;
		base.Dispose();
	}

	/// <summary>Puts the symbols in view, a string of rows top to bottom, reels left to right.</summary>
	void Show(params string[] rows)
	{
		for (int row = 0; row < rows.Length; row++)
		{
			var names = rows[row].Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
			for (int reel = 0; reel < names.Length; reel++)
				reelset.SetReelItem(reel, row, reelset.symbols.GetSymbolID(names[reel]), true);
		}
	}

	/// <summary>
	/// Rows come 0 based and are stored 1 based in elements: row 1, the middle, becomes 2.
	/// </summary>
	PaylineData Line(PaylineOrder order, params int[] rows)
	{
		var line = new PaylineData { order = order };
		// Each given row is stored one higher, so the elements are 1 based.
		line.elements.AddRange(rows.Select(r => r + 1));
		config.AddPayline(line);
		return line;
	}

	[Fact]
	public void LeftToRightRunCountsAWildAsTheSymbol()
	{
		var line = Line(PaylineOrder.Payline_LeftToRight, 1, 1, 1, 1, 1);
		Show("NI NI NI NI NI",
		     "A  WI A  K  Q ",
		     "TE TE TE TE TE");

		reelset.CheckValidPaylines();

		Assert.True(line.Active);
		// The middle row reads A WI A, so the wild makes a run of three A, paid 30.
		Assert.Equal(30f, line.PayAmount);

		// A pay table with fractional pays.
		PayoutManager.server_payouts["A"] = "0,0,2.5";
		reelset.GetComponent<PayoutManager>().UpdateFromServer();
		reelset.CheckValidPaylines();
		Assert.Equal(2.5f, line.PayAmount);
	}

	[Fact]
	public void BothWaysPaysTheRunFromTheRightAlongTheLinesOwnRows()
	{
		var line = Line(PaylineOrder.Payline_BothWays, 0, 0, 1, 2, 2);
		Show("K  Q  NI NI NI",
		     "NI NI A  NI NI",
		     "TE TE TE WI A ");

		reelset.CheckValidPaylines();

		Assert.True(line.Active);
		// Along rows 0, 0, 1, 2, 2 the line reads K Q A WI A. From the right that is A WI A, a run
		// of three A paid 30.
		Assert.Equal(30f, line.PayAmount);
	}

	[Fact]
	public void ScattersPayAnywhereInTotalBets()
	{
		Line(PaylineOrder.Payline_LeftToRight, 1, 1, 1, 1, 1);
		Show("SC NI NI NI K ",
		     "NI Q  SC A  NI",
		     "TE TE TE SC J ");

		reelset.CheckValidPaylines();

		int scatter = reelset.symbols.GetSymbolID("SC");
		Assert.Equal(2f, reelset.symbols.GetSymbolData(scatter).pays);
		reelset.currentBet = 20;
		PMSharedData.lastSpinLines = 1;
		var handler = reelset.GetComponent<TALLALOR.safarisunsetSS.EventHandler>();
		// Three SC in any place pay 2 total bets: 2 × 20 = 40.
		Assert.Equal(40f, handler.UpdateWins(reelset));
	}

	[Fact]
	public void OfflineSpinEndWithoutANetworkPaysAndFreesTheReels()
	{
		Line(PaylineOrder.Payline_LeftToRight, 1, 1, 1, 1, 1);
		Show("NI NI NI NI NI",
		     "A  WI A  K  Q ",
		     "TE TE TE TE TE");
		PMSharedData.gameTypeSS = false;
		PMSharedData.playerWin.Value = 0;
		reelset.currentBet = 20;
		PMSharedData.lastSpinLines = 1;
		new GameObject("Gameplay").AddComponent<TALLALOR.safarisunsetSS.Gameplay>();

		reelset.GetComponent<TALLALOR.safarisunsetSS.EventHandler>().OnSpinEnd(reelset);

		// The middle line's 30 is multiplied by the bet of 20, giving 600.
		Assert.Equal(600f, PMSharedData.playerWin.Value);
		Assert.True(reelset.canSpin);
	}
}
