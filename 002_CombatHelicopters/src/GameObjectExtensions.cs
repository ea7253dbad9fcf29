using UnityEngine;

/// <summary>
/// GameObject helpers: switching active state only when it differs.
/// </summary>
public static class GameObjectExtensions
{
	public static void SetActiveWithTest(this GameObject gameObject, bool value)
	{
		if (gameObject.activeSelf != value)
		{
			gameObject.SetActive(value);
		}
	}
}
