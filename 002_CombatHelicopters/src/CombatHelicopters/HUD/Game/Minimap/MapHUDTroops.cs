/*
 * Keeps minimap icons for warriors, turrets and vehicles in step with battlefield notification
 * events. Two dictionaries keyed by the unit's Transform hold the icons: small ones under
 * TroopsParent and tactical ones under BigTroopsParent. Each event handler uses team, owner and
 * painted state to choose between adding and deleting. Every add spawns an icon, places it through
 * MapHUD.TransformToUI and hooks ChangeTroop to a MoveNotificator on the unit, so the icon follows
 * it. DelTroop undoes this for both dictionaries, and Awake and OnDestroy pair the event
 * subscriptions.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using System.Collections.Generic;
using CombatHelicopters.HeliborneCommon.Utils;
using CombatHelicopters.Photon;

namespace CombatHelicopters.HUD.Game.Minimap {
	/// <summary>
	/// Awake reads the MapHUD from the same GameObject for every coordinate conversion.
	/// </summary>
	[RequireComponent(typeof(MapHUD))]
	public sealed class MapHUDTroops : MonoBehaviour {
		/// <summary>
		/// Parent of the small icons held in _troopsIcons.
		/// </summary>
		[SerializeField]
		RectTransform TroopsParent;
		/// <summary>
		/// Parent of the tactical icons held in _bigTroopsIcons.
		/// </summary>
		[SerializeField]
		RectTransform BigTroopsParent;

		[Space]
		[SerializeField]
		GameObject TroopPrefab;
		[SerializeField]
		GameObject EnemyTroopPrefab;
		[SerializeField]
		GameObject TacticalSoldierPrefab;
		/// <summary>
		/// Warriors and turrets share TacticalSoldierPrefab, and AddTacticalTroopWithSprite swaps
		/// the sprite on it; vehicles use this prefab and are only tinted.
		/// </summary>
		[SerializeField]
		GameObject TacticalVehiclePrefab;

		[Space]
		[SerializeField]
		Color FriendColor = Color.green;
		[SerializeField]
		Color EnemeyColor = Color.red;

		[Space]
		[SerializeField]
		Sprite TacticalManpadImage;
		/// <summary>
		/// FormerlySerializedAs lets data serialized under the name TacticalRPG load into this
		/// field.
		/// </summary>
		[FormerlySerializedAs("TacticalRPG")]
		[Space]
		[SerializeField]
		Sprite TacticalRPGImage;
		[FormerlySerializedAs("TacticalMortar")]
		[Space]
		[SerializeField]
		Sprite TacticalMortarImage;

		/// <summary>
		/// Each unit Transform has at most one small icon; a second add is logged and ignored.
		/// </summary>
		readonly Dictionary<Transform, RectTransform> _troopsIcons = new Dictionary<Transform, RectTransform>();
		/// <summary>
		/// Each unit Transform has at most one tactical icon, shared by warriors, turrets and
		/// vehicles, and DelTroop clears both dictionaries together.
		/// </summary>
		readonly Dictionary<Transform, RectTransform> _bigTroopsIcons = new Dictionary<Transform, RectTransform>();

		private MapHUD _mapHUD;

		/// <summary>
		/// The events are static, so each subscription here is removed in OnDestroy; otherwise they
		/// would keep calling handlers of a destroyed object.
		/// </summary>
		private void Awake() {
			_mapHUD = GetComponent<MapHUD>();

			Maps.BattlefieldNotificationCenter.WarriorWasAdded += OnWarriorWasAdded;
			Maps.BattlefieldNotificationCenter.WarriorWasDeleted += OnWarriorWasDeleted;
			Maps.BattlefieldNotificationCenter.WarriorWasPainted += OnWarriorWasPainted;
			Maps.BattlefieldNotificationCenter.WarriorPaintWasRemoved += OnWarriorPaintExpired;

			Maps.BattlefieldNotificationCenter.TurretWasAdded += OnTurretWasAdded;
			Maps.BattlefieldNotificationCenter.TurretWasDeleted += OnTurretWasDeleted;
			Maps.BattlefieldNotificationCenter.TurretWasPainted += OnTurretWasPainted;
			Maps.BattlefieldNotificationCenter.TurretPaintWasRemoved += OnTurretPaintExpired;

			Maps.BattlefieldNotificationCenter.VehicleStateChanged += OnVehicleStateChanged;
			// A final stop runs the same rules as a state change, so a friendly vehicle that is no
			// longer on its path loses its icon.
			Maps.BattlefieldNotificationCenter.VehicleFinalStop += OnVehicleStateChanged;
			Maps.BattlefieldNotificationCenter.VehicleWasPainted += OnVehicleWasPainted;
			Maps.BattlefieldNotificationCenter.VehiclePaintExpired += OnVehiclePaintExpired;
			Maps.BattlefieldNotificationCenter.VehicleWasDeleted += OnVehicleDead;
		}

		private void OnDestroy() {
			Maps.BattlefieldNotificationCenter.WarriorWasAdded -= OnWarriorWasAdded;
			Maps.BattlefieldNotificationCenter.WarriorWasDeleted -= OnWarriorWasDeleted;
			Maps.BattlefieldNotificationCenter.WarriorWasPainted -= OnWarriorWasPainted;
			Maps.BattlefieldNotificationCenter.WarriorPaintWasRemoved -= OnWarriorPaintExpired;

			Maps.BattlefieldNotificationCenter.TurretWasAdded -= OnTurretWasAdded;
			Maps.BattlefieldNotificationCenter.TurretWasDeleted -= OnTurretWasDeleted;
			Maps.BattlefieldNotificationCenter.TurretWasPainted -= OnTurretWasPainted;
			Maps.BattlefieldNotificationCenter.TurretPaintWasRemoved -= OnTurretPaintExpired;

			Maps.BattlefieldNotificationCenter.VehicleStateChanged -= OnVehicleStateChanged;
			Maps.BattlefieldNotificationCenter.VehicleFinalStop -= OnVehicleStateChanged;
			Maps.BattlefieldNotificationCenter.VehicleWasPainted -= OnVehicleWasPainted;
			Maps.BattlefieldNotificationCenter.VehiclePaintExpired -= OnVehiclePaintExpired;
			Maps.BattlefieldNotificationCenter.VehicleWasDeleted -= OnVehicleDead;
		}

		/// <summary>
		/// The small icon goes to the local player's own warriors, or to painted warriors of
		/// CurrentEnemyTeam. Tactical icons cover types 1 and 2 only: own team always, any other
		/// team only while painted. For example, a painted enemy of type 1 gets an enemy small icon
		/// and a ManPad tactical icon in EnemeyColor.
		/// </summary>
		private void OnWarriorWasAdded(WarriorController warrior) {
			var localPlayerId = PhotonStarter.Ref.LocalPlayerId();
			if(warrior.OwnerID == localPlayerId) {
				AddTroop(warrior.transform);
			} else if(warrior.StillPainted() && warrior.GetTeam() == PlayerData.CurrentEnemyTeam) {
				AddTroop(warrior.transform, false);
			}

			if(warrior.type == 2 || warrior.type == 1) {
				if(warrior.GetTeam() == PlayerData.CurrentTeam) {
					AddTacticalTroop(warrior);
				} else {
					if(warrior.StillPainted()) {
						AddTacticalTroop(warrior);
					}
				}
			}
		}

		private void OnWarriorWasDeleted(WarriorController warrior) {
			var localPlayerId = PhotonStarter.Ref.LocalPlayerId();
			// Only owned, painted or own-team warriors are passed on; DelTroop does nothing for a
			// Transform held in neither dictionary.
			if(warrior.OwnerID == localPlayerId || warrior.StillPainted() || warrior.GetTeam() == PlayerData.CurrentTeam) {
				DelTroop(warrior.transform);
			}
		}

		/// <summary>
		/// Paint only matters for CurrentEnemyTeam; if the small icon already exists, AddTroop logs
		/// and returns.
		/// </summary>
		private void OnWarriorWasPainted(WarriorController warrior) {
			if(warrior.GetTeam() != PlayerData.CurrentEnemyTeam)
				return;

			AddTroop(warrior.transform, false);

			if(warrior.type == 2 || warrior.type == 1) {
				if(warrior.StillPainted()) {
					AddTacticalTroop(warrior);
				}
			}
		}

		/// <summary>
		/// DelTroop drops both the small and the tactical icon of the warrior.
		/// </summary>
		private void OnWarriorPaintExpired(WarriorController warrior) {
			if(warrior.GetTeam() == PlayerData.CurrentEnemyTeam) {
				DelTroop(warrior.transform);
			}
		}

		/// <summary>
		/// A small icon appears only when the local player is the capturing player. The tactical
		/// icon follows the same team-or-painted rule as warriors and always uses the mortar
		/// sprite.
		/// </summary>
		private void OnTurretWasAdded(DynamicTurret turret) {
			var localPlayerId = PhotonStarter.Ref.LocalPlayerId();
			if(turret.CapturingPlayedID == localPlayerId) {
				AddTroop(turret.transform);
			}

			if(turret.GetTeam() == PlayerData.CurrentTeam) {
				AddTacticalTroop(turret);
			} else {
				if(turret.StillPainted()) {
					AddTacticalTroop(turret);
				}
			}
		}

		private void OnTurretWasDeleted(DynamicTurret turret) {
			DelTroop(turret.transform);
		}

		/// <summary>
		/// Unlike warriors, a painted enemy turret gets only a tactical icon, not a small one.
		/// </summary>
		private void OnTurretWasPainted(DynamicTurret turret) {
			if(turret.GetTeam() == PlayerData.CurrentEnemyTeam) {
				AddTacticalTroop(turret);
			}
		}

		private void OnTurretPaintExpired(DynamicTurret turret) {
			if(turret.GetTeam() == PlayerData.CurrentEnemyTeam) {
				DelTroop(turret.transform);
			}
		}

		/// <summary>
		/// Own-team vehicles are shown only while IsOnPath is true, and others only while still
		/// painted. Repeated state changes are harmless because AddTacticalVehicle returns when an
		/// icon already exists.
		/// </summary>
		private void OnVehicleStateChanged(Vehicle vehicle) {
			if(vehicle.GetTeam() == PlayerData.CurrentTeam) {
				if(vehicle.IsOnPath()) {
					AddTacticalVehicle(vehicle);
				} else {
					DelTroop(vehicle.transform);
				}
			} else {
				if(vehicle.StillPainted()) {
					AddTacticalVehicle(vehicle);
				} else {
					DelTroop(vehicle.transform);
				}
			}
		}

		private void OnVehicleWasPainted(Vehicle vehicle) {
			// The raw team field is compared with CurrentTeam cast to int, so any vehicle not on
			// the current team gets an icon on paint.
			if(vehicle.team != (int)PlayerData.CurrentTeam) {
				AddTacticalVehicle(vehicle);
			}
		}

		private void OnVehiclePaintExpired(Vehicle vehicle) {
			if(vehicle.team != (int)PlayerData.CurrentTeam) {
				DelTroop(vehicle.transform);
			}
		}

		private void OnVehicleDead(Vehicle vehicle) {
			DelTroop(vehicle.transform);
		}

		/// <summary>
		/// The icon comes from Spawn and is given back with Recycle in DelTroop. Its first position
		/// is set here, and later positions come from ChangeTroop.
		/// </summary>
		private void AddTroop(Transform troopTransform, bool friendly = true) {
			if(_troopsIcons.ContainsKey(troopTransform)) {
				Debug.LogErrorFormat("MapHUDTroops.AddTroop: warrior {0} already added", troopTransform.name);
				return;
			}

			RectTransform troopIcon = (!friendly ? EnemyTroopPrefab : TroopPrefab).Spawn(TroopsParent).GetComponent<RectTransform>();
			troopIcon.anchoredPosition = _mapHUD.TransformToUI(troopTransform.position);
			_troopsIcons.Add(troopTransform, troopIcon);

			// A MoveNotificator is added when the unit has none, so every tracked unit can report
			// moves; its PositionWasChanged passes the unit Transform to ChangeTroop.
			var troopMoveNotificator = troopTransform.GetComponent<MoveNotificator>();
			if(troopMoveNotificator == null) {
				troopMoveNotificator = troopTransform.gameObject.AddComponent<MoveNotificator>();
			}
			troopMoveNotificator.PositionWasChanged.AddListener(ChangeTroop);
		}

		private void AddTacticalTroop(DynamicTurret turret) {
			Color color = turret.GetTeam() == PlayerData.CurrentTeam ? FriendColor : EnemeyColor;

			AddTacticalTroopWithSprite(turret.transform, TacticalMortarImage, color);
		}

		private void AddTacticalTroop(WarriorController warrior) {
			Color color = warrior.GetTeam() == PlayerData.CurrentTeam ? FriendColor : EnemeyColor;
			// Type 1 gets the ManPad sprite; every other type reaching here, which from the
			// callers is type 2, gets the RPG sprite.
			Sprite image = warrior.type == 1 ? TacticalManpadImage : TacticalRPGImage;

			AddTacticalTroopWithSprite(warrior.transform, image, color);
		}

		/// <summary>
		/// Passing true to TransformToUI places the icon in big-map coordinates. Sprite, color and
		/// enabled are all set, so the icon never depends on the state its spawned instance came
		/// with.
		/// </summary>
		private void AddTacticalTroopWithSprite(Transform troopTransform, Sprite image, Color color) {
			if(_bigTroopsIcons.ContainsKey(troopTransform)) {
				Debug.LogErrorFormat("MapHUDTroops.AddTacticalTroopWithSprite: warrior {0} already added", troopTransform.name);
				return;
			}

			RectTransform troopIcon = TacticalSoldierPrefab.Spawn(BigTroopsParent).GetComponent<RectTransform>();
			troopIcon.anchoredPosition = _mapHUD.TransformToUI(troopTransform.position, true);
			var mapImage = troopIcon.GetComponent<Image>();
			mapImage.sprite = image;
			mapImage.color = color;
			mapImage.enabled = true;
			_bigTroopsIcons.Add(troopTransform, troopIcon);

			var troopMoveNotificator = troopTransform.GetComponent<MoveNotificator>();
			if(troopMoveNotificator == null) {
				troopMoveNotificator = troopTransform.gameObject.AddComponent<MoveNotificator>();
			}
			troopMoveNotificator.PositionWasChanged.AddListener(ChangeTroop);
		}

		/// <summary>
		/// A duplicate returns without logging, since vehicle state events can call this again for
		/// a vehicle already shown. Only the color is set, and the sprite stays as in
		/// TacticalVehiclePrefab.
		/// </summary>
		private void AddTacticalVehicle(Vehicle vehicle) {
			Transform troopTransform = vehicle.transform;
			if(_bigTroopsIcons.ContainsKey(troopTransform))
				return;
			Color color = vehicle.GetTeam() == PlayerData.CurrentTeam ? FriendColor : EnemeyColor;

			RectTransform troopIcon = TacticalVehiclePrefab.Spawn(BigTroopsParent).GetComponent<RectTransform>();
			troopIcon.anchoredPosition = _mapHUD.TransformToUI(troopTransform.position, true);
			var mapImage = troopIcon.GetComponent<Image>();
			mapImage.color = color;
			mapImage.enabled = true;
			_bigTroopsIcons.Add(troopTransform, troopIcon);

			var troopMoveNotificator = troopTransform.GetComponent<MoveNotificator>();
			if(null == troopMoveNotificator) {
				troopMoveNotificator = troopTransform.gameObject.AddComponent<MoveNotificator>();
			}
			troopMoveNotificator.PositionWasChanged.AddListener(ChangeTroop);
		}

		/// <summary>
		/// Each dictionary is checked on its own, so a unit with both icons moves both, and a unit
		/// with neither is ignored.
		/// </summary>
		private void ChangeTroop(Transform troopTransform) {
			RectTransform troopIcon;
			if(_troopsIcons.TryGetValue(troopTransform, out troopIcon)) {
				troopIcon.anchoredPosition = _mapHUD.TransformToUI(troopTransform.position);
			}

			RectTransform bigTroopIcon;
			if(_bigTroopsIcons.TryGetValue(troopTransform, out bigTroopIcon)) {
				bigTroopIcon.anchoredPosition = _mapHUD.TransformToUI(troopTransform.position, true);
			}
		}

		/// <summary>
		/// Both dictionaries are checked in turn, and each found icon has its listener removed, is
		/// recycled and is removed from its dictionary; an unknown Transform changes nothing.
		/// </summary>
		private void DelTroop(Transform troopTransform) {
			RectTransform troopIcon;
			if(_troopsIcons.TryGetValue(troopTransform, out troopIcon)) {
				var troopMoveNotificator = troopTransform.GetComponent<MoveNotificator>();
				// Unity's bool conversion treats a destroyed MoveNotificator as absent, so removal
				// is skipped for it.
				if(troopMoveNotificator) {
					troopMoveNotificator.PositionWasChanged.RemoveListener(ChangeTroop);
				}
				troopIcon.Recycle();
				_troopsIcons.Remove(troopTransform);
			}

			RectTransform bigTroopIcon;
			if(_bigTroopsIcons.TryGetValue(troopTransform, out bigTroopIcon)) {
				var troopMoveNotificator = troopTransform.GetComponent<MoveNotificator>();
				if(troopMoveNotificator) {
					troopMoveNotificator.PositionWasChanged.RemoveListener(ChangeTroop);
				}
				bigTroopIcon.Recycle();
				_bigTroopsIcons.Remove(troopTransform);
			}
		}
	}
}
