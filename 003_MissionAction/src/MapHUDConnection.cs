/*
 * Draws the link between two zone markers, either as a static background line or as a progress
 * slider. The background form destroys its slider and this component, leaving only the line. The
 * slider form tracks current-team vehicles whose path equals the convoy route, following vehicle
 * additions, team changes and path changes. Refresh then shows the furthest progress among them,
 * or full once both zones are held.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class MapHUDConnection : MonoBehaviour
{
	[SerializeField]
	private GameObject Background = null;

	[SerializeField]
	private Slider Slider = null;

	private LandingZone ZoneA;
	private string ConvoyName;
	private LandingZone ZoneB;

	private List<Vehicle> Vehicles = new List<Vehicle>();

	public void InitAsBackground(MapZoneHUD zoneA, MapZoneHUD zoneB)
	{
		ZoneA = zoneA.Zone;
		ZoneB = zoneB.Zone;
		name = string.Format("Back [{0}->{1}]", ZoneA.GetName(), ZoneB.GetName());
		Resize(zoneA, zoneB);
		// First sibling puts the background line beneath the other elements; sliders go last.
		transform.SetAsFirstSibling();
		Destroy(Slider.gameObject);
		Destroy(this);
	}

	public void InitAsSlider(MapZoneHUD zoneA, ConvoyZone.Convoy convoy, MapZoneHUD zoneB)
	{
		ZoneA = zoneA.Zone;
		ZoneB = zoneB.Zone;
		name = string.Format("Slider [{0}->{1}]", ZoneA.GetName(), ZoneB.GetName());
		Resize(zoneA, zoneB);
		transform.SetAsLastSibling();
		// Set before SetActive(true): if the object was inactive, Awake runs then and its vehicle
		// scan compares paths with this name.
		ConvoyName = convoy.useManualRoute ? convoy.destinationRoute : ZoneA.name + "," + ZoneB.name;
		gameObject.SetActive(true);
		Slider.value = 0;
		Slider.gameObject.SetActive(false);
		if (Background != null)
		{
			Destroy(Background);
		}
	}

	public void Refresh()
	{
		// Both ends owned by the current team and showing their full icon count as complete
		// without scanning vehicles.
		bool zoneIsCaptured = ZoneA.team == PlayerData.CurrentTeam && ZoneB.team == PlayerData.CurrentTeam && ZoneA.ShowFullIcon() && ZoneB.ShowFullIcon();
		float progress = zoneIsCaptured ? 1.0f : GetProgressOnPath(ZoneA.transform.position, ZoneB.transform.position);
		if (0.0f < progress)
		{
			if (Slider.value != progress)
				Slider.value = progress;

			Slider.gameObject.SetActiveWithTest(true);
		}
		else
		{
			Slider.gameObject.SetActiveWithTest(false);
		}
	}

	private void Resize(MapZoneHUD zoneA, MapZoneHUD zoneB)
	{
		Vector2 posA = zoneA.Position;
		Vector2 posB = zoneB.Position;
		RectTransform rect = GetComponent<RectTransform>();
		rect.anchoredPosition = posA;
		// Anchored at A, rotated from the x axis towards B and stretched to their distance: A
		// (0,0), B (0,100) give 90° and width 100.
		rect.localRotation = Quaternion.FromToRotation(Vector2.right, posB - posA);
		Vector2 sizeDelta = rect.sizeDelta;
		sizeDelta.x = Vector2.Distance(posA, posB);
		rect.sizeDelta = sizeDelta;
	}

	public float GetProgressOnPath(Vector3 startPosition, Vector3 finishPosition)
	{
		float maxProgress = 0;
		foreach (var vehicle in Vehicles)
		{
			if (vehicle.IsOnPath())
			{
				float _progress = vehicle.GetProgressOnPath(startPosition, finishPosition);
				if (maxProgress < _progress)
				{
					maxProgress = _progress;
				}
			}
		}
		// Stays 0 when no tracked vehicle is on its path, which makes Refresh hide the slider.
		return maxProgress;
	}

	private void OnVehiclePathWasChanged(Vehicle vehicle)
	{
		string path = vehicle.path;
		if (path == ConvoyName)
		{
			Vehicles.Add(vehicle);
		}
		else
		{
			Vehicles.Remove(vehicle);
		}
	}

	private void OnVehicleTeamWasChanged(Vehicle vehicle)
	{
		// Current-team vehicles are checked against the route now and on later path changes;
		// others are dropped.
		if (vehicle.GetTeam() == PlayerData.CurrentTeam)
		{
			OnVehiclePathWasChanged(vehicle);
			vehicle.PathWasChanged.AddListener(OnVehiclePathWasChanged);
		}
		else
		{
			vehicle.PathWasChanged.RemoveListener(OnVehiclePathWasChanged);
			Vehicles.Remove(vehicle);
		}
	}

	private void OnVehicleWasAdded(Vehicle vehicle)
	{
		OnVehicleTeamWasChanged(vehicle);
		vehicle.TeamWasChanged.AddListener(OnVehicleTeamWasChanged);
	}

	private void Awake()
	{
		var vehicles = Battlefield.GetAllVehicles();
		foreach (var vehicle in vehicles)
		{
			OnVehicleWasAdded(vehicle);
		}

		BattlefieldNotificationCenter.Instance.VehicleWasAdded.AddListener(OnVehicleWasAdded);
	}

	private void OnDestroy()
	{
		if (BattlefieldNotificationCenter.Instance != null)
			BattlefieldNotificationCenter.Instance.VehicleWasAdded.RemoveListener(OnVehicleWasAdded);
	}
}
