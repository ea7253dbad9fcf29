/*
 * Tracks warriors, turrets and vehicles on two map layers: TroopsIcons holds minimap icons and
 * BigTroopsIcons holds tactical icons, each keyed by the unit's Transform. Notification-center
 * events, wired in Awake and unwired in OnDestroy, decide by ownership, team and paint state
 * whether a unit gets an icon on either layer. DelTroop clears both layers at once. Each added
 * unit gets a MoveNotificator, created if missing, whose PositionWasChanged event drives
 * ChangeTroop to reposition whatever icons the unit has.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(MapHUD))]
public class MapHUDTroops : MonoBehaviour
{
	[SerializeField]
	private RectTransform TroopsParent;

	[SerializeField]
	private GameObject TroopPrefab;

	[SerializeField]
	private GameObject EnemyTroopPrefab;

	[SerializeField]
	private RectTransform BigTroopsParent;

	[SerializeField]
	private GameObject TacticalSoldierPrefab;

	[SerializeField]
	private Sprite TacticalManpadFriend;

	[SerializeField]
	private Sprite TacticalManpadEnemy;

	[SerializeField]
	private Sprite TacticalRPGFriend;

	[SerializeField]
	private Sprite TacticalRPGEnemy;

	[SerializeField]
	private Sprite TacticalMortarFriend;

	[SerializeField]
	private Sprite TacticalMortarEnemy;

	[SerializeField]
	private GameObject TacticalVehiclePrefab;

	[SerializeField]
	private Sprite TacticalVehicleFriend;

	[SerializeField]
	private Sprite TacticalVehicleEnemy;

	private MapHUD MapHUD;

	/// <summary>
	/// Minimap icons: the local player's own units are shown as friendly, and painted enemy
	/// warriors as enemy.
	/// </summary>
	private Dictionary<Transform, RectTransform> TroopsIcons = new Dictionary<Transform, RectTransform>();

	/// <summary>
	/// Tactical icons for warriors of type 1 and 2, turrets and vehicles, all spawned under
	/// BigTroopsParent.
	/// </summary>
	private Dictionary<Transform, RectTransform> BigTroopsIcons = new Dictionary<Transform, RectTransform>();

	private void OnWarriorWasAdded(WarriorController warrior)
	{
		// A warrior gets a minimap icon when the local player owns it, or when it is a
		// still-painted member of CurrentEnemyTeam. The tactical check below runs independently of
		// this one.
		int num = PhotonStarter.Ref.LocalPlayerId();
		if (warrior.OwnerID == num)
		{
			AddTroop(warrior.transform);
		}
		else if (warrior.StillPainted() && warrior.GetTeam() == PlayerData.CurrentEnemyTeam)
		{
			AddTroop(warrior.transform, false);
		}
		// Only types 1 and 2 get a tactical icon: always for the own team, and for others only
		// while painted.
		if (warrior.type == 2 || warrior.type == 1)
		{
			if (warrior.GetTeam() == PlayerData.CurrentTeam)
			{
				AddTacticalTroop(warrior);
			}
			else if (warrior.StillPainted())
			{
				AddTacticalTroop(warrior);
			}
		}
	}

	private void OnWarriorWasDeleted(WarriorController warrior)
	{
		int num = PhotonStarter.Ref.LocalPlayerId();
		// DelTroop does nothing for a Transform that is in neither dictionary, so passing a
		// warrior that never got an icon is harmless.
		if (warrior.OwnerID == num || warrior.StillPainted() || warrior.GetTeam() == PlayerData.CurrentTeam)
		{
			DelTroop(warrior.transform);
		}
	}

	private void OnWarriorWasPainted(WarriorController warrior)
	{
		if (warrior.GetTeam() == PlayerData.CurrentEnemyTeam)
		{
			// AddTroop logs and returns if the warrior already has a minimap icon.
			AddTroop(warrior.transform, false);
			if (warrior.type == 2 || warrior.type == 1)
			{
				if (warrior.StillPainted())
				{
					AddTacticalTroop(warrior);
				}
			}
		}
	}

	private void OnWarriorPaintExpired(WarriorController warrior)
	{
		// DelTroop clears both layers, so a painted enemy loses its tactical icon here too.
		if (warrior.GetTeam() == PlayerData.CurrentEnemyTeam)
		{
			DelTroop(warrior.transform);
		}
	}

	private void OnTurretWasAdded(DynamicTurret turret)
	{
		int num = PhotonStarter.Ref.LocalPlayerId();
		// Only a turret captured by the local player gets a friendly minimap icon. The tactical
		// mortar icon is added for the own team, or for others while painted.
		if (turret.CapturingPlayedID == num)
		{
			AddTroop(turret.transform);
		}
		if (turret.GetTeam() == PlayerData.CurrentTeam)
		{
			AddTacticalTroop(turret);
		}
		else if (turret.StillPainted())
		{
			AddTacticalTroop(turret);
		}
	}

	private void OnTurretWasDeleted(DynamicTurret turret)
	{
		DelTroop(turret.transform);
	}

	private void OnTurretWasPainted(DynamicTurret turret)
	{
		if (turret.GetTeam() == PlayerData.CurrentEnemyTeam)
		{
			// Painted turrets get only the tactical icon, never a minimap one.
			AddTacticalTroop(turret);
		}
	}

	private void OnTurretPaintExpired(DynamicTurret turret)
	{
		if (turret.GetTeam() == PlayerData.CurrentEnemyTeam)
		{
			DelTroop(turret.transform);
		}
	}

	private void OnVehicleStateChanged(Vehicle vehicle)
	{
		// Own-team vehicles are shown only while IsOnPath, and other teams' vehicles only while
		// painted. VehicleFinalStop is routed here too, so a stop re-runs the same decision.
		if (vehicle.GetTeam() == PlayerData.CurrentTeam)
		{
			if (vehicle.IsOnPath())
			{
				AddTacticalVehicle(vehicle);
			}
			else
			{
				DelTroop(vehicle.transform);
			}
		}
		else if (vehicle.StillPainted())
		{
			AddTacticalVehicle(vehicle);
		}
		else
		{
			DelTroop(vehicle.transform);
		}
	}

	private void OnVehicleWasPainted(Vehicle vehicle)
	{
		if (vehicle.team != PlayerData.CurrentTeam)
		{
			AddTacticalVehicle(vehicle);
		}
	}

	private void OnVehiclePaintExpired(Vehicle vehicle)
	{
		if (vehicle.team != PlayerData.CurrentTeam)
		{
			DelTroop(vehicle.transform);
		}
	}

	private void OnVehicleDead(Vehicle vehicle)
	{
		DelTroop(vehicle.transform);
	}

	/// <summary>
	/// friendly chooses TroopPrefab over EnemyTroopPrefab, and a Transform already present is
	/// logged and left unchanged. The listener is added once per icon, so a unit on both layers
	/// carries it twice.
	/// </summary>
	private void AddTroop(Transform troopTransform, bool friendly = true)
	{
		if (TroopsIcons.ContainsKey(troopTransform))
		{
			Debug.LogErrorFormat("MapHUDTroops.AddTroop: warrior {0} already added", troopTransform.name);
			return;
		}
		GameObject gameObject = friendly ? TroopPrefab.Spawn(TroopsParent) : EnemyTroopPrefab.Spawn(TroopsParent);
		RectTransform component = gameObject.GetComponent<RectTransform>();
		component.anchoredPosition = MapHUD.TransformToUI(troopTransform.position);
		TroopsIcons.Add(troopTransform, component);
		MoveNotificator moveNotificator = troopTransform.GetComponent<MoveNotificator>();
		if (null == moveNotificator)
		{
			moveNotificator = troopTransform.gameObject.AddComponent<MoveNotificator>();
		}
		moveNotificator.PositionWasChanged.AddListener(ChangeTroop);
	}

	private void AddTacticalTroop(DynamicTurret turret)
	{
		bool friendly = turret.GetTeam() == PlayerData.CurrentTeam;
		// Every turret uses the mortar sprites, chosen only by team.
		Sprite pic = (!friendly) ? TacticalMortarEnemy : TacticalMortarFriend;
		AddTacticalTroopWithSprite(turret.transform, pic);
	}

	private void AddTacticalTroop(WarriorController warrior)
	{
		bool friendly = warrior.GetTeam() == PlayerData.CurrentTeam;
		Sprite pic;
		// Type 1 selects the Manpad sprites; any other type, which from the callers means 2,
		// selects the RPG ones.
		if (warrior.type == 1)
		{
			pic = ((!friendly) ? TacticalManpadEnemy : TacticalManpadFriend);
		}
		else
		{
			pic = ((!friendly) ? TacticalRPGEnemy : TacticalRPGFriend);
		}
		AddTacticalTroopWithSprite(warrior.transform, pic);
	}

	private void AddTacticalTroopWithSprite(Transform troopTransform, Sprite pic)
	{
		if (BigTroopsIcons.ContainsKey(troopTransform))
		{
			Debug.LogErrorFormat("MapHUDTroops.AddTacticalTroopWithSprite: warrior {0} already added", troopTransform.name);
			return;
		}
		GameObject gameObject = TacticalSoldierPrefab.Spawn(BigTroopsParent);
		RectTransform component = gameObject.GetComponent<RectTransform>();
		component.anchoredPosition = MapHUD.TransformToUI(troopTransform.position, true);
		// overrideSprite changes what the Image draws without touching its sprite field, and the
		// Image is then enabled explicitly.
		component.GetComponent<Image>().overrideSprite = pic;
		component.GetComponent<Image>().enabled = true;
		BigTroopsIcons.Add(troopTransform, component);
		MoveNotificator moveNotificator = troopTransform.GetComponent<MoveNotificator>();
		if (null == moveNotificator)
		{
			moveNotificator = troopTransform.gameObject.AddComponent<MoveNotificator>();
		}
		moveNotificator.PositionWasChanged.AddListener(ChangeTroop);
	}

	private void AddTacticalVehicle(Vehicle vehicle)
	{
		Transform transform = vehicle.transform;
		Sprite pic = (vehicle.GetTeam() != PlayerData.CurrentTeam) ? TacticalVehicleEnemy : TacticalVehicleFriend;
		// Unlike AddTacticalTroopWithSprite, a duplicate returns without logging, because
		// OnVehicleStateChanged and OnVehicleWasPainted can add the same vehicle repeatedly.
		if (BigTroopsIcons.ContainsKey(transform))
		{
			return;
		}
		GameObject gameObject = TacticalVehiclePrefab.Spawn(BigTroopsParent);
		RectTransform component = gameObject.GetComponent<RectTransform>();
		component.anchoredPosition = MapHUD.TransformToUI(transform.position, true);
		component.GetComponent<Image>().overrideSprite = pic;
		component.GetComponent<Image>().enabled = true;
		BigTroopsIcons.Add(transform, component);
		MoveNotificator moveNotificator = transform.GetComponent<MoveNotificator>();
		if (null == moveNotificator)
		{
			moveNotificator = transform.gameObject.AddComponent<MoveNotificator>();
		}
		moveNotificator.PositionWasChanged.AddListener(ChangeTroop);
	}

	/// <summary>
	/// Each layer is looked up separately, so a unit present on one layer moves only that icon.
	/// BigTroopsIcons are always placed with the true argument.
	/// </summary>
	private void ChangeTroop(Transform troopTransform)
	{
		RectTransform value = null;
		if (TroopsIcons.TryGetValue(troopTransform, out value))
		{
			value.anchoredPosition = MapHUD.TransformToUI(troopTransform.position);
		}
		RectTransform value2 = null;
		if (BigTroopsIcons.TryGetValue(troopTransform, out value2))
		{
			value2.anchoredPosition = MapHUD.TransformToUI(troopTransform.position, true);
		}
	}

	/// <summary>
	/// The MoveNotificator stays on the unit. Only ChangeTroop is removed, once for each layer the
	/// unit was on, before that icon is recycled and its entry dropped.
	/// </summary>
	private void DelTroop(Transform troopTransform)
	{
		RectTransform value = null;
		if (TroopsIcons.TryGetValue(troopTransform, out value))
		{
			MoveNotificator component = troopTransform.GetComponent<MoveNotificator>();
			if (component)
			{
				component.PositionWasChanged.RemoveListener(ChangeTroop);
			}
			value.Recycle();
			TroopsIcons.Remove(troopTransform);
		}
		RectTransform value2 = null;
		if (BigTroopsIcons.TryGetValue(troopTransform, out value2))
		{
			MoveNotificator component2 = troopTransform.GetComponent<MoveNotificator>();
			if (component2)
			{
				component2.PositionWasChanged.RemoveListener(ChangeTroop);
			}
			value2.Recycle();
			BigTroopsIcons.Remove(troopTransform);
		}
	}

	private void Awake()
	{
		MapHUD = GetComponent<MapHUD>();
		BattlefieldNotificationCenter instance = BattlefieldNotificationCenter.Instance;
		instance.WarriorWasAdded.AddListener(OnWarriorWasAdded);
		instance.WarriorWasDeleted.AddListener(OnWarriorWasDeleted);
		instance.WarriorWasPainted.AddListener(OnWarriorWasPainted);
		instance.WarriorPaintRemoved.AddListener(OnWarriorPaintExpired);
		instance.TurretWasAdded.AddListener(OnTurretWasAdded);
		instance.TurretWasDeleted.AddListener(OnTurretWasDeleted);
		instance.TurretWasPainted.AddListener(OnTurretWasPainted);
		instance.TurretPaintRemoved.AddListener(OnTurretPaintExpired);
		instance.VehicleStateChanged.AddListener(OnVehicleStateChanged);
		// VehicleFinalStop shares the state-change handler.
		instance.VehicleFinalStop.AddListener(OnVehicleStateChanged);
		instance.VehicleWasPainted.AddListener(OnVehicleWasPainted);
		instance.VehiclePaintExpired.AddListener(OnVehiclePaintExpired);
		instance.VehicleWasDeleted.AddListener(OnVehicleDead);
	}

	private void OnDestroy()
	{
		BattlefieldNotificationCenter instance = BattlefieldNotificationCenter.Instance;
		// Unsubscription is skipped when the notification center instance is already null.
		if (instance != null)
		{
			instance.WarriorWasAdded.RemoveListener(OnWarriorWasAdded);
			instance.WarriorWasDeleted.RemoveListener(OnWarriorWasDeleted);
			instance.WarriorWasPainted.RemoveListener(OnWarriorWasPainted);
			instance.WarriorPaintRemoved.RemoveListener(OnWarriorPaintExpired);
			instance.TurretWasAdded.RemoveListener(OnTurretWasAdded);
			instance.TurretWasDeleted.RemoveListener(OnTurretWasDeleted);
			instance.TurretWasPainted.RemoveListener(OnTurretWasPainted);
			instance.TurretPaintRemoved.RemoveListener(OnTurretPaintExpired);
			instance.VehicleStateChanged.RemoveListener(OnVehicleStateChanged);
			instance.VehicleFinalStop.RemoveListener(OnVehicleStateChanged);
			instance.VehicleWasPainted.RemoveListener(OnVehicleWasPainted);
			instance.VehiclePaintExpired.RemoveListener(OnVehiclePaintExpired);
			instance.VehicleWasDeleted.RemoveListener(OnVehicleDead);
		}
	}
}
