/*
 * Null-tolerant array helpers: N treats a null array as length zero, and Last and Contains build
 * on it, so a null array yields default or false.
 */
using UnityEngine;

public static class ArrayExtensions
{
    public static int N<T>(this T[] array)
    {
        if (array == null) return 0;
        return array.Length;
    }
    public static T Last<T>(this T[] array)
    {
        int n = array.N();
        if (0 < n) return array[n - 1];
        return default;
    }

    public static bool Contains<T>(this T[] array, T element)
    {
        int n = array.N();
        if (n <= 0) return false;
        else return System.Array.IndexOf(array, element) != -1;
    }
}
