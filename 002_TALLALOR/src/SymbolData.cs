/*
 * Serializable settings for one symbol, kept by a SymbolManager: visuals, sound, payout flags and
 * a per-reel list of maximum instance counts. Changing the name rebuilds the owner's name lookup.
 * Changing Size or the maximums asks the owner to re-randomize the reels.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class SymbolData {
	public string _name = string.Empty;
	public SymbolManager owner;
	public SpriteSheet animation = new SpriteSheet();
	public Mesh mesh;
	public GameObject prefab3d;
	public Transform prefabContainer;
	public UnityEngine.Vector2 scale = new UnityEngine.Vector2 (1f, 1f);
	public UnityEngine.Vector2 offset = new UnityEngine.Vector2 (0f, 0f);
	public bool hideWhenAnimated, resetAnimation = true;
	public int depth;
	public AudioClip animSound;
	public bool animateOnLand;
	public bool scatter;
	public bool awardFree = true;
	public bool wildcard;
	public bool spinAnimated;
	public float multiplier = 1;
	public float pays;
	public bool forceAnimation;
	[SerializeField]
	private List<int> maxInstances = new List<int>();

	/// <summary>
	/// The material lives on the sprite sheet, so both always refer to the same value.
	/// </summary>
	public Material material{
		get {return animation.material;}
		set {animation.material = value;}
	}

	[SerializeField]
	private int size = 1;
	public string name{
		get{return _name;}
		set{
			// An unchanged name returns early and skips the lookup rebuild.
			if(_name == value)	return;
			_name = value;
			owner.UpdateQuickAccess();
		}
	}

	public int Size{
		get{return size;}
		set{
			if(size == value)	return;
			size = value;

			if(owner){
				owner.SymbolDataUpdated();
			}
		}
	}

	/// <summary>
	/// With all false, an out-of-range id or an unchanged value returns without notifying the
	/// owner. With all true, every entry is written and the owner is notified even when nothing
	/// changed. randomize false suppresses the notification.
	/// </summary>
	public void SetMaxInstances(int id, int val, bool all = false, bool randomize = true){
		if(!all){
			if(id >= maxInstances.Count)	return;
			if(maxInstances[id] == val)	return;
			maxInstances[id] = val;
		}else{
			for(int i = 0; i < maxInstances.Count; i++){
				maxInstances[i] = val;
			}
		}

		if(owner && randomize){
			owner.SymbolDataUpdated();
		}
	}
	/// <summary>
	/// An id past the end reads as 0.
	/// </summary>
	public int GetMaxInstances(int id){
		if(id >= maxInstances.Count)	return 0;
		return maxInstances[id];
	}

	public void SyncMaxInstances(int val){
		// New entries copy the first reel's value, or 10 if the list is empty: [4] synced to 3
		// becomes [4,4,4], and any excess is trimmed from the end.
		while(maxInstances.Count < val){
			maxInstances.Add(maxInstances.Count > 0 ? maxInstances[0] : 10);
		}

		while(maxInstances.Count > val){
			maxInstances.RemoveAt(maxInstances.Count - 1);
		}
	}

	public float animSpeed = 0.25f;
}
