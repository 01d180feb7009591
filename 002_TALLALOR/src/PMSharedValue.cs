/*
 * Holds one value of type T and a list of listeners, each bound to an owning MonoBehaviour.
 * Setting Value to a different value stores it and calls each listener whose owner still exists,
 * pruning those whose owner is gone; an equal value, or null onto null, changes nothing. Each
 * instance joins the static registry when built and leaves it in its finalizer. ClearListeners is
 * what PMSharedStorage.ClearAllListeners calls.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
public class PMSharedValue<T> : PMSharedStorage, PMNotifier
{
    protected T sharedValue;
    List<PMListener<T>> listeners = new List<PMListener<T>>();
	
    //PMNotifier
	
    public PMSharedValue(){
        Register();
        this.sharedValue = default(T);

    }
    public PMSharedValue(T initialValue){
        Register();
        this.sharedValue = initialValue;
    }
	
    public void UpdateListeners()
    {
        if(this.listeners.Count > 0)
        {
            List<PMListener<T>> toRemove = new List<PMListener<T>>();
            // Iterating over a copy lets a callback register further listeners without breaking
            // the loop.
            foreach(PMListener<T> listener in listeners.ToArray())
            {
                // A destroyed owner compares equal to null through Unity's overloaded equality,
                // which is how dead listeners are found.
                if(listener.owner != null)
                    listener.listener(this.sharedValue);
                else
                    toRemove.Add(listener);
            }
            foreach(PMListener<T> listener in toRemove)
            {
                listeners.Remove(listener);
            }
        }
    }
	
    public T Value
    {
        get{ return this.sharedValue;   }
        set
        {
            if(value == null && sharedValue == null)
                return;
            if(sharedValue != null && value != null && value.Equals(sharedValue))
                return;
            this.sharedValue = value;
            this.UpdateListeners();
        }
    }
	
    /// <summary>
    /// There is no duplicate check: registering the same method twice makes it run twice per
    /// change.
    /// </summary>
    public void RegisterListener(MonoBehaviour owner, Action<T> listener)
    {
        PMListener<T> l = new PMListener<T>();
        l.owner = owner;
        l.listener = listener;
        listeners.Add(l);
    }
	
    public override string ToString()
    {
        return this.Value == null ? string.Empty : this.Value.ToString();
    }
	
    public virtual string ToString(string format)
    {
        return null;
    }
	
    public static bool operator >(PMSharedValue<T> opA, PMSharedValue<T> opB)
    {
        return Comparer<T>.Default.Compare(opA.Value, opB.Value) > 0;
    }
	
    public static bool operator <(PMSharedValue<T> opA, PMSharedValue<T> opB)
    {
        return Comparer<T>.Default.Compare(opA.Value, opB.Value) < 0;
    }
	
    protected void Register()
    {
        if (!PMSharedStorage.sharedData.Contains(this))
            PMSharedStorage.sharedData.Add(this);
    }
	
    ~PMSharedValue()
    {
        PMSharedStorage.sharedData.Remove(this);
    }

    public void ClearListeners()
    {
        if (this.listeners.Count == 0)
            return; 
        this.listeners.Clear();
    }
}
