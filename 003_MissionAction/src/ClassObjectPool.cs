using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Generic class object pool.
/// </summary>
/// <typeparam name="T">The type of objects you want to use the object pool for.</typeparam>
public class ClassObjectPool<T> : IEnumerable<T> where T : class
{
    /// <summary>
    /// The function that constructs new instances.
    /// </summary>
    private Func<T> constructor;

    /// <summary>
    /// All available objects.
    /// </summary>
    private List<T> available;

    /// <summary>
    /// Used objects.
    /// </summary>
    private List<T> used;

    /// <summary>
    /// Initializes a new <see cref="ClassObjectPool{T}"/>.
    /// </summary>
    /// <param name="constructor">The function that constructs instances of T.</param>
    public ClassObjectPool(Func<T> constructor)
    {
        // Only logs. The null constructor is kept, and Get throws once the pool has no available
        // objects.
        if (constructor == null)
        {
            Debug.LogError("constructor is null");
        }
        this.constructor = constructor;
        this.available = new List<T>();
        this.used = new List<T>();
    }

    /// <summary>
    /// Gets an object and moves it from the available list to the used list.
    /// </summary>
    /// <returns>The object instance.</returns>
    public T Get()
    {
        T nextObject = null;
        if (0 < available.Count)
        {
            // Reuses from the front. RemoveAt(0) shifts the whole list on every call.
            nextObject = available[0];
            available.RemoveAt(0);
        }
        else
        {
            nextObject = constructor();
        }
        // A null result is logged but still added to used and returned.
        if (nextObject == null)
        {
            Debug.LogError("the next object is null");
        }
        used.Add(nextObject);
        return nextObject;
    }

    /// <summary>
    /// Releases an object and moves it from the used list to the available list.
    /// </summary>
    /// <param name="pooledObject">The object instance so you don't have to use a for loop to find it each release.</param>
    public void Release(T pooledObject)
    {
        // An object not in used is still added to available. Releasing one twice lists it twice,
        // and Get can hand it out twice.
        bool removed = used.Remove(pooledObject);
        if (!removed)
        {
            Debug.LogError("the released object is not used");
        }
        available.Add(pooledObject);
    }

    /// <summary>
    /// Indexes the used list, in the same order as the enumerator and indexer.
    /// </summary>
    public void ReleaseAt(int index)
    {
        available.Add(used[index]);
        used.RemoveAt(index);
    }

    /// <summary>
    /// Clears the object pool back to being completely full of available objects.
    /// </summary>
    public void Clear()
    {
        // Nothing is destroyed. Every used object becomes available again.
        foreach (var pooledObject in this.used)
        {
            this.available.Add(pooledObject);
        }
        this.used.Clear();
    }

    /// <summary>
    /// Returns an enumerator that iterates through the collection.
    /// </summary>
    /// <returns>A <see cref="IEnumerator{T}"/> that can be used to iterate through the collection.</returns>
    public IEnumerator<T> GetEnumerator()
    {
        // Enumerates only objects in use. Releasing during the loop changes the list and throws.
        return this.used.GetEnumerator();
    }

    /// <summary>
    /// Returns an enumerator that iterates through the collection.
    /// </summary>
    /// <returns>A <see cref="IEnumerator"/> that can be used to iterate through the collection.</returns>
    IEnumerator IEnumerable.GetEnumerator()
    {
        return this.used.GetEnumerator();
    }

    /// <summary>
    /// Gets the current objects in use.
    /// </summary>
    public int Count
    {
        get
        {
            return used.Count;
        }
    }

    /// <summary>
    /// Gets and sets a current object in use.
    /// </summary>
    public T this[int key]
    {
        get
        {
            return used[key];
        }

        set
        {
            // Replaces the entry in used. The old object drops out of the pool's tracking.
            used[key] = value;
        }
    }

    public List<T> FindAll (Predicate<T> match)
    {
        return used.FindAll (match);
    }

    public int ReleaseAll (Predicate<T> match)
    {
        // Matches are copied first, so Release does not change the list being iterated. Returns
        // the number released.
        List<T> items = FindAll (match);
        int count = items.Count;
        foreach(T item in items) {
            Release (item);
        }

        return count;
    }
}
