/*
 * Fills an award entry's icon, localized name and description, and tints them by whether the
 * player holds the award. SetMedalData and SetStripData run the same steps. The icon and the two
 * labels are each skipped when unassigned.
 */
using System;
using CombatHelicopters.HUD;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CombatHelicopters.Enhanced.GUI.Lobby
{
    public sealed class EnhancedGUIProfileAward : MonoBehaviour
    {
        public Image awardImage;
        public TextMeshProUGUI awardName;
        public TextMeshProUGUI awardDescription;
        public Color activeColor = Color.white;
        public Color disableColor = Color.gray;
        public Image[] images;

        /// <summary>
        /// Awarded entries get data.Icon and activeColor; others get data.HiddenIcon and
        /// disableColor. Text comes from Localization keys built by appending LocalizationID to
        /// "Award.Name." or "Award.Description.".
        /// </summary>
        public void SetMedalData([NotNull] AwardData data, bool awarded)
        {
            if (data == null)
                throw new ArgumentNullException("data");

            if (awardImage != null)
                awardImage.sprite = awarded ? data.Icon : data.HiddenIcon;

            if (awardName != null)
            {
                awardName.text = Localization.Get("Award.Name." + data.LocalizationID);
                awardName.color = awarded ? activeColor : disableColor;
            }
            if (awardDescription != null)
            { 
                awardDescription.text = Localization.Get("Award.Description." + data.LocalizationID);
                awardDescription.color = awarded ? activeColor : disableColor;
            }

            // Every image in images takes the same tint as the labels, so the whole entry changes
            // together.
            for(int i = 0; i < images.Length; i++)
                images[i].color = awarded ? activeColor : disableColor;
        }
        
        /// <summary>
        /// Same steps as SetMedalData; EnhancedGUIProfileAwardGroup calls this one for its slots.
        /// </summary>
        public void SetStripData([NotNull] AwardData data, bool awarded)
        {
            if (data == null)
                throw new ArgumentNullException("data");

            if (awardImage != null)
                awardImage.sprite = awarded ? data.Icon : data.HiddenIcon;

            if (awardName != null)
            {
                awardName.text = Localization.Get("Award.Name." + data.LocalizationID);
                awardName.color = awarded ? activeColor : disableColor;
            }
            if (awardDescription != null)
            {
                awardDescription.text = Localization.Get("Award.Description." + data.LocalizationID);
                awardDescription.color = awarded ? activeColor : disableColor;
            }
            
            for(int i = 0; i < images.Length; i++)
                images[i].color = awarded ? activeColor : disableColor;
        }
    }
}
