/*
 * Holds the SymbolData list for the Reelset on the same object, plus a lookup from names to
 * indices. Resizing through SymbolCount creates entries that point back here and match the reel
 * count. Resizing then rebuilds the lookup and re-randomizes the reels when randomizeOnAwake is
 * set. The component also runs in edit mode, and Awake caches the reelset and builds the lookup.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(Reelset))]
[ExecuteInEditMode]
public class SymbolManager : MonoBehaviour {

	[SerializeField, HideInInspector]
	private Reelset reelset;
	[SerializeField]
	private List<SymbolData> symbols = new List<SymbolData>();
	[SerializeField]
	private Dictionary<string, int> quickAccess = new Dictionary<string, int>();

	/// <summary>
	/// Zero is ignored, so no symbol's list is ever emptied.
	/// </summary>
	public void SyncMaxInstances(int value){
		if(value == 0){
			return;
		}
		
		for(int i = 0; i < SymbolCount; i++){
			symbols[i].SyncMaxInstances(value);
		}
	}

	public int SymbolCount{
		get{return symbols.Count;}
		set{
			// The reelset is refreshed first because new entries need its ReelsCount.
			UpdateReelset();
			if(symbols.Count == value)	return;
			if(symbols.Count < value){
				while(symbols.Count != value){
					SymbolData sd = new SymbolData();
					sd.owner = this;
					sd.SyncMaxInstances(reelset.ReelsCount);
					symbols.Add(sd);
				}
			}else{
				while (symbols.Count != value){
					symbols.RemoveAt(symbols.Count - 1);
				}
			}
			
			UpdateQuickAccess();
			
			if(reelset.randomizeOnAwake)
				reelset.RandomizeReels();
		}
	}
	
	/// <summary>
	/// A negative or too-large id returns null.
	/// </summary>
	public SymbolData GetSymbolData(int id){
		if(id < symbols.Count && id >= 0)
			return symbols[id];
		return null;
	}
	
	/// <summary>
	/// Unlike GetSymbolID, this does not rebuild an empty lookup; it returns null instead.
	/// </summary>
	public SymbolData GetSymbolData(string name){
		if(quickAccess.ContainsKey(name)){
			return symbols[quickAccess[name]];
		}
		return null;
	}

	/// <summary>
	/// Unity does not serialize Dictionary, so an empty lookup is rebuilt here on demand. An
	/// unknown name returns -1.
	/// </summary>
	public int GetSymbolID(string name){
		if(quickAccess.Count == 0){
			UpdateQuickAccess();
		}
		if(quickAccess.ContainsKey(name)){
			return quickAccess[name];
		}
		return -1;
	}

	/// <summary>
	/// Removing an entry shifts later indices down, so the lookup is rebuilt afterwards.
	/// </summary>
	public void RemoveSymbolData(int id){
		if(id >= symbols.Count)
			return;
		
		symbols.RemoveAt(id);

		reelset.RandomizeReels();
		UpdateQuickAccess();
	}

	public void UpdateReelset(){
		reelset = GetComponent<Reelset>();
	}
	
	public void Awake(){
		UpdateReelset();
		UpdateQuickAccess();
	}
	
	public void SymbolDataUpdated(){
		if(!reelset)	reelset = GetComponent<Reelset>();
		reelset.RandomizeReels();
	}
	
	public void UpdateQuickAccess(){
		quickAccess.Clear();
		for(int i = 0; i < symbols.Count; i++){
			// Unnamed symbols cannot be looked up by name. Of two symbols with the same non-empty
			// name, the first keeps it.
			if(symbols[i].name == string.Empty || quickAccess.ContainsKey(symbols[i].name))	continue;
			quickAccess.Add(symbols[i].name, i);
		}
	}
	
	/// <summary>
	/// Sets pays to zero on every symbol.
	/// </summary>
	public void ClearWins(){
		for(int i = 0; i < SymbolCount; i++){
			SymbolData sym = GetSymbolData(i);
			sym.pays = 0;
		}
	}
}
