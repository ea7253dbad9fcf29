/*
 * Keys are cumulative thresholds: the roll falls below the largest key, and the first key not
 * under it wins. With keys 10, 30 and 100, a roll of 25 returns the value for key 30.
 */
using System;
using System.Collections.Generic;

public static class WeightedRandom
{
	private static Random _Random = new Random();
	
	public static T GetOne<T>(SortedList<int, T> list)
	{
		var maxValue = list.Keys[list.Keys.Count - 1];
		var roll = _Random.Next(maxValue);
		foreach (var key in list.Keys)
		{
			if (roll <= key)
			{
				return list[key];
			}
		}

		return default(T);
	}
}
