using UnityEngine;

/// <summary>
/// Draws a wire sphere as three debug circles, one in each axis plane.
/// </summary>
public static class DebugExtension
{
	private const int Segments = 16;

	public static void DebugWireSphere(Vector3 position, Color color, float radius, float duration)
	{
		for (int i = 0; i < Segments; i++)
		{
			// The circle is split into 16 steps of 2π/16 (22.5°). On the last step b reaches 2π,
			// which closes the circle.
			float a = i * 2f * Mathf.PI / Segments;
			float b = (i + 1) * 2f * Mathf.PI / Segments;
			Vector3 p = new Vector3(Mathf.Cos(a), Mathf.Sin(a), 0f) * radius;
			Vector3 q = new Vector3(Mathf.Cos(b), Mathf.Sin(b), 0f) * radius;
			Debug.DrawLine(position + p, position + q, color, duration);
			// The same xy-plane point is swizzled into the xz and yz planes, so all three circles
			// share radius and segments.
			Debug.DrawLine(position + new Vector3(p.x, 0f, p.y), position + new Vector3(q.x, 0f, q.y), color, duration);
			Debug.DrawLine(position + new Vector3(0f, p.x, p.y), position + new Vector3(0f, q.x, q.y), color, duration);
		}
	}
}
