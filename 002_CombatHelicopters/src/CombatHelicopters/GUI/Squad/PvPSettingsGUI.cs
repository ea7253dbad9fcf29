/*
 * Drives the PvP settings panel: SetupPossibleSizes fills the side size toggles, dropdown and
 * sideSizeValues from the map's allowed sizes. GetPvPMissionSettings turns the current dropdown
 * and toggle state back into a PvPMissionSettings. ExecuteViewOnlyMode shows given settings with
 * every control locked. Both of the later methods index sideSizeValues, which only
 * SetupPossibleSizes fills, so it has to run first for the map in use. A refresh function can be
 * stored with SetSquadlistRefresh and is called through the RefreshSquadList delegate.
 */
using System.Collections.Generic;
using CombatHelicopters.GUI.Lobby;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace CombatHelicopters.GUI.Squad
{
    public class PvPSettingsGUI : MonoBehaviour
    {
        //List of all possible side sizes, for example 1 v 1, 2 v 2, 3 v 3 ...
        private List<int> sideSizeValues = new List<int>();
        public List<Toggle> sideSizeToggles;
        //hardcore mode on/off
        public List<Toggle> hardcoreToggles;
        /// <summary>
        /// Parallel to hardcoreToggles: entry i is the value toggle i stands for, with 1 for on and
        /// 0 for off as ExecuteViewOnlyMode looks them up.
        /// </summary>
        public List<int> hardcoreValues;
        //advanced mode
        public List<Toggle> advancedOnlyToggles;
        /// <summary>
        /// Parallel to advancedOnlyToggles; AdvancedOnly is true when the first toggle that is on
        /// stands for 1.
        /// </summary>
        public List<int> advancedOnlyValues;
        public Dropdown sideSizeDropdown;
        private RefreshSquadList CallRefreshSquadList;

        private void Start()
        {
        }

        //according to map, allow PvP side sizes:
        public void SetupPossibleSizes(string mapname, bool withEdit = true)
        {
            // All size choices come from the map's PvP mode: allowedSideAmount supplies the
            // entries and maxPerSide decides which toggle starts on.
            GameData.PVPMode pvp = GameData.GetMapPvPMode(mapname);

            //decide which toggles to enable
            sideSizeValues.Clear();
            List<Dropdown.OptionData> dropdownOptions = new List<Dropdown.OptionData>();
            // Toggle i is used only while the map has an i-th allowed size. For example, sizes {1,
            // 2, 3} with four toggles show "1 x 1", "2 x 2" and "3 x 3", hide the fourth, and
            // leave sideSizeValues as {1, 2, 3}, in the same order as the dropdown options.
            for (int i = 0, l = sideSizeToggles.Count; i < l; i++)
            {
                if (pvp.allowedSideAmount.Count > i)
                {
                    sideSizeToggles[i].interactable = true;
                    sideSizeToggles[i].isOn = pvp.allowedSideAmount[i] == pvp.maxPerSide;
                    sideSizeToggles[i].transform.Find("Label").GetComponent<Text>().text = pvp.allowedSideAmount[i] + " x " + pvp.allowedSideAmount[i];
                    sideSizeToggles[i].gameObject.SetActive(true);

                    sideSizeValues.Add(pvp.allowedSideAmount[i]);
                    dropdownOptions.Add(new Dropdown.OptionData(pvp.allowedSideAmount[i] + " x " + pvp.allowedSideAmount[i]));
                }
                else
                {
                    sideSizeToggles[i].gameObject.SetActive(false);
                }
            }

            sideSizeDropdown.ClearOptions();
            sideSizeDropdown.AddOptions(dropdownOptions);
            // Starts on the last option, which is 3 in the example above.
            sideSizeDropdown.value = dropdownOptions.Count - 1;
            // With withEdit false the arrow is hidden and the dropdown is locked for view-only
            // use.
            sideSizeDropdown.transform.Find("Arrow").gameObject.SetActive(withEdit);
            sideSizeDropdown.interactable = withEdit;
        }

        private void OfflinePlayValueChangedTo(bool val)
        {
            if (CallRefreshSquadList != null)
            {
                Debug.Log("Calling refresh squadlist");
                CallRefreshSquadList();
            }
        }

        public void SetSquadlistRefresh(RefreshSquadList refreshFunc)
        {
            CallRefreshSquadList = refreshFunc;
        }

        public PlayerData.PvPMissionSettings GetPvPMissionSettings()
        {
            // SideAmount maps the dropdown index through sideSizeValues, which shares its order.
            // AdvancedOnly expects one advanced-only toggle to be on and compares the value at its
            // index with 1.
            return new PlayerData.PvPMissionSettings
            {
                SideAmount = sideSizeValues[sideSizeDropdown.value],
                HardcoreMode = false, //GUI doesnt support multiplayer hardcore mode!
                AdvancedOnly = advancedOnlyValues[FindFirstOnIndex(advancedOnlyToggles)] == 1,
            };
        }

        private int FindFirstOnIndex(List<Toggle> toggles)
        {
            // Returns the index of the first toggle that is on, or -1 when none is.
            return toggles.FindIndex(t => t.isOn);
        }

        private int FindIndexOfValue(List<int> values, int value)
        {
            return values.FindIndex(v => v == value);
        }

        public void ExecuteViewOnlyMode(PlayerData.PvPMissionSettings pvpSettings)
        {
            // Each index is the position of the given setting in its value list, with booleans
            // encoded as 1 or 0. It is then used on the toggle list that has the same order.
            var d_index = FindIndexOfValue(sideSizeValues, pvpSettings.SideAmount);
            var h_index = FindIndexOfValue(hardcoreValues, pvpSettings.HardcoreMode ? 1 : 0);
            var a_index = FindIndexOfValue(advancedOnlyValues, pvpSettings.AdvancedOnly ? 1 : 0);

            // All toggles are switched off and locked before the matching one in each group is
            // switched on, so only that one ends up on.
            sideSizeToggles.ForEach(t =>
            {
                t.interactable = false;
                t.isOn = false;
            });
            hardcoreToggles.ForEach(t =>
            {
                t.interactable = false;
                t.isOn = false;
            });
            advancedOnlyToggles.ForEach(t =>
            {
                t.interactable = false;
                t.isOn = false;
            });

            sideSizeToggles[d_index].isOn = true;
            hardcoreToggles[h_index].isOn = true;
            advancedOnlyToggles[a_index].isOn = true;


            // Same lookup as d_index; the dropdown then shows the given size and is locked with
            // its arrow hidden.
            sideSizeDropdown.value = sideSizeValues.FindIndex(val => val == pvpSettings.SideAmount);
            sideSizeDropdown.transform.Find("Arrow").gameObject.SetActive(false);
            sideSizeDropdown.interactable = false;
        }

        /// <summary>
        /// Callback type for SetSquadlistRefresh; CallRefreshSquadList holds the stored function
        /// and stays null until one is set.
        /// </summary>
        public delegate void RefreshSquadList();
    }
}
