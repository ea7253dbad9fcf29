/*
 * Wraps a Queue in one lock so each call is atomic across threads; Peek and Dequeue still throw on
 * an empty queue, as Queue does.
 */
using System.Collections.Generic;


public class ConcurrentQueue<T>
{
	readonly object QueueLock = new object();
	private Queue<T> Queue = new Queue<T>();
	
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

	public T Peek()
	{
		lock (QueueLock)
		{
			return Queue.Peek();
		}
	}

	public void Enqueue(T item)
	{
		lock (QueueLock)
		{
			Queue.Enqueue(item);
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
