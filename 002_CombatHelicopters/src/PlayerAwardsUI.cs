/*
 * Fills three award tables for the current player from AwardsManager data: medals, ribbons
 * (Strips) and lifetime achievements. OnEnable wires each "hidden" toggle to rebuild only its own
 * table, subscribes to PlayersAwardsUpdated and refreshes everything. OnDisable unsubscribes and
 * saves the manager. Each Table rebuilds its cells from (award id, count) pairs and sends
 * publicity toggles back to AwardsManager.
 */
#define ENABLE_LOG
#define PLAYER_PROFILE_DEBUG
using System;
using System.Collections.Generic;
using CombatHelicopters.HeliborneCommon.Utils;
using CombatHelicopters.WorldCommon.Managers;
using JEM.Unity.Common;
using ServerCommon.DataClasses;
using AwardsManager = CombatHelicopters.WorldCommon.Managers.AwardsManager;
using UnityEngine;using UnityEngine.UI;

public sealed class PlayerAwardsUI : MonoBehaviour
{ [SerializeField] Table[] Tables;
    /// <summary>
    /// When on, the medals table also lists active medals the player lacks, with count 0;
    /// HiddenRibbonsToggle does the same for ribbons.
    /// </summary>
    [SerializeField] Toggle HiddenMedalsToggle;
    [SerializeField] Toggle HiddenRibbonsToggle;

    public void Refresh()
    {
        // Tables needs at least three entries in fixed order: 0 medals, 1 ribbons, 2 lifetime
        // achievements. RefreshMedals and RefreshRibbons rely on the same indices.
        Tables[0].CountsByID = this.GetMedals();
        Tables[1].CountsByID = this.GetStripes();
        Tables[2].CountsByID = this.GetLifetimeAchievements();
        
        foreach (var table in Tables)
        {
            table.Refresh();
        }
    }
    public void RefreshMedals()
    {
        Tables[0].CountsByID = this.GetMedals();
        Tables[0].Refresh();
    }
    public void RefreshRibbons()
    {
        Tables[1].CountsByID = this.GetStripes();
        Tables[1].Refresh();
    }

    Tuple<int, int>[] GetMedals() {
        Dictionary<int, AwardData> data = JEMSingletonBehaviour<AwardsManager>.Instance.Medals.Data;
        return this.GetAwards(data, this.HiddenMedalsToggle.isOn);
    }
    Tuple<int, int>[] GetStripes() {
        Dictionary<int, AwardData> data = JEMSingletonBehaviour<AwardsManager>.Instance.Strips.Data;
        return this.GetAwards(data, this.HiddenRibbonsToggle.isOn);
    }
    Tuple<int, int>[] GetLifetimeAchievements() {
        Dictionary<int, AwardData> data = JEMSingletonBehaviour<AwardsManager>.Instance.LifetimeAchievements.Data;
        // No toggle applies here, so includeHidden keeps its default false and only owned lifetime
        // achievements are listed.
        return this.GetAwards(data);
    }

    /// <summary>
    /// With includeHidden it walks every award in the category. An owned award takes the player's
    /// count, and an unowned one is added with 0 only when GameData marks it Active. Without
    /// includeHidden it walks the player's awards and keeps those in this category. Example:
    /// category {1,2,3} and owned {2:5, 9:1} give [(2,5)] when false; when true they give (2,5)
    /// plus (1,0) and (3,0) for whichever are active. Order follows the dictionary being iterated.
    /// </summary>
    Tuple<int, int>[] GetAwards(Dictionary<int, AwardData> allAwards, bool includeHidden = false) {
        Dictionary<int, int> usersMedals = JEMSingletonBehaviour<AwardsManager>.Instance.CurrentPlayerAllAwards;
  
        var _result = new List<Tuple<int, int>>();
        if (includeHidden)
        {
            foreach (var awardData in allAwards)
            {
                if (usersMedals.ContainsKey(awardData.Key))
                {
                    _result.Add(new Tuple<int, int>(awardData.Key, usersMedals[awardData.Key]));
                }
                else if (GameData.GetAward(awardData.Value.ID).Active)
                {
                    _result.Add(new Tuple<int, int>(awardData.Key, 0));
                }
            }           
        }
        else
        {
            foreach (KeyValuePair<int, int> medal in usersMedals)
            {
                if (allAwards.ContainsKey(medal.Key))
                {
                    _result.Add(new Tuple<int, int>(medal.Key, medal.Value));
                } 
            }
        }
        return _result.ToArray();
    }
    
    void OnPlayersAwardsUpdated(int actorID)
    {
        // Updates for any actor id other than -1 are ignored.
        if(actorID == -1) Refresh();
    }

    void Start()
    {
        // Start runs after the first OnEnable, so if either toggle was on, turning it off fires
        // the listener added there and rebuilds that table with owned awards only.
        this.HiddenMedalsToggle.isOn = false;
        this.HiddenRibbonsToggle.isOn = false;
    }
    
    void OnEnable()
    {
        // Clearing first keeps repeated enable cycles from stacking duplicate handlers; it also
        // drops any other runtime listeners on these toggles.
        this.HiddenMedalsToggle.onValueChanged.RemoveAllListeners();
        this.HiddenMedalsToggle.onValueChanged.AddListener(showHidden =>
        {
            this.RefreshMedals();
        });
        
        this.HiddenRibbonsToggle.onValueChanged.RemoveAllListeners();
        this.HiddenRibbonsToggle.onValueChanged.AddListener(showHidden =>
        {
            this.RefreshRibbons();
        });

        JEMSingletonBehaviour<AwardsManager>.Instance.PlayersAwardsUpdated.AddListener(OnPlayersAwardsUpdated);
        this.Refresh();
    }
    void OnDisable()
    {
        // The listener is removed and Save runs only while AwardsManager.Instance is non-null, and
        // then Save runs on every disable.
        if (JEMSingletonBehaviour<AwardsManager>.Instance != null)
        {
            JEMSingletonBehaviour<AwardsManager>.Instance.PlayersAwardsUpdated.RemoveListener(
                OnPlayersAwardsUpdated);
            JEMSingletonBehaviour<AwardsManager>.Instance.Save();
        }
    }

    [Serializable]
    public class Table
    {
        public Transform TooltipRoot;
        public Transform Root;
        public GameObject CellPrefab;
        /// <summary>
        /// Assigned by PlayerAwardsUI before Refresh; each pair is (award id, count).
        /// </summary>
        public Tuple<int, int>[] CountsByID;
        public GameObject EmptyLabel;
        [HideInInspector]
        public List<GameObject> Cells = new List<GameObject>();

        /// <summary>
        /// Recycles all old cells before spawning, so the cell count always equals the length of
        /// CountsByID. Awards with count 0 get no publicity toggle, are never public and get no
        /// toggle listener. Owned awards take their public state from AwardsManager. EmptyLabel
        /// shows only when there are no pairs.
        /// </summary>
        public void Refresh()
        {
            foreach (GameObject oldCell in this.Cells) {
                oldCell.Recycle();
            }
            this.Cells.Clear();
            
            int cellsCount = this.CountsByID.N();
            for (int i = 0; i < cellsCount; i ++) {
                
                GameObject cell = this.CellPrefab.Spawn(this.Root);
                Tuple<int, int> idAndCount = this.CountsByID[i];
                
                var awardView = cell.GetComponent<AwardView>();

                awardView.AwardID = idAndCount.Item1;
                awardView.Count = idAndCount.Item2;
                awardView.SetPublicityToggleVisibility(idAndCount.Item2 > 0);
                awardView.IsPublic = idAndCount.Item2 > 0 && JEMSingletonBehaviour<AwardsManager>.GetInstance().IsPublicAward(awardView.AwardID);

                // Cleared on every cell so that only the listener added below, if any, stays
                // attached.
                awardView.toggleSwitched.RemoveAllListeners();
                if (idAndCount.Item2 > 0) {
                    awardView.toggleSwitched.AddListener(this.OnToggleSwitched);
                }

                // Tooltip slot 2 names the opposite action: the delete key when the award is
                // public, the add key when it is not.
                cell.GetComponent<Tooltip>().SetTexts(2, awardView.IsPublic? "Lobby.Profile.Awards.ClickForDel" : "Lobby.Profile.Awards.ClickForAdd");
                cell.SetActive(true);
                
                this.Cells.Add(cell);
            }
            
            this.EmptyLabel.SetActive(cellsCount == 0);
        }
        void OnToggleSwitched(int awardID, bool value) {
            JEMSingletonBehaviour<AwardsManager>.GetInstance().SetPublicityForAward(awardID, value);
        }
    }
}
