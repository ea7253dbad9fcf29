/*
 * Keeps two map markers for each landing zone, a small one and a big one, in dictionaries keyed by
 * the zone's name. The battlefield notification center drives adds, changes and deletes, which
 * spawn, refresh or recycle both markers together. When MapHUD reports it has loaded, every marker
 * is repositioned from its zone's world position and MapHUDZonesWasLoaded is raised. Other
 * components read the two public dictionaries, and pings arrive by zone name through
 * ZonePingReceived.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(MapHUD))]
public class MapHUDZones : MonoBehaviour {

/// <summary>
/// Invoked only at the end of OnMapHUDWasLoaded, after every marker has its recomputed position, so
/// listeners can read positions straight away.
/// </summary>
public UnityEvent MapHUDZonesWasLoaded = new UnityEvent();

[SerializeField] GameObject ZonePrefab;
[SerializeField] RectTransform ZonesParent;

[SerializeField] GameObject BigZonePrefab;
[SerializeField] RectTransform BigZonesParent;

/// <summary>
/// Both dictionaries are keyed by LandingZone.GetName(), so zone names must be unique; the add
/// handler fills both, and the delete handler empties both.
/// </summary>
public Dictionary<string,MapZoneHUD> Zones = new Dictionary<string, MapZoneHUD>();
public Dictionary<string,MapZoneHUD> BigZones = new Dictionary<string,MapZoneHUD>();

MapHUD MapHUD;

/// <summary>
/// Markers spawned before this point were placed with whatever mapping MapHUD had then. This pass
/// recomputes each position from the zone's current transform, using the big mapping for the big
/// set.
/// </summary>
void OnMapHUDWasLoaded() {

	foreach(var zoneHUD in Zones.Values) {
		zoneHUD.Position = MapHUD.TransformToUI(zoneHUD.Zone.transform.position);
	}

    foreach(var zoneHUD in BigZones.Values) {
		zoneHUD.Position = MapHUD.TransformToUI(zoneHUD.Zone.transform.position, true);
	}

	MapHUDZonesWasLoaded.Invoke();
}

void OnLandingZoneWasAdded(LandingZone landingZone) {
	// Only the small dictionary is checked for a duplicate, and a repeated name is logged and
	// ignored. A big marker is assumed to exist exactly when a small one does.
	if(Zones.ContainsKey(landingZone.GetName())) {
		Debug.LogErrorFormat("MapHUDZone.OnLandingZoneWasAdded: '{0}' already added", landingZone.GetName());
		return;
	}

	// SetZone has to come before Refresh, because MapZoneHUD.UpdateZone logs an error and returns
	// when no zone is bound.
	var zoneHUD = ZonePrefab.Spawn(ZonesParent).GetComponent<MapZoneHUD>();
	zoneHUD.Position = MapHUD.TransformToUI(landingZone.transform.position);
	zoneHUD.SetZone(landingZone);
	zoneHUD.Refresh();
	Zones.Add(landingZone.GetName(), zoneHUD);

	zoneHUD = BigZonePrefab.Spawn(BigZonesParent).GetComponent<MapZoneHUD>();
	zoneHUD.Position = MapHUD.TransformToUI(landingZone.transform.position, true);
	zoneHUD.SetZone(landingZone);
	zoneHUD.Refresh();
	BigZones.Add(landingZone.GetName(), zoneHUD);
}

void OnLandingZoneWasChanged(LandingZone landingZone) {
	MapZoneHUD zoneHUD = null;
	// The small and big markers are looked up separately, so when one is missing it is logged and
	// the other is still refreshed.
	if(Zones.TryGetValue(landingZone.GetName(), out zoneHUD)) {
		zoneHUD.Refresh();
	} else {
		Debug.LogErrorFormat("MapHUDZone.OnLandingZoneWasChanged: '{0}' not found", landingZone.GetName());
	}

	MapZoneHUD bigZoneHUD = null;
	if(BigZones.TryGetValue(landingZone.GetName(), out bigZoneHUD)) {
		bigZoneHUD.Refresh();
	} else {
		Debug.LogErrorFormat("MapHUDZone.OnLandingZoneWasChanged: big '{0}' not found", landingZone.GetName());
	}
}

void OnLandingZoneWasDeleted(LandingZone landingZone) {
	MapZoneHUD zoneHUD = null;
	if(Zones.TryGetValue(landingZone.GetName(), out zoneHUD)) {
		// Recycling hands the marker back to Spawn/Recycle, and removing the entry stops later
		// change or ping calls from reaching that object.
		zoneHUD.Recycle();
		Zones.Remove(landingZone.GetName());
	} else {
		Debug.LogErrorFormat("MapHUDZone.OnLandingZoneWasDeleted: '{0}' not found", landingZone.GetName());
	}
	MapZoneHUD bigZoneHUD = null;
	if(BigZones.TryGetValue(landingZone.GetName(), out bigZoneHUD)) {
		bigZoneHUD.Recycle();
		BigZones.Remove(landingZone.GetName());
	} else {
		Debug.LogErrorFormat("MapHUDZone.OnLandingZoneWasDeleted: big '{0}' not found", landingZone.GetName());
	}
}
    /// <summary>
    /// Starts the ping animation on both markers for the named zone, logging each one that is not
    /// found.
    /// </summary>
    public void ZonePingReceived(string zoneName)
    {
        MapZoneHUD zone = null;
        if (Zones.TryGetValue(zoneName, out zone))
        {
            zone.StartPing();
        }
        else
        {
            Debug.LogError(string.Format("Can't sho ping on zone '{0}', zone not found", zoneName));
        }
        MapZoneHUD bigZone = null;
        if (BigZones.TryGetValue(zoneName, out bigZone))
        {
            bigZone.StartPing();
        }
        else
        {
            Debug.LogError(string.Format("Can't sho ping on big zone '{0}', zone not found", zoneName));
        }
    }

void Awake() {
	MapHUD = GetComponent<MapHUD>();
	// These are subscribed in Awake and unsubscribed in OnDestroy, so the same handler set is
	// added and removed.
	MapHUD.MapHUDWasLoaded.AddListener(OnMapHUDWasLoaded);

	var notificationCenter = BattlefieldNotificationCenter.Instance;
	notificationCenter.LandingZoneWasAdded.AddListener(OnLandingZoneWasAdded);
	notificationCenter.LandingZoneWasChanged.AddListener(OnLandingZoneWasChanged);
	notificationCenter.LandingZoneWasDeleted.AddListener(OnLandingZoneWasDeleted);
}

void OnDestroy() {
	MapHUD.MapHUDWasLoaded.RemoveListener(OnMapHUDWasLoaded);

	var notificationCenter = BattlefieldNotificationCenter.Instance;
	// The notification center instance may already be gone at teardown, so unsubscribing from it
	// is guarded by a null check.
	if(notificationCenter != null) {
		notificationCenter.LandingZoneWasAdded.RemoveListener(OnLandingZoneWasAdded);
		notificationCenter.LandingZoneWasChanged.RemoveListener(OnLandingZoneWasChanged);
		notificationCenter.LandingZoneWasDeleted.RemoveListener(OnLandingZoneWasDeleted);
	}
}

}
