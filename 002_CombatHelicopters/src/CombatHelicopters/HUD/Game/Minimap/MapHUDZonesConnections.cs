/*
 * Draws convoy route lines between zone icons on both maps once MapHUDZones reports its icons are
 * placed. Init keeps convoy zones that have convoys and no limit on vehicle spawns, then keeps
 * convoys of team 0 or the current team. For each convoy whose destination is a known landing
 * zone, it spawns a slider line and a background line on the small map and a background line on
 * the big map. Only the slider lines are kept in Connections, and Update refreshes them every
 * frame.
 */
using CombatHelicopters.HeliborneCommon.Utils;
using CombatHelicopters.Maps;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CombatHelicopters.HUD.Game.Minimap {
	[RequireComponent(typeof(MapHUD), typeof(MapHUDZones))]
	public class MapHUDZonesConnections : MonoBehaviour {
		[SerializeField]
		private RectTransform ZonesConnections;
		[SerializeField]
		private GameObject ConnectionLine;

		[SerializeField]
		private RectTransform BigZonesConnections;
		[SerializeField]
		private GameObject BigConnectionLine;

		private MapHUD MapHUD;
		private MapHUDZones MapHUDZones;

		/// <summary>
		/// Starting empty lets Update run before Init without touching anything.
		/// </summary>
		private MapHUDConnection[] Connections = { };

		private MapZoneHUD GetIcon(LandingZone landingZone, bool big = false) {
			return GetIcon(landingZone.GetName(), big);
		}

		/// <summary>
		/// big selects BigZones over Zones, and an unknown name gives null rather than an
		/// exception.
		/// </summary>
		private MapZoneHUD GetIcon(string name, bool big = false) {
			MapZoneHUD result = null;
			if(big) {
				if(MapHUDZones.BigZones.TryGetValue(name, out result)) {
					return result;
				} else {
					return null;
				}
			} else if(MapHUDZones.Zones.TryGetValue(name, out result)) {
				return result;
			} else {
				return null;
			}
		}

		private void Init() {
			var _Connections = new List<MapHUDConnection>();

			var convoyZones = Battlefield.landingZones.Values.OfType<ConvoyZone>().ToArray()
				.Where(zone => zone.convoys != null).ToArray()
				.Where(zone => zone.IsVehicleSpawnLimited() == false).ToArray();

			foreach(var convoyZone in convoyZones) {
				var startIcon = GetIcon(convoyZone);
				var bigStartIcon = GetIcon(convoyZone, true);

				var convoys = convoyZone.convoys
				.Where(convoy => convoy.team == 0 || convoy.team == (short)PlayerData.CurrentTeam)
				.ToArray();

				if(convoys.Length > 0) {
					foreach(var convoy in convoys) {
						// The destination has to be a known landing zone; GetIcon can still return
						// null if that zone has no icon.
						if(Battlefield.landingZones.ContainsKey(convoy.destinationLZ)) {
							var destIcon = GetIcon(convoy.destinationLZ);
							var bigDestIcon = GetIcon(convoy.destinationLZ, true);

							var connection = ConnectionLine.Spawn(ZonesConnections).GetComponent<MapHUDConnection>();
							// Only this slider line receives the convoy, which is why it alone
							// goes into Connections for per-frame refresh.
							connection.InitAsSlider(startIcon, convoy, destIcon);
							_Connections.Add(connection);

							ConnectionLine.Spawn(ZonesConnections).GetComponent<MapHUDConnection>().InitAsBackground(startIcon, destIcon);

							var bigConnectionLine = BigConnectionLine.Spawn(BigZonesConnections).GetComponent<MapHUDConnection>();
							bigConnectionLine.InitAsBackground(bigStartIcon, bigDestIcon);
						}
					}
				}
			}

			// Connections is replaced as a whole with the slider lines built in this pass.
			Connections = _Connections.ToArray();
		}

		private void Awake() {
			MapHUD = GetComponent<MapHUD>();
			MapHUDZones = GetComponent<MapHUDZones>();
			// Init waits for MapHUDZonesWasLoaded so that the zone icons it links exist and sit at
			// their final positions.
			MapHUDZones.MapHUDZonesWasLoaded.AddListener(Init);
		}

		private void Update() {
			foreach(var connection in Connections) {
				connection.Refresh();
			}
		}

		private void OnDestroy() {
			MapHUDZones.MapHUDZonesWasLoaded.RemoveListener(Init);
		}
	}
}
