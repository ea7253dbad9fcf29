/*
 * Builds the PvP side-size choices for a map and reads them back as mission settings.
 * SetupPossibleSizes fills sideSizeValues, which stays index-aligned with both the side-size
 * toggles and the dropdown options. It must therefore run before GetPvPMissionSettings or
 * ExecuteViewOnlyMode, which turn a dropdown index into a side count and back. ExecuteViewOnlyMode
 * locks every toggle and the dropdown to show fixed settings, and an optional refresh callback
 * lets the owner rebuild its squad list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Toggle = UnityEngine.UI.Toggle;
using Rewired;


public class PvPSettingsGUI : MonoBehaviour {

    /// <summary>
    /// Side counts offered for the current map, in the same order as the visible toggles and the
    /// dropdown options.
    /// </summary>
    private List<int> sideSizeValues = new List<int>();
    public List<Toggle> sideSizeToggles;

    public List<Toggle> hardcoreToggles;
    public List<int> hardcoreValues;

    public List<Toggle> advancedOnlyToggles;
    public List<int> advancedOnlyValues;

    public Dropdown sideSizeDropdown;

    RefreshSquadList CallRefreshSquadList = null;

    // Use this for initialization
    void Start() {

    }

    /// <summary>
    /// Example: allowedSideAmount [1, 2, 4], maxPerSide 4 and four toggles give toggles labelled 1
    /// x 1, 2 x 2 and 4 x 4 with the last one on, the fourth toggle hidden, sideSizeValues [1, 2,
    /// 4] and dropdown index 2. Allowed amounts beyond the toggle count are left out of both lists.
    /// </summary>
    public void SetupPossibleSizes(string mapname, bool withEdit = true) {
        GameData.PVPMode mode = GameData.GetMapPvPMode( mapname );

        sideSizeValues.Clear();
        List<Dropdown.OptionData> sizes = new List<Dropdown.OptionData>();

        for (int i = 0, imax = sideSizeToggles.Count; i < imax; ++i) {
            if (mode.allowedSideAmount.Count > i) {
                //enable and check that one
                sideSizeToggles[i].interactable = true;
                sideSizeToggles[i].isOn = (mode.allowedSideAmount[i] == mode.maxPerSide);
                sideSizeToggles[i].transform.Find("Label").GetComponent<Text>().text = mode.allowedSideAmount[i] + " x " + mode.allowedSideAmount[i];
                sideSizeToggles[i].gameObject.SetActiveWithTest(true);

                sideSizeValues.Add( mode.allowedSideAmount[i] );
                sizes.Add(new Dropdown.OptionData(mode.allowedSideAmount[i] + " x " + mode.allowedSideAmount[i]));
            }
            else {
                sideSizeToggles[i].gameObject.SetActiveWithTest( false );
            }
        }

        sideSizeDropdown.ClearOptions();
        sideSizeDropdown.AddOptions( sizes );
        // Preselects the last offered size; withEdit false hides the arrow and locks the dropdown.
        sideSizeDropdown.value = sizes.Count - 1;
        sideSizeDropdown.transform.Find( "Arrow" ).gameObject.SetActiveWithTest( withEdit );
        sideSizeDropdown.interactable = withEdit;
    }

    void OfflinePlayValueChangedTo(bool val) {
        if (CallRefreshSquadList != null) {
            Debug.Log( "Calling refresh squadlist" );
            CallRefreshSquadList();
        }
    }

    public void SetSquadlistRefresh(RefreshSquadList refreshFunc) {
        CallRefreshSquadList = refreshFunc;
    }

    public delegate void RefreshSquadList();

    /// <summary>
    /// Side amount comes from the dropdown index mapped through sideSizeValues; advanced-only uses
    /// the first checked toggle, whose paired value 1 means true.
    /// </summary>
    public PlayerData.PvPMissionSettings GetPvPMissionSettings() {
        PlayerData.PvPMissionSettings settings = new PlayerData.PvPMissionSettings();

        //sidesize
        settings.SideAmount = sideSizeValues[ sideSizeDropdown.value ];

        //hardcore
        settings.HardcoreMode = false;

        //advanced only
        settings.AdvancedOnly = advancedOnlyValues[FindFirstOnIndex( advancedOnlyToggles )] == 1;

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
    /// Each setting value must appear in its value list, since the found index is used directly,
    /// and booleans are looked up as 1 or 0. Every toggle is cleared and made non-interactable
    /// first, so exactly one per group ends up on.
    /// </summary>
    public void ExecuteViewOnlyMode(PlayerData.PvPMissionSettings pvpSettings) {
        int pos = FindIndexOfValue( sideSizeValues, pvpSettings.SideAmount );
        int hardcorepos = FindIndexOfValue( hardcoreValues, pvpSettings.HardcoreMode ? 1 : 0 );
        int advancedonly = FindIndexOfValue( advancedOnlyValues, pvpSettings.AdvancedOnly ? 1 : 0 );

        sideSizeToggles.ForEach( delegate (Toggle t) {
            t.interactable = false;
            t.isOn = false;
        } );

        hardcoreToggles.ForEach( delegate (Toggle t) {
            t.interactable = false;
            t.isOn = false;
        } );

        advancedOnlyToggles.ForEach( delegate (Toggle t) {
            t.interactable = false;
            t.isOn = false;
        } );

        sideSizeToggles[pos].isOn = true;
        hardcoreToggles[hardcorepos].isOn = true;
        advancedOnlyToggles[advancedonly].isOn = true;

        sideSizeDropdown.value = sideSizeValues.FindIndex( val => val == pvpSettings.SideAmount );
        sideSizeDropdown.transform.Find( "Arrow" ).gameObject.SetActiveWithTest( false );
        sideSizeDropdown.interactable = false;
    }

}
