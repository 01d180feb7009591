using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>The counters and displays, and the shared values they follow.</summary>
public class DisplayTests : EngineTest
{
	static GameObject Node(string name, Transform parent, params Type[] components)
	{
		return Example.Scenes.Node(name, parent, components);
	}

	[Fact]
	public void CounterEasesToItsTargetAndShowsMillionsInTheBigFormat()
	{
		var counter = Node("Win", null, typeof(UILabel), typeof(PMCounter)).GetComponent<PMCounter>();
		var label = counter.GetComponent<UILabel>();

		// A gap of 6000 starts at 2 a step and speeds up, never past the target.
		counter.TargetValue = 6000;
		EngineLoop.Frame();
		Assert.Equal("2", label.text);
		int steps = 0;
		// Each reading is checked against the target, so an overshoot on any frame fails, not only
		// at the end.
		Assert.True(EngineLoop.RunUntil(() => { steps++; Assert.True(int.Parse(label.text) <= 6000); return label.text == "6000"; }, 3000));
		Assert.InRange(steps, 1000, 2999);

		counter.useBigFormat = true;
		counter.usePrefix = true;
		// 2,500,000 in the big format reads as 2.500 millions, with the prefix in front.
		counter.CurrentValue = 2500000;
		Assert.Equal("$2.500m", label.text);

		// Counting down to nothing within two seconds.
		counter.TargetValue = 0;
		counter.TerminateInSeconds(2f);
		EngineLoop.RunFrames(90);
		Assert.Equal("$250000", label.text);
		Assert.True(EngineLoop.RunUntil(() => label.text == "$0", 12));
	}

	[Fact]
	public void DigitsOfAShorterValueAreBlankedAndTimesShowTheirParts()
	{
		var digits = Node("Digits", null);
		for (int i = 1; i <= 3; i++)
			Node(i.ToString(), digits.transform, typeof(UILabel));
		var display = digits.AddComponent<PMDigitsDisplay>();
		display.leadingZeros = false;
		// Labels are read from "3" down to "1", so the leftmost is the highest digit: 105 gives
		// 1|0|5.
		Func<string> shown = () => digits.transform.Find("3").GetComponent<UILabel>().text + "|" + digits.transform.Find("2").GetComponent<UILabel>().text + "|" + digits.transform.Find("1").GetComponent<UILabel>().text;

		display.displayValue = 105;
		EngineLoop.Frame();
		Assert.Equal("1|0|5", shown());

		display.displayValue = 5;
		EngineLoop.Frame();
		Assert.Equal("||5", shown());

		// A longer value after a shorter one must refill the labels that were blanked.
		display.displayValue = 45;
		EngineLoop.Frame();
		Assert.Equal("|4|5", shown());

		var time = Node("Time", null);
		foreach (var part in new[] { "h", "m", "s" })
			Node(part, time.transform, typeof(UILabel));
		// This is 1 day 2 hours 3 minutes 4 seconds. The hours label shows 02, not 26, so days are
		// left out of it.
		time.AddComponent<PMTimeSpanDisplay>().displayValue = new TimeSpan(1, 2, 3, 4);
		EngineLoop.Frame();
		Assert.Equal("02", time.transform.Find("h").GetComponent<UILabel>().text);
		Assert.Equal("03", time.transform.Find("m").GetComponent<UILabel>().text);
		Assert.Equal("04", time.transform.Find("s").GetComponent<UILabel>().text);
	}

	/// <summary>The feature's total over the game, and the player's win label under it.</summary>
	PMFeatureWins FeatureWins(float win)
	{
		var playerWin = Node("PlayerWin", null);
		playerWin.SetActive(false);
		Node("Value", playerWin.transform, typeof(UILabel), typeof(PMCounter));
		playerWin.AddComponent<PMPlayerWin>();
		playerWin.SetActive(true);
		PMSharedData.playerWin.Value = win;

		var overlay = Node("FeatureWins", null);
		overlay.SetActive(false);
		Node("Label", overlay.transform, typeof(UILabel));
		var wins = overlay.AddComponent<PMFeatureWins>();
		wins.autoDarkBackground = false;
		overlay.SetActive(true);
		return wins;
	}

	[Fact]
	public void FeatureWinsCountUpCompleteTheWinThenFadeAway()
	{
		var wins = FeatureWins(1200);
		EngineLoop.Frame();
		var label = wins.label;
		Assert.False(PMSharedData.canGamble.Value);
		Assert.True(PMComponent.ModalExists);

		EngineLoop.RunFrames(20);
		Assert.InRange(float.Parse(label.text), 1f, 1199f);

		// The last step completes the player's win too.
		var playerWin = PMComponent.GetInstance<PMPlayerWin>(false);
		Assert.True(EngineLoop.RunUntil(() => playerWin.CurrentValue == 1200f, 1000));
		Assert.Equal("1200", label.text);
		Assert.True(EngineLoop.RunUntil(() => wins == null, 200));
		Assert.True(PMSharedData.canGamble.Value);
		Assert.False(PMComponent.ModalExists);
		// The shared player win outlives the test, so it is put back to zero for the next one.
		PMSharedData.playerWin.Value = 0;
	}

	[Fact]
	public void FeatureThatWonNothingStillGoesAway()
	{
		var wins = FeatureWins(0);
		Assert.True(EngineLoop.RunUntil(() => wins == null, 200));
		Assert.False(PMComponent.ModalExists);
	}

	[Fact]
	public void FeatureWinsEndedMidCountCompleteTheWinThenFadeAway()
	{
		var wins = FeatureWins(1200);
		EngineLoop.RunFrames(20);
		wins.Terminate();
		EngineLoop.Frame();
		Assert.Equal("1200", wins.label.text);
		Assert.Equal(1200f, PMComponent.GetInstance<PMPlayerWin>(false).CurrentValue);
		Assert.True(EngineLoop.RunUntil(() => wins == null, 200));
		Assert.True(PMSharedData.canGamble.Value);
		PMSharedData.playerWin.Value = 0;
	}

	[Fact]
	public void SharedValueCallsItsLiveListenersOnChangeOnly()
	{
		var value = new PMSharedFloat(0);
		var seen = new List<float>();
		var owner = Node("Owner", null, typeof(PMScreenContainer)).GetComponent<PMScreenContainer>();
		value.RegisterListener(owner, v => seen.Add(v));

		value.Value = 5;
		// The same value twice notifies once.
		value.Value = 5;
		value.Value = 7;
		Assert.Equal(new[] { 5f, 7f }, seen);

		UnityEngine.Object.Destroy(owner.gameObject);
		// Destroy waits for the end of the frame, so the frame must run before the listener counts
		// as gone.
		EngineLoop.Frame();
		value.Value = 9;
		Assert.Equal(new[] { 5f, 7f }, seen);

		var other = Node("Other", null, typeof(PMScreenContainer)).GetComponent<PMScreenContainer>();
		value.RegisterListener(other, v => seen.Add(v));
		// Clearing drops live listeners too, yet the value itself is still stored.
		PMSharedStorage.ClearAllListeners();
		value.Value = 11;
		Assert.Equal(new[] { 5f, 7f }, seen);
		Assert.Equal(11f, value.Value);
		Assert.Equal("", new PMSharedString(null).ToString());
	}
}
