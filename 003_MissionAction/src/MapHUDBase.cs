/*
 * Shows the home-base marker on the minimap and the tactical map, hidden at first and placed at
 * the local helicopter's start position once its added notification arrives.
 */
using UnityEngine;

[RequireComponent(typeof(MapHUD))]
public class MapHUDBase : MonoBehaviour
{
	[SerializeField]
	private RectTransform BaseImage = null;

	[SerializeField]
	private RectTransform BigBaseImage = null;

	private MapHUD MapHUD;

	private void OnPhotonLocalHelicopterAdded(PhotonLocalHelicopter plh)
	{
		// Needs MapHUD already initialized; before that TransformToUI yields zero.
		BaseImage.anchoredPosition = MapHUD.TransformToUI(plh.StartPosition());
		BaseImage.gameObject.SetActiveWithTest(true);

		BigBaseImage.anchoredPosition = MapHUD.TransformToUI(plh.StartPosition(), true);
		BigBaseImage.gameObject.SetActiveWithTest(true);
	}

	private void Awake()
	{
		MapHUD = GetComponent<MapHUD>();
		BattlefieldNotificationCenter.Instance.PhotonLocalHelicopterWasAdded.AddListener(OnPhotonLocalHelicopterAdded);

		BaseImage.gameObject.SetActiveWithTest(false);
		BigBaseImage.gameObject.SetActiveWithTest(false);
	}

	private void OnDestroy()
	{
		if (BattlefieldNotificationCenter.Instance != null)
			BattlefieldNotificationCenter.Instance.PhotonLocalHelicopterWasAdded.RemoveListener(OnPhotonLocalHelicopterAdded);
	}
}
