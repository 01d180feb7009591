using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// A reelset of its own: its spin ends, its symbols, its cells' materials and depths, permanent
/// symbols and cascades.
/// </summary>
public class ReelTests : EngineTest
{
	class SpinEnds : ReelsetEventHandler
	{
		public int count;
		public override void OnSpinEnd(Reelset reelset) { count++; }
	}

	const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance;

	readonly Reelset reelset;

	public ReelTests()
	{
		reelset = Example.Scenes.BuildReelset("Reelset", null, Example.Scenes.GameData("safari_sunset"), typeof(SpinEnds));
	}

	List<ReelsetTypes.ReelData> Reels
	{
		get { return (List<ReelsetTypes.ReelData>)typeof(ReelsetCore).GetField("reels", Hidden).GetValue(reelset); }
	}

	/// <summary>Adds an overlay to the reelset's overlay manager and returns its id.</summary>
	int NewOverlay(int symbolID)
	{
		var manager = reelset.overlays;
		var list = (List<OverlayData>)typeof(OverlayManager).GetField("overlays", Hidden).GetValue(manager);
		list.Add(new OverlayData { owner = manager });
		list[list.Count - 1].SymbolID = symbolID;
		return list.Count - 1;
	}

	void SpinAll(int amount)
	{
		for (int i = 0; i < reelset.ReelsCount; i++)
			reelset.Spin(i, amount, true);
	}

	[Fact]
	public void SpinEndsAfterABouncingTerminateAndAfterTheLastFallingSymbol()
	{
		var ends = reelset.GetComponent<SpinEnds>();

		// Terminated right after the reset, on a symbol edge: the reels still land and bounce.
		SpinAll(20);
		reelset.Terminate(true);
		Assert.True(EngineLoop.RunUntil(() => ends.count == 1, 100));
		Assert.False(reelset.Spinning());

		// A symbol still falling when the last reel stops: the spin ends once it lands.
		reelset.ExplodeReelItem(0, 0);
		SpinAll(10);
		Assert.True(EngineLoop.RunUntil(() => ends.count == 2, 1000));
	}

	[Fact]
	public void RenamingASymbolToATakenNameKeepsTheNameLookups()
	{
		var symbols = reelset.symbols;
		int last = symbols.SymbolCount - 1;
		string lastName = symbols.GetSymbolData(last).name;

		symbols.GetSymbolData(0).name = "A";

		Assert.Equal(last, symbols.GetSymbolID(lastName));
		Assert.Equal(-1, symbols.GetSymbolID("NI"));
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

	[Fact]
	public void PermanentSymbolsKeepTheirQueueShiftAndTheirOverlayWhereTheReelStops()
	{
		int wild = reelset.symbols.GetSymbolID("WI");
		reelset.symbols.GetSymbolData(wild).depth = 3;
		reelset.SetReelItem(1, 1, wild, true);
		reelset.StorePermanentSymbol(1, 1, false, true);
		reelset.StorePermanentSymbol(1, 1, false, true);
		var reel = Reels[1];
		Assert.Equal(reel.symbols[reel.VisibleToReel(1)].material.renderQueue + 2, reel.permanentSymbols.Single().material.renderQueue);

		// Placed while the reel spins, the wild and its own overlay land on the row it was kept on.
		NewOverlay(wild);
		reelset.Spin(1, 4, true);
		reelset.PlacePermanentSymbols();
		reelset.Terminate();
		Assert.Equal(wild, reelset.GetSymbolID(1, 1));
		Assert.Equal(reelset.symbols.GetSymbolData(wild).material.renderQueue + 3, reel.symbols[reel.VisibleToReel(1)].material.renderQueue);
		Assert.Equal(1, reelset.GetOverlayLocation(1, reelset.GetOverlayCount(1) - 1));
	}

	[Fact]
	public void CascadeLandsEverySymbolWithItsMaterialAndItsOverlay()
	{
		var pool = typeof(ReelsetCore).GetField("materialPool", Hidden).GetValue(reelset);
		var sources = (Dictionary<Material, Material>)typeof(PMObjectPool<Material>).GetField("sources", Hidden).GetValue(pool);
		var free = (Dictionary<Material, List<Material>>)typeof(PMObjectPool<Material>).GetField("free", Hidden).GetValue(pool);
		System.Func<int> inUse = () => sources.Count - free.Values.Sum(list => list.Count);
		int before = inUse();

		// Row 1 goes: the five symbols above it fall one row, the last of them from past the
		// scanned rows to refill the top, with an overlay riding on it.
		var reel = Reels[0];
		reelset.AddOverlay(0, 6, NewOverlay(-1), true, true, 0, true, 0, 1, false, false, false, false);
		reelset.RemoveReelItem(0, 1);
		reelset.CascadeReel(0);
		Assert.Equal(5, reel.fallingSymbols.Count);

		Assert.True(EngineLoop.RunUntil(() => reel.fallingSymbols.Count == 0, 1000));
		Assert.All(Enumerable.Range(0, 6), row => Assert.NotNull(reel.symbols[reel.VisibleToReel(row)].material));
		Assert.Equal(5, reelset.GetOverlayLocation(0, 0));
		// The fallers' pooled materials are given back: as many copies are in use as before.
		Assert.Equal(before, inUse());
	}
}
