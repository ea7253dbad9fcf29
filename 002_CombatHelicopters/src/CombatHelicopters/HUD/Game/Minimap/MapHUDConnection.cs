#if !DEDICATED_SERVER
using CombatHelicopters.Maps;
using CombatHelicopters.WorldCommon.Managers;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


namespace CombatHelicopters.HUD.Game.Minimap
{
    public class MapHUDConnection : MonoBehaviour
    {
        [SerializeField]
        private GameObject Background;
        [SerializeField]
        private Slider Slider;

        private string _convoyName;

        private LandingZone _zoneA;
        private LandingZone _zoneB;
        private readonly List<Vehicle> _vehicles = new List<Vehicle>();

        private void Awake()
        {
            foreach (var vehicle in Battlefield.GetAllVehicles())
                OnVehicleWasAdded(vehicle);

            BattlefieldNotificationCenter.VehicleWasAdded += OnVehicleWasAdded;
        }

        private void OnDestroy()
        {
            BattlefieldNotificationCenter.VehicleWasAdded -= OnVehicleWasAdded;
        }

        private void OnVehicleWasAdded(Vehicle vehicle)
        {
            OnVehicleTeamWasChanged(vehicle);
            vehicle.TeamWasChanged += OnVehicleTeamWasChanged;
        }

        private void OnVehicleTeamWasChanged(Vehicle vehicle)
        {
            if (vehicle.GetTeam() == PlayerData.CurrentTeam)
            {
                OnVehiclePathWasChanged(vehicle);
                vehicle.PathWasChanged += OnVehiclePathWasChanged;
            }
            else
            {
                vehicle.PathWasChanged -= OnVehiclePathWasChanged;
                _vehicles.Remove(vehicle);
            }
        }

        private void OnVehiclePathWasChanged(Vehicle vehicle)
        {
            if (vehicle.path == _convoyName)
                _vehicles.Add(vehicle);
            else
                _vehicles.Remove(vehicle);
        }

        public void InitAsBackground(MapZoneHUD zoneA, MapZoneHUD zoneB)
        {
            _zoneA = zoneA.Zone;
            _zoneB = zoneB.Zone;
            gameObject.name = "Back [" + _zoneA.GetName() + "->" + _zoneB.GetName() + "]";
            Resize(zoneA, zoneB);

            transform.SetAsFirstSibling();

            Destroy(Slider.gameObject);
            Destroy(this);
        }

        public void InitAsSlider(MapZoneHUD zoneA, ConvoyZone.Convoy convoy, MapZoneHUD zoneB)
        {
            _zoneA = zoneA.Zone;
            _zoneB = zoneB.Zone;
            gameObject.name = "Slider [" + _zoneA.GetName() + "->" + _zoneB.GetName() + "]";
            Resize(zoneA, zoneB);

            transform.SetAsLastSibling();

            _convoyName = convoy.useManualRoute ? convoy.destinationRoute : _zoneA.name + "," + _zoneB.name;

            gameObject.SetActive(true);
            Slider.value = 0;
            Slider.gameObject.SetActive(false);
            if (Background != null)
                Destroy(Background);
        }

        public void Refresh()
        {
            var value = _zoneA.team == (int)PlayerData.CurrentTeam && _zoneB.team == (int)PlayerData.CurrentTeam && _zoneA.ShowFullIcon() && _zoneB.ShowFullIcon() ? 1 : GetProgressOnPath(_zoneA.transform.position, _zoneB.transform.position);

            if (value > 0f)
            {
                if (Math.Abs(Slider.value - value) > float.Epsilon)
                    Slider.value = value;
                
                Slider.gameObject.SetActive(true);
            }
            else
                Slider.gameObject.SetActive(false);
        }

        private void Resize(MapZoneHUD zoneA, MapZoneHUD zoneB)
        {
            //Так гораздо четче и очевиднее, но нагрузка больше.
            var posA = zoneA.Position;
            var posB = zoneB.Position;
            var rectTransform = GetComponent<RectTransform>();
            rectTransform.anchoredPosition = posA;

            //Поворачиваем линию
            rectTransform.localRotation = Quaternion.FromToRotation(Vector2.right, posB - posA);
            var size = rectTransform.sizeDelta;

            //растягиваем линию
            size.x = Vector2.Distance(posA, posB);

            rectTransform.sizeDelta = size;
        }

        private float GetProgressOnPath(Vector3 startPosition, Vector3 finishPosition)
        {
            var maxProgress = 0f;
            for (int i = 0; i < _vehicles.Count; i++)
            {
                var vehicle = _vehicles[i];
                if (vehicle.IsOnPath())
                {
                    var progress = vehicle.GetProgressOnPath(startPosition, finishPosition);
                    if (maxProgress < progress) maxProgress = progress;
                }
            }
            return maxProgress;
        }
    }
}
#endif
