/*
 * Sets the camera's view distance from a graphics quality level and scales two fog start distances
 * and the terrain tree distance to match. Start stores the camera's initial far plane and each
 * fog's start as a fraction of it, then reads the quality setting. Changing Quality or
 * VisibilityAddition recomputes the length as cameraFarClipPlane[Quality] plus the addition. That
 * length goes to the camera, both fogs, every active terrain and the static
 * MaximumViewingDistance.
 */
using UnityEngine;
using Beebyte.Obfuscator;

[Skip]
public class CameraQualityScript : MonoBehaviour
{
	public static CameraQualityScript Ref;
	
	[Header("Дальность камеры в зависимости от ступени качества")]
	public float[] cameraFarClipPlane; // configured in inspector; count should be equal to quality ranges for vision distance
	
	[Header("ПЕРВЫЙ скрипт тумана")]
	public GlobalFog globalFog1;
	[Header("ВТОРОЙ скрипт тумана")]
	public GlobalFog globalFog2;

	[Header("Ступени качества тумана")]
	public GlobalFogQualitySettings[] qualityStages;
	
	float VisibilityAdditionValue;
	
	Camera camera; // camera on which the script is attached
	float[] fogPercents; // in range (0 - 1) defines where fog should be fully disabled
	
	int QualityValue = -1;
	
	/// <summary>
	/// The setter does nothing when the value is unchanged; the -1 start value differs from every
	/// valid index, so the first valid setting always triggers an update. The value indexes
	/// cameraFarClipPlane, so it must lie within that array.
	/// </summary>
	int Quality
	{
		get
		{
			return QualityValue;
		}
		
		set
		{
			if (value != QualityValue)
			{
				QualityValue = value;
				UpdateVisionDistance();
			}
		}
	}
	
	/// <summary>
	/// Extra distance on top of the quality-based far plane; each change recomputes the camera, fog
	/// and tree distances at once.
	/// </summary>
	public float VisibilityAddition
	{
		get
		{
			return VisibilityAdditionValue;
		}
		
		set
		{
			if (VisibilityAdditionValue != value)
			{
				VisibilityAdditionValue = value;
				UpdateVisionDistance();
			}
		}
	}

	public float MaximumVisibilityDistance
	{
		get
		{
			return cameraFarClipPlane[Quality] + VisibilityAddition;
		}
	}

	[Header("Привязано к графической настройке")]
	public string graphicSetting = "vision";

	float baseViewDistance = 900;
	
	public static float MaximumViewingDistance = 900;

	void Start ()
    {
		Ref = this;
		PrepareBaseValues();
		SetupQuality();
	}

	public void SetupQuality()
	{
		int value = GameSettings.GetGraphicSetting(this.graphicSetting, false);//define quality value from settings
		Quality = value;
	}
	
    void PrepareBaseValues ()
    {
        camera = GetComponent<Camera>();
		
		baseViewDistance = camera.farClipPlane;

		fogPercents = new float[2];
		// The fractions keep each fog at the same position relative to the view distance. For
		// example, a far plane of 900 and a fog start of 450 give 0.5, so a later length of 1200
		// puts that fog's start at 600.
		fogPercents[0] = globalFog1.startDistance / baseViewDistance;
		fogPercents[1] = globalFog2.startDistance / baseViewDistance;

		btf = GetComponent<BillboardTreeFog>();
	}
	
	void UpdateVisionDistance()
	{
		float baseLength = cameraFarClipPlane[Quality];
		float addition = VisibilityAddition;
		
		UpdateVisionDistanceTo(baseLength + addition);
	}
	
	BillboardTreeFog btf;
	
	void UpdateVisionDistanceTo(float length)
	{
		MaximumViewingDistance = length;
		camera.farClipPlane = length;
		globalFog1.startDistance = fogPercents[0] * length;
		globalFog2.startDistance = fogPercents[1] * length;
		
		foreach (Terrain terr in Terrain.activeTerrains)
			terr.treeDistance = length+20; // must extend over 20 meters for trees to be shown correctly
			
		if (btf != null) btf.CloneGlobalFogs();
	}

	[System.Serializable]
	public class GlobalFogQualitySettings
	{
		[Header("Параметры для ПЕРВОГО скрипта")]
		public float gf1StartDistance = 870;
		public float gf1GlobalDensity = 1.9f;
		[Header("Параметры для ВТОРОГО скрипта")]
		public float gf2StartDistance = 870;
		public float gf2GlobalDensity = 1.9f;
	}
}
