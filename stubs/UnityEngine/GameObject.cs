// Stand-in for Unity's GameObject: active flags, tag and layer, the scene's object list, components
// (AddComponent runs Awake and OnEnable at once when active, RequireComponent honoured), lookups and
// SendMessage.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public sealed class GameObject : Object
	{
		static readonly List<GameObject> live = new List<GameObject>();
		internal readonly List<Component> components = new List<Component>();
		readonly Transform ownTransform;
		bool activeFlag = true;
		internal bool isAsset;
		internal bool underConstruction;
		internal bool dontDestroyOnLoad;

		/// <summary>
		/// This stub accepts any string as a tag, whereas Unity's tag property throws when it is
		/// set to a tag that is not defined in the project.
		/// </summary>
		public string tag = "Untagged";
		public int layer;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, false) { }

		GameObject(string name, bool constructing)
		{
			this.name = name;
			underConstruction = constructing;
			ownTransform = new Transform();
			ownTransform.Attach(this);
			components.Add(ownTransform);
			lock (live)
				live.Add(this);
		}

		internal static GameObject CreateUnderConstruction(string name) { return new GameObject(name, true); }

		/// <summary>Ends the silent construction of a tree (Instantiate, prefab building) and starts its lifecycle.</summary>
		internal void FinishConstruction()
		{
			foreach (var go in SelfAndDescendants())
				go.underConstruction = false;
			if (activeInHierarchy)
				ActivationChanged(SelfAndDescendants().ToDictionary(g => g, g => false));
		}

		internal static List<GameObject> LiveObjects()
		{
			lock (live)
				return live.Where(g => !g.destroyed && !g.isAsset && !g.underConstruction).ToList();
		}

		public Transform transform { get { return ownTransform; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return activeFlag; } }
		public bool activeInHierarchy { get { return activeFlag && !isAsset && !underConstruction && !destroyed && (ownTransform.parent == null || ownTransform.parent.gameObject.activeInHierarchy); } }

		internal void SetActiveFlag(bool value) { activeFlag = value; }

		public void SetActive(bool value)
		{
			if (value == activeFlag)
				return;
			var before = SelfAndDescendants().ToDictionary(g => g, g => g.activeInHierarchy);
			activeFlag = value;
			ActivationChanged(before);
		}

		/// <summary>Fires Awake/OnEnable or OnDisable (and stops coroutines) where activeInHierarchy changed.</summary>
		internal void ActivationChanged(Dictionary<GameObject, bool> before)
		{
			foreach (var pair in before)
			{
				var go = pair.Key;
				bool now = go.activeInHierarchy;
				if (now == pair.Value || go.destroyed)
					continue;
				foreach (var b in go.components.OfType<Behaviour>().ToList())
				{
					if (now)
						b.Activated();
					else
						b.Deactivated();
				}
			}
		}

		internal IEnumerable<GameObject> SelfAndDescendants()
		{
			yield return this;
			foreach (var child in ownTransform.Children.ToList())
				foreach (var g in child.gameObject.SelfAndDescendants())
					yield return g;
		}

		public bool CompareTag(string t) { return tag == t; }

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type componentType)
		{
			var c = AddComponentRaw(componentType);
			var b = c as Behaviour;
			if (b != null && activeInHierarchy)
				b.Activated();
			return c;
		}

		readonly HashSet<Type> adding = new HashSet<Type>();

		/// <summary>Adds the component and the ones it requires first; a requirement that loops back
		/// to a component being added is left to that one.</summary>
		internal Component AddComponentRaw(Type componentType)
		{
			adding.Add(componentType);
			foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (var t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
					if (t != null && !adding.Any(a => t.IsAssignableFrom(a)) && GetComponent(t) == null)
						AddComponent(t);
			adding.Remove(componentType);
			var c = (Component)Activator.CreateInstance(componentType, true);
			c.Attach(this);
			components.Add(c);
			return c;
		}

		internal void RemoveComponent(Component c) { components.Remove(c); }

		public Component GetComponent(Type type) { return components.FirstOrDefault(c => type.IsInstanceOfType(c) && !IsDead(c)); }
		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public Component GetComponent(string type)
		{
			return components.FirstOrDefault(c => !IsDead(c) && (c.GetType().Name == type || c.GetType().FullName == type));
		}

		public Component[] GetComponents(Type type) { return components.Where(c => type.IsInstanceOfType(c) && !IsDead(c)).ToArray(); }
		public T[] GetComponents<T>() { return GetComponents(typeof(T)).Cast<T>().ToArray(); }

		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			return SelfAndDescendantsWhere(includeInactive).SelectMany(g => g.GetComponents(type)).ToArray();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

		public Component GetComponentInChildren(Type type, bool includeInactive = false)
		{
			return GetComponentsInChildren(type, includeInactive).FirstOrDefault();
		}

		public T GetComponentInChildren<T>(bool includeInactive = false) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }

		public Component GetComponentInParent(Type type)
		{
			for (var t = ownTransform; t != null; t = t.parent)
			{
				if (!t.gameObject.activeInHierarchy && !isAsset)
					continue;
				var c = t.gameObject.GetComponent(type);
				if (c != null)
					return c;
			}
			return null;
		}

		public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }

		IEnumerable<GameObject> SelfAndDescendantsWhere(bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy && !isAsset)
				yield break;
			yield return this;
			foreach (var child in ownTransform.Children.ToList())
				foreach (var g in child.gameObject.SelfAndDescendantsWhere(includeInactive))
					yield return g;
		}

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			if (activeInHierarchy)
				foreach (var mb in components.OfType<MonoBehaviour>().ToList())
					received |= mb.ReceiveMessage(methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		/// <summary>Finds an active object by name, or by a path such as "Root/Child".</summary>
		public static GameObject Find(string name)
		{
			var path = name.TrimStart('/');
			int slash = path.IndexOf('/');
			var rootName = slash < 0 ? path : path.Substring(0, slash);
			foreach (var go in LiveObjects())
			{
				if (!go.activeInHierarchy)
					continue;
				if (slash < 0 && go.name == path)
					return go;
				if (slash >= 0 && go.transform.parent == null && go.name == rootName)
				{
					var t = go.transform.Find(path.Substring(slash + 1));
					if (t != null && t.gameObject.activeInHierarchy)
						return t.gameObject;
				}
			}
			return null;
		}

		public static GameObject FindWithTag(string tag) { return FindGameObjectsWithTag(tag).FirstOrDefault(); }
		/// <summary>
		/// In this stub a tag that is not defined gives an empty array here, and null from
		/// FindWithTag, whereas Unity throws a UnityException for an undefined tag.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag) { return LiveObjects().Where(g => g.activeInHierarchy && g.tag == tag).ToArray(); }

		internal override void DestroyNow()
		{
			if (destroyed)
				return;
			// As in Unity, a parent's OnDestroy runs first and still finds its children.
			bool wasActive = activeInHierarchy;
			foreach (var c in components.ToList())
			{
				var b = c as Behaviour;
				if (b != null)
					b.Destroyed(wasActive);
				c.destroyed = true;
			}
			foreach (var child in ownTransform.Children.ToList())
				child.gameObject.DestroyNow();
			destroyed = true;
			if (ownTransform.parent != null && !ownTransform.parent.gameObject.destroyed)
				ownTransform.parent.RemoveChild(ownTransform);
			lock (live)
				live.Remove(this);
		}

		/// <summary>Destroys every scene object that is not kept with DontDestroyOnLoad (a single scene load).</summary>
		internal static void DestroyScene()
		{
			foreach (var go in LiveObjects())
				if (go.transform.parent == null && !go.dontDestroyOnLoad)
					go.DestroyNow();
		}

		/// <summary>Destroys every object, kept ones too (a new run of the host).</summary>
		internal static void DestroyAll()
		{
			List<GameObject> all;
			lock (live)
				all = live.ToList();
			foreach (var go in all)
				if (go.transform.parent == null)
					go.DestroyNow();
			lock (live)
				live.Clear();
		}
	}
}
