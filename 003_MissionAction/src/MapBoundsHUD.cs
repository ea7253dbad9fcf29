/*
 * Shows a map-bounds warning while HitDetector reports the player in a danger zone. It subscribes
 * in Awake and unsubscribes in OnDestroy, so it keeps reacting while inactive; Init hides the
 * warning.
 */
using UnityEngine;

//Serves to display warning about map bounds
public class MapBoundsHUD : ModernBehaviour
{
	[SerializeField]
	private GameObject WarningObject;

	void Awake()
	{
		HitDetector.OnDangerZoneEntered += ShowWarning;
		HitDetector.OnDangerZoneExited += HideWarning;
		Init();
	}

	void OnDestroy()
	{
		HitDetector.OnDangerZoneEntered -= ShowWarning;
		HitDetector.OnDangerZoneExited -= HideWarning;
	}

	public void Init()
	{
		HideWarning();
	}

	private void ShowWarning()
	{
		WarningObject.SetActive(true);
	}

	private void HideWarning()
	{
		WarningObject.SetActive(false);
	}

	
}
