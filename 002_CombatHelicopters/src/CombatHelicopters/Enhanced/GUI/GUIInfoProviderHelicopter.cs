/*
 * Shows one helicopter's details in a hangar-style panel and drives the add-to-squadron and
 * test-flight controls. SetHelicopter stores the helicopter data and fills the name, description,
 * icon, generation labels, type, nation flags, stat bars and troop text, then resets the controls
 * to idle. The button handlers read the stored data, so they only act after SetHelicopter has run.
 * AddToSquadronRequested and ClearSquadronAddRequest switch between a waiting and an idle state.
 * Both animate the add button's width through one coroutine, whose handle lives in
 * _addToSquadronButtonAdjustRoutine.
 */
using CombatHelicopters.HUD;
using JEM.Unity.Extension;
using System;
using System.Collections;
using CombatHelicopters.Common;
using CombatHelicopters.Enhanced.GUI.Lobby;
using JEM.Unity.Common;
using JEM.Unity.UI.Animation;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using static SquadData;

namespace CombatHelicopters.Enhanced.GUI
{
    /// <summary>
    /// Provides helicopter information from the enhanced helicopter data.<br/>
    /// Handles displaying of helicopters, without modifying data.
    /// </summary>
    public sealed class GUIInfoProviderHelicopter : MonoBehaviour
    {
        public TextMeshProUGUI helicopterName;
        public TextMeshProUGUI helicopterGeneration;
        /// <summary>
        /// Passed to GUIHelper to choose how the generation list is turned into a single label.
        /// </summary>
        public GenerationDisplayType helicopterGenerationDisplay;
        [FormerlySerializedAs("GenerationTexts")]
        public TextMeshProUGUI[] generationTexts;
        [FormerlySerializedAs("HelicopterDescription")]
        public TextMeshProUGUI helicopterDescription;
        [FormerlySerializedAs("HelicopterIcon")]
        public Image helicopterIcon;
        [Space]
        [FormerlySerializedAs("HelicopterType")]
        public GUIInfoProviderHelicopterType helicopterType;
        [FormerlySerializedAs("NationSoviet")]
        [Space]
        public Image nationSoviet;
        [FormerlySerializedAs("NationUSA")]
        public Image nationUSA;
        [FormerlySerializedAs("StatisticDurabilityFill")]
        public Image statisticDurabilityFill;
        [FormerlySerializedAs("StatisticSpeedFill")]
        public Image statisticSpeedFill;
        [FormerlySerializedAs("StatisticAgilityFill")]
        public Image statisticAgilityFill;
        [FormerlySerializedAs("StatisticClimbRateFill")]
        public Image statisticClimbRateFill;
        [FormerlySerializedAs("StatisticScale")]
        [Space]
        public float statisticScale = 200.0f;
        [FormerlySerializedAs("StatisticTroopText")]
        public TextMeshProUGUI statisticTroopText;
        [FormerlySerializedAs("HelicopterOptions")]
        [Space]
        public GUIInfoProviderHelicopterOptions helicopterOptions;
        [FormerlySerializedAs("AddToSquadronPanel")]
        [Space]
        public UIFadeAnimation addToSquadronPanel;
        [FormerlySerializedAs("AddToSquadronButton")]
        public Button addToSquadronButton;
        [FormerlySerializedAs("AddToSquadronText")]
        public TextMeshProUGUI addToSquadronText;
        [FormerlySerializedAs("AddToSquadronLayout")]
        public LayoutElement addToSquadronLayout;
        [FormerlySerializedAs("ComboAddToSquadronButtonSize")]
        public float comboAddToSquadronButtonSize = 177.0f;
        [FormerlySerializedAs("ComboAddToSquadronButtonSmooth")]
        public float comboAddToSquadronButtonSmooth = 15.0f;
        [FormerlySerializedAs("AddToSquadronCancelPanel")]
        public UIFadeAnimation addToSquadronCancelPanel;
        [FormerlySerializedAs("AddToSquadronCancelButton")]
        public Button addToSquadronCancelButton;
        [FormerlySerializedAs("InSquadronInfoPanel")]
        public UIFadeAnimation inSquadronInfoPanel;
        [FormerlySerializedAs("TestFlightBaseButton")]
        [Space]
        public Button testFlightBaseButton;
        [FormerlySerializedAs("TestFlightShootingButton")]
        public Button testFlightShootingButton;
        
        private HelicopterData _drawnHelicopterData;
        /// <summary>
        /// Records whether the add panel started active. Only then does SetHelicopter switch
        /// between the add panel and the in-squadron panel.
        /// </summary>
        private bool _addToSquadronDrawnByDefault;
        /// <summary>
        /// Handle of the running width animation. It is kept so a new animation can stop the old
        /// one, since two routines would fight over preferredWidth.
        /// </summary>
        private Coroutine _addToSquadronButtonAdjustRoutine;
        
        private void Awake()
        {
            addToSquadronButton.onClick.AddListener(RequestAddToSquadron);
            addToSquadronCancelButton.onClick.AddListener(RequestAddToSquadronCancel);
            testFlightBaseButton.onClick.AddListener(() => RequestTestFlight(true));
            testFlightShootingButton.onClick.AddListener(() => RequestTestFlight(false));
            // Read from the scene's initial state once, before any code here toggles the panel.
            _addToSquadronDrawnByDefault = addToSquadronPanel.gameObject.activeSelf;
            // Puts the controls into the idle state at startup, with full-width button text and
            // buttons enabled.
            ClearSquadronAddRequest();
        }
        
        public void SetHelicopter([NotNull] in HelicopterData helicopterData)
        {
            if(helicopterData == null)
                throw new ArgumentNullException(nameof(helicopterData));
            // Stored before the info check, so if the check below throws, the handlers still use
            // this new data while the UI shows the previous helicopter.
            _drawnHelicopterData = helicopterData;
            var info = helicopterData.GetHelicopterInfo();
            if(info == null)
                throw new NullReferenceException(nameof(info));
            Debug.Log($"EnhancedGUIHelicopterInfoProvider.SetHelicopter({info.name})", this);
            helicopterName.text = GameData.GetHelicopterName(info.name);
            if (helicopterDescription != null)
                helicopterDescription.text = GameData.GetHelicopterHistory(info.name, helicopterData.Armament);
            helicopterIcon.sprite = info.IconActive;
            var generations = info.Generations;
            if (helicopterGeneration != null)
                helicopterGeneration.text = GUIHelper.GetHelicopterGenerationDisplayName(in generations, helicopterGenerationDisplay);
            // Each generation label i is shown when the generation list contains i + 1. For
            // example, generations {1, 3} with three labels shows labels 0 and 2 and hides label
            // 1.
            for (int i = 0; i < generationTexts.Length; i++)
                generationTexts[i].SetActive(generations.Exists(g => g == i + 1));
            var type = info.CombatClass;
            helicopterType.SetType(in type);
            nationSoviet.enabled = info.Nation == EnhancedNation.USSR;
            nationUSA.enabled = info.Nation == EnhancedNation.USA;
            float scale = statisticScale;
            // Raw stat divided by statisticScale. The bar shows full for any value at or above the
            // scale.
            statisticDurabilityFill.fillAmount = info.Armor / scale;
            statisticSpeedFill.fillAmount = info.Speed / scale;
            statisticAgilityFill.fillAmount = info.Agility / scale;
            statisticClimbRateFill.fillAmount = info.Climb / scale;
            // A positive InfantryMaxAmount, such as 8, is inserted into the localized count
            // template. Zero or a negative value uses the "none" text instead.
            statisticTroopText.text = info.InfantryMaxAmount > 0 ? string.Format(Localization.Get("Hangar.AirborneCount"), info.InfantryMaxAmount) : Localization.Get("Hangar.AirborneNone");
            if (helicopterOptions != null)
                helicopterOptions.ProvideHelicopterInfo(helicopterData);
            // Asks the editor whether this helicopter is already in the squadron. Exactly one of
            // the add panel and the in-squadron panel is then shown.
            if (_addToSquadronDrawnByDefault)
            {
                var editor = EnhancedGUIEditor.GetInstance();
                var isInSquadron = editor.IsSquadronHelicopter(info);
                addToSquadronPanel.SetActive(!isInSquadron);
                inSquadronInfoPanel.SetActive(isInSquadron);
            }
            // Returns to idle for the new helicopter: stops any width animation, re-enables all
            // three buttons, hides the cancel panel and snaps the width to 599 without animating.
            if(_addToSquadronButtonAdjustRoutine != null)
                StopCoroutine(_addToSquadronButtonAdjustRoutine);
            addToSquadronButton.interactable = true;
            testFlightBaseButton.interactable = true;
            testFlightShootingButton.interactable = true;
            addToSquadronCancelPanel.SetActive(false);
            addToSquadronLayout.preferredWidth = 599.0f;
        }
    
        private void RequestAddToSquadron()
        {
            // Clicks made before any helicopter is set only log and return.
            if (_drawnHelicopterData == null)
            {
                Debug.Log($"_drawHelicopterData == null", this);
                return;
            }
            Debug.Log($"EnhancedGUIHelicopterInfoProvider.RequestAddToSquadron");
            EnhancedGUIEditor.GetInstance();
        }

        /// <summary>
        /// fromBase is true for the base button and false for the shooting button. The stored
        /// helicopter's model, armament, door gunner, flares and camo are forwarded to the
        /// training-flight instance.
        /// </summary>
        private void RequestTestFlight(bool fromBase)
        {
            if (_drawnHelicopterData == null)
            {
                Debug.Log($"_drawHelicopterData == null", this);
                return;
            }
            Debug.Log($"EnhancedGUIHelicopterInfoProvider.RequestTestFlight({fromBase})", this);
            EnhancedTrainingFlight.GetInstance().LaunchTrainingFlight(fromBase, _drawnHelicopterData.Model, _drawnHelicopterData.Armament, _drawnHelicopterData.DoorGunnerVariant, _drawnHelicopterData.Flares, _drawnHelicopterData.CamoNum);
        }

        /// <summary>
        /// Enters the waiting state: disables the add and both test-flight buttons, blanks the
        /// button text, shows the cancel panel and shrinks the button.
        /// </summary>
        public void AddToSquadronRequested()
        {
            addToSquadronButton.interactable = false;
            testFlightBaseButton.interactable = false;
            testFlightShootingButton.interactable = false;
            addToSquadronText.text = "";
            addToSquadronCancelPanel.SetActive(true);
            if (_addToSquadronButtonAdjustRoutine != null)
                StopCoroutine(_addToSquadronButtonAdjustRoutine);
            _addToSquadronButtonAdjustRoutine = StartCoroutine(AdjustAddToSquadronSize(true));
        }

        /// <summary>
        /// Leaves the waiting state: re-enables the buttons, restores the label, hides the cancel
        /// panel and grows the button back to full width.
        /// </summary>
        public void ClearSquadronAddRequest()
        {
            addToSquadronButton.interactable = true;
            testFlightBaseButton.interactable = true;
            testFlightShootingButton.interactable = true;
            addToSquadronText.text = "ADD TO SQUADRON";
            addToSquadronCancelPanel.SetActive(false);
            if (_addToSquadronButtonAdjustRoutine != null)
                StopCoroutine(_addToSquadronButtonAdjustRoutine);
            _addToSquadronButtonAdjustRoutine = StartCoroutine(AdjustAddToSquadronSize(false));
        }

        /// <summary>
        /// Each frame, moves preferredWidth toward its target by the factor deltaTime × smooth. At
        /// 60 fps with smooth 15 that is about 0.25, so shrinking from 599 to 177 gives 599 + (177
        /// − 599) × 0.25 = 493.5 after the first frame.
        /// </summary>
        private IEnumerator AdjustAddToSquadronSize(bool showCancel)
        {
            if (showCancel)
            {
                // Shrinking stops once the width is within 10% of the target, then snaps to it.
                // Otherwise Lerp would only approach the target and never reach it. With the
                // defaults the loop ends at or below 194.7 (177 × 1.1), and then the width is set
                // to 177.
                while (addToSquadronLayout.preferredWidth > comboAddToSquadronButtonSize * 1.1f)
                {
                    var delta = Time.deltaTime * comboAddToSquadronButtonSmooth;
                    addToSquadronLayout.preferredWidth = Mathf.Lerp(addToSquadronLayout.preferredWidth,
                        comboAddToSquadronButtonSize, delta);
                    yield return new WaitForEndOfFrame();
                }
                addToSquadronLayout.preferredWidth = comboAddToSquadronButtonSize;
            }
            else
            {
                // Growing ends once the width reaches 590, then snaps to 599, because Lerp alone
                // would never reach the target. From 177 the first frame gives 177 + 422 × 0.25 =
                // 282.5. This threshold is fixed and does not depend on
                // comboAddToSquadronButtonSize.
                while (addToSquadronLayout.preferredWidth < 590.0f)
                {
                    var delta = Time.deltaTime * comboAddToSquadronButtonSmooth;
                    addToSquadronLayout.preferredWidth = Mathf.Lerp(addToSquadronLayout.preferredWidth, 599, delta);
                    yield return new WaitForEndOfFrame();
                }
                addToSquadronLayout.preferredWidth = 599.0f;
            }
            // Cleared only when the animation finishes on its own, so a non-null handle means a
            // routine was started and not yet completed.
            _addToSquadronButtonAdjustRoutine = null;
        }

        private void RequestAddToSquadronCancel()
        {
            
        }
    }
}
