// Stand-in for Unity's trigger contacts (no simulation): after FixedUpdate, two enabled colliders on
// active objects whose world boxes overlap, one of them a trigger and one of them with a Rigidbody
// (on its object or a parent), each get OnTriggerEnter(other) when they begin to touch and
// OnTriggerExit(other) when they part.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	static class TriggerContacts
	{
		static readonly HashSet<KeyValuePair<Collider, Collider>> touching = new HashSet<KeyValuePair<Collider, Collider>>();

		internal static void Step()
		{
			var colliders = GameObject.LiveObjects().Where(g => g.activeInHierarchy)
				.SelectMany(g => g.components.OfType<Collider>()).Where(c => c.enabled).ToList();
			var bodies = colliders.Where(c => c.GetComponentInParent<Rigidbody>() != null).ToList();
			var now = new HashSet<KeyValuePair<Collider, Collider>>();
			foreach (var a in bodies)
				foreach (var b in colliders)
					if (a != b && (a.isTrigger || b.isTrigger) && !now.Contains(Pair(b, a)) && Overlap(Box(a), Box(b)))
						now.Add(Pair(a, b));

			foreach (var pair in now.Where(p => !touching.Contains(p)).ToList())
				Send("OnTriggerEnter", pair);
			foreach (var pair in touching.Where(p => !now.Contains(p)).ToList())
				Send("OnTriggerExit", pair);
			touching.Clear();
			touching.UnionWith(now);
		}

		internal static void Reset()
		{
			touching.Clear();
		}

		static KeyValuePair<Collider, Collider> Pair(Collider a, Collider b)
		{
			return new KeyValuePair<Collider, Collider>(a, b);
		}

		static void Send(string message, KeyValuePair<Collider, Collider> pair)
		{
			if (pair.Key && pair.Value)
				pair.Key.gameObject.SendMessage(message, pair.Value, SendMessageOptions.DontRequireReceiver);
			if (pair.Key && pair.Value)
				pair.Value.gameObject.SendMessage(message, pair.Key, SendMessageOptions.DontRequireReceiver);
		}

		static Bounds Box(Collider c)
		{
			var scale = c.transform.lossyScale;
			scale = new Vector3(Mathf.Abs(scale.x), Mathf.Abs(scale.y), Mathf.Abs(scale.z));
			var box = c as BoxCollider;
			if (box != null)
				return new Bounds(c.transform.TransformPoint(box.center), Vector3.Scale(box.size, scale));
			var sphere = c as SphereCollider;
			if (sphere != null)
				return new Bounds(c.transform.position, Vector3.one * (2f * sphere.radius * Mathf.Max(scale.x, Mathf.Max(scale.y, scale.z))));
			return c.bounds;
		}

		static bool Overlap(Bounds a, Bounds b)
		{
			return Mathf.Abs(a.center.x - b.center.x) < a.extents.x + b.extents.x
				&& Mathf.Abs(a.center.y - b.center.y) < a.extents.y + b.extents.y
				&& Mathf.Abs(a.center.z - b.center.z) < a.extents.z + b.extents.z;
		}
	}
}
