/*
 * Exposes the helicopter material preset asset through a static Instance, which the first instance
 * to wake claims.
 */
using UnityEngine;

public class QualitySettingsPresetManager : MonoBehaviour
{
    public MaterialPresetsScriptableObject helicopterMaterialPresets;
    public static QualitySettingsPresetManager Instance;

    private void Awake()
    {
	    if (null == Instance)
		{
			Instance = this;
		}
    }

    private void OnDestroy()
    {
        Instance = null;
    }
}
