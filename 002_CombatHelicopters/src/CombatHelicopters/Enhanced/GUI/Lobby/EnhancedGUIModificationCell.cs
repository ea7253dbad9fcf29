/*
 * Drives one upgrade cell through three exclusive states; each method sets all four overlays, the
 * price block and the button, so the last call alone decides how the cell looks.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace CombatHelicopters.Enhanced.GUI.Lobby
{
    public sealed class EnhancedGUIModificationCell : MonoBehaviour
    {
        [FormerlySerializedAs("Root")]
        public GameObject root;
    
        [FormerlySerializedAs("Name")]
        public TextMeshProUGUI nameLabel;
    
        [FormerlySerializedAs("DescriptionLabel")]
        public TextMeshProUGUI descriptionLabel;
    
        [FormerlySerializedAs("PriceRoot")]
        public GameObject priceRoot;
    
        [FormerlySerializedAs("PriceLabel")]
        public TextMeshProUGUI priceLabel;
    
        [FormerlySerializedAs("AvailableBack")]
        [Space]
        public GameObject availableBack;
    
        [FormerlySerializedAs("AvailableFront")]
        public GameObject availableFront;
    
        [FormerlySerializedAs("ResearchedFront")]
        public GameObject researchedFront;
    
        [FormerlySerializedAs("NotEnoughFront")]
        public GameObject notEnoughFront;
    
        [FormerlySerializedAs("Button")]
        [Space]
        public Button button;

        /// <summary>
        /// Researched: only the researched overlay shows, the price is hidden and the button stops
        /// responding.
        /// </summary>
        public void SetPurchased()
        {
            availableFront.SetActive(false);
            availableBack.SetActive(false);
            researchedFront.SetActive(true);
            notEnoughFront.SetActive(false);
            priceRoot.SetActive(false);
        
            button.interactable = false;
        }

        /// <summary>
        /// Available: both available overlays and the price show, and this is the only state where
        /// the button can be clicked.
        /// </summary>
        public void SetAvailable()
        {
            availableFront.SetActive(true);
            availableBack.SetActive(true);
            researchedFront.SetActive(false);
            notEnoughFront.SetActive(false);
            priceRoot.SetActive(true);
		
            button.interactable = true;
        }

        /// <summary>
        /// Not enough: the price stays visible beside the not-enough overlay, but the button is
        /// disabled.
        /// </summary>
        public void SetBlocked()
        {
            availableFront.SetActive(false);
            availableBack.SetActive(false);
            researchedFront.SetActive(false);
            notEnoughFront.SetActive(true);
            priceRoot.SetActive(true);

            button.interactable = false;
        }
    }
}
