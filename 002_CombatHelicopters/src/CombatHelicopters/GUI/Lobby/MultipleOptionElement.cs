/*
 * Lets the left and right buttons step cyclically through a list of options, showing the localized
 * label for the current index. intOptions and optionCodes are parallel lists indexed by
 * currentIndex. After each step the registered callback receives the new index, and the label is
 * refreshed whenever the localization changes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace CombatHelicopters.GUI.Lobby
{
    public class MultipleOptionElement : MonoBehaviour
    {
        public Button left, right;
        public Text label;

        OptionSelected callback;

        /// <summary>
        /// Localization keys, one per entry in intOptions at the same index.
        /// </summary>
        public List<string> optionCodes;
        public List<int> intOptions;
        int currentIndex;



        private void OnEnable()
        {
            SetupCurrentIndex();
            // Subscribed only while enabled, so the label refreshes on language changes without
            // holding a handler while disabled.
            HUD.Localization.OnLocalizationChanged += SetupCurrentIndex;
        }

        private void OnDisable()
        {
            HUD.Localization.OnLocalizationChanged -= SetupCurrentIndex;
        }


        private void Start()
        {
            // Existing listeners are removed first so each button runs only its own callback.
            left.onClick.RemoveAllListeners();
            left.onClick.AddListener(() => { LeftButtonCallback(); });
            right.onClick.RemoveAllListeners();
            right.onClick.AddListener(() => { RightButtonCallback(); });
        }

        public void SetupOption(int option, OptionSelected cb)
        {
            // FindIndex returns -1 for a value not in intOptions, which SetupCurrentIndex wraps to
            // the last option.
            currentIndex = intOptions.FindIndex(op => op == option);
            SetupCurrentIndex();

            callback = cb;
        }

        void LeftButtonCallback()
        {
            currentIndex--;
            SetupCurrentIndex();

            // The callback receives the new index, not the option value; GetCurrentOption maps it
            // to the value.
            callback(currentIndex);
        }

        void RightButtonCallback()
        {
            currentIndex++;
            SetupCurrentIndex();

            callback(currentIndex);
        }

        void SetupCurrentIndex()
        {
            // Wraps both ways. With three options, stepping right from 2 gives 3 → 0 and stepping
            // left from 0 gives -1 → 2. With one option, -1 becomes 0.
            if (currentIndex >= intOptions.Count)
                currentIndex = 0;

            if (currentIndex < 0)
                currentIndex = intOptions.Count > 1 ? intOptions.Count - 1 : 0;

            label.text = HUD.Localization.Get(optionCodes[currentIndex]);
        }

        public int GetCurrentOption()
        {
            return intOptions[currentIndex];
        }

        public delegate void OptionSelected(int option);
    }
}
