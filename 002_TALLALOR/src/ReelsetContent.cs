/*
 * Converts between a Reelset's symbol IDs and per-reel lists of symbol names held in content. Get
 * rebuilds content from the reels, writing a symbol's ID as text when it has no name. Set writes
 * content back: it resizes each reel to its list, resolves each name to an ID, then refreshes
 * overlays and highlighting. Awake links the Reelset before reading, and Get and Set both do
 * nothing until a Reelset is linked.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(Reelset))]
[ExecuteInEditMode]
public class ReelsetContent : PMComponent {
	[SerializeField]
	private Reelset reelset;
	public List<List<string>> content = new List<List<string>>();

	protected override void Awake() {
		base.Awake();
		Link();
		Get();
	}

	public void Link() {
		reelset = GetComponent<Reelset>();
	}

	public void Get() {
		if(reelset == null) return;
		content.Clear();
		SymbolManager symbols = reelset.symbols;
		for(int i = 0; i < reelset.ReelsCount; i++) {
			List<string> reelNames = new List<string>();
			for(int j = 0; j < reelset.GetReelHeight(i); j++) {
				int id = reelset.GetSymbolID(i, j);
				SymbolData sd = symbols.GetSymbolData(id);
				// A position whose symbol data is missing is only logged, so that reel's name list
				// comes out shorter than the reel.
				if(sd != null) {
					string name = symbols.GetSymbolData(reelset.GetSymbolID(i, j)).name;
					if(string.IsNullOrEmpty(name)) name = reelset.GetSymbolID(i, j).ToString();
					reelNames.Add(name);
				}
				else
					Debug.LogError("Error getting symbol data:" + i + ", " + j + ", " + id);
			}
			content.Add(reelNames);
		}
	}

	public void Set() {
		if(reelset == null) return;
		SymbolManager symbols = reelset.symbols;
		symbols.UpdateQuickAccess();
		for(int i = 0; i < reelset.ReelsCount; i++) {
			if(i >= content.Count) break;
			// Each reel's height is taken from its list length, so adding or removing names in
			// content resizes the reel; lists beyond ReelsCount are ignored.
			reelset.SetReelHeight(i, content[i].Count, false);
			for(int j = 0; j < content[i].Count; j++) {
				int id = symbols.GetSymbolID(content[i][j]);
				// A name that is not a known symbol is tried as a numeric ID and accepted only
				// when it parses and is below SymbolCount.
				if(id < 0 && (!int.TryParse(content[i][j], out id) || id >= reelset.symbols.SymbolCount))
					id = -1;
				if(id < 0){
					Debug.LogError("Invalid symbol: " + i + ", " + j + ", " + content[i][j]);
					continue;
				}
				reelset.SetReelItem(i, j, id, true);
				// A symbol taller than one cell covers the following positions, so they are
				// skipped; with Size 3 placed at j = 0, the next position set is j = 3.
				j += symbols.GetSymbolData(id).Size - 1;
			}
		}
		reelset.PopulateWithOverlays(true);
		reelset.FullHighlight();
	}
}
