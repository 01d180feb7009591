/*
 * Serializable settings for one overlay of an OverlayManager. Changing SymbolID or AutoGenerate to
 * a new value sets the owner's dirtyLinks flag, and material reads and writes the animation sprite
 * sheet's material rather than a field of its own.
 */
using UnityEngine;

[System.Serializable]
public class OverlayData
{
	[System.Serializable]
	public enum AnimationLoop
	{
		Anim_Loop,
		Anim_PingPong,
		Anim_PlayOnce
	}
	
	public OverlayManager owner;
	public string name = "";
	public Mesh mesh;
	[SerializeField]
	int symbolID = -1;
	[SerializeField]
	bool autoGenerate = true;
	public int depth;
	
	public Vector2 scale = new Vector2( 1.0f, 1.0f );
	public Vector2 offset = new Vector2( 0.0f, 0.0f );
	
	public GameObject prefab3d;
	
	public bool isStatic;
	public bool animatedOnly;	 	// only show on animation
	public bool nonAnimatedOnly;	// only show on non-animation
	public float animSpeed;
	public bool underlay;
	public bool popup;
	public SpriteSheet animation = new SpriteSheet();
	public AnimationLoop loop;

	public int SymbolID
	{
		get { return symbolID; }
		set
		{
			// Setting the same value returns early and leaves dirtyLinks untouched; a real change
			// needs owner to be assigned first.
			if(value == symbolID)
				return;

			symbolID = value;
			owner.dirtyLinks = true;
		}
	}

	public bool AutoGenerate
	{
		get { return autoGenerate; }
		set
		{
			if(value == autoGenerate)
				return;
			
			autoGenerate = value;
			owner.dirtyLinks = true;
		}
	}
	
	/// <summary>
	/// There is no separate backing field: the value lives in animation, so replacing animation
	/// also changes material.
	/// </summary>
	public Material material
	{
		get { return animation.material; }
		set	{	animation.material = value;	}
	}
}
