// Stand-in for Unity's UnityEngine.Object: names, Unity's null semantics for destroyed objects,
// deferred Destroy, DontDestroyOnLoad, Instantiate as a deep clone of a GameObject tree.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		static int nextID = 1;
		int instanceID = nextID++;
		internal volatile bool destroyed;
		string objectName = "";

		public virtual string name { get { return objectName; } set { objectName = value ?? ""; } }

		internal static bool IsDead(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

		public static implicit operator bool(Object o) { return !IsDead(o); }

		public static bool operator ==(Object a, Object b)
		{
			bool aDead = IsDead(a), bDead = IsDead(b);
			if (aDead || bDead)
				return aDead && bDead;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object other) { return other is Object o ? this == o : other == null && IsDead(this); }
		public override int GetHashCode() { return instanceID; }
		public override string ToString() { return name + " (" + GetType().Name + ")"; }

		/// <summary>Marks the object for destruction at the end of the frame (after t seconds).</summary>
		public static void Destroy(Object obj, float t = 0f)
		{
			if (IsDead(obj))
				return;
			if (t > 0f)
				EngineLoop.DestroyLater(obj, t);
			else
				EngineLoop.QueueDestroy(obj);
		}

		/// <summary>
		/// allowDestroyingAssets is ignored, and any live object is marked destroyed at once. Unity
		/// refuses to destroy assets unless this flag is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false)
		{
			if (!IsDead(obj))
				obj.DestroyNow();
		}

		internal virtual void DestroyNow() { destroyed = true; }

		/// <summary>Instantiate's copy of an asset (a material, a mesh...).</summary>
		internal virtual Object CloneAsset()
		{
			var copy = (Object)MemberwiseClone();
			copy.destroyed = false;
			copy.instanceID = nextID++;
			return copy;
		}

		/// <summary>
		/// A child object or one of its components marks the whole hierarchy's root as kept. Unity
		/// only honours DontDestroyOnLoad for root GameObjects, and for components on them, and
		/// warns otherwise.
		/// </summary>
		public static void DontDestroyOnLoad(Object target)
		{
			var go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null)
				go.transform.root.gameObject.dontDestroyOnLoad = true;
		}

		public static Object Instantiate(Object original)
		{
			if (IsDead(original))
				throw new ArgumentException("The Object you want to instantiate is null.");
			var go = original as GameObject;
			if (go != null)
				return ObjectCloner.CloneTree(go, null);
			var comp = original as Component;
			if (comp != null)
			{
				var clone = ObjectCloner.CloneTree(comp.gameObject, null);
				return ObjectCloner.Counterpart(comp, comp.gameObject, clone);
			}
			var copy = original.CloneAsset();
			copy.name = original.name + "(Clone)";
			return copy;
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			var result = Instantiate(original);
			var t = result as GameObject != null ? ((GameObject)result).transform : (result as Component)?.transform;
			if (t != null)
			{
				t.position = position;
				t.rotation = rotation;
			}
			return result;
		}

		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Instantiate((Object)original, position, rotation); }

		/// <summary>Active objects of the type, in an array of that type (as Unity gives it).</summary>
		public static Object[] FindObjectsOfType(Type type)
		{
			var found = typeof(GameObject).IsAssignableFrom(type)
				? GameObject.LiveObjects().Where(g => g.activeInHierarchy).Cast<Object>().ToList()
				: GameObject.LiveObjects().Where(g => g.activeInHierarchy)
					.SelectMany(g => g.components).Where(c => type.IsInstanceOfType(c) && !IsDead(c)).Cast<Object>().ToList();
			var result = (Object[])Array.CreateInstance(type, found.Count);
			for (int i = 0; i < found.Count; i++)
				result[i] = found[i];
			return result;
		}

		public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }
		public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
	}

	/// <summary>
	/// Instantiate's deep copy: the GameObject tree with its components, each component's
	/// serialized fields copied, and references that point inside the tree remapped to the copy.
	/// </summary>
	internal static class ObjectCloner
	{
		public static GameObject CloneTree(GameObject original, Transform parent)
		{
			var map = new Dictionary<Object, Object>();
			var clone = CopyNode(original, map, true);
			foreach (var pair in map)
			{
				var source = pair.Key as Component;
				if (source != null && !(source is Transform))
					CopyFields(source, pair.Value, map);
			}
			if (parent != null)
				clone.transform.SetParent(parent, false);
			clone.FinishConstruction();
			return clone;
		}

		static GameObject CopyNode(GameObject source, Dictionary<Object, Object> map, bool root)
		{
			var copy = GameObject.CreateUnderConstruction(root ? source.name + "(Clone)" : source.name);
			map[source] = copy;
			map[source.transform] = copy.transform;
			copy.tag = source.tag;
			copy.layer = source.layer;
			copy.SetActiveFlag(source.activeSelf);
			var st = source.transform;
			copy.transform.localPosition = st.localPosition;
			copy.transform.localRotation = st.localRotation;
			copy.transform.localScale = st.localScale;
			foreach (var c in source.components)
			{
				if (c is Transform || Object.IsDead(c))
					continue;
				// A component that an earlier one's requirement already added is the copy's own.
				var cc = copy.components.FirstOrDefault(x => x.GetType() == c.GetType() && !map.ContainsValue(x)) ?? copy.AddComponentRaw(c.GetType());
				map[c] = cc;
				var b = c as Behaviour;
				if (b != null)
					((Behaviour)cc).SetEnabledFlag(b.enabled);
			}
			foreach (Transform child in st)
			{
				var childCopy = CopyNode(child.gameObject, map, false);
				childCopy.transform.SetParentRaw(copy.transform);
			}
			return copy;
		}

		public static Component Counterpart(Component c, GameObject originalRoot, GameObject cloneRoot)
		{
			var path = new List<int>();
			for (var t = c.transform; t != originalRoot.transform; t = t.parent)
				path.Insert(0, t.GetSiblingIndex());
			var target = cloneRoot.transform;
			foreach (var i in path)
				target = target.GetChild(i);
			int index = c.gameObject.components.IndexOf(c);
			return target.gameObject.components[index];
		}

		/// <summary>
		/// Unity's serialized fields: public or [SerializeField], not static, readonly or
		/// [NonSerialized]. The stand-ins' own components (this assembly) keep all their state.
		/// </summary>
		internal static IEnumerable<FieldInfo> SerializedFields(Type type, Type stopAt)
		{
			for (var t = type; t != null && t != stopAt && t != typeof(object); t = t.BaseType)
			{
				bool standIn = t.Assembly == typeof(Object).Assembly;
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (standIn || (!f.IsInitOnly && (f.Attributes & FieldAttributes.NotSerialized) == 0 && (f.IsPublic || f.IsDefined(typeof(SerializeField), true))))
						yield return f;
				}
			}
		}

		static void CopyFields(object source, object target, Dictionary<Object, Object> map)
		{
			var stopAt = source is MonoBehaviour ? typeof(MonoBehaviour) : source is Behaviour ? typeof(Behaviour) : typeof(Component);
			foreach (var f in SerializedFields(source.GetType(), stopAt))
				f.SetValue(target, CopyValue(f.GetValue(source), map, 0));
		}

		static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
		{
			if (value == null || depth > 8)
				return value;
			var uo = value as Object;
			if (!ReferenceEquals(uo, null))
			{
				Object mapped;
				return map.TryGetValue(uo, out mapped) ? mapped : uo;
			}
			var type = value.GetType();
			if (type.IsPrimitive || type.IsEnum || value is string || type.IsValueType)
				return value;
			if (type.IsArray)
			{
				var array = (Array)value;
				var copy = Array.CreateInstance(type.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++)
					copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
				return copy;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				var list = (IList)value;
				var copy = (IList)Activator.CreateInstance(type);
				foreach (var item in list)
					copy.Add(CopyValue(item, map, depth + 1));
				return copy;
			}
			if (type.IsDefined(typeof(SerializableAttribute), false) && type.GetConstructor(Type.EmptyTypes) != null && !(value is IDictionary))
			{
				var copy = Activator.CreateInstance(type);
				foreach (var f in SerializedFields(type, null))
					f.SetValue(copy, CopyValue(f.GetValue(value), map, depth + 1));
				return copy;
			}
			return value;
		}
	}
}
