/*
 * Wraps a Queue<T> so that every member takes the same private lock, letting producer and consumer
 * threads share it one call at a time.
 */
using System.Collections.Generic;

//Unity does not support c#5+ class
public class ConcurrentQueue<T>
{
    readonly object QueueLock = new object();
    Queue<T> Queue = new Queue<T>();

    public int Count
    {
        get
        {
            lock (QueueLock)
            {
                return Queue.Count;
            }
        }
    }

    /// <summary>
    /// Like Dequeue, this throws InvalidOperationException when the queue is empty, and a Count
    /// check made beforehand can go stale once the lock is released.
    /// </summary>
    public T Peek()
    {
        lock (QueueLock)
        {
            return Queue.Peek();
        }
    }

    public void Enqueue(T obj)
    {
        lock (QueueLock)
        {
            Queue.Enqueue(obj);
        }
    }

    public T Dequeue()
    {
        lock (QueueLock)
        {
            return Queue.Dequeue();
        }
    }

    public void Clear()
    {
        lock (QueueLock)
        {
            Queue.Clear();
        }
    }

}
