/*
 * Draws one squad card: its name, generation, nation and up to three helicopter slots. It shows
 * the active look when this squad is PlayerData.CurrentSquad. SetupSquadronVisuals stores the
 * squad and callbacks and then calls RefreshActiveStatus, which updates the backgrounds, the edit
 * button and the warning overlays. While the component exists, the card listens to ProgressManager
 * updates and recomputes the overlays whenever progress changes.
 */
using CombatHelicopters.HUD;
using CombatHelicopters.WorldCommon.Managers;
using JEM.Unity.Common;
using UnityEngine;
using UnityEngine.UI;

namespace CombatHelicopters.GUI.Lobby.Squadron
{
    public class SquadronGUI : MonoBehaviour
    {
        public delegate void CallWhenSquadSelected(SquadData squad);
        public Text     squadName;
        public GameObject[] squadGeneration;
        public GameObject[] squadNationIcon;
        public Transform[] squadHelicopter;
        public GameObject  editButton;
        public GameObject  passiveBack;
        public GameObject  highlightedBack;
        public GameObject  activeBack;
        public GameObject  frontIfNotResearched;
        public GameObject  frontIfNotPointValid;

        private SquadData             squad;
        private CallWhenSquadSelected ReportWhenSelected;
        private CallWhenSquadSelected ReportWhenEditPressed;

        public SquadData GetSquad()
        {
            return squad;
        }

        /// <summary>
        /// The subscription added here is removed in OnDestroy, so the static event stops calling a
        /// destroyed card.
        /// </summary>
        private void Start()
        {
            ProgressManager.ProgressManagerUpdated.AddListener(SetupPreventingFronts);
        }

        private void OnDestroy()
        {
            ProgressManager.ProgressManagerUpdated.RemoveListener(SetupPreventingFronts);
        }


        /// <summary>
        /// Expects squadHelicopter to hold at least three slots. Each slot needs children
        /// "Helicopter", "HelicopterActive" and "Class" with "Recon", "Attack" and "Transport"
        /// under it.
        /// </summary>
        public void SetupSquadronVisuals(SquadData squ, CallWhenSquadSelected WhenSelected, CallWhenSquadSelected WhenEditPressed)
        {
            squad      = squ;
            squadName.text = squad.Name;

            ReportWhenSelected    = WhenSelected;
            ReportWhenEditPressed = WhenEditPressed;

            for (int i = 0, end = squadGeneration.Length; i < end; i++)
            {
                // Generations are numbered from 1: icon i is shown only when squad.Generation
                // equals i+1.
                if (squad.Generation == i + 1)
                {
                    squadGeneration[i].SetActive(true);
                }
                else
                {
                    squadGeneration[i].SetActive(false);
                }
            }

            for (int i = 0, end = squadNationIcon.Length; i < end; i++)
            {
                squadNationIcon[i].SetActive(squad.Nation == i);
            }

            // Slots are numbered 1 to 3 and indexed at i−1. A squad with 2 helicopters fills slots
            // 0 and 1 and hides slot 2.
            for (int i = 1; i <= 3; i++)
            {
                if (squad.Helicopters.Count < i)
                {
                    squadHelicopter[i - 1].gameObject.SetActive(false);
                }
                else
                {
                    EnhancedHelicopterInfo helicopter = squad.Helicopters[i - 1].GetHelicopterInfo();
                    squadHelicopter[i - 1].gameObject.SetActive(true);
                    squadHelicopter[i - 1].Find("Helicopter").GetComponent<Image>().overrideSprite = helicopter.IconActive;
                    squadHelicopter[i - 1].Find("HelicopterActive").GetComponent<Image>().overrideSprite =
                        helicopter.IconPassive;
                    squadHelicopter[i - 1].Find("HelicopterActive").gameObject.SetActive(false);
                    // Each class icon is compared against the combat class for this helicopter's
                    // own armament, so one model can show different classes in different squads.
                    squadHelicopter[i - 1].Find("Class").Find("Recon").gameObject.SetActive(helicopter.GetCombatClass(squad.Helicopters[i - 1].Armament) == EnhancedHelicopterCombatClass.Reconnaissance);
                    squadHelicopter[i - 1].Find("Class").Find("Attack").gameObject.SetActive(helicopter.GetCombatClass(squad.Helicopters[i - 1].Armament) == EnhancedHelicopterCombatClass.Attack);
                    squadHelicopter[i - 1].Find("Class").Find("Transport").gameObject.SetActive(helicopter.GetCombatClass(squad.Helicopters[i - 1].Armament) == EnhancedHelicopterCombatClass.Transport);
                }
            }

            // This runs last, so the active state and the overlays reflect the squad that was just
            // stored.
            RefreshActiveStatus();
        }

        /// <summary>
        /// Uses the same formula as the list entry: (own x − half the grandparent's width) / the
        /// parent's width, clamped to 0..1.
        /// </summary>
        public float GetPositionValueInParent()
        {
            RectTransform grandparentTransform = transform.parent.parent.GetComponent<RectTransform>();
            RectTransform parentTransform      = transform.parent.GetComponent<RectTransform>();
            RectTransform ownRectTransform     = transform.GetComponent<RectTransform>();

            float            width = parentTransform.sizeDelta.x;
            float middleofleft     = grandparentTransform.rect.width / 2;
            return Mathf.Clamp01(((ownRectTransform.anchoredPosition.x - middleofleft) / width));
        }

        /// <summary>
        /// The squad is compared with PlayerData.CurrentSquad using ==. A match gets the active
        /// background, the HelicopterActive icons and a live edit button.
        /// </summary>
        public void RefreshActiveStatus()
        {
            passiveBack.SetActive(!(PlayerData.CurrentSquad == squad));
            highlightedBack.SetActive(false);
            activeBack.SetActive(PlayerData.CurrentSquad == squad);
            for (int i = 1; i <= 3; i++)
            {
                squadHelicopter[i - 1].Find("Helicopter").gameObject.SetActive(!(PlayerData.CurrentSquad == squad));
                squadHelicopter[i - 1].Find("HelicopterActive").gameObject.SetActive((PlayerData.CurrentSquad == squad));
            }

            SetupPreventingFronts();

            if (PlayerData.CurrentSquad == squad)
            {
                editButton.SetActive(true);
                // Old listeners are cleared, so refreshing several times still fires EditPressed
                // once per click.
                editButton.GetComponent<Button>().onClick.RemoveAllListeners();
                editButton.GetComponent<Button>().onClick.AddListener(() => { EditPressed(); });
            }
            else
            {
                editButton.SetActive(false);
            }
        }

        /// <summary>
        /// While ProgressManager is not ready, research counts as done, so only the point check can
        /// show an overlay. The research overlay takes priority, and at most one of the two
        /// overlays is visible.
        /// </summary>
        public void SetupPreventingFronts()
        {
            bool isResearched   = JEMSingletonBehaviour<ProgressManager>.Instance.IsReady() ? squad.CheckIfResearched() : true;
            bool isPointsLegal = squad.CheckIfPointValid();
            if (!isResearched)
            {
                frontIfNotResearched.SetActive(true);
                frontIfNotPointValid.SetActive(false);
            }
            else if (!isPointsLegal)
            {
                frontIfNotResearched.SetActive(false);
                frontIfNotPointValid.SetActive(true);
            }
            else
            {
                frontIfNotResearched.SetActive(false);
                frontIfNotPointValid.SetActive(false);
            }
        }

        /// <summary>
        /// Nothing is reported until SetupSquadronVisuals has stored a squad.
        /// </summary>
        public void Clicked()
        {
            if (ReportWhenSelected != null && squad != null)
            {
                ReportWhenSelected(squad);
            }
        }

        private void EditPressed()
        {
            if (ReportWhenEditPressed != null && squad != null)
            {
                ReportWhenEditPressed(squad);
            }
        }

        /// <summary>
        /// Ignored while the card is active, so hovering only affects cards that are not current.
        /// </summary>
        public void ChangeHighlightState(bool highlight)
        {
            if (!activeBack.activeSelf)
            {
                passiveBack.SetActive(!highlight);
                highlightedBack.SetActive(highlight);
                for (int i = 1; i <= 3; i++)
                {
                    squadHelicopter[i - 1].Find("Helicopter").gameObject.SetActive(!highlight);
                    squadHelicopter[i - 1].Find("HelicopterActive").gameObject.SetActive((highlight));
                }
            }
        }
    }
}
