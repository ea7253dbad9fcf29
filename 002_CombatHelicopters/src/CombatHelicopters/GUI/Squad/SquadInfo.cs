/*
 * Fills one squad card with its name, generation icon, nation sprite, header sprite and a row for
 * each helicopter. The select button is optional: SetSelectButton binds it, and SetSquad only
 * updates it once it is bound. SetHelicopters keeps its row components between calls, spawning
 * rows from the prefab when more are needed and recycling the extra ones.
 */
namespace CombatHelicopters.GUI.Squad
{
    using System.Collections.Generic;
    using HeliborneCommon.Utils;
    using HeliborneCommon.Utils.Extensions;
    using HeliborneCommon.Utils.ModernBehaviour;
    using UnityEngine;
    using UnityEngine.UI;
    using CombatHelicopters.Enhanced.Common.UI;
    using CombatHelicopters.GUI.Lobby;
    public class SquadInfo : GUIBehaviour
    {
        public SquadData Squad { get; private set; }
        
        [SerializeField] private Text SquadName;

        [SerializeField] [Header("Header image")] private Image HeaderImage;
        [SerializeField] private Sprite ActiveHeaderSprite;
        [SerializeField] private Sprite InactiveHeaderSprite;

        /// <summary>
        /// Shown on the select button while the squad is selected; otherwise the tag captured in
        /// SetSelectButton is restored.
        /// </summary>
        [SerializeField] [Space(10)] private string SelectedSquadTextTag = "";
        private Image SelectImage;
        private EnhancedUILocalizedText SelectText;
        private string DefaultTextTag;

        public GameObject FrontNotResearched;
        public GameObject FrontNotValidPoints;

        [SerializeField] [Header("Generations")] private GenerationUISpawner GenerationsSpawner;

        [SerializeField] [Header("Nation")] [Space(10)] private Image NationImage;
        [SerializeField] private Sprite[] NationSprites;

        [SerializeField] [Header("Helicopters")]
        private Transform HelicoptersRoot;
        [SerializeField] private GameObject HelicopterPrefab;

        /// <summary>
        /// Row i always shows helicopters[i]; the capacity of 3 only sizes the list at the start.
        /// </summary>
        private List<HelicopterSquadInfo> HelicopterObjects = new List<HelicopterSquadInfo>(3);
        public bool IsSelected { get; private set; }

        public void SetSquad(SquadData squad, bool isSelected = true, SinglePlayerMenuGUI.MenuCallbackPack callbacks = null)
        {
            // A null squad is logged and leaves the previous display as it was.
            if (squad == null)
            {
                Debug.LogError("Recieved squad is null!");
                return;
            }

            Squad = squad;
            IsSelected = isSelected;

            SquadName.text = Squad.Name;
            GenerationsSpawner.SetGenerationIcons(new List<int>{Squad.Generation});
            // Nation is used directly as an index, so it must be within the NationSprites array.
            NationImage.sprite = NationSprites[Squad.Nation];
            HeaderImage.sprite = isSelected ? ActiveHeaderSprite : InactiveHeaderSprite;

            // While selected, the button image is disabled and its text switches to the selected
            // tag.
            if (SelectImage != null && SelectText != null)
            {
                SelectText.SetTag(isSelected ? SelectedSquadTextTag : DefaultTextTag);
                SelectImage.enabled = !isSelected;
            }

            // Both overlays are hidden on every call.
            FrontNotResearched.SetActive(false);
            FrontNotValidPoints.SetActive(false);

            SetHelicopters(Squad.Helicopters, callbacks);
        }

        public void SetSelectButton(Button button)
        {
            SelectImage = button.GetComponent<Image>();

            SelectText = button.GetComponentInChildren<EnhancedUILocalizedText>();
            // The tag is recorded when the button is bound, so a deselected squad can return to it
            // later.
            DefaultTextTag = SelectText.GetTag();
        }

        private void SetHelicopters(List<SquadData.HelicopterData> helicopters, SinglePlayerMenuGUI.MenuCallbackPack callbacks = null)
        {
            int helicoptersSize = helicopters.Count;
            for (int i = 0; i < helicoptersSize; i++)
            {
                // Rows grow one at a time: with 2 rows and 4 helicopters, rows are spawned at i =
                // 2 and i = 3.
                if (i == HelicopterObjects.Count)
                {
                    GameObject helicopterObject = HelicopterPrefab.Spawn(HelicoptersRoot);
                    HelicopterObjects.Add(helicopterObject.GetComponent<HelicopterSquadInfo>());
                }

                HelicopterObjects[i].SetHelicopter(helicopters[i], callbacks);
            }

            // With 3 rows and 1 helicopter, the last two rows are recycled and removed.
            while (HelicopterObjects.Count > helicoptersSize)
            {
                HelicopterObjects.Last().Recycle();
                HelicopterObjects.RemoveLast();
            }
        }
    }
}
