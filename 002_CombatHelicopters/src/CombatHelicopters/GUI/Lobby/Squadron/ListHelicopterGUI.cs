/*
 * Draws one helicopter entry in a selectable list. It shows the name, price, nation, generation
 * and class icons, and places overlays for research and affordability. SetupHelicopterVisuals must
 * run first because every later method reads the stored heli. After that, EnableCurrent, Disable
 * and ChangeHighlightState switch between the passive, highlighted and active backgrounds. A click
 * on the add button passes the helicopter to the CallWhenClicked delegate.
 */
using CombatHelicopters.HUD;
using UnityEngine;
using UnityEngine.UI;

namespace CombatHelicopters.GUI.Lobby.Squadron
{
    public class ListHelicopterGUI : ContentMenuBase
    {
        public EnhancedHelicopterInfo heli { get; private set; }

        public Text name;
        public Text price;
        public GameObject[] nation;
        public GameObject[] generation;
        public GameObject[] heliclass;
        public Image       helicopterIcon;

        public Image helicopterIconSelected;

        public GameObject passiveBack;
        public GameObject highlightedBack;
        public GameObject activeBack;

        public GameObject frontNotResearched;
        public GameObject frontIfNotAffordable;
        public Button buttonAddToSquad;

        public WhenHelicopterSelected CallWhenClicked;

        public delegate void WhenHelicopterSelected(EnhancedHelicopterInfo heli);

        private bool lastAffordable = true;

        /// <summary>
        /// Resets the entry to its passive look, with the add button hidden and the research
        /// overlay off.
        /// </summary>
        public void SetupHelicopterVisuals(EnhancedHelicopterInfo helicopter, WhenHelicopterSelected OnHeliSelect)
        {
            heli            = helicopter;
            CallWhenClicked = OnHeliSelect;

            name.text  = GameData.GetHelicopterName(helicopter.name);
            price.text = GameData.PriceHelicopter(heli.name).ToString();

            // Only the nation icon whose index equals the integer value of heli.Nation is shown.
            for (int i = 0, end = nation.Length; i < end; i++)
            {
                nation[i].SetActive((int) heli.Nation == i);
            }

            // Generations are numbered from 1, so icon i stands for generation i+1. For example,
            // Generations {1,3} with three icons shows icons 0 and 2.
            for (int i = 0, end = generation.Length; i < end; i++)
            {
                generation[i].SetActive(heli.Generations.Exists(g => g == i + 1));
            }

            // The class icon is chosen from GetCombatClass(1), compared by the integer value of
            // the enum.
            for (int i = 0, end = heliclass.Length; i < end; i++)
            {
                heliclass[i].SetActive((int) heli.GetCombatClass(1) == i);
            }

            helicopterIcon.overrideSprite         = heli.IconActive;
            helicopterIconSelected.overrideSprite = heli.IconPassive;
            helicopterIconSelected.gameObject.SetActive(false);

            // Old listeners are removed before the new one is added, so calling setup again does
            // not fire Clicked twice.
            buttonAddToSquad.onClick.RemoveAllListeners();
            frontNotResearched.SetActive(false);
            buttonAddToSquad.onClick.AddListener(() => Clicked());
            buttonAddToSquad.gameObject.SetActive(false);

            passiveBack.SetActive(true);
            highlightedBack.SetActive(false);
            activeBack.SetActive(false);
        }

        /// <summary>
        /// The overlay is shown when the argument is true. SetupAffordable reads this overlay's
        /// state, so this call has to come before it.
        /// </summary>
        public void SetupResearchable(bool canBeResearched)
        {
            frontNotResearched.SetActive(canBeResearched);
        }

        /// <summary>
        /// The not-researched overlay takes priority: while it is visible, the not-affordable
        /// overlay stays hidden whatever the argument is.
        /// </summary>
        public void SetupAffordable(bool isAffordable)
        {
            lastAffordable = isAffordable;
            if (frontNotResearched.activeSelf)
            {
                frontIfNotAffordable.SetActive(false);
            }
            else
            {
                frontIfNotAffordable.SetActive(!isAffordable);
            }
        }

        /// <summary>
        /// Returns (own anchored x − half the grandparent's width) / the parent's sizeDelta.x,
        /// clamped to 0..1. For example, grandparent width 800, parent width 2000 and x 1400 give
        /// (1400−400)/2000 = 0.5. The entry needs a parent and a grandparent that both have
        /// RectTransforms.
        /// </summary>
        public float GetHorizontalValueInParent()
        {
            RectTransform grandparentTransform = transform.parent.parent.GetComponent<RectTransform>();
            RectTransform parentTransform      = transform.parent.GetComponent<RectTransform>();
            RectTransform ownRectTransform     = transform.GetComponent<RectTransform>();

            float            width = parentTransform.sizeDelta.x;
            float middleofleft     = grandparentTransform.rect.width / 2;
            return Mathf.Clamp01(((ownRectTransform.anchoredPosition.x - middleofleft) / width));
        }

        public string GetHelicopterModel()
        {
            return heli.name;
        }


        /// <summary>
        /// Puts back the passive look and hides the add button, whichever entry was current before.
        /// </summary>
        public void Disable()
        {
            helicopterIcon.gameObject.SetActive(true);
            helicopterIconSelected.gameObject.SetActive(false);
            passiveBack.SetActive(true);
            highlightedBack.SetActive(false);
            activeBack.SetActive(false);
            buttonAddToSquad.gameObject.SetActive(false);
        }

        /// <summary>
        /// Entries are matched by name. Only the matching entry gets the active background and the
        /// selected icon, and its add button shows only when isAffordableAddition is also true.
        /// </summary>
        public void EnableCurrent(EnhancedHelicopterInfo helicopter, bool isAffordableAddition = false)
        {
            helicopterIcon.gameObject.SetActive(heli.name != helicopter.name);
            helicopterIconSelected.gameObject.SetActive(heli.name == helicopter.name);
            passiveBack.SetActive(heli.name != helicopter.name);
            highlightedBack.SetActive(false);
            activeBack.SetActive(heli.name == helicopter.name);
            buttonAddToSquad.gameObject.SetActive(heli.name == helicopter.name && isAffordableAddition);
        }

        public void Clicked()
        {
            if (CallWhenClicked != null)
            {
                CallWhenClicked(heli);
            }
        }

        /// <summary>
        /// Does nothing while the active background is shown, so hovering never overrides the
        /// selected look.
        /// </summary>
        public void ChangeHighlightState(bool highlight)
        {
            if (!activeBack.activeSelf)
            {
                helicopterIcon.gameObject.SetActive(!highlight);
                helicopterIconSelected.gameObject.SetActive(highlight);
                passiveBack.SetActive(!highlight);
                highlightedBack.SetActive(highlight);
            }
        }
    }
}
