/*
 * Keeps a static registry of live components keyed by type name, filled from Awake and emptied
 * from OnDestroy, and builds new instances from class attributes. A GetInstance call first prunes
 * destroyed entries, then returns a registered component or falls back to NewInstance. NewInstance
 * either loads a scene, or instantiates a prefab under a parent chosen by attribute and checks
 * that Awake registered it. A shared modal flag is raised when a modal type registers or an
 * instance blocks, and is recomputed when one leaves; ExecutePendingModal holds actions until it
 * clears. Release helpers destroy the GameObject now, after a delay, or after a transition.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

[PM2D(true)]
public class PMComponent : PMCore
{
	/// <summary>
	/// Maps a type name to its live components, in registration order. With the register-base
	/// attribute, one component sits in the list of its own type and of each base type below
	/// PMComponent, so it can appear under several keys.
	/// </summary>
	private static Dictionary<string, List<PMComponent>> instances = new Dictionary<string, List<PMComponent>>();
	/// <summary>
	/// Scene names whose additive load is in flight, so a second request for the same scene is
	/// ignored until the first finishes.
	/// </summary>
	private static Dictionary<string, bool> pendingInstances = new Dictionary<string, bool>();
	/// <summary>
	/// Shared modal flag read by WaitModal and ExecutePendingModal. CheckModal only ever sets it;
	/// UpdateModal recomputes it from the registry.
	/// </summary>
	private static bool modalExists = false;
	
	/// <summary>
	/// Lets a single instance hold the modal flag even when its type is not modal; changed through
	/// BlockModal.
	/// </summary>
	bool blockingModal = false;
	int pendingCalls = 0;
	
	[HideInInspector]
	public bool usingTransition = false;
	
	/// <summary>
	/// Cleanup relies on this overload: its obj == null test also catches components whose
	/// GameObject is gone, so stale registry entries get pruned.
	/// </summary>
	public static bool operator == (PMComponent a, PMComponent b) 
	{
		// If both are null, or both are the same instance, return true.
		if (System.Object.Equals(a, b))
		{
			return true;
		}
		
		// Treat destroyed objects as null.
		bool aNull = System.Object.Equals(a, null) || a.gameObject.isNull();
		bool bNull = System.Object.Equals(b, null) || b.gameObject.isNull();
		
		if ((aNull == bNull) && aNull)
			return true;
		else
			return false;
	}
	
	/// <summary>
	/// Written separately rather than as !(a == b), but it gives the same answers: true when
	/// exactly one side reads as null, or when both are live and not the same object.
	/// </summary>
	public static bool operator != (PMComponent a, PMComponent b) 
	{
		bool aNull = System.Object.Equals(a, null) || a.gameObject.isNull();
		bool bNull = System.Object.Equals(b, null) || b.gameObject.isNull();
		
		if (aNull != bNull)
			return true;
		else
			return !aNull && !System.Object.Equals(a, b);
	}
	
	/// <summary>
	/// This and the readers below return the value of the first matching attribute in the array, or
	/// false or null when there is none.
	/// </summary>
	private static bool Is3D(object[] attributes)
	{
		for (int i = 0; i < attributes.Length; i++)
		{
			if (attributes[i] is PM3DAttribute)
			{
				var attribute3D = (PM3DAttribute)attributes[i];
				return attribute3D.is3D;
			}
		}
		
		return false;
	}
	
	private static bool Is2D(object[] attributes)
	{
		for (int i = 0; i < attributes.Length; i++)
		{
			if (attributes[i] is PM2DAttribute)
			{
				var attribute2D = (PM2DAttribute)attributes[i];
				return attribute2D.is2D;
			}
		}
		
		return false;
	}
	
	private static System.Type GetParent(object[] attributes)
	{
		for (int i = 0; i < attributes.Length; i++)
		{
			if (attributes[i] is PMParentAttribute)
			{
				var parentAttribute = (PMParentAttribute)attributes[i];
				return parentAttribute.parentType;
			}
		}
		
		return null;
	}
	
	
	private static string PrefabName(object[] attributes)
	{
		for (int i = 0; i < attributes.Length; i++)
		{
			if (attributes[i] is PMPrefabAttribute)
			{
				var prefabAttribute = (PMPrefabAttribute)attributes[i];
				return prefabAttribute.PrefabName;
			}
		}
		
		return null;
	}

	private static string SceneName(object[] attributes)
	{
		for (int i = 0; i < attributes.Length; i++)
		{
			if (attributes[i] is PMSceneAttribute)
			{
				var sceneAttribute = (PMSceneAttribute)attributes[i];
				return sceneAttribute.SceneName;
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Reads the same scene attribute as SceneName; without one the answer is false.
	/// </summary>
	private static bool SceneAdditive(object[] attributes)
	{
		for (int i = 0; i < attributes.Length; i++)
		{
			if (attributes[i] is PMSceneAttribute)
			{
				var sceneAttribute = (PMSceneAttribute)attributes[i];
				return sceneAttribute.Additive;
			}
		}
		
		return false;
	}
	
	public static bool IsModal(object[] attributes)
	{
		for (int i = 0; i < attributes.Length; i++)
		{
			if (attributes[i] is PMModalComponentAttribute)
			{
				var modalAttribute = (PMModalComponentAttribute)attributes[i];
				return modalAttribute.modal;
			}
		}
		
		return false;
	}
	
	public static bool ShouldRegisterBase(object[] attributes)
	{
		for (int i = 0; i < attributes.Length; i++)
		{
			if (attributes[i] is PMRegisterBaseAttribute)
			{
				var registerBaseAttribute = (PMRegisterBaseAttribute)attributes[i];
				return registerBaseAttribute.registerbase;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// The local position, scale and rotation are copied after reparenting, so the copy sits under
	/// its new parent as the prefab sat under its own. SetActive(true) makes a prefab saved
	/// inactive wake up, so its Awake has registered it by the time this returns.
	/// </summary>
	public static GameObject InstantiatePrefab(GameObject prefab, Transform newParent)
	{
		var newObject = Instantiate(prefab);
		newObject.transform.parent = newParent;
		newObject.transform.localPosition = prefab.transform.localPosition;
		newObject.transform.localScale = prefab.transform.localScale;
		newObject.transform.localRotation = prefab.transform.localRotation;
		newObject.SetActive(true);
		return newObject;
	}
      
	/// <summary>
	/// When LoadSceneAsync returns null, the scene is fetched through PMBundleLoader instead:
	/// request it, poll once per second until it is available, load its data, load the scene
	/// additively, then release the bundle. The pending key is removed only after the load has
	/// finished.
	/// </summary>
	static IEnumerator AsyncNewInstance(string sceneName)
	{
		if (pendingInstances.ContainsKey(sceneName))
			yield break;
		
		pendingInstances.Add(sceneName, true);

		var loader = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
		
		if (loader != null)
		{
			while (!loader.isDone)
				yield return 0;
		}
		else
		{
			PMBundleLoader.GetBundle(sceneName);
			
			while (!PMBundleLoader.IsAvailable(sceneName))
				yield return new WaitForSeconds(1f);
			
			PMBundleLoader.GetBundleData(sceneName);
			
			loader = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
			
			while (!loader.isDone)
				yield return 0;
			
			PMBundleLoader.ReleaseBundle(sceneName);
		}
		
		pendingInstances.Remove(sceneName);
		yield break;
	}      
	
	/// <summary>
	/// Returns null whenever no component can be handed back yet: a scene load, whose components
	/// register once the scene arrives; no prefab attribute; a missing resource; or an instance
	/// that did not register.
	/// </summary>
	public static T NewInstance<T> (T prefab=null, System.Type info=null) where T : PMComponent
	{
		if (info == null)
			info = prefab == null ? typeof(T) : prefab.GetType();
		
		// Get the custom attributes
		var attributes = info.GetCustomAttributes(true);
 
		// The scene attribute counts only when no prefab is passed in; an explicit prefab always
		// takes the prefab path.
		string sceneName = prefab == null ? SceneName(attributes) : null;
		
		if (sceneName != null)
		{
			if (SceneAdditive(attributes))
			{
				CheckModal(info);
				PMStaticCoroutineInstance.Instance.StartCoroutine(AsyncNewInstance(sceneName));	
			}
			else
			{
				SceneManager.LoadScene(sceneName);			
			}
			
			return null;
		}
		
		// If no prefab was specified, load the prefab based on name.
		GameObject fromPrefab = null;
		
		if (prefab == null)
		{
			string resourceName = PrefabName(attributes);
			
			if (resourceName == null)
				return null;				
			
			fromPrefab = Resources.Load<GameObject>(resourceName);
			
			if (fromPrefab == null)
			{
				Debug.LogError("No prefab found for " + info.Name);
				return null;
			}
		}
		else
		{
			fromPrefab = prefab.gameObject;
		}
		
		
		bool is3D = Is3D(attributes);
		bool is2D = Is2D(attributes);
		
		System.Type parentType = GetParent(attributes);
		
		// Parent order: the first registered instance of the attribute's parent type; else the
		// object tagged RuntimeUI3D for 3D types, or RuntimeUI for 2D; otherwise null, which
		// leaves the copy at the scene root.
		var parentObject = parentType != null && InstanceExists(KeyName(parentType)) ? GetInstance(KeyName(parentType)).transform:
			is3D ? GameObject.FindWithTag("RuntimeUI3D").transform: is2D ? GameObject.FindWithTag("RuntimeUI").transform : null;
		
		string keyName = KeyName(info);
		
		// Get the current instance count
		int countBefore = instances.ContainsKey(keyName) ? instances[keyName].Count : 0;
		
		// Instantiate the prefab
		InstantiatePrefab(fromPrefab, parentObject);
		
		// See how many instances we have now. Since Awake() should be called
		// right away, we should have an extra instance by now, unless the user
		// did not call the base Awake().
		int countAfter = instances.ContainsKey(keyName) ? instances[keyName].Count : 0;
		
		// A base Awake that registers adds one entry under this key. If the count is unchanged,
		// the registry holds nothing to return.
		if (countBefore == countAfter)
		{
			Debug.LogError(info.Name + " did not register. Awake might not be overridden correclty.");
			return null;
		}
		
		// Return the last instance
		return (T)instances[keyName][countAfter-1];
	}
	
	/// <summary>
	/// A new instance is built only when the key has no live entries. With inactive true the first
	/// registered entry is returned whatever its active state; with false the first one active in
	/// the hierarchy is returned, or null if none is.
	/// </summary>
	public static T GetInstance<T> (bool instantiate=true, bool inactive=true) where T : PMComponent
	{
		System.Type info = typeof(T);
		string name = KeyName(info);
		
		Cleanup(name);
		
		// If not instance exists yet, instantiate a new object
		if (!instances.ContainsKey(name))
		{
			if (!instantiate)
			{
				return null;
			}
			
			return NewInstance<T>(null, info);
		}
		
		if (inactive)
		{
			return (T)instances[name][0];
		}
		
		// Otherwise return one of the active components from the list.
		var list = instances[name];
		
		for (int i=0; i<list.Count; i++)
		{
			if (list[i].gameObject.activeInHierarchy)
			{
				return (T)list[i];
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// If the prefab's type already has a live instance, that first entry is returned even when it
	/// came from another prefab.
	/// </summary>
	public static T GetInstance<T>(T prefab) where T : PMComponent
	{
		if (prefab == null)
		{
			Debug.LogError("Can't instantiate a null prefab");
			return null;
		}
		
		var info = prefab.GetType();
		string name = KeyName(info);
		
		Cleanup(name);
		
		// If not instance exists yet, instantiate a new object
		if (!instances.ContainsKey(name))
		{
			return NewInstance<T>(prefab, info);
		}
		
		return (T)instances[name][0];
	}
	
	/// <summary>
	/// The name must be in KeyName form, the type name without its generic suffix, or nothing will
	/// match.
	/// </summary>
	public static PMComponent GetInstance(string typeName)
	{
		Cleanup(typeName);
		
		if (instances.ContainsKey(typeName))
		{
			// Otherwise return the first instance we find.
			return instances[typeName][0];
		}
		
		return null;
	}
	
	/// <summary>
	/// Returns a new list, so callers can change it without touching the registry; null, not an
	/// empty list, when nothing is registered.
	/// </summary>
	public static List<T> GetInstances<T>() where T:PMComponent
	{
		var type = typeof(T);
		var typeName = KeyName(type);
		
		Cleanup(typeName);
		
		if (!instances.ContainsKey(typeName))
			return null;
		
		var originalList = instances[typeName];
		var result = new List<T>();
		
		foreach (var obj in originalList)
			result.Add((T)obj);
		
		return result;
	}
	
	/// <summary>
	/// A component registered under several base names is met more than once, and the Contains
	/// check keeps each one only once in the result.
	/// </summary>
	public static List<PMComponent> GetInstancesWithAttribute<AttType>() where AttType : System.Attribute
	{
		var result = new List<PMComponent>();
		
		foreach (var classKey in instances)
		{
			var list = classKey.Value;
			
			foreach (var obj in list)
			{
				var attributes = obj.GetType().GetCustomAttributes(typeof(AttType), true);
				
				if (attributes != null && attributes.Length > 0 && !result.Contains(obj))
				{
					result.Add(obj);
				}
			}
		}
		
		return result;
	}
	
	public static bool InstanceExists<T>() where T : PMComponent
	{
		var type = typeof(T);
		var typeName = KeyName(type);
		
		Cleanup(typeName);
		
		if (!instances.ContainsKey(typeName))
			return false;

		return true;
	}

	public static bool InstanceExists(string typeName)
	{
		Cleanup(typeName);
		
		if (!instances.ContainsKey(typeName))
			return false;
		
		return true;
	}
	
	/// <summary>
	/// The second Cleanup removes the released entry only if it already reads as null at that
	/// point.
	/// </summary>
	public static bool ReleaseInstance<T>()
	{
		var type = typeof(T);
		var typeName = KeyName(type);
		
		Cleanup(typeName);
		
		if (!instances.ContainsKey(typeName))
			return false;
		
		instances[typeName][0].Release();

		Cleanup(typeName);
		
		return true;
	}
	
	public static void EnableInstance<T>()
	{
		var type = typeof(T);
		var typeName = KeyName(type);
		
		Cleanup(typeName);
		
		if (!instances.ContainsKey(typeName))
			return;
		
		instances[typeName][0].gameObject.SetActive(true);
	}
	
	public static void DisableInstance<T>()
	{
		var type = typeof(T);
		var typeName = KeyName(type);
		
		Cleanup(typeName);
		
		if (!instances.ContainsKey(typeName))
			return;
		
		instances[typeName][0].gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Empties only the registry; pendingInstances and the modal flag keep their values.
	/// </summary>
	public static void ClearAll()
	{
		instances.Clear();
	}
	
	/// <summary>
	/// Dead entries are collected first and removed afterwards, because changing a list or
	/// dictionary inside its own foreach throws. A key whose list ends up empty is removed, so
	/// ContainsKey then means at least one live instance.
	/// </summary>
	public static void Cleanup(string typeName=null)
	{		
		if (typeName !=  null)
		{
			if (!instances.ContainsKey(typeName))
				return;
			
			var deadOnes = new List<PMComponent>();
			var list = instances[typeName];
			
			foreach (var obj in list)
			{
				if (obj == null)
					deadOnes.Add(obj);
			}
			
			foreach (var obj in deadOnes)
			{
				Debug.LogWarning("Remove dead instance: " + typeName);
				list.Remove(obj);
			}
			
			if (list.Count == 0)
			{
				instances.Remove(typeName);
			}
		}
		else
		{
			var nullKeys = new List<string>();
			
			foreach (var kvp in instances)
			{
				var deadOnes = new List<PMComponent>();
				var list = kvp.Value;
				
				foreach (var obj in list)
				{
					if (obj == null)
						deadOnes.Add(obj);
				}
				
				foreach (var obj in deadOnes)
				{
					Debug.Log("Remove dead instance: " + kvp.Key);
					list.Remove(obj);
				}
				
				if (list.Count == 0)
				{
					nullKeys.Add(kvp.Key);
				}
			}
			
			foreach (var key in nullKeys)
			{
				Debug.Log("Remove empty list: " + key);
				instances.Remove(key);
			}
		}
	}
	
	public static void CheckModal (System.Type type)
	{
		var attributes = type.GetCustomAttributes(true);
		
		if (IsModal(attributes))
		{
			modalExists = true;
		}
	}

	/// <summary>
	/// Only the first component in each list is checked for the modal attribute, while every
	/// component is checked for blockingModal. The flag is cleared when nothing qualifies.
	/// </summary>
	public static void UpdateModal()
	{
		bool state = false;
		
		foreach (var kvp in instances)
		{
			if (kvp.Value.Count == 0)
				continue;
			
			if (IsModal(kvp.Value[0].GetType().GetCustomAttributes(true)))
			{
				state = true;
				break;
			}
			
			foreach (var component in kvp.Value)
			{
				if (component.blockingModal)
				{
					state = true;
					break;
				}
			}
			
			if (state)
				break;
		}
		
		modalExists = state;
	}

	public static bool ModalExists
	{
		get
		{
			return modalExists;
		}
	}
	
    public virtual void TransitionCompleted()
    {
    }

	#region Instance Registration

	/// <summary>The name a type is registered under: a generic name cut at the backtick.</summary>
	static string KeyName(System.Type type)
	{
		return type.Name.Split('`')[0];
	}

	/// <summary>
	/// Walks from the concrete type up toward PMComponent. For example, with the register-base
	/// attribute, Popup deriving from Dialog deriving from PMComponent is added under Popup and
	/// under Dialog; without it, only under Popup.
	/// </summary>
	void RegisterInstance()
	{
		var attributes = GetType().GetCustomAttributes(true);
		
		bool registerBase = ShouldRegisterBase(attributes);
		System.Type baseClass = GetType();
		
		while (true)
		{
			var className = KeyName(baseClass);
			
			if (baseClass.Name == "PMComponent")
				break;
			
			if (!instances.ContainsKey(className))
			{
				var list = new List<PMComponent>();
				list.Add(this);
				instances.Add(className, list);
			}
			else
			{
				var list = instances[className];
				list.Add(this);
			}
			
			if (registerBase)
			{
				baseClass = baseClass.BaseType;
			}
			else
			{
				break;
			}
		}
		
		CheckModal(GetType());
		
		if (blockingModal)
		{
			modalExists = true;
		}
	}
	
	/// <summary>
	/// Mirrors RegisterInstance's walk, so it removes the component from exactly the keys it was
	/// added to. The modal flag is recomputed only when this component could have raised it.
	/// </summary>
	void UnregisterInstance()
	{
		var attributes = GetType().GetCustomAttributes(true);
		bool registerBase = ShouldRegisterBase(attributes);
		System.Type baseClass = GetType();
		
		while (true)
		{
			var className = KeyName(baseClass);
			
			if (baseClass.Name == "PMComponent")
				break;
			
			if (instances.ContainsKey(className))
			{
				var list = instances[className];
				
				list.Remove(this);
				
				if (list.Count == 0)
				{
					instances.Remove(className);
				}
			}
			
			if (registerBase)
			{
				baseClass = baseClass.BaseType;
			}
			else
			{
				break;
			}
		}
		
		if (IsModal(GetType().GetCustomAttributes(true)) || blockingModal)
		{
			UpdateModal();
		}
	}

	/// <summary>
	/// Overrides must call base.Awake(); otherwise the component never enters the registry and
	/// NewInstance logs that it did not register.
	/// </summary>
	protected virtual void Awake()
	{
		RegisterInstance();
	}
	
	public virtual void OnDestroy()
	{
		UnregisterInstance();
	}
	
	public virtual void OnEnable()
	{
	}
	
	#endregion 

	#region Releasing Instances

	public static void SafeDestroy(UnityEngine.Object obj)
	{
		obj.SafeDestroy();
	}

	public virtual void Release()
	{
		SafeDestroy(gameObject);
	}
	
	/// <summary>
	/// With no delay, yield null waits one frame, so SafeRelease destroys the object on the next
	/// frame, not during the current call.
	/// </summary>
	IEnumerator ReleaseLater(float delay=0f)
	{
		yield return delay > 0f ? new WaitForSeconds(delay) : null;
		
		Release();
	}
	
	/// <summary>
	/// Release is not called here; the transition's completion callback calls it when the
	/// transition ends.
	/// </summary>
	IEnumerator ReleaseLaterWithTransition<T>(float delay=0f) where T : PMTransition
	{
		if (delay > 0f)
		{
			yield return new WaitForSeconds(delay);
		}
		
		var transition = PMTransition.CreateTransition<T>(this);
		transition.onTransitionCompleted = Release;
	}

	public void SafeRelease()
	{
		StartCoroutine(ReleaseLater());
	}

	public void DelayedRelease(float delay)
	{
		StartCoroutine(ReleaseLater(delay));
	}

	public void ReleaseWithTransition<T> (float delay=0f) where T : PMTransition
	{
		StartCoroutine(ReleaseLaterWithTransition<T>(delay));
	}

	#endregion 

	#region Pending Calls

	/// <summary>
	/// The HashSet counts a component that is registered under several keys only once.
	/// </summary>
	public static int AllPendingCalls
	{
		get
		{
			int result = 0;
			var counted = new HashSet<PMComponent>();

			foreach (var kvp in instances)
			{
				foreach (var component in kvp.Value)
				{
					if (counted.Add(component))
						result += component.PendingCalls;
				}
			}

			return result;
		}
	}

	public int PendingCalls
	{
		get
		{
			return pendingCalls;
		}
	}

	/// <summary>
	/// The counter stays raised for as long as waitOn runs, so PendingCalls and AllPendingCalls
	/// report work still waiting to run.
	/// </summary>
	public IEnumerator ExecutePending (BasicCoroutine waitOn, System.Action doAction)
	{
		pendingCalls++;
		yield return StartCoroutine(waitOn());
		doAction();
		pendingCalls--;
	}

	#endregion 

	#region Modal Handling

	/// <summary>
	/// Setting the value recomputes the shared modal flag across all instances at once.
	/// </summary>
	public bool BlockModal
	{
		get
		{
			return blockingModal;
		}

		set
		{
			blockingModal = value;
			UpdateModal();
		}
	}
	
	public bool CheckBlockModal()
	{
		return BlockModal;
	}
	
	public IEnumerator WaitModal()
	{
		while (modalExists)
		{
			yield return 0;
		}
	}
	
	/// <summary>
	/// Runs the action at once when there is no modal. Otherwise it is queued until the modal
	/// clears, but only if this object is active in the hierarchy; an inactive object does not run
	/// it.
	/// </summary>
	public void ExecutePendingModal (System.Action doAction)
	{
		if (!modalExists)
		{
			doAction();
		}
		else if (gameObject.activeInHierarchy)
		{
			StartCoroutine(ExecutePending(WaitModal, doAction));
		}
	}

	#endregion


	/// <summary>
	/// Maps pos from the reelset's local space into obj's parent space with z set to 0, then adds a
	/// correction built from the reelset parent's local position plus pos scaled by that parent's
	/// local scale. The correction is scaled by 1 minus the ratio of lossy x scales. For example,
	/// equal scales give 1 - 1 = 0, so only the plain transformed point is returned. The code reads
	/// obj's parent and the reelset's parent and grandparent.
	/// </summary>
	public static Vector3 MoveToReelsetPosition (GameObject obj, Reelset r, Vector3 pos)
	{
		var result = obj.transform.parent.InverseTransformPoint(r.transform.TransformPoint(pos));
		result.z = 0f;
		
		var localPosition = r.transform.parent.localPosition;
		var localScale = r.transform.parent.localScale;
		var computedPos = new Vector3(localPosition.x + pos.x * localScale.x, localPosition.y + pos.y * localScale.y, 0f);
		
		float scale = 1f - r.transform.parent.parent.lossyScale.x / obj.transform.parent.lossyScale.x;
		
		computedPos.x *= scale;
		computedPos.y *= scale;
		
		result += computedPos;
		
		return result;
	}

	public Vector3 MoveToReelsetPosition (Reelset r, Vector3 pos)
	{
		return MoveToReelsetPosition(gameObject, r, pos);
	}
}
