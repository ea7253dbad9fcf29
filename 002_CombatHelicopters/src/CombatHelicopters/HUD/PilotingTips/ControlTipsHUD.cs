/*
 * Shows a notice during training flights naming the key bound to "Show Training Tips", and lets
 * that button toggle the tips panel, storing the choice through GameSettings. OnEnable sets the
 * first panel and notice state. Update keeps the notice in step with HUD visibility and handles
 * the toggle. Update reads the Rewired player fetched in Start; OnEnable does not use it, so it
 * can run before Start.
 */
using JEM.Unity.Common;
using CombatHelicopters.Client;
using CombatHelicopters.Photon;
using CombatHelicopters.HUD.Game;
using UnityEngine;
using UnityEngine.UI;
using Rewired;

namespace CombatHelicopters.HUD.PilotingTips
{
    public class ControlTipsHUD : MonoBehaviour
    {
        public GameObject controlTipsRoot;
        public GameObject noticeRoot;
        public Text showHideText;
        public string showHideLocalization;

        private Player playerInput;

        void Start()
        {
            playerInput = ReInput.players.GetPlayer(0);
        }

        void OnEnable()
        {
            if (PhotonLauncher.Instance.IsTrainingFlight())
            {
                // True when no IngameHUD exists or when the existing one is showing the HUD; in
                // any other case both roots are switched off below.
                if (IngameHUD.Ref != null && IngameHUD.Ref.ShowHUD || IngameHUD.Ref == null)
                {
                    string keyName = GameKey.GetButtonOnlyKey("Show Training Tips");
                    if (keyName == "")
                        keyName = "???";
                    showHideText.text = string.Format(Localization.Get(showHideLocalization), keyName);

                    controlTipsRoot.SetActive(GameSettings.ShowTrainingTips);
                    noticeRoot.SetActive(true);
                    return;
                }
            }

            controlTipsRoot.SetActive(false);
            noticeRoot.SetActive(false);
        }

        void Update()
        {
            if (PhotonLauncher.Instance.IsTrainingFlight())
            {
                noticeRoot.SetActive(IngameHUD.Ref != null && IngameHUD.Ref.ShowHUD || IngameHUD.Ref == null);
                
                if (playerInput.GetButtonDown("Show Training Tips"))
                {
                    // The stored setting is flipped first, so the panel state on the next line
                    // reads the new value.
                    GameSettings.ChangeShowTrainingTipsTo(!GameSettings.ShowTrainingTips);
                    controlTipsRoot.SetActive(GameSettings.ShowTrainingTips);
                }
            }
            else
            {
                noticeRoot.SetActive(false);
            }
        }
    }
}
