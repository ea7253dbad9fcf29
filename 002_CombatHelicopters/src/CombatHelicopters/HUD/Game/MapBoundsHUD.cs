/*
 * Shows a warning object while HitLocalDetector reports being inside a danger zone. It subscribes
 * to the enter and exit events in Awake and unsubscribes in OnDestroy. Init hides the warning;
 * IngameHUD calls it when showing the bounds with init.
 */
using CombatHelicopters.HeliborneCommon.Utils.ModernBehaviour;
using UnityEngine;

namespace CombatHelicopters.HUD.Game
{
    public class MapBoundsHUD : ModernBehaviour
    {
        [SerializeField] private GameObject WarningObject;

        /// <summary>
        /// Subscribing in Awake rather than OnEnable keeps the warning following zone events even
        /// while this object is inactive.
        /// </summary>
        private void Awake()
        {
            HitLocalDetector.OnDangerZoneEntered += ShowWarning;
            HitLocalDetector.OnDangerZoneExited += HideWarning;
            Init();
        }

        private void OnDestroy()
        {
            HitLocalDetector.OnDangerZoneEntered -= ShowWarning;
            HitLocalDetector.OnDangerZoneExited -= HideWarning;
        }

        public void Init()
        {
            HideWarning();
        }
        private void ShowWarning()
        {
            WarningObject.SetActive(true);
        }

        private void HideWarning()
        {
            WarningObject.SetActive(false);
        }
    }
}
