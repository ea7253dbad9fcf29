/*
 * Drives the sandbox mission settings panel, where each setting is a dropdown backed by a list of
 * DropdownOptions that pairs a shown label with a game value. Awake fills every dropdown and
 * starts it on its default option. Start wires the listeners and applies the offline-play and rank
 * 1 limits. GetSandboxMissionSettings reads the selected game values back out. ExecuteViewOnlyMode
 * instead shows given settings with every dropdown locked and sets AlreadyExecutedViewOnly, which
 * makes Awake and the difficulty steps of Start skip their work so the shown values stay. Changing
 * the player amount calls the function stored by SetSquadlistRefresh.
 */
using System;
using System.Collections.Generic;
using CombatHelicopters.HUD;
using CombatHelicopters.Photon;
using CombatHelicopters.WorldCommon.Managers;
using JEM.Unity.Common;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace CombatHelicopters.GUI.Squad
{
    public class SandboxSettingsGUI : MonoBehaviour
    {
        //the gui object contains these dropdown boxes which each present certain options:
        public Dropdown difficultyDropdown;
        /// <summary>
        /// Serializable so option lists can be edited in the Inspector. An entry's position in its
        /// list is its dropdown index, while value is what the game settings receive.
        /// </summary>
        [Serializable]
        public class DropdownOptions
        {
            public int value; //game value
            public string localization; //user visible string for translation
            /// <summary>
            /// PrepareDropdown starts the dropdown on the first entry with this set.
            /// </summary>
            public bool isDefault;
        }
        public List<DropdownOptions> difficultyOptions;
        public Dropdown playerAmountDropdown;
        public List<DropdownOptions> playerAmountOptions;
        public Dropdown concurrentDropdown;
        public List<DropdownOptions> concurrentOptions;
        public Dropdown tasksDropdown;
        public List<DropdownOptions> tasksOptions;
        public Dropdown additionalTimerDropdown;
        public List<DropdownOptions> additionTimerOptions;
        public Dropdown hardcoreDropdown;
        public List<DropdownOptions> hardcoreOptions;

        //details panel toggles
        public List<Toggle> difficultyToggles;
        /// <summary>
        /// Each value list runs parallel to the toggle list above it, entry i being the value
        /// toggle i stands for; IsOfflinePlay reads playerAmountValues this way.
        /// </summary>
        public List<int> difficultyValues;
        public List<Toggle> playerAmountToggles;
        public List<int> playerAmountValues;
        public List<Toggle> concurrentToggles;
        public List<int> concurrentValues;
        public List<Toggle> tasksToggles;
        public List<int> tasksValues;
        public List<Toggle> hardcoreToggles;
        public List<int> hardcoreValues;
        public List<Toggle> advancedOnlyToggles;
        public List<int> advancedOnlyValues;

        /// <summary>
        /// Set by ExecuteViewOnlyMode; Awake and Start check it so they do not overwrite the shown
        /// settings or give the difficulty controls back their handlers.
        /// </summary>
        private bool AlreadyExecutedViewOnly = false;
        private RefreshSquadList CallRefreshSquadList;

        public delegate void CallbackPlayerAmountChanged(int newDifficultyValue);
        public CallbackPlayerAmountChanged OnPlayerAmountChange;

        private void Awake()
        {
            // If view-only mode ran before this object woke, filling the dropdowns again would
            // replace the shown settings with defaults.
            if (AlreadyExecutedViewOnly)
                return;

            PrepareDropdown(difficultyDropdown, difficultyOptions);
            PrepareDropdown(playerAmountDropdown, playerAmountOptions);
            PrepareDropdown(concurrentDropdown, concurrentOptions);
            PrepareDropdown(tasksDropdown, tasksOptions);
            PrepareDropdown(additionalTimerDropdown, additionTimerOptions);
            PrepareDropdown(hardcoreDropdown, hardcoreOptions);
        }

        private void Start()
        {
            // Removing the handlers first keeps repeated setup from stacking duplicate listeners;
            // in view-only mode the toggles are left with none.
            difficultyToggles.ForEach(t => t.onValueChanged.RemoveAllListeners());

            if (!AlreadyExecutedViewOnly)
                difficultyToggles.ForEach(t =>
                    t.onValueChanged.AddListener((bool newVal) =>
                    {
                        DifficultySelected();
                    }));

            // Cleared before adding so only one handler forwards player amount changes to the
            // refresh function.
            playerAmountDropdown.onValueChanged.RemoveAllListeners();
            playerAmountDropdown.onValueChanged.AddListener((int newVal) =>
            {
                PlayerAmountValueChanged(newVal);
            });

            // In offline play only the first player amount choice remains. The first toggle is the
            // only one on and interactable, and the dropdown is rebuilt with that single option,
            // so index 0 still maps to playerAmountOptions[0] in GetDropdownValue.
            if (PhotonLauncher.Instance.IsOfflinePlay)
            {
                playerAmountToggles[0].isOn = true;
                for (int i = 0, l = playerAmountToggles.Count; i < l; i++)
                {
                    playerAmountToggles[i].interactable = (i == 0);
                    playerAmountToggles[i].isOn = (i == 0);
                }
                playerAmountDropdown.ClearOptions();
                playerAmountDropdown.AddOptions(new List<string> {
                    Localization.Get(playerAmountOptions[0].localization)
                });
                playerAmountDropdown.value = 0;
                playerAmountDropdown.RefreshShownValue();
            }

            // Forces difficulty to the first option's value for rank 1 players, unless the host's
            // settings are already shown in view-only mode.
            if (!AlreadyExecutedViewOnly && PlayersProfilesManager.Instance.GetPlayerRank() == 1)
            {
                //rank 1 = recruit, only easy available
                SetDropdownValue(difficultyDropdown, difficultyOptions, difficultyOptions[0].value);
                // Locked so the preset easy difficulty cannot be changed.
                difficultyDropdown.interactable = false;
            }
        }

        //short method to fill out a dropdown with options and style it
        void PrepareDropdown(Dropdown dropdown, List<DropdownOptions> options, bool withEdit = true)
        {
            dropdown.ClearOptions();
            // Keys longer than 10 characters are looked up through Localization.Get; shorter ones,
            // such as a plain number, are shown as written.
            dropdown.AddOptions(options.ConvertAll<string>((op) => (op.localization.Length > 10) ? Localization.Get(op.localization) : op.localization));
            // Starts on the first isDefault entry. withEdit false only hides the arrow; locking is
            // left to the caller.
            dropdown.value = options.FindIndex(op => op.isDefault);
            dropdown.transform.Find("Arrow").gameObject.SetActive(withEdit);
            dropdown.RefreshShownValue();
        }

        int GetDropdownValue(Dropdown dropdown, List<DropdownOptions> options)
        {
            // Maps the shown index to its game value; e.g. option values {0, 1, 4} with index 2
            // selected give 4.
            return options[dropdown.value].value;
        }

        void SetDropdownValue(Dropdown dropdown, List<DropdownOptions> options, int optionValue)
        {
            // Reverse of GetDropdownValue: selects the first option whose game value matches, then
            // redraws the caption.
            dropdown.value = options.FindIndex(op => op.value == optionValue);
            dropdown.RefreshShownValue();
        }

        /// <summary>
        /// True when the launcher is offline, when the player amount dropdown holds game value 0,
        /// or when the first player amount toggle that is on stands for 0; any one of these is
        /// enough.
        /// </summary>
        public bool IsOfflinePlay()
        {
            //only 1 player selected is the same as offline, but we arrive at this code through multiplayer, so its fine
            if (PhotonLauncher.Instance.IsOfflinePlay ||
                GetDropdownValue(playerAmountDropdown, playerAmountOptions) == 0 || playerAmountValues[FindFirstOnIndex(playerAmountToggles)] == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Also counts a selected player amount of 1 as single play.
        /// </summary>
        public bool IsOfflineOrSinglePlay()
        {
            return IsOfflinePlay() ||
                    GetDropdownValue(playerAmountDropdown, playerAmountOptions) == 1;
        }

        /// <summary>
        /// Only the stored refresh function is called, if one is set; the new index itself is not
        /// passed on.
        /// </summary>
        void PlayerAmountValueChanged(int newVal)
        {
            if (CallRefreshSquadList != null)
            {
                CallRefreshSquadList();
            }
        }

        public void SetSquadlistRefresh(RefreshSquadList refreshFunc)
        {
            CallRefreshSquadList = refreshFunc;
        }

        void DifficultySelected()
        {

        }

        /// <summary>
        /// Every field comes from the dropdowns' game values; the detail toggles are not read here.
        /// </summary>
        public PlayerData.SandboxMissionSettings GetSandboxMissionSettings()
        {
            return new PlayerData.SandboxMissionSettings {
                Difficulty = GetDropdownValue(difficultyDropdown, difficultyOptions),
                PlayerAmount = GetDropdownValue(playerAmountDropdown, playerAmountOptions),
                ConcurrentTasks = GetDropdownValue(concurrentDropdown, concurrentOptions),
                TotalTasks = GetDropdownValue(tasksDropdown, tasksOptions),
                AdditionalTimer = GetDropdownValue(additionalTimerDropdown, additionTimerOptions),
                HardcoreModeValue = GetDropdownValue(hardcoreDropdown, hardcoreOptions)
            };
        }

        private int FindFirstOnIndex(List<Toggle> toggles)
        {
            return toggles.FindIndex(t => t.isOn);
        }

        private int FindIndexOfValue(List<int> values, int value)
        {
            return values.FindIndex(v => v == value);
        }

        public void ExecuteViewOnlyMode(PlayerData.SandboxMissionSettings sandboxSettings)
        {
            // The difficulty toggles lose their handlers here, and Start will not add them back
            // once AlreadyExecutedViewOnly is set.
            difficultyToggles.ForEach(t =>
            {
                t.onValueChanged.RemoveAllListeners();
            });

            // The dropdowns are rebuilt with arrows hidden, so each has its full option list
            // again, even if the offline branch in Start had cut the player amount options down to
            // one.
            PrepareDropdown(difficultyDropdown, difficultyOptions, false);
            PrepareDropdown(playerAmountDropdown, playerAmountOptions, false);
            PrepareDropdown(concurrentDropdown, concurrentOptions, false);
            PrepareDropdown(tasksDropdown, tasksOptions, false);
            PrepareDropdown(additionalTimerDropdown, additionTimerOptions, false);
            PrepareDropdown(hardcoreDropdown, hardcoreOptions, false);

            // Each dropdown is then moved to the option whose game value matches the given
            // settings.
            SetDropdownValue(difficultyDropdown, difficultyOptions, sandboxSettings.Difficulty);
            SetDropdownValue(playerAmountDropdown, playerAmountOptions, sandboxSettings.PlayerAmount);
            SetDropdownValue(concurrentDropdown, concurrentOptions, sandboxSettings.ConcurrentTasks);
            SetDropdownValue(tasksDropdown, tasksOptions, sandboxSettings.TotalTasks);
            SetDropdownValue(additionalTimerDropdown, additionTimerOptions, sandboxSettings.AdditionalTimer);
            SetDropdownValue(hardcoreDropdown, hardcoreOptions, sandboxSettings.HardcoreModeValue);

            difficultyDropdown.interactable = false;
            playerAmountDropdown.interactable = false;
            concurrentDropdown.interactable = false;
            tasksDropdown.interactable = false;
            additionalTimerDropdown.interactable = false;
            hardcoreDropdown.interactable = false;

            // Set last; from here on Awake and the difficulty steps of Start leave the panel as
            // shown.
            AlreadyExecutedViewOnly = true;
        }

        /// <summary>
        /// Callback type for SetSquadlistRefresh; PlayerAmountValueChanged calls it when one is
        /// stored.
        /// </summary>
        public delegate void RefreshSquadList();
    }
}
