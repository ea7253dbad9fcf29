/*
 * Holds a shared aim point and layer in static fields; Update does nothing.
 */
using UnityEngine;

public class AimAxisAim : MonoBehaviour
{
	public static Vector3 Aim = Vector3.zero;
	public static int AimLayer = 0;

	void Update()
	{
	}
}
