#if !DEDICATED_SERVER
using UnityEngine;

using CombatHelicopters.Maps;

namespace CombatHelicopters.HUD.Game.Minimap
{
    [RequireComponent(typeof(MapHUD))]
    public sealed class MapHUDBase : MonoBehaviour
    {
        [SerializeField]
        private RectTransform BaseImage;
        [SerializeField]
        private RectTransform BigBaseImage;

        private MapHUD _mapHUD;

        private void Awake()
        {
            _mapHUD = GetComponent<MapHUD>();
            BaseImage.gameObject.SetActive(false);
            BigBaseImage.gameObject.SetActive(false);

            BattlefieldNotificationCenter.PhotonLocalHelicopterWasAdded += OnPhotonLocalHelicopterAdded;
        }

        private void OnDestroy()
        {
            BattlefieldNotificationCenter.PhotonLocalHelicopterWasAdded -= OnPhotonLocalHelicopterAdded;
        }

        private void OnPhotonLocalHelicopterAdded(global::PhotonLocalHelicopter plh)
        {
            BaseImage.anchoredPosition = _mapHUD.TransformToUI(plh.StartPosition());
            BaseImage.gameObject.SetActive(true);

            BigBaseImage.anchoredPosition = _mapHUD.TransformToUI(plh.StartPosition(), true);
            BigBaseImage.gameObject.SetActive(true);
        }
    }
}
#endif
