using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>The reels' own cells: their materials and depths, permanent symbols and cascades.</summary>
public class ReelTests : EngineTest
{
	const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance;

	readonly Reelset reelset;

	public ReelTests()
	{
		reelset = Example.Scenes.BuildReelset("Reelset", null, Example.Scenes.GameData("safari_sunset"), null);
	}

	List<ReelsetTypes.ReelData> Reels
	{
		get { return (List<ReelsetTypes.ReelData>)typeof(ReelsetCore).GetField("reels", Hidden).GetValue(reelset); }
	}

	[Fact]
	public void CellsTakeTheirSymbolsDepthOnceAndSymbolsWithoutMaterialRandomize()
	{
		int wild = reelset.symbols.GetSymbolID("WI");
		reelset.symbols.GetSymbolData(wild).depth = 3;
		reelset.SetReelItem(0, 1, wild, true);
		var cell = Reels[0].symbols[Reels[0].VisibleToReel(1)];
		Assert.Equal(reelset.symbols.GetSymbolData(wild).material.renderQueue + 3, cell.material.renderQueue);

		// 3D symbols have no material: their cells get none.
		for (int i = 0; i < reelset.symbols.SymbolCount; i++)
			reelset.symbols.GetSymbolData(i).material = null;
		reelset.RandomizeReels();
		Assert.All(Reels, reel => Assert.All(reel.symbols, s => Assert.True(s.symbolID >= 0 && s.material == null)));
	}
}
