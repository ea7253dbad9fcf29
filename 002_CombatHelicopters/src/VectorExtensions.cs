using UnityEngine;

/// <summary>
/// Vector helpers on the ground plane: the XZ part of a position, distances that ignore height,
/// and the bearing between two plane directions.
/// </summary>
public static class VectorExtensions
{
	public static Vector2 GetXZ(this Vector3 v)
	{
		return new Vector2(v.x, v.z);
	}

	/// <summary>
	/// The ground-plane vector (x, z) lifted to a 3D vector at height y.
	/// </summary>
	public static Vector3 FromXZ(this Vector2 v, float y)
	{
		return new Vector3(v.x, y, v.y);
	}

	public static float Distance2DXZ(this Vector3 a, Vector3 b)
	{
		return Mathf.Sqrt(a.SqrDistance2DXZ(b));
	}

	public static float SqrDistance2DXZ(this Vector3 a, Vector3 b)
	{
		float dx = a.x - b.x;
		float dz = a.z - b.z;
		return dx * dx + dz * dz;
	}

	/// <summary>
	/// The angle turned clockwise from <paramref name="from"/> to <paramref name="to"/>, 0 to 360
	/// degrees; from (0, 1) towards (1, 0) gives 90.
	/// </summary>
	public static float CircleAngle(Vector2 from, Vector2 to)
	{
		float cross = from.x * to.y - from.y * to.x;
		float dot = from.x * to.x + from.y * to.y;
		float angle = -Mathf.Atan2(cross, dot) * Mathf.Rad2Deg;
		return angle < 0f ? angle + 360f : angle;
	}

	public static void Add(this ref Vector3 v, float x, float y, float z)
	{
		v.x += x;
		v.y += y;
		v.z += z;
	}
}
