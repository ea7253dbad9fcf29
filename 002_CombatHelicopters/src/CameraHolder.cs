/*
 * Exposes the camera and world-to-viewport conversion of its own CameraSimpleHolder instance by
 * forwarding both calls to it.
 */
using UnityEngine;
using CombatHelicopters.HeliborneCommon.Utils.ModernBehaviour;

public class CameraHolder : ModernBehaviour
{
	private CameraSimpleHolder Holder = new CameraSimpleHolder();

	public Camera Camera
	{
		get { return Holder.Camera; }
	}
	
	public Vector3 ConvertToViewport (Vector3 worldPoint)
	{
		return Holder.ConvertToViewport(worldPoint);
	}
}
