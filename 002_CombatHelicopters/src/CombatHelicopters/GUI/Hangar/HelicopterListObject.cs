/*
 * Drives one row of the hangar helicopter list. SetParameters fills the name, price, nation flag,
 * icon and generation badge from a model name and its EnhancedHelicopterInfo. SetIsCurrent marks
 * the row as the selected helicopter. Button clicks are forwarded through two static actions, so
 * every row reports to the same subscribers and passes itself so they can read Model and HeliInfo.
 */
using CombatHelicopters.GUI.Small;
using CombatHelicopters.HeliborneCommon.Utils;
using CombatHelicopters.HeliborneCommon.Utils.ModernBehaviour;
using CombatHelicopters.HUD;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace CombatHelicopters.GUI.Hangar
{
    public class HelicopterListObject : GUIBehaviour
    {
        /// <summary>
        /// Both actions start as no-op lambdas, so invoking them with no subscribers does not
        /// throw.
        /// </summary>
        public static Action<HelicopterListObject> OnAddButtonPressed = (HelicopterListObject a) => { };
        public static Action<HelicopterListObject> OnSelectButtonPressed = (HelicopterListObject a) => { };

        public string Model { get; private set; }
        public EnhancedHelicopterInfo HeliInfo { get; private set; }

        [SerializeField]
        private Text PriceText;

        [SerializeField]
        private Text NameText;

        [SerializeField]
        private Image NationImage;

        [SerializeField]
        private Button AddButton;

        [SerializeField]
        private Button SelectButton;

        [SerializeField]
        private ChangeHelicopterIcon HelicopterIcon;

        [SerializeField]
        private GameObject NotAvailibleGameObject;

        [SerializeField]
        private RectTransform GenerationsRoot;
        [Space(10)]
        [SerializeField]
        private Sprite[] Nations;

        [SerializeField]
        private Sprite[] Generations;

        [SerializeField]
        private GameObject GenerationPrefab;

        public void SetParameters(string model, EnhancedHelicopterInfo heliInfo, bool showAddButton)
        {
            Model = model;
            HeliInfo = heliInfo;

            NameText.text = Model;
            PriceText.text = GameData.PriceHelicopter(model, 1, 0).ToString();
            // The nation enum value is used directly as the array index, so Nations must be
            // ordered to match the enum.
            NationImage.sprite = Nations[(int)heliInfo.Nation];

            HelicopterIcon.brightIcon = heliInfo.IconPassive;
            HelicopterIcon.darkIcon = heliInfo.IconActive;
            // The dark icon is the base sprite, and SetIsCurrent lays the bright icon over it
            // through overrideSprite.
            HelicopterIcon.Image.sprite = HelicopterIcon.darkIcon;

            AddButton.gameObject.SetActive(showAddButton);
            AddGenerations();
        }

        public void SetIsCurrent(bool isCurrent)
        {
            SelectButton.interactable = !isCurrent;
            // Setting overrideSprite to null falls back to the base dark sprite set in
            // SetParameters.
            HelicopterIcon.Image.overrideSprite = isCurrent ? HelicopterIcon.brightIcon : null;
        }

        public void ShowNotAvailible(bool show)
        {
            NotAvailibleGameObject.SetActive(show);
        }

        private void AddGenerations()
        {
            List<int> generations = HeliInfo.Generations;

            // Only one badge is shown even when the list holds several generations, so
            // HeliInfo.Generations needs at least one entry.
            int generationsNumber = 1;
            for (int i = 0; i < generationsNumber; i++)
            {
                GameObject go;
                // Existing children are reused before any new ones are spawned, so repeated
                // SetParameters calls do not keep adding badges.
                if (i < GenerationsRoot.childCount)
                {
                    go = GenerationsRoot.GetChild(i).gameObject;
                }
                else
                {
                    go = GenerationPrefab.Spawn(GenerationsRoot);
                }
                go.SetActive(true);
                // Generation numbers are 1-based: generation 1 maps to Generations[0] and
                // generation 3 to Generations[2].
                go.GetComponent<Image>().sprite = Generations[generations[i] - 1];
            }
            // Surplus children are hidden rather than destroyed, so a later call can reuse them.
            for (int i = generationsNumber; i < GenerationsRoot.childCount; i++)
            {
                GenerationsRoot.GetChild(i).gameObject.SetActive(false);
            }
        }

        public void AddButtonCliked()
        {
            OnAddButtonPressed(this);
        }

        public void SelectButtonClicked()
        {
            OnSelectButtonPressed(this);
        }
    }
}
