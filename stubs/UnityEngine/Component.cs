// Stand-in for Unity's Component, Behaviour, MonoBehaviour and Transform: the lifecycle messages called
// by reflection as Unity does, coroutines and Invoke, and the transform hierarchy with its local and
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
		public string tag { get { return owner.tag; } set { owner.tag = value; } }

		public bool CompareTag(string t) { return owner.CompareTag(t); }
		public Component GetComponent(Type type) { return owner.GetComponent(type); }
		public T GetComponent<T>() { return owner.GetComponent<T>(); }
		public Component GetComponent(string type) { return owner.GetComponent(type); }
		public Component[] GetComponents(Type type) { return owner.GetComponents(type); }
		public T[] GetComponents<T>() { return owner.GetComponents<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive = false) { return owner.GetComponentInChildren<T>(includeInactive); }
		public Component GetComponentInChildren(Type type, bool includeInactive = false) { return owner.GetComponentInChildren(type, includeInactive); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return owner.GetComponentsInChildren(type, includeInactive); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return owner.GetComponentsInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>() { return owner.GetComponentsInChildren<T>(false); }
		public T GetComponentInParent<T>() { return owner.GetComponentInParent<T>(); }
		public Component GetComponentInParent(Type type) { return owner.GetComponentInParent(type); }
		public void SendMessage(string methodName) { owner.SendMessage(methodName); }
		public void SendMessage(string methodName, object value) { owner.SendMessage(methodName, value); }
		public void SendMessage(string methodName, SendMessageOptions options) { owner.SendMessage(methodName, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { owner.SendMessage(methodName, value, options); }
		public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { owner.SendMessageUpwards(methodName, value, options); }
		public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { owner.BroadcastMessage(methodName, value, options); }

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

		public bool useGUILayout { get; set; }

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

		public Coroutine StartCoroutine_Auto(IEnumerator routine) { return StartCoroutine(routine); }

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

		public void Invoke(string methodName, float time) { InvokeRepeating(methodName, time, -1f); }

		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			var co = StartCoroutine(Invoker(methodName, time, repeatRate));
			if (co != null)
				co.invokeName = methodName;
		}

		IEnumerator Invoker(string methodName, float time, float repeatRate)
		{
			if (time > 0f)
				yield return new WaitForSeconds(time);
			else
				yield return null;
			while (true)
			{
				Invoke(FindMethod(GetType(), methodName, 0), null);
				if (repeatRate < 0f)
					yield break;
				yield return new WaitForSeconds(repeatRate);
			}
		}

		public void CancelInvoke()
		{
			foreach (var co in coroutines.Where(c => c.invokeName != null).ToList())
				co.Stop();
		}

		public void CancelInvoke(string methodName)
		{
			foreach (var co in coroutines.Where(c => c.invokeName == methodName).ToList())
				co.Stop();
		}

		public bool IsInvoking(string methodName) { return coroutines.Any(c => c.invokeName == methodName && !c.done); }
		public bool IsInvoking() { return coroutines.Any(c => c.invokeName != null && !c.done); }

		public static void print(object message) { Debug.Log(message); }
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
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }

		public Transform parent
		{
			get { return parentTransform; }
			set { SetParent(value, true); }
		}

		public Transform root { get { var t = this; while (t.parentTransform != null) t = t.parentTransform; return t; } }
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }
		public int GetSiblingIndex() { return parentTransform == null ? 0 : parentTransform.children.IndexOf(this); }

		public void SetAsLastSibling()
		{
			if (parentTransform == null)
				return;
			parentTransform.children.Remove(this);
			parentTransform.children.Add(this);
		}

		public void SetAsFirstSibling()
		{
			if (parentTransform == null)
				return;
			parentTransform.children.Remove(this);
			parentTransform.children.Insert(0, this);
		}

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
			get { return parentTransform == null ? localScl : Vector3.Scale(parentTransform.lossyScale, localScl); }
		}

		public Vector3 right { get { return rotation * Vector3.right; } }
		public Vector3 up { get { return rotation * Vector3.up; } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }

		public Vector3 TransformPoint(Vector3 p) { return localToWorldMatrix.MultiplyPoint3x4(p); }
		public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }
		public Vector3 InverseTransformPoint(Vector3 p) { return worldToLocalMatrix.MultiplyPoint3x4(p); }
		public Vector3 InverseTransformPoint(float x, float y, float z) { return InverseTransformPoint(new Vector3(x, y, z)); }
		public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
		public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }
		public Vector3 TransformVector(Vector3 v) { return localToWorldMatrix.MultiplyVector(v); }

		public void Translate(Vector3 delta) { localPos += delta; }
		public void Translate(float x, float y, float z) { localPos += new Vector3(x, y, z); }
		public void Rotate(Vector3 euler) { localRot = localRot * Quaternion.Euler(euler); }
		public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z)); }

		public void SetParent(Transform newParent) { SetParent(newParent, true); }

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

		public bool IsChildOf(Transform other)
		{
			for (var t = this; t != null; t = t.parentTransform)
				if (t == other)
					return true;
			return false;
		}

		public void DetachChildren()
		{
			foreach (var child in children.ToList())
				child.SetParent(null, true);
		}

		public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }
	}
}
