using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;

/// <summary>
/// Handed-out objects live in used and idle ones in available; Count, the indexer and enumeration
/// cover only used objects.
/// </summary>
public class ClassObjectPool<T> : IEnumerable<T> where T : class
{
    Func<T> constructor;
    List<T> available;
    List<T> used;
    public ClassObjectPool(Func<T> constructor)
    {
        if (constructor == null) Debug.LogError("constructor is null");
        this.constructor = constructor;
        available = new List<T>();
        used = new List<T>();
    }
    /// <summary>use an object from the pool, the object MUST not be modified by other code if it's going to be returned to the pool</summary>
    public T Get()
    {
        var T = default(T);
        // The oldest idle object is reused first; the constructor runs only when none is idle.
        if (0 < available.Count)
        {
            T = available[0];
            available.RemoveAt(0);
        }
        else
        {
            T = constructor();
        }
        if (T == null) Debug.LogError("the next object is null");
        used.Add(T);
        return T;
    }
    /// <summary>only return objects that request them, if an even other than that did happen, use the Unpool function</summary>
    public void Release(T pooledObject)
    {
        // An object that was not in used is still added to available after the error is logged.
        if (!used.Remove(pooledObject)) Debug.LogError("the released object is not used");
        available.Add(pooledObject);
    }
    public void ReleaseAt(int index)
    {
        available.Add(used[index]);
        used.RemoveAt(index);
    }
    /// <summary>
    /// Marks every used object as idle; nothing is reset or destroyed.
    /// </summary>
    public void Clear()
    {
        foreach (var i in used)
        {
            available.Add(i);
        }
        used.Clear();
    }
    public IEnumerator<T> GetEnumerator()
    {
        return ((IEnumerable<T>)used).GetEnumerator();
    }
    IEnumerator IEnumerable.GetEnumerator()
    {
        return ((IEnumerable)used).GetEnumerator();
    }
    public int Count { get { return used.Count; } }
    public T this[int key] { get { return used[key]; } set { used[key] = value; } }

    public List<T> FindAll(Predicate<T> match)
    {
        return used.FindAll(match);
    }
    public int ReleaseAll(Predicate<T> match)
    {
        // Matches are copied into a new list first, so Release can remove from used without
        // breaking the loop.
        var matches = FindAll(match);
        int count = matches.Count;
        foreach (var t in matches)
        {
            Release(t);
        }
        return count;
    }
}
