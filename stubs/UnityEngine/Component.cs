// Stand-in for Unity's Component, Behaviour, MonoBehaviour and Transform: the lifecycle messages called
// by reflection as Unity does, coroutines, and the transform hierarchy with its local and
// world placement.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Component : Object
	{
		GameObject owner;

		internal void Attach(GameObject go) { owner = go; }

		public GameObject gameObject { get { return owner; } }
		public Transform transform { get { return owner == null ? null : owner.transform; } }
		public override string name { get { return owner == null ? base.name : owner.name; } set { if (owner != null) owner.name = value; } }

		public bool CompareTag(string t) { return owner.CompareTag(t); }
		public Component GetComponent(Type type) { return owner.GetComponent(type); }
		public T GetComponent<T>() { return owner.GetComponent<T>(); }
		public T[] GetComponents<T>() { return owner.GetComponents<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive = false) { return owner.GetComponentInChildren<T>(includeInactive); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return owner.GetComponentsInChildren(type, includeInactive); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return owner.GetComponentsInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>() { return owner.GetComponentsInChildren<T>(false); }
		public T GetComponentInParent<T>() { return owner.GetComponentInParent<T>(); }
		public void SendMessage(string methodName, object value) { owner.SendMessage(methodName, value); }
		public void SendMessage(string methodName, SendMessageOptions options) { owner.SendMessage(methodName, options); }

		/// <summary>
		/// Destroying a Transform here destroys its whole GameObject, whereas Unity refuses to
		/// destroy a Transform component and only logs an error.
		/// </summary>
		internal override void DestroyNow()
		{
			if (destroyed)
				return;
			if (this is Transform)
			{
				owner.DestroyNow();
				return;
			}
			var b = this as Behaviour;
			if (b != null)
				b.Destroyed(owner.activeInHierarchy);
			destroyed = true;
			owner.RemoveComponent(this);
		}
	}

	public class Behaviour : Component
	{
		bool enabledFlag = true;
		internal bool awoken, started, enableCalled;

		public bool enabled
		{
			get { return enabledFlag; }
			set
			{
				if (value == enabledFlag)
					return;
				enabledFlag = value;
				if (!awoken || destroyed || !gameObject.activeInHierarchy)
					return;
				if (value)
					CallEnable();
				else if (enableCalled)
				{
					enableCalled = false;
					Message("OnDisable");
				}
			}
		}

		public bool isActiveAndEnabled { get { return enabledFlag && gameObject.activeInHierarchy; } }

		internal void SetEnabledFlag(bool value) { enabledFlag = value; }

		internal virtual void Message(string method) { }

		void CallEnable()
		{
			enableCalled = true;
			Message("OnEnable");
			EngineLoop.QueueStart(this);
		}

		internal void Activated()
		{
			if (!awoken)
			{
				awoken = true;
				Message("Awake");
				if (destroyed || !gameObject.activeInHierarchy)
					return;
			}
			if (enabledFlag && !enableCalled)
				CallEnable();
		}

		internal virtual void Deactivated()
		{
			if (enableCalled)
			{
				enableCalled = false;
				Message("OnDisable");
			}
		}

		internal void Destroyed(bool wasActive)
		{
			if (wasActive)
				Deactivated();
			if (awoken)
				Message("OnDestroy");
		}
	}

	public class MonoBehaviour : Behaviour
	{
		static readonly Dictionary<Tuple<Type, string, int>, MethodInfo> methodCache = new Dictionary<Tuple<Type, string, int>, MethodInfo>();
		internal readonly List<Coroutine> coroutines = new List<Coroutine>();

		internal static MethodInfo FindMethod(Type type, string method, int argCount)
		{
			var key = Tuple.Create(type, method, argCount);
			lock (methodCache)
			{
				MethodInfo found;
				if (methodCache.TryGetValue(key, out found))
					return found;
				for (var t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
					found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.FirstOrDefault(m => m.Name == method && !m.IsGenericMethodDefinition && m.GetParameters().Length == argCount);
				methodCache[key] = found;
				return found;
			}
		}

		internal override void Message(string method) { Invoke(FindMethod(GetType(), method, 0), null); }

		object Invoke(MethodInfo m, object[] args)
		{
			if (m == null)
				return null;
			try
			{
				return m.Invoke(this, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
				return null;
			}
		}

		/// <summary>SendMessage's receiver: a method of that name with the value as its one argument, or with none.</summary>
		internal bool ReceiveMessage(string method, object value)
		{
			var withArg = FindMethod(GetType(), method, 1);
			if (withArg != null && (value == null ? !withArg.GetParameters()[0].ParameterType.IsValueType : withArg.GetParameters()[0].ParameterType.IsInstanceOfType(value)))
			{
				InvokeReturning(withArg, new[] { value });
				return true;
			}
			var none = FindMethod(GetType(), method, 0);
			if (none == null)
				return false;
			InvokeReturning(none, null);
			return true;
		}

		void InvokeReturning(MethodInfo m, object[] args)
		{
			var result = Invoke(m, args);
			var routine = result as IEnumerator;
			if (routine != null && gameObject.activeInHierarchy)
				StartCoroutine(routine);
		}

		internal bool HasMessage(string method) { return FindMethod(GetType(), method, 0) != null; }

		internal void CallUpdate(string method)
		{
			if (!destroyed && enabled && enableCalled && gameObject.activeInHierarchy)
				Message(method);
		}

		internal void CallStart()
		{
			if (started || destroyed || !enabled || !gameObject.activeInHierarchy)
				return;
			started = true;
			var result = Invoke(FindMethod(GetType(), "Start", 0), null);
			var routine = result as IEnumerator;
			if (routine != null && !destroyed && gameObject.activeInHierarchy)
				StartCoroutine(routine);
		}

		internal override void Deactivated()
		{
			base.Deactivated();
			StopAllCoroutines();
		}

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null)
				throw new NullReferenceException("routine is null");
			if (destroyed || !gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			var co = new Coroutine(this, routine, null);
			coroutines.Add(co);
			EngineLoop.StartCoroutine(co);
			return co;
		}

		public Coroutine StartCoroutine(string methodName, object value = null)
		{
			var m = value == null ? FindMethod(GetType(), methodName, 0) ?? FindMethod(GetType(), methodName, 1) : FindMethod(GetType(), methodName, 1);
			if (m == null)
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			var args = m.GetParameters().Length == 1 ? new[] { value } : null;
			var routine = (IEnumerator)Invoke(m, args);
			if (routine == null)
				return null;
			var co = StartCoroutine(routine);
			if (co != null)
				co.methodName = methodName;
			return co;
		}

		public void StopCoroutine(IEnumerator routine)
		{
			foreach (var co in coroutines.Where(c => c.Holds(routine)).ToList())
				co.Stop();
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null)
				routine.Stop();
		}

		public void StopCoroutine(string methodName)
		{
			foreach (var co in coroutines.Where(c => c.methodName == methodName).ToList())
				co.Stop();
		}

		public void StopAllCoroutines()
		{
			foreach (var co in coroutines.ToList())
				co.Stop();
		}
	}

	public class Transform : Component, IEnumerable
	{
		Transform parentTransform;
		readonly List<Transform> children = new List<Transform>();
		Vector3 localPos = Vector3.zero;
		Quaternion localRot = Quaternion.identity;
		Vector3 localScl = Vector3.one;

		internal IEnumerable<Transform> Children { get { return children; } }

		public Vector3 localPosition { get { return localPos; } set { localPos = value; } }
		public Quaternion localRotation { get { return localRot; } set { localRot = value; } }
		public Vector3 localScale { get { return localScl; } set { localScl = value; } }
		public Vector3 localEulerAngles { get { return localRot.eulerAngles; } set { localRot = Quaternion.Euler(value); } }

		public Transform parent
		{
			get { return parentTransform; }
			set { SetParent(value, true); }
		}

		public Transform root { get { var t = this; while (t.parentTransform != null) t = t.parentTransform; return t; } }
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }
		/// <summary>
		/// In this stub a root transform always reports index 0, whereas Unity gives a root
		/// transform its position among the scene's root objects.
		/// </summary>
		public int GetSiblingIndex() { return parentTransform == null ? 0 : parentTransform.children.IndexOf(this); }

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				var local = Matrix4x4.TRS(localPos, localRot, localScl);
				return parentTransform == null ? local : parentTransform.localToWorldMatrix * local;
			}
		}

		public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

		public Vector3 position
		{
			get { return parentTransform == null ? localPos : parentTransform.localToWorldMatrix.MultiplyPoint3x4(localPos); }
			set { localPos = parentTransform == null ? value : parentTransform.worldToLocalMatrix.MultiplyPoint3x4(value); }
		}

		public Quaternion rotation
		{
			get { return parentTransform == null ? localRot : parentTransform.rotation * localRot; }
			set { localRot = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
		}

		public Vector3 lossyScale
		{
			// This stub multiplies the local scales component by component up the parent chain and
			// ignores parent rotation, whereas Unity derives lossyScale from the world rotation
			// and scale, so the two differ under a rotated parent with non-uniform scale.
			get { return parentTransform == null ? localScl : Vector3.Scale(parentTransform.lossyScale, localScl); }
		}

		public Vector3 TransformPoint(Vector3 p) { return localToWorldMatrix.MultiplyPoint3x4(p); }
		public Vector3 InverseTransformPoint(Vector3 p) { return worldToLocalMatrix.MultiplyPoint3x4(p); }

		public void SetParent(Transform newParent, bool worldPositionStays)
		{
			if (newParent == parentTransform)
				return;
			var go = gameObject;
			var before = go.SelfAndDescendants().ToDictionary(g => g, g => g.activeInHierarchy);
			Vector3 worldPos = position, worldScale = lossyScale;
			Quaternion worldRot = rotation;
			SetParentRaw(newParent);
			if (worldPositionStays)
			{
				position = worldPos;
				rotation = worldRot;
				var ps = newParent == null ? Vector3.one : newParent.lossyScale;
				localScl = new Vector3(Div(worldScale.x, ps.x), Div(worldScale.y, ps.y), Div(worldScale.z, ps.z));
			}
			go.ActivationChanged(before);
		}

		static float Div(float a, float b) { return b == 0f ? a : a / b; }

		internal void SetParentRaw(Transform newParent)
		{
			if (parentTransform != null)
				parentTransform.children.Remove(this);
			parentTransform = newParent;
			if (newParent != null)
				newParent.children.Add(this);
		}

		internal void RemoveChild(Transform child)
		{
			children.Remove(child);
		}

		/// <summary>Finds a child by name, or by a path such as "TotalBet/Value"; inactive children too.</summary>
		public Transform Find(string n)
		{
			var t = this;
			foreach (var part in n.Split('/'))
			{
				if (part.Length == 0)
					continue;
				t = t.children.FirstOrDefault(c => !IsDead(c) && c.name == part);
				if (t == null)
					return null;
			}
			return t;
		}

		public Transform FindChild(string n) { return Find(n); }

		public void DetachChildren()
		{
			foreach (var child in children.ToList())
				child.SetParent(null, true);
		}

		public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }
	}
}
