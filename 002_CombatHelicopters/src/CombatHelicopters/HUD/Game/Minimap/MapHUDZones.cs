/*
 * Shows every landing zone twice, as a small icon in Zones and a big icon in BigZones, both keyed
 * by zone name. Add, change and delete events from BattlefieldNotificationCenter create, refresh
 * or recycle both icons together. When MapHUD raises MapHUDWasLoaded, every icon is placed again
 * through TransformToUI and then MapHUDZonesWasLoaded fires. ZonePingReceived forwards a ping by
 * name to both icons.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using CombatHelicopters.HeliborneCommon.Utils;
using CombatHelicopters.Maps;

namespace CombatHelicopters.HUD.Game.Minimap {
	[RequireComponent(typeof(MapHUD))]
	public class MapHUDZones : MonoBehaviour {
		/// <summary>
		/// This is invoked at the end of OnMapHUDWasLoaded, after every icon has been placed again,
		/// so listeners read final positions.
		/// </summary>
		public UnityEvent MapHUDZonesWasLoaded = new UnityEvent();

		/// <summary>
		/// Keys come from LandingZone.GetName(), so two zones with the same name cannot both be
		/// shown.
		/// </summary>
		public Dictionary<string, MapZoneHUD> Zones = new Dictionary<string, MapZoneHUD>();
		public Dictionary<string, MapZoneHUD> BigZones = new Dictionary<string, MapZoneHUD>();

		[SerializeField]
		GameObject ZonePrefab;
		[SerializeField]
		RectTransform ZonesParent;
		[SerializeField]
		GameObject BigZonePrefab;
		[SerializeField]
		RectTransform BigZonesParent;

		private MapHUD _mapHUD;

		private void Awake() {
			_mapHUD = GetComponent<MapHUD>();
			// Icons placed before the map finishes loading get their positions recomputed in
			// OnMapHUDWasLoaded.
			_mapHUD.MapHUDWasLoaded.AddListener(OnMapHUDWasLoaded);
			BattlefieldNotificationCenter.LandingZoneWasAdded += OnLandingZoneWasAdded;
			BattlefieldNotificationCenter.LandingZoneWasChanged += OnLandingZoneWasChanged;
			BattlefieldNotificationCenter.LandingZoneWasDeleted += OnLandingZoneWasDeleted;
		}

		private void OnDestroy() {
			_mapHUD.MapHUDWasLoaded.RemoveListener(OnMapHUDWasLoaded);
			BattlefieldNotificationCenter.LandingZoneWasAdded -= OnLandingZoneWasAdded;
			BattlefieldNotificationCenter.LandingZoneWasChanged -= OnLandingZoneWasChanged;
			BattlefieldNotificationCenter.LandingZoneWasDeleted -= OnLandingZoneWasDeleted;
		}

		private void OnMapHUDWasLoaded() {
			foreach(var zone in Zones.Values) {
				zone.Position = _mapHUD.TransformToUI(zone.Zone.transform.position);
			}
			foreach (var zone in BigZones.Values) {
				zone.Position = _mapHUD.TransformToUI(zone.Zone.transform.position, true);
			}

			MapHUDZonesWasLoaded.Invoke();
		}

		private void OnLandingZoneWasAdded(LandingZone landingZone) {
			// Only Zones is checked for duplicates, since both dictionaries gain their entry for a
			// name in the same call.
			if(Zones.ContainsKey(landingZone.GetName())) {
				Debug.LogErrorFormat("MapHUDZone.OnLandingZoneWasAdded: '{0}' already added", landingZone.GetName());
				return;
			}

			var zoneIcon = ZonePrefab.Spawn(ZonesParent).GetComponent<MapZoneHUD>();
			zoneIcon.Position = _mapHUD.TransformToUI(landingZone.transform.position);
			zoneIcon.SetZone(landingZone);
			zoneIcon.Refresh();
			Zones.Add(landingZone.GetName(), zoneIcon);

			var bigZoneIcon = BigZonePrefab.Spawn(BigZonesParent).GetComponent<MapZoneHUD>();
			bigZoneIcon.Position = _mapHUD.TransformToUI(landingZone.transform.position, true);
			bigZoneIcon.SetZone(landingZone);
			bigZoneIcon.Refresh();
			BigZones.Add(landingZone.GetName(), bigZoneIcon);
		}

		/// <summary>
		/// Each dictionary is looked up on its own, so a missing entry in one is logged and the
		/// other is still refreshed.
		/// </summary>
		private void OnLandingZoneWasChanged(LandingZone landingZone) {
			MapZoneHUD zoneIcon;
			if(Zones.TryGetValue(landingZone.GetName(), out zoneIcon)) {
				zoneIcon.Refresh();
			} else {
				Debug.LogErrorFormat("MapHUDZone.OnLandingZoneWasChanged: '{0}' not found", landingZone.GetName());
			}
			MapZoneHUD bigZoneIcon;
			if(BigZones.TryGetValue(landingZone.GetName(), out bigZoneIcon)) {
				bigZoneIcon.Refresh();
			} else {
				Debug.LogErrorFormat("MapHUDZone.OnLandingZoneWasChanged: big '{0}' not found", landingZone.GetName());
			}
		}

		private void OnLandingZoneWasDeleted(LandingZone landingZone) {
			MapZoneHUD zoneIcon;
			MapZoneHUD bigZoneIcon;

			// The icon is recycled before its entry is removed, and a missing small or big entry
			// is logged without stopping the other.
			if(Zones.TryGetValue(landingZone.GetName(), out zoneIcon)) {
				zoneIcon.Recycle();
				Zones.Remove(landingZone.GetName());
			} else {
				Debug.LogErrorFormat("MapHUDZone.OnLandingZoneWasDeleted: '{0}' not found", landingZone.GetName());
			}
			if(BigZones.TryGetValue(landingZone.GetName(), out bigZoneIcon)) {
				bigZoneIcon.Recycle();
				BigZones.Remove(landingZone.GetName());
			} else {
				Debug.LogErrorFormat("MapHUDZone.OnLandingZoneWasDeleted: big '{0}' not found", landingZone.GetName());
			}
		}

		/// <summary>
		/// A public entry point that pings the small and big icon of one zone by name and logs each
		/// one that is missing.
		/// </summary>
		public void ZonePingReceived(string zoneName) {
			MapZoneHUD mapZone;
			if(Zones.TryGetValue(zoneName, out mapZone)) {
				mapZone.StartPing();
			} else {
				Debug.LogError("Can't sho ping on zone '" + zoneName + "', zone not found");
			}
			MapZoneHUD bigMapZone;
			if(BigZones.TryGetValue(zoneName, out bigMapZone)) {
				bigMapZone.StartPing();
			} else {
				Debug.LogError("Can't sho ping on big zone '" + zoneName + "', zone not found");
			}
		}
	}
}
