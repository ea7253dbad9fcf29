/*
 * Turns up to five fog layers into fixed-size float and vector arrays and sets them as global
 * shader values under _BTF names, so any shader reading those names sees them. Start fills the
 * arrays once. Each LateUpdate refills them unless permanent is set, then pushes all arrays and
 * the on/off flag again. CloneGlobalFogs can overwrite layersOfFog from enabled GlobalFog
 * components on the same object. Its values reach the shader only on the next recalculation, so
 * with permanent set, changes made after Start are not sent.
 */
using UnityEngine;

[Beebyte.Obfuscator.Skip]
[ExecuteInEditMode]
[RequireComponent (typeof(Camera))]
[AddComponentMenu ("Image Effects/Rendering/Billboard Tree Fog")]
public class BillboardTreeFog : MonoBehaviour {

	[System.Serializable]
	public class FogLayer {
		/// <summary>
		/// Entered as a percentage: it is multiplied by 0.01 before sending, so 50 becomes 0.5.
		/// </summary>
		public float globalDensity;
		public float height;
		public Color fogColor;

		/// <summary>
		/// Sent as its reciprocal and also subtracted from the camera's far-corner distance, as
		/// computed in RecalculateShaderGlobals.
		/// </summary>
		public float startDistance = 200;
		public float heightScale = 30;
	}

    /// <summary>
    /// True sends 0 for _BTFEnabled; false sends 1.
    /// </summary>
    [Header("Включен или отключен туман на деревьях")]
    public bool doNotFog = false;

    /// <summary>
    /// When true, LateUpdate skips recalculation, so the shader keeps the values computed in Start
    /// even if layersOfFog changes later.
    /// </summary>
    [Header("Да, если нельзя менять во время проигрывания")]
    public bool permanent = false;

	/// <summary>
	/// Fixed size of the arrays sent to the shader; layersOfFog entries past this are not sent.
	/// </summary>
	const int MAX_FOG_LAYERS = 5;

    [Header("Не более 6 слоев тумана для деревьев")]
    public FogLayer[] layersOfFog = new FogLayer[MAX_FOG_LAYERS];

	/// <summary>
	/// Shader-side copies, always MAX_FOG_LAYERS long, so each global array set has the same length
	/// every frame.
	/// </summary>
	float[] globalDensity = new float[MAX_FOG_LAYERS];
	Vector4[] startDistance = new Vector4[MAX_FOG_LAYERS];
	Vector4[] paramHeight = new Vector4[MAX_FOG_LAYERS];
	Vector4[] colorVector = new Vector4[MAX_FOG_LAYERS];

	/// <summary>
	/// Copies only enabled GlobalFog components, in component order, and stops at MAX_FOG_LAYERS
	/// or at the end of layersOfFog.
	/// Assumes every layersOfFog slot is non-null.
	/// </summary>
	public void CloneGlobalFogs() {
		int iter = 0;
		GlobalFog[] globalFogs = base.GetComponents<GlobalFog>();
		foreach (GlobalFog globalFog in globalFogs) {
			if (iter == MAX_FOG_LAYERS || iter == layersOfFog.Length) {
				break;
			}

			if (!globalFog.enabled) {
				continue;
			}

			layersOfFog[iter].startDistance = globalFog.startDistance; 
			layersOfFog[iter].globalDensity = globalFog.globalDensity; 
			layersOfFog[iter].heightScale = globalFog.heightScale; 
			layersOfFog[iter].height = globalFog.height; 
			layersOfFog[iter].fogColor = globalFog.globalFogColor; 

			++iter;
		}

		//set globalDensity for unactive fog layer to 0% for not using this layers
		for (int i = iter; i < layersOfFog.Length; ++i) {
			layersOfFog[i].globalDensity = 0;
		}
	}

	/// <summary>
	/// Refills the shader arrays from layersOfFog only when calculateConstants is true; false
	/// leaves the previous values in place.
	/// </summary>
	void RecalculateShaderGlobals (bool calculateConstants) {
		if (calculateConstants) {
			Camera camera = GetComponent<Camera>();
			Transform camtr = camera.transform;
			float camNear = camera.nearClipPlane;
			float camFar = camera.farClipPlane;
			float camFov = camera.fieldOfView;
			float camAspect = camera.aspect;

			// camScale is the distance from the camera to a far-plane corner: the near-plane
			// corner vector scaled by far/near. Example: fov 60, aspect 1, near 1, far 1000 gives
			// tan 30° ≈ 0.577, a corner length of √(1 + 0.333 + 0.333) ≈ 1.291, and a camScale of
			// about 1291.
			float hfar = camFov * 0.5f;
			Vector3 ToRight = camtr.right * camNear * Mathf.Tan(hfar * Mathf.Deg2Rad) * camAspect;
			Vector3 ToTop = camtr.up * camNear * Mathf.Tan(hfar * Mathf.Deg2Rad);
			Vector3 TopLeft = (camtr.forward * camNear - ToRight + ToTop);
			float camScale = TopLeft.magnitude * camFar / camNear;

			for (int i = 0, length = Mathf.Min(layersOfFog.Length, MAX_FOG_LAYERS); i < length; ++i) {
				globalDensity[i] = layersOfFog[i].globalDensity * 0.01f;
				// x holds 1/startDistance and y holds the far-corner distance minus startDistance;
				// startDistance 200 with camScale 1291 gives (0.005, 1091, 0, 0).
				startDistance[i] = new Vector4(1 / layersOfFog[i].startDistance, camScale - layersOfFog[i].startDistance);
				// heightScale 30 gives a y of about 0.0333.
				paramHeight[i] = new Vector4(layersOfFog[i].height, 1 / layersOfFog[i].heightScale);
				colorVector[i] = new Vector4 (layersOfFog[i].fogColor.r, layersOfFog[i].fogColor.g, layersOfFog[i].fogColor.b, layersOfFog[i].fogColor.a);
			}

			// With fewer than five layers, the trailing slots get density 0; their other arrays
			// keep what they held before, which is zero vectors if they were never set.
			for (int i = layersOfFog.Length; i < MAX_FOG_LAYERS; ++i) {
				globalDensity[i] = 0;
			}
		}
	}


	void Start () {
		RecalculateShaderGlobals (true);
	}

	/// <summary>
	/// Globals are pushed every frame, including frames where nothing was recalculated.
	/// </summary>
	void LateUpdate () {
		RecalculateShaderGlobals (!permanent);
		
		AssignShaderGlobals ();
	}

	//Add material Fog params
	void AssignShaderGlobals () {
		Shader.SetGlobalFloat ("_BTFEnabled", doNotFog ? 0.0f : 1.0f);
		Shader.SetGlobalVectorArray ("_BTFColorVector", colorVector);
		Shader.SetGlobalVectorArray ("_BTFStartDistance", startDistance);
		Shader.SetGlobalFloatArray ("_BTFGlobalDensity", globalDensity);
		Shader.SetGlobalVectorArray ("_BTFY", paramHeight);
	}
}
