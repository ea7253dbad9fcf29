/*
 * Finds the main camera and converts world positions into viewport coordinates centred on the
 * screen middle. The component delegates to a plain holder object, so code outside a MonoBehaviour
 * can share the same lookup and conversion.
 */
using UnityEngine;

public class CameraHolder : ModernBehaviour
{
	private CameraSimpleHolder Holder = new CameraSimpleHolder();

	public Camera Camera
	{
			get
			{
					return Holder.Camera;
			}
	}

	public Vector3 ConvertToViewport(Vector3 worldPoint)
	{
			return Holder.ConvertToViewport(worldPoint);
	}
}

public class CameraSimpleHolder
{
	private Camera _Camera;
	public Camera Camera
	{
			get
			{
					// Unity's overloaded bool test also treats a destroyed camera as missing, so a
					// new Camera.main is fetched after a scene change.
					if (!_Camera)
					{
							_Camera = Camera.main;
					}
					return _Camera;
			}
	}

	public Vector3 ConvertToViewport(Vector3 worldPoint)
	{
			// Subtracting 0.5 moves the origin to the screen centre, so the centre maps to (0,0)
			// and the corners to ±0.5; z keeps its depth.
			return Camera.WorldToViewportPoint(worldPoint) - new Vector3(0.5f, 0.5f);
	}
}
