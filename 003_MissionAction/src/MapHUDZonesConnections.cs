/*
 * Draws convoy routes as lines between zone markers after MapHUDZones has loaded. At that point
 * markers exist and have final positions. Init picks convoy zones, keeps the convoys visible to
 * the player's team and spawns three lines per route: a slider and a background on the small
 * layer, and a background on the big layer. Only the slider lines are kept and refreshed every
 * frame.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(MapHUD), typeof(MapHUDZones))]
public class MapHUDZonesConnections : MonoBehaviour {

[SerializeField] RectTransform ZonesConnections;
[SerializeField] GameObject ConnectionLine;

[SerializeField] RectTransform BigZonesConnections;
[SerializeField] GameObject BigConnectionLine;

MapHUD MapHUD;
MapHUDZones MapHUDZones;

MapHUDConnection[] Connections = new MapHUDConnection[0];

MapZoneHUD GetIcon(LandingZone landingZone, bool big = false) {
	return GetIcon(landingZone.GetName(), big);
}

/// <summary>
/// Returns null when the name has no marker in the chosen dictionary.
/// </summary>
MapZoneHUD GetIcon(string name, bool big = false) {
	MapZoneHUD icon = null;
	if(big) {
		if(MapHUDZones.BigZones.TryGetValue(name, out icon)) {
			return icon;
		}
	} else {
		if(MapHUDZones.Zones.TryGetValue(name, out icon)) {
			return icon;
		}
	}
	return null;
}

void Init() {
	var processedConnections = new List<MapHUDConnection>();
	// Only ConvoyZones qualify, and only those whose convoys list is non-null and whose vehicle
	// spawn is not limited.
	var zones = Battlefield.landingZones.Values.OfType<ConvoyZone>().ToArray();
	zones = zones.Where(zone => zone.convoys != null).ToArray();
	zones = zones.Where(zone => !zone.IsVehicleSpawnLimited()).ToArray();
	foreach(var zone in zones) {
		MapZoneHUD icon = GetIcon(zone);
		MapZoneHUD bigIcon = GetIcon(zone, true);
		// Convoys of team 0 are shown to every player; any other team's convoys appear only for
		// that team.
		var convoys = zone.convoys.Where(convoy => convoy.team == 0 || convoy.team == PlayerData.CurrentTeam).ToArray();
		if(0 < convoys.Length) {
			foreach(var convoy in convoys) {
				// A route whose destination is not a known landing zone gets no lines.
				if(!Battlefield.landingZones.ContainsKey(convoy.destinationLZ)) {
					continue;
				}
				MapZoneHUD iconDestination = GetIcon(convoy.destinationLZ);
				MapZoneHUD bigIconDestination = GetIcon(convoy.destinationLZ, true);

				var line = ConnectionLine.Spawn(ZonesConnections).GetComponent<MapHUDConnection>();
				line.InitAsSlider(icon, convoy, iconDestination);
				processedConnections.Add(line);
				// This background line is not stored, so Update never refreshes it; only the
				// slider line in processedConnections is refreshed.
				ConnectionLine.Spawn(ZonesConnections).GetComponent<MapHUDConnection>().InitAsBackground(icon, iconDestination);

				var bigLine = BigConnectionLine.Spawn(BigZonesConnections).GetComponent<MapHUDConnection>();
				bigLine.InitAsBackground(bigIcon, bigIconDestination);
			}
		}
	}
	Connections = processedConnections.ToArray();
}

void Awake() {
	MapHUD = GetComponent<MapHUD>();
	MapHUDZones = GetComponent<MapHUDZones>();
	MapHUDZones.MapHUDZonesWasLoaded.AddListener(Init);
}

/// <summary>
/// Connections stays empty until Init runs, so no refresh happens before the zones load.
/// </summary>
void Update() {
    foreach(var connection in Connections) {
		connection.Refresh();
	}
}

void OnDestroy() {
	MapHUDZones.MapHUDZonesWasLoaded.RemoveListener(Init);
}
}
