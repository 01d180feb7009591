// Stand-in for NGUI's UIDraggablePanel: gives its panel and the bounds of the widgets under it; dragging is not simulated.
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class UIDraggablePanel : MonoBehaviour
{
	public UIPanel panel
	{
		get { return GetComponent<UIPanel>(); }
	}

	/// <summary>
	/// The box around the widgets under the panel, in the panel's own space. A widget's size is
	/// its local scale, as in NGUI 2, centred on its position.
	/// </summary>
	public Bounds bounds
	{
		get
		{
			bool any = false;
			var b = new Bounds(Vector3.zero, Vector3.zero);
			foreach (var w in GetComponentsInChildren<UIWidget>())
			{
				var t = w.transform;
				foreach (var corner in new[] { new Vector3(-0.5f, -0.5f, 0f), new Vector3(0.5f, 0.5f, 0f) })
				{
					var p = transform.InverseTransformPoint(t.TransformPoint(corner));
					if (any)
						b.Encapsulate(p);
					else
						b = new Bounds(p, Vector3.zero);
					any = true;
				}
			}
			return b;
		}
	}
}
