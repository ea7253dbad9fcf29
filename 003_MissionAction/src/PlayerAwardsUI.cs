/*
 * Fills the player's award tables: Tables[0] with medals, Tables[1] with ribbons and Tables[2]
 * with lifetime achievements, so at least three tables must be assigned. Each refresh builds
 * (award ID, count) pairs from AwardsManager, and the Table then recycles its old cells and spawns
 * one cell per pair. Cells with a count above zero get a publicity toggle that writes back to
 * AwardsManager. The two hidden toggles switch medals and ribbons between listing owned awards
 * only and listing every active award, unowned ones included. Awards are saved when the component
 * is disabled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PlayerAwardsUI : MonoBehaviour
{
    [Serializable]
    public class Table
    {
        public Transform TooltipRoot;
        public Transform Root;
        public GameObject CellPrefab;
        /// <summary>
        /// Pairs of award ID (First) and count (Second), assigned by PlayerAwardsUI before Refresh
        /// is called.
        /// </summary>
        public Tuple<int, int>[] CountsByID;
        public GameObject EmptyLabel;

        [HideInInspector]
        public List<GameObject> Cells = new List<GameObject>();

        /// <summary>
        /// Rebuilds from scratch every time: all previous cells are recycled, and one new cell per
        /// pair is spawned in array order.
        /// </summary>
        public void Refresh()
        {
            // clear
            foreach (var removed in Cells)
            {
                removed.Recycle();
            }
            Cells.Clear();

            var n = CountsByID.N();
            for (int i = 0; i < n; i++)
            {
                var newObject = CellPrefab.Spawn(Root);

                var kvp = CountsByID[i];
                var award = newObject.GetComponent<AwardView>();
                award.AwardID = kvp.First;
                award.Tooltip.Parent = TooltipRoot;
                award.Count = kvp.Second;

                // publicity
                award.SetPublicityToggleVisibility(kvp.Second > 0);
                // Unowned awards (count 0) have their publicity toggle hidden, are always shown as
                // not public and get no listener.
                award.IsPublic = kvp.Second > 0 ? Singleton<AwardsManager>.Instance.IsPublicAward(award.AwardID) : false;

                // Clearing before the optional AddListener keeps listeners from piling up on a
                // spawned cell.
                award.ToggleSwitched.RemoveAllListeners();
                if (kvp.Second > 0)
                {
                    award.ToggleSwitched.AddListener(OnToggleSwitched);
                }

                // label
                var tooltip = newObject.GetComponent<Tooltip>();
                // Tooltip text slot 2 gets the remove hint for public awards and the add hint for
                // the rest.
                tooltip.SetTexts(2, award.IsPublic ? "Lobby.Profile.Awards.ClickForDel" : "Lobby.Profile.Awards.ClickForAdd");

                // enable
                newObject.SetActiveWithTest(true);
                Cells.Add(newObject);
            }

            EmptyLabel.SetActiveWithTest(0 == n);
        }

        private void OnToggleSwitched(int awardID, bool value)
        {
            Singleton<AwardsManager>.Instance.SetPublicityForAward(awardID, value);
        }
    }

    [SerializeField]
    private Table[] Tables;

    [SerializeField]
    private Toggle HiddenMedalsToggle;

    [SerializeField]
    private Toggle HiddenRibbonsToggle;

    public void Refresh()
    {
        Tables[0].CountsByID = GetMedals();
        Tables[1].CountsByID = GetStripes();
        Tables[2].CountsByID = GetLifetimeAchievements();

        foreach (var t in Tables)
        {
            t.Refresh();
        }
    }

    public void RefreshMedals()
    {
        Tables[0].CountsByID = GetMedals();

        Tables[0].Refresh();
    }

    public void RefreshRibbons()
    {
        Tables[1].CountsByID = GetStripes();

        Tables[1].Refresh();
    }

    private Tuple<int, int>[] GetMedals()
    {
        var allMedals = Singleton<AwardsManager>.Instance.Medals.Data;
        return GetAwards(allMedals, HiddenMedalsToggle.isOn);
    }

    private Tuple<int, int>[] GetStripes()
    {
        var allStripes = Singleton<AwardsManager>.Instance.Strips.Data;
        return GetAwards(allStripes, HiddenRibbonsToggle.isOn);
    }

    private Tuple<int, int>[] GetLifetimeAchievements()
    {
        var allLifetimeAchievements = Singleton<AwardsManager>.Instance.LifetimeAchievements.Data;
        return GetAwards(allLifetimeAchievements, false);
    }

    /// <summary>
    /// With includeHidden, every award of the category is listed: owned ones with the player's
    /// count, and unowned ones with 0 but only if GameData marks them active. Without it, only the
    /// player's awards that belong to this category are listed. Example: category {1,2,3} with
    /// player awards {2:5, 9:1}, award 3 active and award 1 inactive. includeHidden gives
    /// (2,5),(3,0); otherwise the result is (2,5).
    /// </summary>
    private Tuple<int, int>[] GetAwards(Dictionary<int, AwardData> allAwards, bool includeHidden = false)
    {
        var playerAwards = Singleton<AwardsManager>.Instance.CurrentPlayerAllAwards;

        var resultList = new List<Tuple<int, int>>();
        if (includeHidden)
        {
            foreach (var kvp in allAwards)
            {
                if (playerAwards.ContainsKey(kvp.Key))
                {
                    resultList.Add(new Tuple<int, int>(kvp.Key, playerAwards[kvp.Key]));
                }
                else
                {
                    var data = GameData.GetAward(kvp.Value.ID);
                    if (data.Active)
                    {
                        resultList.Add(new Tuple<int, int>(kvp.Key, 0));
                    }
                }
            }
        }
        else
        {
            foreach (var kvp in playerAwards)
            {
                if (allAwards.ContainsKey(kvp.Key))
                {
                    resultList.Add(new Tuple<int, int>(kvp.Key, kvp.Value));
                }
            }
        }

        return resultList.ToArray();
    }

    private void OnPlayersAwardsUpdated(int actorID)
    {
        // Only an update reported for actor -1 rebuilds the tables; updates for any other actor
        // are ignored.
        if (actorID == -1)
        {
            Refresh();
        }
    }

    private void Start()
    {
        // Both toggles start off, so the first view lists only owned medals and ribbons. OnEnable
        // runs before Start and has already added the listeners, so a toggle that was on triggers
        // its refresh here.
        HiddenMedalsToggle.isOn = false;
        HiddenRibbonsToggle.isOn = false;
    }

    private void OnEnable()
    {
        // Clearing first stops repeated enables from stacking refresh listeners.
        HiddenMedalsToggle.onValueChanged.RemoveAllListeners();
        HiddenMedalsToggle.onValueChanged.AddListener(delegate(bool showHidden)
                                                                {
                                                                    // refresh Medals
                                                                    RefreshMedals();
                                                                });
        HiddenRibbonsToggle.onValueChanged.RemoveAllListeners();
        HiddenRibbonsToggle.onValueChanged.AddListener(delegate(bool showHidden)
                                                                {
                                                                    // refresh Ribbons
                                                                    RefreshRibbons();
                                                                });

        Singleton<AwardsManager>.Instance.PlayersAwardsUpdated.AddListener(OnPlayersAwardsUpdated);
        Refresh();
    }

    private void OnDisable()
    {
        // Unsubscribing and saving are both skipped when Exists(false) returns false.
        if (Singleton<AwardsManager>.Exists(false))
        {
            Singleton<AwardsManager>.Instance.PlayersAwardsUpdated.RemoveListener(OnPlayersAwardsUpdated);
            Singleton<AwardsManager>.Instance.Save();
        }
    }
}
