/*
 * Runs cascade play on top of the reel set. Symbols are removed from chosen slots, the symbols
 * above each gap drop into it, and the emptied part of the reel is refilled at random. The Explode
 * methods only blank slots through RemoveReelItem and then call CascadeReel, which queues
 * FallingSymbol entries and calls RandomizeReelBack. UpdateFallingSymbols advances the queue,
 * lands entries in their slots and moves linked overlays with them. DrawFallingSymbols draws the
 * entries still in flight.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class ReelsetFallingSymbols : ReelsetPermanentSymbols
{
	[SerializeField]
	private float fallingSpeed 	= 0.01f;	

	public void ExplodeReelItem(int reelID, int symbolID, float delay = 0)
	{
		RemoveReelItem (reelID, symbolID);
		CascadeReel(reelID, delay);
	}

	/// <summary>
	/// A symbol counts as winning when it sits on a valid payline or its pays value is above zero.
	/// Every reel is cascaded, even one that lost nothing.
	/// </summary>
	public int ExplodeSymbol(int symbolID, float delay = 0, bool winningOnly = true)
	{
		if (symbolID >= symbols.SymbolCount)
			return 0;
		int count = 0;
		foreach (ReelsetTypes.ReelData data in reels)
		{
			for(int i=0; i<data.visibleSymbols; ++i)
			{
				int sID = data.VisibleToReel(i);
				ReelsetTypes.ReelSymbol reelSymbol = data.symbols[sID];
				if (reelSymbol.symbolID == symbolID && (!winningOnly || reelSymbol.validPaylines.Count > 0 || symbols.GetSymbolData(reelSymbol.symbolID).pays > 0))
				{
					RemoveReelItem(data.id, i);
					count++;
				}
			}
			CascadeReel (data.id, delay);
		}
		return count;
	}

	/// <summary>
	/// Payline elements are one-based rows, and element i belongs to reel i. Each reel is cascaded
	/// right after its removal.
	/// </summary>
	public int ExplodePayline(int paylineID, float delay = 0, bool winningOnly = true)
	{
		if (paylineID >= paylines.CurrentConfig.PaylineCount)
			return 0;
		int count = 0;
		PaylineData data = paylines.CurrentConfig.GetPaylineData(paylineID);
		for (int i=0; i<data.elements.Count; ++i)
		{
			ReelsetTypes.ReelData reel = reels[i];
			int eID = data.elements[i] - 1;
			int sID = reel.VisibleToReel (eID);
			ReelsetTypes.ReelSymbol reelSymbol = reel.symbols[sID];
			if (!winningOnly || reelSymbol.validPaylines.ContainsKey(paylineID) || symbols.GetSymbolData(reelSymbol.symbolID).pays > 0)
			{
				RemoveReelItem(i, eID);
				count++;
				CascadeReel(i, delay);
			}
		}
		return count;
	}

	public int ExplodeWinningItems(float delay = 0)
	{
		int count = 0;
		foreach (ReelsetTypes.ReelData data in reels)
		{
			for(int i=0; i<data.visibleSymbols; ++i)
			{
				int sID = data.VisibleToReel(i);
				ReelsetTypes.ReelSymbol reelSymbol = data.symbols[sID];
				if (reelSymbol.validPaylines.Count > 0 || symbols.GetSymbolData(reelSymbol.symbolID).pays > 0)
				{
					RemoveReelItem(data.id, i);
					count++;
				}
			}
			CascadeReel (data.id, delay);
		}
		return count;
	}

	/// <summary>
	/// symbolID is a visible row. The overlay is deleted while it is still a row; the row is then
	/// turned into a slot, and the symbol's Size slots are cleared, wrapping around the reel.
	/// </summary>
	public void RemoveReelItem(int reelID, int symbolID)
	{
		if (reelID >= ReelsCount || symbolID >= reels[reelID].Height)
			return;
		ReelsetTypes.ReelData data = reels[reelID];
		DeleteOverlay (reelID, symbolID, true);

		// offset symbolID to reel space
		symbolID = data.VisibleToReel(symbolID);

		int reelSymbol = data.symbols[symbolID].symbolID;
		SymbolData symbolData = symbols.GetSymbolData(reelSymbol);
		for (int i = 0; i < symbolData.Size; ++i)
		{
			symbolID %= data.Height;
			ReelsetTypes.ReelSymbol item = data.symbols[symbolID];
			item.symbolID = -1;
			item.visible = false;
			item.animated = false;
			item.frameID = 0;
			item.fullBright = true;
			item.validPaylines.Clear();
			++symbolID;
		}
	}

	private void LinkOverlays(int reelID, int symbolID, int fallingID)
	{
		ReelsetTypes.ReelData data = reels[reelID];
		foreach(ReelsetTypes.SymbolOverlay overlay in data.overlays)
			if (overlay.symbolID == symbolID)
				overlay.fallingID = fallingID;
	}

	/// <summary>
	/// offset is the visible row the scan starts from, and symbolPadding extends the scan beyond
	/// twice the visible row count.
	/// </summary>
	public void CascadeReel(int reelID, float delay = 0, int offset = 0, int symbolPadding = 0)
	{
		if (reelID >= ReelsCount)
			return;

		ReelsetTypes.ReelData data = reels[reelID];

		// build list
		int gap = 0;
		int sID = data.VisibleToReel(offset);
		int count = 0;

		// Turns seconds into countdown units that UpdateFallingSymbols consumes at FallSpeed per
		// call. Example: 0.5 at a speed of 0.01 gives 0.3, which lasts 30 calls, or half a second
		// at 60 calls per second. Each queued entry adds (count + reelID)/2 more, which staggers
		// both symbols and reels.
		delay = FallSpeed * delay * 60.0f;

		for (int i = 0; i < 2 * data.visibleSymbols + symbolPadding; ++i, ++sID)
		{
			sID %= data.Height;
			ReelsetTypes.ReelSymbol rSym = data.symbols[sID];

			// Hidden continuation rows still carry a valid id, so they count as occupied; only
			// blanked slots grow the gap.
			if (rSym.visible || (rSym.symbolID < symbols.SymbolCount && rSym.symbolID >= 0))
			{
				if (gap == 0)
					continue;
				ReelsetTypes.FallingSymbol fSym = new ReelsetTypes.FallingSymbol();
				// An occupied slot that follows gap empty ones falls gap rows. Its id moves to the
				// target slot at once, the source slot is cleared, and offset holds the distance
				// still to fall. Overlays on the source are linked to the new entry's index.
				fSym.symbolID = (sID - gap + data.Height) % data.Height;
				fSym.reelSymbol = rSym.symbolID;
				fSym.delay = delay + (count + reelID) / 2.0f;
				fSym.offset = gap;
				fSym.material = materialPool.Get(rSym.material);
				LinkOverlays(reelID, sID, data.fallingSymbols.Count);
				data.fallingSymbols.Add(fSym);
				++count;
				rSym.symbolID = -1;
				rSym.visible = false;
				data.symbols[fSym.symbolID].symbolID = fSym.reelSymbol;
			}
			else
				++gap;
		}
		// The gap slots just past the scanned range also drop by gap rows, pulling symbols from
		// beyond the window down to fill it.
		for (int i = 0; i < gap; ++i)
		{
			sID %= data.Height;
			ReelsetTypes.ReelSymbol rSym = data.symbols[sID];
			ReelsetTypes.FallingSymbol fSym = new ReelsetTypes.FallingSymbol();
			fSym.symbolID = (sID - gap + data.Height) % data.Height;
			fSym.reelSymbol = rSym.symbolID;
			fSym.delay = delay + (count + reelID) / 2.0f;
			fSym.offset = gap;
			fSym.material = materialPool.Get(rSym.material);
			data.symbols[fSym.symbolID].symbolID = fSym.reelSymbol;
			LinkOverlays(reelID, sID, data.fallingSymbols.Count);
			data.fallingSymbols.Add(fSym);
			++count;
			++sID;
		}
		// Once anything has moved, the slots behind the window are refilled at random.
		if (count > 0)
			RandomizeReelBack(reelID, data.visibleSymbols + count);
	}

	public float FallSpeed
	{
		get { return fallingSpeed; }
		set { fallingSpeed = value; }
	}

	/// <summary>
	/// Each entry first counts down its delay and then its offset, by FallSpeed per call, and lands
	/// when both reach zero. Returns true while any reel still has entries.
	/// </summary>
	protected bool UpdateFallingSymbols()
	{
		bool cascading = false;
		foreach (ReelsetTypes.ReelData data in reels)
		{
			if (data.fallingSymbols.Count > 0)
			{
				for (int i = 0; i < data.fallingSymbols.Count;)
				{
					ReelsetTypes.FallingSymbol item = data.fallingSymbols[i];
					if (item.delay > 0)
					{
						item.delay = Mathf.Max (0.0f, item.delay - FallSpeed);
						++i;
						continue;
					}
					else if (item.offset > 0)
					{
						item.offset = Mathf.Max (0.0f, item.offset - FallSpeed);
						++i;
						continue;
					}

					foreach (ReelsetEventHandler handler in handlers)
					{
						if (!handler.gameObject.activeInHierarchy)
							continue;
						handler.OnSymbolLand(this);
					}

					int symbolID = item.symbolID;
					ReelsetTypes.ReelSymbol newSym = data.symbols[symbolID];

					newSym.symbolID = item.reelSymbol;
					newSym.visible = true;
					newSym.validPaylines.Clear();
					materialPool.Release(newSym.material);
					newSym.material = materialPool.Get(item.material);
					// The landed slot takes a pooled material obtained from the entry's material,
					// and the entry's own material goes back to the pool.
					materialPool.Release(item.material);

					// i is not advanced after the removal because the next entry shifts into it.
					// Overlays linked to the landed entry attach to its slot, and those linked to
					// later entries move down one index.
					data.fallingSymbols.Remove(item);

					foreach(ReelsetTypes.SymbolOverlay overlay in data.overlays)
					{
						if (overlay.fallingID == i)
						{
							overlay.fallingID = -1;
							overlay.symbolID = symbolID;
						}
						else if (overlay.fallingID > i && overlay.fallingID <= data.fallingSymbols.Count)
							--overlay.fallingID;
					}
				}
				if (data.fallingSymbols.Count > 0)
					cascading = true;
			}
		}
		return cascading;
	}

	protected void DrawFallingSymbols()
	{
		foreach (ReelsetTypes.ReelData reelData in reels)
		{
			// Centres shorter reels: with at most 4 rows and 3 on this reel, y is 0.5. by is
			// shifted by the remaining offset and reaches y when the entry lands.
			float y = 0.5f * (maxVisibleSymbols - reelData.visibleSymbols);
			foreach (ReelsetTypes.FallingSymbol symbol in reelData.fallingSymbols)
			{
				float by = y - symbol.offset;
				SymbolData s = symbols.GetSymbolData(symbol.reelSymbol);
				if (s.prefab3d)
				{
					Draw3dPrefab(s.prefab3d, s.prefabContainer, by, reelData.id, symbol.symbolID, s.Size);
				}
				else
				{
					Mesh m = s.mesh != null ? s.mesh : (doubleSided ? defaultMesh2Sides : defaultMesh);
					DrawSymbolMesh(m, symbol.material, by, reelData.id, symbol.symbolID, gameObject.layer, s.Size, symbolScale * s.scale, s.offset);
				}
			}
		}
	}
}
