/*
 * A clickable map marker for one landing zone. SetZone binds the zone and sets the label, and it
 * must come before Refresh. Refresh hides the marker when the zone is not shown on the minimap;
 * otherwise it picks a sprite from the zone's view type, its team relative to the player's and its
 * display flags. Clicks go through the static OnZonePressed, and StartPing spawns a ping child and
 * plays the attached audio.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class MapZoneHUD : GuiBehaviour {

/// <summary>
/// This starts as an empty handler, so ZonePressed can invoke it without checking for null.
/// </summary>
public static Action<LandingZone> OnZonePressed = (LandingZone a) =>
{
	return;
};

[SerializeField] Text LabelZoneAlias;

[Header("Zone images")]
[SerializeField] Sprite ZoneNetural;
[SerializeField] Sprite ZoneContested;
[SerializeField] Sprite ZoneFriend;
[SerializeField] Sprite ZoneEnemy;
[SerializeField] Sprite ZoneFriendSoldiers;
[SerializeField] Sprite ZoneEnemySoldiers;
[SerializeField] Sprite ZoneFriendVehicles;
[SerializeField] Sprite ZoneEnemyVehicles;
[SerializeField] Sprite IconDock;
[SerializeField] Sprite ZoneFriendAttack;

[Space(10)]
[SerializeField] GameObject PingPrefab;

public LandingZone Zone {get;private set;}

public Vector2 Position {
	get { return RectTransform.anchoredPosition; }
	set { RectTransform.anchoredPosition = value; }
}

public void SetZone(LandingZone zone) {
	Zone = zone;
	LabelZoneAlias.text = Zone.Alias;
}

public void Refresh() {
	UpdateZone(PlayerData.CurrentTeam);
}

void UpdateZone(int playerTeam) {
	if(Zone == null) {
		Debug.LogError("Zone is not set!");
		return;
	}

	bool shouldBeVisible = Zone.ShowOnMinimap();
	// The image and label are toggled only when visibility changes.
	if(Image.enabled != shouldBeVisible) {
		Image.enabled = shouldBeVisible;
		LabelZoneAlias.enabled = shouldBeVisible;
	}

	if( ! shouldBeVisible) {
		return;
	}

	LabelZoneAlias.text = Zone.Alias;
	
	UpdateZoneImage(playerTeam, Zone.GetTeam());
}

void UpdateZoneImage(int playerTeam, int zoneTeam) {
	Sprite sprite = null;
	switch(Zone.viewType) {
		case LandingZone.ViewType.Regular:
		// Team 0 means neutral. For example, zone team 2 with player team 2 and only
		// ShowActionReady set gives ZoneFriendAttack, while an enemy zone never gets that sprite.
		if(zoneTeam != 0) {
			bool friend = (zoneTeam == playerTeam);
			if(Zone.ShowOnlySoldiersIcon()) {
				sprite = friend ? ZoneFriendSoldiers : ZoneEnemySoldiers;
			} else if(Zone.ShowOnlyVehiclesIcon()) {
				sprite = friend ? ZoneFriendVehicles : ZoneEnemyVehicles;
			} else if(friend && Zone.ShowActionReady()) {
				sprite = ZoneFriendAttack;
			} else {
				sprite = friend ? ZoneFriend : ZoneEnemy;
			}
		} else {
			if(Zone.ShowContestedIcon()) {
				sprite = ZoneContested;
			} else {
				sprite = ZoneNetural;
			}
		}
		break;
		case LandingZone.ViewType.Dock:
		sprite = IconDock;
		break;
		default:
		Debug.LogError("default ViewType");
		break;
	}

	// An unknown view type leaves sprite null, so the previous image stays.
	if(sprite != null && Image.sprite != sprite) {
		Image.sprite = sprite;
	}
}

public void ZonePressed() {
	if(Zone != null) {
		OnZonePressed(Zone);
	} else {
		Debug.LogError("Zone is not set, can't click on it!");
	}
}
public void StartPing()
{
	// Moving the marker to the last sibling draws it and its ping above the other markers.
	transform.SetAsLastSibling();
	PingPrefab.Spawn(transform);
	// This expects an AudioSource on the same object.
	GetComponent<AudioSource>().Play();
}
}
