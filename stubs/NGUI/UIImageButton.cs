// Stand-in for NGUI's UIImageButton with this project's IsInactive: shows its sprites on the target UISprite; an inactive button shows its disabled sprite and turns its collider off, so it takes no click.
using UnityEngine;

public class UIImageButton : MonoBehaviour
{
	public UISprite target;
	public string normalSprite = "";
	public string hoverSprite = "";
	public string pressedSprite = "";
	public string disabledSprite = "";
	[SerializeField] bool inactive;

	/// <summary>
	/// Not in stock NGUI. True greys the button out: the disabled sprite shows and the object's
	/// collider is off, so a host that sends clicks only to enabled colliders sends it none. The
	/// code's own click handlers also test it (BaseSpinReelset, DefaultSpinReelset.AllowSpin).
	/// </summary>
	public bool IsInactive
	{
		get { return inactive; }
		set
		{
			inactive = value;
			var box = GetComponent<Collider>();
			if (box != null)
				box.enabled = !inactive;
			Refresh();
		}
	}

	void OnEnable()
	{
		Refresh();
	}

	void OnPress(bool pressed)
	{
		if (!inactive)
			Show(pressed ? pressedSprite : normalSprite);
	}

	void Refresh()
	{
		Show(inactive && !string.IsNullOrEmpty(disabledSprite) ? disabledSprite : normalSprite);
	}

	void Show(string sprite)
	{
		if (target == null)
			target = GetComponentInChildren<UISprite>(true);
		if (target != null && !string.IsNullOrEmpty(sprite))
			target.spriteName = sprite;
	}
}
