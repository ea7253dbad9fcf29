/*
 * Shows a warning object when PhotonLocalHelicopter raises OnMissileLocked and hides it invokeTime
 * seconds later. Awake subscribes to that static event and OnDestroy unsubscribes.
 */
using CombatHelicopters.HeliborneCommon.Utils.ModernBehaviour;
using UnityEngine;

namespace CombatHelicopters.HUD.Game
{
    public class RocketWarningHUD : ModernBehaviour
    {
        [SerializeField]
        private GameObject WarningObject;

        public float invokeTime = 1.5f;

        public void Init()
        {
            HideWarning();
        }

        public void OnMissileLocked()
        {
            ShowWarning();
        }

        protected void Awake()
        {
            Init();
            PhotonLocalHelicopter.OnMissileLocked += OnMissileLocked;
        }

        protected void OnDestroy()
        {
            PhotonLocalHelicopter.OnMissileLocked -= OnMissileLocked;
        }

        private void ShowWarning()
        {
            WarningObject.SetActive(true);

            // Cancelling the pending hide restarts the countdown, so repeated locks keep the
            // warning visible until invokeTime after the last one.
            CancelInvoke("HideWarning");
            Invoke("HideWarning", invokeTime);
        }

        private void HideWarning()
        {
            WarningObject.SetActive(false);
        }
    }
}
