#if !DEDICATED_SERVER
using UnityEngine;
using CombatHelicopters.Maps;
using CombatHelicopters.WorldCommon.Managers;
using System.Collections.Generic;
using CombatHelicopters.HeliborneCommon.Utils;
using CombatHelicopters.HeliborneCommon;
using CombatHelicopters.Common;

namespace CombatHelicopters.HUD.Game.Minimap
{
    public class MapHUDCargo : MonoBehaviour
    {
        [SerializeField]
        private RectTransform BigCargoParent;
        [SerializeField]
        private GameObject PrefabTacticalCargo;

        [SerializeField]
        private Sprite AmmoTacticalSprite;

        [SerializeField]
        private Sprite RepairTacticalSprite;
        

        private MapHUD _mapHUD;

        private readonly Dictionary<Transform, RectTransform> _bigCargoIcons = new Dictionary<Transform, RectTransform>();

        private void Awake()
        {
            _mapHUD = GetComponent<MapHUD>();
            BattlefieldNotificationCenter.CargoWasDeployed += OnCargoWasDeployed;
            BattlefieldNotificationCenter.CargoWasUndeployed += OnCargoWasUndeployed;
        }

        private void OnDestroy()
        {
            BattlefieldNotificationCenter.CargoWasDeployed -= OnCargoWasDeployed;
            BattlefieldNotificationCenter.CargoWasUndeployed -= OnCargoWasUndeployed;
        }

        private void OnCargoWasDeployed(CargoBehaviour cargo)
        {
            if (cargo.cargoTeam == (int)PlayerData.CurrentTeam && !BaseHelipad.IsInsideBaseImmunity((EnhancedNationTeam)cargo.cargoTeam, cargo.transform.position))
                AddTacticalCargo(cargo);
        }

        private void OnCargoWasUndeployed(CargoBehaviour cargo)
        {

            DeleteAllCargo(cargo.transform);
        }

        private void AddTacticalCargo(CargoBehaviour cargo)
        {
            var image = cargo.cargoType == 2 ? RepairTacticalSprite : AmmoTacticalSprite;

            var bigIcon = PrefabTacticalCargo.Spawn(BigCargoParent).GetComponent<RectTransform>();
            bigIcon.anchoredPosition = _mapHUD.TransformToUI(cargo.transform.position, true);
            bigIcon.GetComponent<UnityEngine.UI.Image>().overrideSprite = image;
            bigIcon.GetComponent<UnityEngine.UI.Image>().enabled = true;

            _bigCargoIcons.Add(cargo.transform, bigIcon);
        }

        private void DeleteAllCargo(Transform cargoTransform)
        {
            RectTransform bigCargo;

            if (_bigCargoIcons.TryGetValue(cargoTransform, out bigCargo))
            {
                bigCargo.Recycle();
                _bigCargoIcons.Remove(cargoTransform);
            }
        }
    }
}
#endif
