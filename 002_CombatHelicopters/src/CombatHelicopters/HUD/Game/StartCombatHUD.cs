/*
 * Switches a start-combat panel between two views, each of which sets localized head and body
 * labels and the start button's visibility. The button press is forwarded to IngameHUD.Ref when it
 * exists.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CombatHelicopters.HUD.Game
{
    public class StartCombatHUD : MonoBehaviour
    {
        [Header("Labels")]
        public Text labelHead;
        public Text labelText;

        [Header("Objects")]
        public GameObject startButton;

        [Header("Localizations")]
        public string localizationStartHead = string.Empty;
        public string localizationStartText = string.Empty;
        public string localizationWaitingOtherHead = string.Empty;
        public string localizationWaitingOtherText = string.Empty;

        private ViewMode CurrentViewMode;

        public void OnStartCombatPress()
        {
            if (IngameHUD.Ref != null)
                IngameHUD.Ref.OnStartCombat();
        }

        public void SetViewMode(ViewMode value)
        {
            // Acts only when the mode changes. Because CurrentViewMode starts as None, the first
            // Start or WaitingOther request always applies.
            if (CurrentViewMode != value)
            {
                switch (value)
                {
                    case ViewMode.Start:
                        SetStartView();
                        break;
                    case ViewMode.WaitingOther:
                        SetWaitingOtherView();
                        break;
                    // None, or any other value that differs from the current mode, only logs an
                    // error and leaves the view untouched.
                    default:
                        Debug.LogError("Strange ViewMode!?");
                        break;
                }
            }
        }

        public void SetStartView()
        {
            // Calling this directly bypasses SetViewMode's change check but still records the
            // mode, so later SetViewMode calls compare against it.
            CurrentViewMode = ViewMode.Start;

            labelHead.text = Localization.Get(localizationStartHead);
            labelText.text = Localization.Get(localizationStartText);

            SetActiveStartButton(false);
        }

        public void SetWaitingOtherView()
        {
            CurrentViewMode = ViewMode.WaitingOther;

            labelHead.text = Localization.Get(localizationWaitingOtherHead);
            labelText.text = Localization.Get(localizationWaitingOtherText);

            SetActiveStartButton(true);
        }

        public void SetActiveStartButton(bool value)
        {
            // The object is toggled only when its own active flag differs, which skips redundant
            // SetActive calls.
            if (startButton.activeSelf != value)
                startButton.SetActive(value);
        }

        public enum ViewMode
        {
            None,
            Start,
            WaitingOther
        }


    }

}
