/*
 * Lazily caches the main camera and maps world points to viewport coordinates with the screen
 * centre at the origin.
 */
using UnityEngine;

public class CameraSimpleHolder {

	Camera _Camera;
	public Camera Camera {
		get {
			if (!_Camera) {
				_Camera = Camera.main;
			}
			return _Camera;
		}
	}

	public Vector3 ConvertToViewport(Vector3 worldPoint) {
		return Camera.WorldToViewportPoint(worldPoint) - new Vector3(0.5f, 0.5f);
	}

}
