using System.Collections.Generic;

/// <summary>
/// List helpers: a random element, the first element, dropping the first or the last one, and an emptiness test.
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

	public static void RemoveFirst<T>(this List<T> list)
	{
		list.RemoveAt(0);
	}

	public static void RemoveLast<T>(this List<T> list)
	{
		list.RemoveAt(list.Count - 1);
	}

	public static bool Empty<T>(this List<T> list)
	{
		return list.Count == 0;
	}
}
