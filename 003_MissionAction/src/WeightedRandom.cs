/*
 * Picks a random value from a SortedList whose ascending keys act as cumulative thresholds.
 */
using System;
using System.Collections.Generic;

public static class WeightedRandom
{
    private static Random _Random = new Random();
    public static T GetOne<T>(SortedList<int, T> list)
    {
        // The largest key is the bound: with keys 10, 30, 60 the draw is 0 to 59, so 0 to 10 picks
        // the first value, 11 to 30 the second and 31 to 59 the third. The list must not be empty.
        int max = list.Keys[list.Keys.Count - 1];
        int randomNumber = _Random.Next(max);
        foreach(var kvp in list.Keys)
        {
            if(randomNumber <= kvp)
            {
                return list[kvp];
            }
        }
        return default(T);
    }
}
