/*
 * Null-tolerant helpers for arrays: a null array counts as length zero, so Last returns default
 * and Contains returns false.
 */
using System;
using UnityEngine;

public static class ArrayExtensions 
{
	public static int N<T>(this T[] array) {
		return array != null ? array.Length : 0;
	}

	public static T Last<T>(this T[] array) {
		int n = array.N(); if (0 < n) { return array[n - 1]; } return default(T);
	}

	public static bool Contains<T>(this T[] array, T element) {
		int n = array.N(); if (0 < n) { return (Array.IndexOf(array, element) != -1); } return false;
	}

}
