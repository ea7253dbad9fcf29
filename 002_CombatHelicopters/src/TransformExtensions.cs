using UnityEngine;

/// <summary>
/// Puts a transform back to its parent's origin: no offset, no rotation, unit scale.
/// </summary>
public static class TransformExtensions
{
	public static void Reset(this Transform transform)
	{
		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;
		transform.localScale = Vector3.one;
	}
}
