/*
 * Draws one helicopter row inside a squad. It shows the price with soldiers for the squad's
 * generation, the restriction icons, the class, the armament slots and a research overlay.
 * SetupHelicopterVisuals stores the row's HelicopterData and the click and hover delegates. The
 * EnableSelectedIcon overloads and ChangeHighlightState then switch the backgrounds. The row
 * listens to ProgressManager updates between Start and OnDestroy so it can refresh the research
 * overlay.
 */
using CombatHelicopters.HUD;
using CombatHelicopters.WorldCommon.Managers;
using JEM.Unity.Common;
using UnityEngine;
using UnityEngine.UI;

namespace CombatHelicopters.GUI.Lobby.Squadron
{
    public class SquadronHelicopterGUI : MonoBehaviour
    {
        public delegate void WhenHelicopterDelete(SquadData.HelicopterData heli);
        public delegate void WhenHelicopterSelected(SquadData.HelicopterData heli);
        
        public Text         name;
        public Text         price;
        public GameObject[] nation;
        public GameObject[] generation;
        public GameObject[] heliclass;
        public GameObject   deleteButton;

        public Image        helicopterIcon;

        public Image helicopterIconSelected;

        public GameObject passiveBack;
        public GameObject highlightedBack;
        public GameObject activeBack;
        public GameObject[] modifications;
        public GameObject frontIfNotResearched;

        private SquadData.HelicopterData   heli;
        private WhenHelicopterSelected CallOnClick;
        private WhenHelicopterSelected CallOnMouseOver;
        private WhenHelicopterSelected CallOnMouseOut;

        private void Start()
        {
            ProgressManager.ProgressManagerUpdated.AddListener(OnProgressUpdated);
        }

        private void OnDestroy()
        {
            ProgressManager.ProgressManagerUpdated.RemoveListener(OnProgressUpdated);
        }

        /// <summary>
        /// The hover callbacks are optional, and MouseOver and MouseOut skip them when they are
        /// null.
        /// </summary>
        public void SetupHelicopterVisuals(SquadData squad, SquadData.HelicopterData helicopter,
            WhenHelicopterSelected OnHeliSelect, WhenHelicopterSelected OnMouseOver = null,
            WhenHelicopterSelected OnMouseOut = null)
        {
            heli             = helicopter;
            CallOnClick      = OnHeliSelect;
            CallOnMouseOver = OnMouseOver;
            CallOnMouseOut  = OnMouseOut;

            name.text  = GameData.GetHelicopterName(heli);
            price.text = heli.GetPriceWithSoldiers(squad.Generation).ToString();

            for (int i = 0, end = nation.Length; i < end; i++)
            {
                nation[i].SetActive(heli.GetNationRestrictions() == i);
            }

            // Generation icon i is shown when the helicopter's generation restrictions include
            // i+1.
            for (int i = 0, end = generation.Length; i < end; i++)
            {
                generation[i].SetActive(heli.GetGenerationRestrictions().Exists(g => g == i + 1));
            }

            for (int i = 0, end = heliclass.Length; i < end; i++)
            {
                heliclass[i].SetActive((int) heli.GetHelicopterInfo().GetCombatClass(helicopter.Armament) == i);
            }

            helicopterIcon.overrideSprite         = heli.GetHelicopterInfo().IconActive;
            helicopterIconSelected.overrideSprite = heli.GetHelicopterInfo().IconPassive;

            // There are four armament slots, numbered from 1. Slot i is visible when
            // ArmamentAmount ≥ i, and its "Enabled" child is on only when i equals Armament. For
            // example, amount 2 with armament 2 shows slots 1 and 2, marks slot 2 Enabled and
            // hides slots 3 and 4.
            for (int i = 1; i <= 4; i++)
            {
                GameObject modificationRoot     = modifications[i - 1];
                GameObject enabledModification  = modifications[i - 1].transform.Find("Enabled").gameObject;
                GameObject disabledModification = modifications[i - 1].transform.Find("Disabled").gameObject;

                modificationRoot.SetActive(heli.GetHelicopterInfo().ArmamentAmount >= i);
                enabledModification.SetActive(helicopter.Armament == i);
                disabledModification.SetActive(!(helicopter.Armament == i));
            }

            passiveBack.SetActive(true);
            highlightedBack.SetActive(false);
            activeBack.SetActive(false);

            // The research state is checked only once ProgressManager is ready. Until then the
            // overlay stays hidden, and the ProgressManagerUpdated listener fills it in later.
            if (JEMSingletonBehaviour<ProgressManager>.Instance.IsReady())
            {
                OnProgressUpdated();
            }
            else
            {
                frontIfNotResearched.SetActive(false);
            }
        }

        public void OnProgressUpdated()
        {
            frontIfNotResearched.SetActive(!heli.IsResearched());
        }

        /// <summary>
        /// The button is visible only on the row whose data equals helicopter, but a listener is
        /// registered on every row. That listener passes this row's own heli.
        /// </summary>
        public void EnableDeleteButton(SquadData.HelicopterData helicopter, WhenHelicopterDelete OnHeliDelete)
        {
            deleteButton.SetActive(heli == helicopter);
            deleteButton.GetComponent<Button>().onClick.RemoveAllListeners();
            deleteButton.GetComponent<Button>().onClick.AddListener(() => { OnHeliDelete(heli); });
        }

        /// <summary>
        /// Matches by model name, so every row of the same model shows as selected.
        /// </summary>
        public void EnableSelectedIcon(EnhancedHelicopterInfo helicopter)
        {
            helicopterIconSelected.gameObject.SetActive(heli.Model == helicopter.name);
            helicopterIcon.gameObject.SetActive(heli.Model != helicopter.name);
            passiveBack.SetActive(heli.Model != helicopter.name);
            highlightedBack.SetActive(false);
            activeBack.SetActive(heli.Model == helicopter.name);
        }

        /// <summary>
        /// Matches one specific HelicopterData with ==, so only that row shows as selected.
        /// </summary>
        public void EnableSelectedIcon(SquadData.HelicopterData helicopter)
        {
            helicopterIconSelected.gameObject.SetActive(heli == helicopter);
            helicopterIcon.gameObject.SetActive(!(heli == helicopter));
            passiveBack.SetActive(!(heli == helicopter));
            highlightedBack.SetActive(false);
            activeBack.SetActive(heli == helicopter);
        }

        /// <summary>
        /// The highlight is changed before the callback runs, and it does not change while the row
        /// is active.
        /// </summary>
        public void MouseOver()
        {
            ChangeHighlightState(true);
            
            if (CallOnMouseOver != null)
            {
                CallOnMouseOver(heli);
            }
        }

        public void MouseOut()
        {
            ChangeHighlightState(false);
            
            if (CallOnMouseOut != null)
            {
                CallOnMouseOut(heli);
            }
        }

        public void Clicked()
        {
            if (CallOnClick != null)
            {
                CallOnClick(heli);
            }
        }

        /// <summary>
        /// Does nothing while the active background is shown, so a selected row keeps its look
        /// under the pointer.
        /// </summary>
        public void ChangeHighlightState(bool highlight)
        {
            if (!activeBack.activeSelf)
            {
                passiveBack.SetActive(!highlight);
                highlightedBack.SetActive(highlight);
                helicopterIconSelected.gameObject.SetActive(highlight);
                helicopterIcon.gameObject.SetActive(!highlight);
            }
        }
    }
}
