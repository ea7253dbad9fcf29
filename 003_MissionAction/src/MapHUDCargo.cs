/*
 * Keeps tactical-map icons for deployed cargo in step with deploy and undeploy notifications.
 * Icons are spawned under BigCargoParent, placed with MapHUD's tactical-map transform and stored
 * per cargo transform, so an undeploy can recycle the matching icon.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class MapHUDCargo : MonoBehaviour
{
	[SerializeField]
	private RectTransform BigCargoParent = null;

	[SerializeField]
	private GameObject PrefabTacticalCargo = null;

	[SerializeField]
	private Sprite AmmoTacticalSprite = null;

	[SerializeField]
	private Sprite RepairTacticalSprite = null;

	private MapHUD MapHUD;

	private Dictionary<Transform, RectTransform> BigCargoIcons = new Dictionary<Transform, RectTransform>();

	private void Awake()
	{
		MapHUD = GetComponent<MapHUD>();

		BattlefieldNotificationCenter _center = BattlefieldNotificationCenter.Instance;
		_center.CargoWasDeployed.AddListener(OnCargoWasDeployed);
		_center.CargoWasUndeployed.AddListener(OnCargoWasUndeployed);
	}

	private void OnDestroy()
	{
		BattlefieldNotificationCenter _center = BattlefieldNotificationCenter.Instance;
		if (_center != null)
		{
			_center.CargoWasDeployed.RemoveListener(OnCargoWasDeployed);
			_center.CargoWasUndeployed.RemoveListener(OnCargoWasUndeployed);
		}
	}

	private void OnCargoWasDeployed(CargoBehaviour cargo)
	{
		// Only the current team's cargo gets an icon, and not while it lies inside that team's
		// base immunity area.
		if (cargo.cargoTeam == PlayerData.CurrentTeam && !BaseHelipad.IsInsideBaseImmunity(cargo.cargoTeam, cargo.transform.position))
			AddTacticalCargo(cargo);
	}

	private void OnCargoWasUndeployed(CargoBehaviour cargo)
	{
		DeleteAllCargo(cargo.transform);
	}

	private void AddTacticalCargo(CargoBehaviour cargo)
	{
		// The amrep type shows the repair sprite; every other type shows the ammo sprite.
		var sprite = cargo.cargoType == CargoBehaviour.CargoType.amrep ? RepairTacticalSprite : AmmoTacticalSprite;
		var obj = PrefabTacticalCargo.Spawn(BigCargoParent);
		var objRP = obj.GetComponent<RectTransform>();
		objRP.anchoredPosition = MapHUD.TransformToUI(cargo.transform.position, true);
		objRP.GetComponent<Image>().overrideSprite = sprite;
		objRP.GetComponent<Image>().enabled = true;

		// Dictionary.Add throws on a duplicate key, so the same cargo must be undeployed before
		// another icon can be added for it.
		BigCargoIcons.Add(cargo.transform, objRP);
	}

	private void DeleteAllCargo(Transform cargoTransform)
	{
		RectTransform _tacticalCargo = null;
		// Undeploys of cargo that never got an icon, such as enemy or in-base cargo, do nothing
		// here.
		if (BigCargoIcons.TryGetValue(cargoTransform, out _tacticalCargo))
		{
			_tacticalCargo.Recycle();
			BigCargoIcons.Remove(cargoTransform);
		}
	}
}
