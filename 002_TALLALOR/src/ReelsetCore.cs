/*
 * Keeps the state of a set of slot-machine reels and randomizes, edits and queries it. Each reel
 * is a ReelData holding a circular array of ReelSymbol slots. Most public methods take a visible
 * or target row and convert it to a slot through VisibleToReel or TargetToReel, while the Direct
 * variants take a raw slot. A symbol taller than one row fills its head slot plus Size-1 following
 * slots, which wrap around and keep its id but are hidden and hold no material. Every slot that
 * drops or replaces a material returns it to the shared MaterialPool first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


[ExecuteInEditMode]
[RequireComponent(typeof(PayoutManager))]
[RequireComponent(typeof(PaylineManager))]
[RequireComponent(typeof(OverlayManager))]
[RequireComponent(typeof(SymbolManager))]
public class ReelsetCore : PMComponent
{
	/// <summary>
	/// border widens the window FullyVisible accepts on both sides, while borderTop and
	/// borderBottom each widen one side only.
	/// </summary>
	public int border;
	public int borderTop;
	public int borderBottom;

	/// <summary>
	/// This is the largest visibleSymbols over all reels, recomputed by SetVisibleSymbols;
	/// symbolHeight is its reciprocal.
	/// </summary>
	[SerializeField]
	protected int maxVisibleSymbols;
	[SerializeField]
	protected float symbolWidth;
	[SerializeField]
	protected float symbolHeight;
	/// <summary>
	/// A translation to the centre of one cell, rebuilt by UpdateSymbolOffset whenever the cell
	/// width or height changes.
	/// </summary>
	[SerializeField]
	protected Matrix4x4 symbolOffset;
	[SerializeField]
	protected List<ReelsetTypes.ReelData> reels = new List<ReelsetTypes.ReelData>();

	/// <summary>
	/// Every reel's slots, overlays, permanent symbols and falling symbols share this pool;
	/// OnDestroy and EmptyPool terminate it.
	/// </summary>
	protected ReelsetTypes.MaterialPool materialPool = new ReelsetTypes.MaterialPool();

	[SerializeField]
	private bool isInactive;

	public SymbolManager symbols;
	public OverlayManager overlays;
	public PaylineManager paylines;
	public PayoutManager payouts;

	public ReelsetEventHandler[] handlers;

	/// <summary>
	/// Besides randomizing at start, this flag makes BuildCandidatesList use per-symbol instance
	/// limits instead of the reel height, and turns on the neighbour check in CanPlace.
	/// </summary>
	public bool randomizeOnAwake = true;
	/// <summary>
	/// When set, CanPlace accepts any symbol, so equal symbols may stack and tall symbols may wrap
	/// past the end of the array.
	/// </summary>
	public bool stackedSymbols = true;

	public float ALPHA_STEP = 0.05f;
	public float ALPHA_MAX 	= 1.0f;
	public Color fullBrightColor = new Color(1,1,1,1);
	public Color darkColor = new Color(0.5f,0.5f,0.5f,1);

	public void Start()
	{
		UpdateLinks();
	}

	public override void OnDestroy()
	{
		base.OnDestroy();

		// Each pooled material held by a slot, overlay, permanent symbol or falling symbol is
		// handed back before the pool itself is terminated.
		foreach(ReelsetTypes.ReelData reel in reels)
		{
			foreach(ReelsetTypes.ReelSymbol item in reel.symbols)
				materialPool.Release(item.material);
			foreach(ReelsetTypes.SymbolOverlay overlay in reel.overlays)
				materialPool.Release(overlay.material);
			foreach (ReelsetTypes.PermanentSymbol pSymbol in reel.permanentSymbols)
				materialPool.Release(pSymbol.material);
			foreach(ReelsetTypes.FallingSymbol fSymbol in reel.fallingSymbols)
				materialPool.Release(fSymbol.material);
		}
		materialPool.Terminate();
	}

	/// <summary>
	/// Unity calls Reset when the component is added or reset in the editor; it builds a default
	/// grid of five reels showing three rows each.
	/// </summary>
	public void Reset()
	{
		ReelsCount = 5;
		for(int i = 0; i < ReelsCount; i++)
			SetVisibleSymbols(i, 3);
	}

	/// <summary>
	/// Drops the sub-row offset and the fractional part of the spin. Example: a spin of 2.7 becomes
	/// 2 and the offset becomes 0.
	/// </summary>
	public void ResetOffset()
	{
		foreach(ReelsetTypes.ReelData reel in reels)
		{
			reel.offset = 0;
			reel.spin = (int) reel.spin;
		}
	}

	public void ResetOffset(int reelID)
	{
		ReelsetTypes.ReelData reel = reels[reelID];
		
		reel.offset = 0;
		reel.spin = (int) reel.spin;
	}

	/// <summary>
	/// Terminates the old pool and puts a fresh one in its place; materials still held by slots are
	/// not released here.
	/// </summary>
	public void EmptyPool()
	{
		materialPool.Terminate();
		materialPool = new ReelsetTypes.MaterialPool();
	}

	protected void UpdateSymbolOffset()
	{
		// Example: five reels and three visible rows give a cell width of 0.2 and a height of 1/3,
		// so the centre sits at (0.1, 0.1667).
		symbolOffset = Matrix4x4.TRS(new Vector3(0.5f * symbolWidth, 0.5f * symbolHeight, 0.0f), Quaternion.identity, new Vector3(1, 1, 1));
	}

	/// <summary>
	/// sID is a raw slot index, not a visible row; SetReelItem and SetTargetReelItem convert their
	/// rows before calling this.
	/// </summary>
	public void SetDirectReelItem(int rID /* reelID */, int sID /* symbolID */, int reelSymbol, bool force = false, bool visible = true)
	{
		SymbolData symbol = symbols.GetSymbolData(reelSymbol);
		ReelsetTypes.ReelData reel = reels[rID];

		// do nothing if it is already displaying the symbol unless a force flag is set
		ReelsetTypes.ReelSymbol rS = reel.symbols[sID];
		if (rS.symbolID == reelSymbol && rS.visible && !force) {
			return;
		}

		rS.symbolID = reelSymbol;
		rS.visible = visible;
		rS.scale = rS.targetScale = 1.0f;
		rS.scaleSpeed = 0.0f;
		rS.animated = false;
		rS.frameID = 0.0f;

		// The slot's previous material goes back to the pool before a new one is taken for this
		// symbol.
		materialPool.Release(rS.material);

		// apply symbol material & properties
		if (symbol.material)
		{
			rS.material = materialPool.Get(symbol.material);

			if (rS.material != null)
			{
				rS.material.name = rID + ", " + sID + ", " + symbol.name;
				symbol.animation.SetCurrentFrame(rS.material, 0);
				// Adding the symbol's depth to the render queue makes deeper symbols draw later
				// than symbols at depth zero.
				rS.material.renderQueue += symbol.depth;
			}
		}
		else
		{
			rS.material = null;
		}

		// Set rest of the symbol's size to invisible, same symbolID but null material
		for(int i=1; i<symbol.Size; i++)
		{
			sID = (sID + 1) % reel.Height;
			rS = reel.symbols[sID];
			rS.symbolID = reelSymbol;
			rS.visible = false;
			materialPool.Release(rS.material);
			rS.material = null;
		}
	}
	
	public void SetReelItem(int rID /* reelID */, int sID /* symbolID */, int reelSymbol, bool force = false)
	{
		SetDirectReelItem(rID, reels[rID].VisibleToReel(sID), reelSymbol, force);
	}

	public void SetTargetReelItem(int rID /* reelID */, int sID /* symbolID */, int reelSymbol, bool visible = true)
	{
		SetDirectReelItem(rID, reels[rID].TargetToReel(sID), reelSymbol, false, visible);
	}

	protected ReelsetTypes.ReelData AllocateReel(int height)
	{
		ReelsetTypes.ReelData data = new ReelsetTypes.ReelData();
		AllocateReel(data, height);

		return data;
	}

	/// <summary>
	/// Keeps the ReelData but replaces its whole slot array. Materials of the old slots are
	/// released first, skipping null entries.
	/// </summary>
	protected ReelsetTypes.ReelData AllocateReel(ReelsetTypes.ReelData data, int height)
	{
		if (data.symbols != null)
		{
			foreach (ReelsetTypes.ReelSymbol symbol in data.symbols)
			{
				if (symbol == null)
					continue;

				materialPool.Release(symbol.material);
			}
		}
		data.symbols = new ReelsetTypes.ReelSymbol[height];
		for(int i=0; i<height; i++)
			data.symbols[i] = new ReelsetTypes.ReelSymbol();
		return data;
	}

	/// <summary>
	/// Ignores unknown reels and unchanged values. Example: reels showing 3, 3 and 4 rows give
	/// maxVisibleSymbols 4 and a symbolHeight of 0.25.
	/// </summary>
	public void SetVisibleSymbols(int reelID, int value)
    {
		if (reelID >= reels.Count)
			return;
		if (reels[reelID].visibleSymbols == value)
			return;

		reels[reelID].visibleSymbols = value;
		maxVisibleSymbols = 0;

		for (int i = 0; i < reels.Count; ++i)
			maxVisibleSymbols = Mathf.Max(maxVisibleSymbols, reels[i].visibleSymbols);

		symbolHeight = 1.0f / maxVisibleSymbols;
		UpdateSymbolOffset();
	}

	public int ReelsCount
	{
		get { return reels.Count; }
		// Growing adds reels of ten slots that copy the first reel's visible row count, or three
		// when there were no reels, and then re-randomizes every reel. Shrinking releases the slot
		// materials of the removed reels. In both cases symbols.SyncMaxInstances gets the new
		// count and symbolWidth becomes 1/value, for example 0.2 for five reels.
		set 
		{
			int count = reels.Count;
			if (count == value)
				return;
			else if (count < value)
			{
				int lastVisibleSymbols = count > 0 ? reels[0].visibleSymbols : 3;
				while (reels.Count < value)
				{
					ReelsetTypes.ReelData reel = AllocateReel(10);
					reel.id = reels.Count;
					reels.Add(reel);

					SetVisibleSymbols(reels.Count-1, lastVisibleSymbols);
				}
				symbols.SyncMaxInstances(value);
				RandomizeReels();
			}
			else
			{
				while (reels.Count > value)
				{
					foreach (ReelsetTypes.ReelSymbol item in reels[reels.Count - 1].symbols)
						materialPool.Release(item.material);
					reels.RemoveAt(reels.Count - 1);
				}
				symbols.SyncMaxInstances(value);
			}
			symbolWidth = 1.0f / value;
			UpdateSymbolOffset();
		}
	}

	public int GetReelHeight(int i)
	{
		return reels[i].Height;
	}

	/// <summary>
	/// A height change discards the content of every slot, so the reel keeps blank slots unless
	/// randomize is true.
	/// </summary>
	public void SetReelHeight(int reelID, int height, bool randomize = true)
	{
		if (reels[reelID].Height == height)
			return;
		AllocateReel(reels[reelID], height);
		if (randomize)
			RandomizeReel(reelID);
	}

	#region RANDOMIZATION

	/// <summary>
	/// Marks each slot from offset onwards as empty with id -1, which is the test PopulateReel uses
	/// to choose the slots it fills.
	/// </summary>
	protected void ResetSymbols(ReelsetTypes.ReelData data, int offset = 0)
	{
		for (int i = offset; i < data.Height; ++i)
		{
			ReelsetTypes.ReelSymbol reelSymbol = data.symbols[i];
			reelSymbol.symbolID = -1;
			reelSymbol.visible = true;
			reelSymbol.fullBright = true;
			reelSymbol.animated = false;
			reelSymbol.frameID = 0;
			reelSymbol.scale = 1.0f;
			reelSymbol.targetScale = 1.0f;
			reelSymbol.validPaylines.Clear();
			reelSymbol.PositionOffset = null;
			reelSymbol.OffsetOverlaysOnly = false;
		}
	}

	/// <summary>
	/// Builds a bag holding each symbol id once per allowed instance. Example: three symbols
	/// allowed 2, 1 and 0 times give [0, 0, 1]. Without randomizeOnAwake, each symbol gets as many
	/// copies as the reel has slots.
	/// </summary>
	protected List<int> BuildCandidatesList(int reelID)
	{
		List<int> candidates = new List<int>();
		for (int k = 0; k < symbols.SymbolCount; ++k)
		{
			SymbolData sym = symbols.GetSymbolData(k);
			if (sym == null)
				continue;

			int maxInstances;
			if (randomizeOnAwake)
				maxInstances = sym.GetMaxInstances(reelID);
			else
				maxInstances = GetReelHeight(reelID);

			for (int s = 0; s < maxInstances; ++s)
				candidates.Add(k);
		}
		return candidates;
	}

	/// <summary>
	/// Rejects a symbol that is missing or would run past the end of the array. With
	/// randomizeOnAwake it also rejects one that already appears within visibleSymbols slots on
	/// either side. Example: with Height 10, visibleSymbols 3 and id 1, left starts at 8 and the
	/// loop checks slots 8, 9, 0, 2, 3 and 4, skipping 1.
	/// </summary>
	protected bool CanPlace(ReelsetTypes.ReelData data, int id, int item)
	{
		if (stackedSymbols)
			return true;

		SymbolData symbol = symbols.GetSymbolData(item);

		if (symbol == null)
			return false;

		if (id + symbol.Size > data.Height)
			return false;

		if (!randomizeOnAwake)
			return true;

		int left = (data.Height + id - data.visibleSymbols) % data.Height;

		for (int i = 0; i < 2 * data.visibleSymbols + 1; ++i)
		{
			if (left == id)
			{
				left = (left + 1) % data.Height;
				continue;
			}
			if (data.symbols[left].symbolID == item)
				return false;
			left = (left + 1) % data.Height;
		}

		return true;
	}

	protected int PickCandidate(ReelsetTypes.ReelData data, int id, List<int> candidates)
	{
		if (candidates.Count == 0)
		{
			return -1;
		}

		// Works on a copy so that rejected picks are dropped for this slot only and stay available
		// to later slots.
		List<int> list = new List<int>();

		list.AddRange (candidates.GetRange (0, candidates.Count));

		int pick = 0;

		while (true)
		{
			pick = UnityEngine.Random.Range(0, list.Count);
			if (CanPlace(data, id, list[pick]))
				break;
			list.RemoveAt (pick);

			if (list.Count == 0)
			{
				return -1;
			}
		}

		int symbolID = list[pick];

		// List.Remove takes out only the first matching copy, which uses up one instance of the
		// symbol.
		candidates.Remove(symbolID);

		SymbolData sym = symbols.GetSymbolData(symbolID);
		data.symbols[id].symbolID = symbolID;
		materialPool.Release(data.symbols[id].material);
		data.symbols[id].material = materialPool.Get(sym.material);

		if (sym.material)
		{
			data.symbols[id].material.renderQueue += sym.depth;
			sym.animation.SetCurrentFrame(data.symbols[id].material, 0);
		}

		// Hides the trailing rows of a tall symbol. The modulo wraps them to the start of the
		// array when stackedSymbols let CanPlace skip its bounds check.
		for (int i = 1; i < sym.Size; ++i)
		{
			id = (id + 1) % data.Height;
			data.symbols[id].symbolID = symbolID;
			data.symbols[id].visible = false;
			materialPool.Release(data.symbols[id].material);
			data.symbols[id].material = null;
		}

		return symbolID;
	}

	protected virtual void CustomPopulateReel(ReelsetTypes.ReelData data, bool reset) {}

	/// <summary>
	/// Fills only the empty slots from offset onwards, in order, so a later call resumes where a
	/// failed one stopped. CustomPopulateReel runs only after a complete fill.
	/// </summary>
	protected bool PopulateReel(ReelsetTypes.ReelData data, List<int> candidates, int offset = 0)
	{
		for (int k = offset; k < data.Height; ++k)
		{
			if (data.symbols[k].symbolID >= 0)
				continue;

			int symbolID = PickCandidate(data, k, candidates);
			if (symbolID < 0) // if no candidate can be placed abort mission
			{
				Debug.LogWarning("Randomization failed");
				return false;
			}
		}

		CustomPopulateReel(data, true);

		// everything fit perfectly
		return true;
	}

	/// <summary>
	/// Zeroes spin, offset and startup and empties every slot before filling. A retry keeps the
	/// slots already filled and draws from the same, already reduced candidate list.
	/// </summary>
	public void RandomizeReel(int reelID)
	{
		ReelsetTypes.ReelData data = reels[reelID];
		data.spin = 0;
		data.offset = 0;
		data.startup = 0;
		ResetSymbols(data, 0);

		// build a list containing as much copies of each symbol as they can fit
		List<int> candidates = BuildCandidatesList(reelID);

		// try 10 times before giving up
		for (int k = 0; k < 10; ++k)
			if (PopulateReel(data, candidates))
				break;
	}

	public void RandomizeReels()
	{
		for (int k = 0; k < ReelsCount; ++k)
			RandomizeReel(k);
	}

	/// <summary>
	/// Prepare a reel before spin finishing on the "other side"
	/// 
	/// Examples :
	/// 	- SPIN DOWN cascading : spin back
	/// 	- SPIN UP cascading : spin forward
	/// 	- Can also be used for rotating wheel scenarios
	/// 
	/// Normalization of the reel 
	/// 
	/// </summary>
	private int NormalizeReel(int reelID)
	{
		ReelsetTypes.ReelData data = reels[reelID];
		List<int> items = new List<int>();
		List<bool> visible = new List<bool>();
		List<Material> materials = new List<Material>();

		// start back from the top and put until out of bounds, one symbol at a time
		int startup = 0;
		
		// While visible row 0 maps to a hidden continuation slot, the start moves by one with
		// OffsetStartup and startup counts the moves as a negative number. This continues until
		// row 0 lands on a visible slot.
		while (!data.symbols[data.VisibleToReel(0)].visible)
		{
			startup--;
			data.OffsetStartup(1);
		}
		
		// Copies the window plus the rows walked back. A tall symbol also adds its hidden rows and
		// skips them in k. Example: with three visible rows, no walk-back, a Size 2 symbol A at
		// row 0 and then B, the items become A, hidden A, B. A tall symbol on the last row makes
		// the list longer than the window.
		for (int k = 0; k < data.visibleSymbols - startup; ++k)
		{
			int s = data.VisibleToReel(k);
			int symbolID = data.symbols[s].symbolID;
			items.Add(symbolID);
			visible.Add(true);
			materials.Add(data.symbols[s].material);

			for (int u = 1; u < symbols.GetSymbolData(symbolID).Size; ++u)
			{
				items.Add(symbolID);
				visible.Add(false);
				materials.Add(null);
				++k;
			}
		}

		// Writes the copy into slots 0 onwards with the same reset state that ResetSymbols
		// applies, giving each slot a pooled material obtained from the saved one.
		for (int k = 0; k < items.Count; ++k)
		{
			ReelsetTypes.ReelSymbol rSym = data.symbols[k];
			rSym.fullBright = true;
			rSym.animated = false;
			rSym.symbolID = items[k];
			rSym.visible = visible[k];
			rSym.frameID = 0;
			rSym.scale = 1.0f;
			rSym.targetScale = 1.0f;
			rSym.validPaylines.Clear();
			rSym.PositionOffset = null;
			rSym.OffsetOverlaysOnly = false;
			materialPool.Release(data.symbols[k].material);
			data.symbols[k].material = materialPool.Get(materials[k]);
		}

		// reset offset
		data.startup = (startup + data.symbols.Length) % data.symbols.Length;

		// startup is wrapped into the array first: one walk-back on ten slots gives startup 9. The
		// returned count is the first slot left free for refilling.
		return items.Count;
	}

	/// <summary>
	/// Removes any candidate that would break an existing symbol
	/// </summary>
	private void FilterCandidates(List<int> candidates, ReelsetTypes.ReelData data, int limit)
	{
		// For each visible slot below limit, one copy of its symbol leaves the bag, so symbols
		// already on the reel count against their instance limits during the refill.
		for (int k = 0; k < limit; ++k)
		{
			if (data.symbols[k].visible)
			{
				for (int i = 0; i < candidates.Count; ++i)
				{
					if (candidates[i] == data.symbols[k].symbolID)
					{
						candidates.RemoveAt(i);
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// The offset argument is replaced by NormalizeReel's count. Only the slots from that count
	/// onwards are emptied and refilled, which keeps the normalized window intact.
	/// </summary>
	public void RandomizeReelBack(int reelID, int offset = 0)
	{
		ReelsetTypes.ReelData data = reels[reelID];
		data.offset = 0;

		// normalize reel
		offset = NormalizeReel(reelID);

		// build candidate list
		List<int> candidates = BuildCandidatesList(reelID);

		// remove any item that would break an existing symbol
		FilterCandidates(candidates, data, offset);

		ResetSymbols(data, offset);

		// try 10 times
		for (int k = 0; k < 10; ++k)
			if (PopulateReel(data, candidates, offset))
				break;
	}

	public void RandomizeReelsBack()
	{
		for (int k = 0; k < ReelsCount; ++k)
			RandomizeReelBack(k, 0);
	}

	#endregion
	
	/// <summary>
	/// sID is a visible row. bottom is the wrapped end row plus the absolute sub-row offset, and
	/// top turns negative when the symbol wraps. Example: with Height 10, sID 9, Size 2 and offset
	/// 0, top is 9 and bottom is 1, so top becomes -1. The symbol then passes only if border plus
	/// borderTop is at least 1.
	/// </summary>
	protected bool FullyVisible(int rID /* reelID */, int sID /* symbolID */, int size)
	{
		// coordinates of the symbol up and bottom edges, offsetted to match the window coordinate system
		int top = (sID + reels[rID].Height) % reels[rID].Height;
		float bottom = (top + size + reels[rID].Height) % reels[rID].Height + Mathf.Abs(reels[rID].offset);
		if (top > bottom)
			top -= reels[rID].Height;
		// The window never shrinks below rows 0 to visibleSymbols; the borders can only widen it.
		int windowTop = Math.Min(0, -border - borderTop);
		int windowBottom = Math.Max(0, border + borderBottom);
		return top >= windowTop && bottom <= reels[rID].visibleSymbols + windowBottom;
	}

	/// <summary>
	/// Changing the flag dims or relights the regular symbols. FullHighlight also relights
	/// permanent symbols and overlays, which NoHighlights leaves as they are.
	/// </summary>
	public bool IsInactive
	{
		get { return isInactive; }
		set
		{
			if (isInactive == value)
				return;

			isInactive = value;

			if (isInactive)
				NoHighlights();
			else
				FullHighlight();
		}
	}

	public void NoHighlights()
	{
		foreach (ReelsetTypes.ReelData reel in reels)
			foreach (ReelsetTypes.ReelSymbol s in reel.symbols)
				s.fullBright = false;
	}

	public virtual void FullHighlight()
	{
		foreach (ReelsetTypes.ReelData reel in reels)
		{
			foreach (ReelsetTypes.ReelSymbol s in reel.symbols)
				s.fullBright = true;
			foreach (ReelsetTypes.PermanentSymbol pSymbol in reel.permanentSymbols)
				pSymbol.fullBright = true;
			foreach (ReelsetTypes.SymbolOverlay overlay in reel.overlays)
				overlay.fullBright = true;
		}
	}

	public void UpdateLinks()
	{
		// Each assignment happens inside the test. Unity's bool conversion of a component is false
		// when the component is missing, and in that case only a warning is logged.
		if (!(symbols = GetComponent<SymbolManager>()))
			Debug.LogWarning("Symbol Manager Missing");
		if (!(overlays = GetComponent<OverlayManager>()))
			Debug.LogWarning("Overlays Manager Missing");
		if (!(paylines = GetComponent<PaylineManager>()))
			Debug.LogWarning("Payline Manager Missing");
		if (!(payouts = GetComponent<PayoutManager>()))
			Debug.LogWarning("Payout Manager Missing");
		
		// Collects every ReelsetEventHandler on this GameObject; SetReelStartSymbol later notifies
		// only those whose GameObject is active.
		handlers = GetComponents<ReelsetEventHandler>();
		if (handlers.Length == 0)
			Debug.LogWarning("No Event Handler");
	}

	// Left = -, right = +
	public void OffsetReels(int offset)
	{
		// Rotates the order of the reels, using a snapshot so that no entry is overwritten before
		// it has moved. Example: with five reels and offset -1, reel 0 goes to 4 and reel 1 goes
		// to 0. The ids are renumbered to the new positions.
		offset %= ReelsCount;
		ReelsetTypes.ReelData[] data = new ReelsetTypes.ReelData[ReelsCount];
		for (int k = 0; k < ReelsCount; ++k)
			data[k] = reels[k];

		for (int k = 0; k < ReelsCount; ++k)
		{
			int index = (k + offset + ReelsCount) % ReelsCount;
			reels[index] = data[k];
			reels[index].id = index;
		}
	}

	public int GetReelStartSymbol(int reelID)
	{
		return reels[reelID].startup;
	}

	/// <summary>
	///  value => delta offset or absolute offset (relative=true)
	/// </summary>
	public void SetReelStartSymbol(int reelID, int value, bool relative = true)
	{
		if (reelID < 0 || reelID >= ReelsCount)
			return;

		// An absolute value is wrapped into the reel. Example: Height 10 and value -1 give startup
		// 9.
		if (relative)
			reels[reelID].OffsetStartup(value);
		else
			reels[reelID].startup = (value + reels[reelID].Height) % reels[reelID].Height;

		foreach (ReelsetEventHandler handler in handlers)
		{
			if (!handler.gameObject.activeInHierarchy)
				continue;
			handler.OnStartupChange(this, reelID);
		}
	}

	public void SynchronizeSpin(int sourceReel, int targetReel)
	{
		// Moves the target's start by the difference of the whole spins, then copies spin and
		// offset from the source. Example: a target spin of 7.4 and a source spin of 5.9 shift the
		// target by 2.
		reels[targetReel].OffsetStartup((int)reels[targetReel].spin - (int)reels[sourceReel].spin);

		reels[targetReel].spin = reels[sourceReel].spin;
		reels[targetReel].offset = reels[sourceReel].offset;
	}

	public float GetRemainingSpin(int reelID)
	{
		return reels[reelID].spin;
	}

	public ReelsetTypes.eSpinState GetSpinState(int reelID)
	{
		return reels[reelID].spinState;
	}

	public float GetReelOffset(int reelID)
	{
		return reels[reelID].offset;
	}

	public int TargetToReel(int reelID, int target)
	{
		return reels[reelID].TargetToReel(target);
	}

	public int VisibleToReel(int reelID, int visible)
	{
		return reels[reelID].VisibleToReel(visible);
	}

	public int TargetStartup(int reelID)
	{
		return reels[reelID].TargetStartup();
	}

	/// <summary>
	/// Stores the displacing GameObject, the callback and the two flags on the slot under visible
	/// row sID.
	/// </summary>
	public void SetPositionOffset(int rID /* reelID */, int sID /* symbolID */, GameObject offset, bool overlaysOnly = false, bool additive = false, System.Func<int, int, GameObject, bool> update = null)
	{
		ReelsetTypes.ReelData reel = reels[rID];
		int symbolID = reel.VisibleToReel(sID);
		reel.symbols[symbolID].PositionOffset = offset;
		reel.symbols[symbolID].OffsetOverlaysOnly = overlaysOnly;
		reel.symbols[symbolID].AdditiveOffset = additive;
		reel.symbols[symbolID].UpdateOffset = update;
	}

	public GameObject GetPositionOffset(int rID /* reelID */, int sID /* symbolID */)
	{
		ReelsetTypes.ReelData reel = reels[rID];
		int symbolID = reel.VisibleToReel(sID);
		return reel.symbols[symbolID].PositionOffset;
	}

	/// <summary>
	/// The ids are rewritten so each reel's id still matches its index in the list.
	/// </summary>
	public void SwapReels(int reelA, int reelB)
	{
		ReelsetTypes.ReelData tmp = reels[reelA];
		reels[reelA] = reels[reelB];
		reels[reelB] = tmp;
		reels[reelA].id = reelA;
		reels[reelB].id = reelB;
	}

	/// <summary>
	/// Swaps the slot objects at two visible rows. Overlays with spin set store raw slot ids and
	/// the others store rows, so each overlay is matched in its own terms. Permanent symbols are
	/// matched by row.
	/// </summary>
	public void SwapRows(int reelID, int rowA, int rowB)
	{
		ReelsetTypes.ReelData reel = reels[reelID];
		int idA = reel.VisibleToReel(rowA);
		int idB = reel.VisibleToReel(rowB);
		ReelsetTypes.ReelSymbol tmp = reel.symbols[idA];
		reel.symbols[idA] = reel.symbols[idB];
		reel.symbols[idB] = tmp;
		foreach (ReelsetTypes.SymbolOverlay overlay in reel.overlays)
		{
			if (overlay.symbolID == (overlay.spin ? idA : rowA))
				overlay.symbolID = overlay.spin ? idB : rowB;
			else if (overlay.symbolID == (overlay.spin ? idB : rowB))
				overlay.symbolID = overlay.spin ? idA : rowA;
		}
		foreach (ReelsetTypes.PermanentSymbol pSymbol in reel.permanentSymbols)
		{
			if (pSymbol.symbolID == rowA)
				pSymbol.symbolID = rowB;
			else if (pSymbol.symbolID == rowB)
				pSymbol.symbolID = rowA;
		}
	}

	/// <summary>
	/// An unknown reel reports three rows, the same default that Reset and ReelsCount use.
	/// </summary>
	public int GetVisibleSymbols(int reelID)
	{
		if (reelID >= reels.Count)
			return 3;
		return reels[reelID].visibleSymbols;
	}

	public int GetPaddingTop(int reelID)
	{
		if (reelID >= reels.Count)
			return 0;
		return reels[reelID].paddingTop;
	}

	public int GetPaddingBottom(int reelID)
	{
		if (reelID >= reels.Count)
			return 0;
		return reels[reelID].paddingBottom;
	}

	public void SetPaddingTop(int reelID, int value)
	{
		if (reelID >= reels.Count)
			return;
		reels[reelID].paddingTop = value;
	}

	public void SetPaddingBottom(int reelID, int value)
	{
		if (reelID >= reels.Count)
			return;
		reels[reelID].paddingBottom = value;
	}

	public int GetMaxVisibleSymbols()
	{
		return maxVisibleSymbols;
	}

	/// <summary>
	/// These three lookups differ only in index space: a raw slot, a visible row through
	/// VisibleToReel, or a target row through TargetToReel.
	/// </summary>
	public int GetDirectSymbolID(int rID /* reelID */, int sID /* symbolID */)
	{
		ReelsetTypes.ReelData reel = reels[rID];
		return reel.symbols[sID].symbolID;
	}

	public int GetSymbolID(int rID /* reelID */, int sID /* symbolID */)
	{
		ReelsetTypes.ReelData reel = reels[rID];
		return reel.symbols[reel.VisibleToReel(sID)].symbolID;
	}

	public int GetTargetSymbolID(int rID /* reelID */, int sID /* symbolID */)
	{
		ReelsetTypes.ReelData reel = reels[rID];
		return reel.symbols[reel.TargetToReel(sID)].symbolID;
	}

	public void SetSymbolOffset(int reelID, Vector3 value)
	{
		if (reelID >= reels.Count || reelID < 0)
			return;

		reels[reelID].symbolOffset = value;
	}

	public Vector3 GetSymbolOffset(int reelID)
	{
		if (reelID >= reels.Count || reelID < 0)
			return new Vector3();

		return reels[reelID].symbolOffset;
	}

	public void Set3DSymbolOffset(int reelID, Vector3 value)
	{
		if (reelID >= reels.Count || reelID < 0)
			return;

		reels[reelID].symbolOffset3D = value;
	}

	public Vector3 Get3DSymbolOffset(int reelID)
	{
		if (reelID >= reels.Count || reelID < 0)
			return new Vector3();

		return reels[reelID].symbolOffset3D;
	}

	/// <summary>
	/// An id at or above SymbolCount pays 0.
	/// </summary>
	public float GetSymbolPayInfo(int symbolID)
	{
		if (symbolID < symbols.SymbolCount)
			return symbols.GetSymbolData(symbolID).pays;
		return 0;
	}

}
