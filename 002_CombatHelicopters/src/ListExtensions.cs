using System.Collections.Generic;

/// <summary>
/// List helpers: a random element, the first and last elements, dropping the first or last one, taking the last one off, the count,
/// and an emptiness test.
/// </summary>
public static class ListExtensions
{
	public static T Random<T>(this List<T> list)
	{
		return list[UnityEngine.Random.Range(0, list.Count)];
	}

	public static T First<T>(this List<T> list)
	{
		return list[0];
	}

	public static T Last<T>(this List<T> list)
	{
		return list[list.Count - 1];
	}

	public static void RemoveFirst<T>(this List<T> list)
	{
		list.RemoveAt(0);
	}

	public static void RemoveLast<T>(this List<T> list)
	{
		list.RemoveAt(list.Count - 1);
	}

	public static T Pop<T>(this List<T> list)
	{
		T last = list[list.Count - 1];
		list.RemoveAt(list.Count - 1);
		return last;
	}

	public static int Count<T>(this List<T> list)
	{
		return list.Count;
	}

	public static bool Empty<T>(this List<T> list)
	{
		return list.Count == 0;
	}
}
