/*
 * Drives the sandbox mission setup form: six dropdowns whose labels, stored values and defaults
 * come from option lists set in the inspector, plus toggle groups with paired value lists. Awake
 * builds the dropdowns, and Start wires listeners and applies the offline-play and rank-1
 * restrictions. GetSandboxMissionSettings maps each selected index back to its option value.
 * ExecuteViewOnlyMode rebuilds and locks everything to show given settings, and sets a flag so
 * that Awake and Start, if they run later, skip the editable setup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Toggle = UnityEngine.UI.Toggle;
using Rewired;


public class SandboxSettingsGUI : MonoBehaviour {

    /// <summary>
    /// One dropdown entry: value is what the settings receive, localization is a lookup key or a
    /// literal label, and isDefault marks the preselected entry.
    /// </summary>
    [Serializable]
    public class DropdownOptions {
        public int value;
        public string localization;
        public bool isDefault;
    }


    public Dropdown difficultyDropdown;
    public List<DropdownOptions> difficultyOptions;

    public Dropdown playerAmountDropdown;
    public List<DropdownOptions> playerAmountOptions;
    public delegate void CallbackPlayerAmountChanged(int newDifficultyValue);
    public CallbackPlayerAmountChanged OnPlayerAmountChange;

    public Dropdown concurrentDropdown;
    public List<DropdownOptions> concurrentOptions;

    public Dropdown tasksDropdown;
    public List<DropdownOptions> tasksOptions;

    public Dropdown additionalTimerDropdown;
    public List<DropdownOptions> additionTimerOptions;

    public Dropdown hardcoreDropdown;
    public List<DropdownOptions> hardcoreOptions;


    public List<Toggle> difficultyToggles;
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
    /// Set by ExecuteViewOnlyMode and checked in Awake and Start, so a later lifecycle call doesn't
    /// rebuild editable dropdowns, re-add difficulty listeners or apply the rank lock.
    /// </summary>
    bool AlreadyExecutedViewOnly = false;

    RefreshSquadList CallRefreshSquadList = null;

    void Awake() {
        if (!AlreadyExecutedViewOnly) {
            PrepareDropdown(difficultyDropdown, difficultyOptions);
            PrepareDropdown(playerAmountDropdown, playerAmountOptions);
            PrepareDropdown(concurrentDropdown, concurrentOptions);
            PrepareDropdown(tasksDropdown, tasksOptions);
            PrepareDropdown(additionalTimerDropdown, additionTimerOptions);
            PrepareDropdown(hardcoreDropdown, hardcoreOptions);
        }
    }

    // Use this for initialization
    void Start() {
        // Listeners are cleared first so repeated setup never stacks duplicates; in view-only mode
        // they stay removed.
        foreach (Toggle t in difficultyToggles) {
            t.onValueChanged.RemoveAllListeners();
            if (!AlreadyExecutedViewOnly)
                t.onValueChanged.AddListener(delegate (bool newVal) { DifficultySelected(); });
        }

        // Changing the player amount asks the owner to refresh its squad list through the callback
        // set by SetSquadlistRefresh.
        playerAmountDropdown.onValueChanged.RemoveAllListeners();
        playerAmountDropdown.onValueChanged.AddListener( delegate (int newVal) { PlayerAmountValueChanged(newVal); } );

        // Offline play allows only the first player amount. The dropdown is cut down to
        // playerAmountOptions[0], so its index 0 still maps to that option's value through
        // GetDropdownValue.
        if (PhotonLauncher.Ref.IsOfflinePlay == true) {
            playerAmountToggles[0].isOn = true;

            for (int i =0, imax = playerAmountToggles.Count; i < imax; ++i) {
                playerAmountToggles[i].interactable = (i == 0);
                playerAmountToggles[i].isOn = (i == 0);
            }
            playerAmountDropdown.ClearOptions();
            playerAmountDropdown.AddOptions( new List<string> { Localization.Get( playerAmountOptions[0].localization ) } );
            playerAmountDropdown.value = 0;
            playerAmountDropdown.RefreshShownValue();

        }

        int currentPlayerRank = Singleton<PlayersProfilesManager>.Instance.GetPlayerRank();

        // A player at rank 1 is forced onto the first difficulty option, unless the host's
        // settings are already shown in view-only mode.
        if (!AlreadyExecutedViewOnly && currentPlayerRank == 1) {
            SetDropdownValue( difficultyDropdown, difficultyOptions, difficultyOptions[0].value );
            difficultyDropdown.interactable = false;
        }
	}

    /// <summary>
    /// Labels longer than 10 characters are treated as localization keys and looked up; shorter
    /// ones, such as a plain "5", are shown as written. The first option with isDefault becomes the
    /// selection, and withEdit only shows or hides the arrow.
    /// </summary>
    void PrepareDropdown( Dropdown dropdown, List<DropdownOptions> options, bool withEdit = true) {
        dropdown.ClearOptions();

        dropdown.AddOptions( options.ConvertAll<string>( (DropdownOptions op) => { return op.localization.Length > 10 ? Localization.Get(op.localization) : op.localization; } ) );
        dropdown.value = options.FindIndex( (DropdownOptions op) => { return op.isDefault; } );
        dropdown.transform.Find( "Arrow" ).gameObject.SetActiveWithTest( withEdit );
        dropdown.RefreshShownValue();
    }

    /// <summary>
    /// Translates the displayed index into the option's stored value; for example, index 2 of
    /// options valued 1, 2 and 4 returns 4.
    /// </summary>
    int GetDropdownValue( Dropdown dropdown, List<DropdownOptions> options) {
        return options[dropdown.value].value;
    }

    /// <summary>
    /// Inverse of GetDropdownValue: selects the first option whose value matches, then refreshes
    /// the caption.
    /// </summary>
    void SetDropdownValue(Dropdown dropdown, List<DropdownOptions> options, int optionValue ) {
        int oldvalue = dropdown.value;
        dropdown.value = options.FindIndex( (DropdownOptions op) => { return op.value == optionValue; } );
        dropdown.RefreshShownValue();
    }

    /// <summary>
    /// True when the launcher is offline, when the player amount dropdown's value is 0, or when the
    /// first checked player amount toggle is paired with 0.
    /// </summary>
    public bool IsOfflinePlay() {
        if (PhotonLauncher.Ref.IsOfflinePlay || GetDropdownValue(playerAmountDropdown, playerAmountOptions) == 0 || playerAmountValues[FindFirstOnIndex(playerAmountToggles)] == 0 ) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Also counts a player amount value of 1 as single play.
    /// </summary>
    public bool IsOfflineOrSinglePlay() {
        return IsOfflinePlay() || GetDropdownValue(playerAmountDropdown, playerAmountOptions) == 1;
    }

    void PlayerAmountValueChanged(int newVal) {
        if (CallRefreshSquadList != null) {
            CallRefreshSquadList();
        }
    }

    public void SetSquadlistRefresh(RefreshSquadList refreshFunc) {
        CallRefreshSquadList = refreshFunc;
    }

    void DifficultySelected() {
    }

    #region NEW

    public delegate void RefreshSquadList();

    /// <summary>
    /// Each field holds the stored option value of the current dropdown selection, not the dropdown
    /// index.
    /// </summary>
    public PlayerData.SandboxMissionSettings GetSandboxMissionSettings() {
        PlayerData.SandboxMissionSettings settings = new PlayerData.SandboxMissionSettings();
        settings.Difficulty = GetDropdownValue( difficultyDropdown, difficultyOptions );
        settings.PlayerAmount = GetDropdownValue( playerAmountDropdown, playerAmountOptions );
        settings.ConcurrentTasks = GetDropdownValue( concurrentDropdown, concurrentOptions );
        settings.TotalTasks = GetDropdownValue( tasksDropdown, tasksOptions );
        settings.AdditionalTimer = GetDropdownValue( additionalTimerDropdown, additionTimerOptions );
        settings.HardcoreModeValue = GetDropdownValue(hardcoreDropdown, hardcoreOptions);

        return settings;
    }

    //returns the index of the first toggle that is on
    int FindFirstOnIndex(List<Toggle> toggles) {
        return toggles.FindIndex( t => t.isOn == true );
    }

    //searches array, returns the first matching index
    int FindIndexOfValue(List<int> array, int value) {
        return array.FindIndex( v => v == value );
    }

    /// <summary>
    /// Dropdowns are rebuilt before values are set, so the option lists match the inspector lists
    /// even after offline mode shortened the player amount dropdown. The view-only flag is set
    /// last.
    /// </summary>
    public void ExecuteViewOnlyMode(PlayerData.SandboxMissionSettings sandboxSettings) {
        //remove listener
        foreach (Toggle t in difficultyToggles) {
            t.onValueChanged.RemoveAllListeners();
        }

        //set values
        PrepareDropdown(difficultyDropdown, difficultyOptions, false);
        PrepareDropdown(playerAmountDropdown, playerAmountOptions, false);
        PrepareDropdown(concurrentDropdown, concurrentOptions, false);
        PrepareDropdown(tasksDropdown, tasksOptions, false);
        PrepareDropdown(additionalTimerDropdown, additionTimerOptions, false);
        PrepareDropdown(hardcoreDropdown, hardcoreOptions, false);

        //select
        SetDropdownValue( difficultyDropdown, difficultyOptions, sandboxSettings.Difficulty );
        SetDropdownValue( playerAmountDropdown, playerAmountOptions, sandboxSettings.PlayerAmount );
        SetDropdownValue( concurrentDropdown, concurrentOptions, sandboxSettings.ConcurrentTasks );
        SetDropdownValue( tasksDropdown, tasksOptions, sandboxSettings.TotalTasks);
        SetDropdownValue( additionalTimerDropdown, additionTimerOptions, sandboxSettings.AdditionalTimer );
        SetDropdownValue( hardcoreDropdown, hardcoreOptions, sandboxSettings.HardcoreModeValue );

        //off
        difficultyDropdown.interactable = false;
        playerAmountDropdown.interactable = false;
        concurrentDropdown.interactable = false;
        tasksDropdown.interactable = false;
        additionalTimerDropdown.interactable = false;
        hardcoreDropdown.interactable = false;

        AlreadyExecutedViewOnly = true;
    }
    #endregion
}
