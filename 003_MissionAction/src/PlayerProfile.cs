/*
 * Fills a profile card for one player: nickname, rank, win and battle counts, helmet, and a row of
 * award cells under AwardsRoot. InitByActorID reads everything from managers keyed by actor ID,
 * and the card redraws itself when an award update arrives for that actor. InitBySteamId builds
 * the same card from a GameUserProfile fetched by that ID. Cells are laid out as stripes, then
 * medals, then lifetime achievements, and empty cells fill the remaining slots up to
 * PublicAwardsMaxCount. Each init recycles the previous cells before spawning new ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using ServerCommon.DataClasses;

public class PlayerProfile : MonoBehaviour
{
    [SerializeField]
    private int ActorID = -1;
    [SerializeField]
    private int SideID;
    [SerializeField]
    private bool Editable = false;

    [SerializeField]
    private Text NicknameLabel;
    [SerializeField]
    private Text RankLabel;
    [SerializeField]
    private AwardView RankView;
    [SerializeField]
    private Text RatingLabel;
    [SerializeField]
    private Text WinsLabel;
    [SerializeField]
    private Text BattlesLabel;

    [SerializeField]
    private Transform AwardsRoot;
    [SerializeField]
    private GameObject MedalPrefab;
    [SerializeField]
    private GameObject StripePrefab;
    [SerializeField]
    private GameObject LifetimeAchievementPrefab;
    [SerializeField]
    private GameObject EmptyCellPrefab;

    /// <summary>
    /// Spawned cells for each category are kept so the next init can recycle them. Their combined
    /// count decides how many empty cells follow.
    /// </summary>
    private List<GameObject> AwardsCells = new List<GameObject>();
    private List<GameObject> AchievementsCells = new List<GameObject>();
    private List<GameObject> LifetimeAchievementsCells = new List<GameObject>();
    private List<GameObject> EmptyCells = new List<GameObject>();

    //Events
    public UnityEvent OnEmptyCellClicked = new UnityEvent();

    /// <summary>
    /// Looked up again on every access rather than cached.
    /// </summary>
    private HelmetView HelmetView
    {
        get
        {
            return GetComponentInChildren<HelmetView>();
        }
    }

    public HelmetRotator HelmetRotator
    {
        get
        {
            return HelmetView.HelmetRotator;
        }
    }

    private int CurrentPlayerID
    {
        get
        {
            return PhotonStarter.Ref.LocalPlayer.ID;
        }
    }


    #region ByActorID part
    private List<Tuple<int, int>> GetMedals(int actorID)
    {
        return GetAwards(actorID, AwardsManager.Instance.Medals.Data);
    }
    private List<Tuple<int, int>> GetStripes(int actorID)
    {
        return GetAwards(actorID, AwardsManager.Instance.Strips.Data);
    }
    private List<Tuple<int, int>> GetLifetimeAchievements(int actorID)
    {
        return GetAwards(actorID, AwardsManager.Instance.LifetimeAchievements.Data);
    }
    #endregion
    #region ByProfile part
    private List<Tuple<int, int>> GetMedals(GameUserProfile profile)
    {
        return ParseAwardsFrom(profile?.FavouriteAwards, AwardsManager.Instance.Medals.Data);
    }
    private List<Tuple<int, int>> GetStripes (GameUserProfile profile)
    {
        return ParseAwardsFrom(profile?.FavouriteAwards, AwardsManager.Instance.Strips.Data);
    }
    private List<Tuple<int, int>> GetLifetimeAchievements (GameUserProfile profile)
    {
        return ParseAwardsFrom(profile?.FavouriteAwards, AwardsManager.Instance.LifetimeAchievements.Data);
    }
    #endregion
    /// <summary>
    /// Keeps only the actor's public awards whose ID is in the given category dictionary, as (ID,
    /// count) pairs. A null result from AwardsManager gives an empty list.
    /// </summary>
    private List<Tuple<int, int>> GetAwards(int actorID, Dictionary<int, AwardData> allAwards)
    {
        var awards = new List<Tuple<int, int>>();
        var profile = AwardsManager.Instance.GetPublicAwards(actorID);
        if (profile != null)
        {
            foreach (var item in profile)
            {
                if (allAwards.ContainsKey(item.First))
                {
                    awards.Add(new Tuple<int, int>(item.First, item.Second));
                }
            }
        }
        return awards;
    }
    /// <summary>
    /// Applies the same filter to a profile's favourite awards. Null or empty input, which includes
    /// a null profile, gives an empty list.
    /// </summary>
    private List<Tuple<int, int>> ParseAwardsFrom(GameUserAward[] awards, Dictionary<int, AwardData> allAwards)
    {
        var profile = new List<Tuple<int, int>>();
        if (awards != null && awards.Length > 0)
        {
            foreach (var item in awards)
            {
                if (allAwards.ContainsKey(item.Id))
                {
                    profile.Add(new Tuple<int, int>(item.Id, item.Num));
                }
            }
        }
        return profile;
    }
    private int GetCurrentMilitaryRank(int actorID)
    {
        return PlayersProfilesManager.Instance.GetPlayerRank(actorID);
    }

    public void InitByActorID(int actorID, int sideID, bool editable = false)
    {
        Debug.LogFormat("PlayerProfile.InitByActorID actorID={0} side={1}", actorID, sideID);
        ActorID = actorID;
        SideID = sideID;
        Editable = editable;
        // -1 uses the local nickname from PhotonLauncher; any other ID takes the name from
        // CombatStatistics.
        NicknameLabel.text = (actorID == -1 ? PhotonLauncher.Ref.GetNickname() : CombatStatistics.GetName(actorID));

        var rankID = GetCurrentMilitaryRank(actorID);
        AwardData rankData;
        // An unknown rank logs an error and leaves the label blank, but RankView still receives
        // the raw ID.
        if (AwardsManager.Instance.Ranks.Data.TryGetValue(rankID, out rankData))
        {
            RankLabel.text = Localization.Get(string.Format("Lobby.Profile.Rank.{0}", rankData.LocalizationID));              
            
        }
        else
        {
            Debug.LogErrorFormat("PlayerProfile.InitByActorID(actorID={0} side={1}) ERROR : rankID={2} not found", actorID, sideID, rankID);
            RankLabel.text = string.Empty;
        }
        RankView.AwardID = rankID;

        var profile = PlayersProfilesManager.Instance.GetPlayerProfile(actorID);
        if (profile != null)
        {
            WinsLabel.text = "" + profile.GamesWon;
            BattlesLabel.text = "" + profile.GamesPlayed;
        }
        else
        {
            WinsLabel.text = string.Empty;
            BattlesLabel.text = string.Empty;
        }


        var medals = GetMedals(actorID);
        var stripes = GetStripes(actorID);
        var lifetimeAchievements = GetLifetimeAchievements(actorID);
   
        // Running total of filled award cells, passed through and returned by each SetAwards call.
        int cellsCount = 0;

        cellsCount = SetAwards(AwardsCells, stripes, StripePrefab, editable, cellsCount);

        cellsCount = SetAwards(AchievementsCells, medals, MedalPrefab, editable, cellsCount);
        cellsCount = SetAwards(LifetimeAchievementsCells, lifetimeAchievements, LifetimeAchievementPrefab, editable, cellsCount);

        // Empty cells are rebuilt every time: the old ones lose their listeners and are recycled,
        // then new ones fill from cellsCount up to PublicAwardsMaxCount. With a maximum of 8 and 2
        // stripes, 3 medals and 1 lifetime achievement, 2 empty cells are spawned; if the awards
        // reach the maximum, none are.
        foreach (var item in EmptyCells)
        {
            var cell = item.GetComponent<EmptyAwardCell>();
            cell.Button.onClick.RemoveAllListeners();
            item.Recycle();
        }
        EmptyCells.Clear();
        var count = AwardsManager.Instance.PublicAwardsMaxCount;
        for (int i = cellsCount; i < count; ++i)
        {
            var pwd = EmptyCellPrefab.Spawn(AwardsRoot);
            var cell = pwd.GetComponent<EmptyAwardCell>();
            cell.Button.onClick.RemoveAllListeners();
            // Only an editable card wires empty cells to OnEmptyCellClicked; otherwise the button
            // is also made non-interactable.
            if (editable)
            {
                cell.Button.onClick.AddListener(() =>
                {
                    OnEmptyCellClicked.Invoke();
                });
            }
            cell.Button.interactable = editable;
            pwd.SetActiveWithTest(true);
            EmptyCells.Add(pwd);
        }

        // Get hat by ActorId
        HatsManager.Instance.GetHatByActorID(actorID, sideID, SetHat);
    }

    private void InitWithProfile(GameUserProfile playerProfile)
    {
    }

    /// <summary>
    /// Follows the same layout as InitByActorID, but the data comes from a profile from
    /// PlayersProfilesManager, and cells are never editable. ActorID and Editable are not set here.
    /// </summary>
    public void InitBySteamId(string steamId, int side, string name)
    {
        bool editable = false;


        var profile = PlayersProfilesManager.Instance.GetUserProfileFor(steamId);
        SideID = side;

        NicknameLabel.text = name;

        // Without a profile the rank label is left blank.
        if (profile == null)
        {
            RankLabel.text = string.Empty;
        }
        else
        {
            int rank = profile.Rank;
            AwardData rankData;
            if (AwardsManager.Instance.Ranks.Data.TryGetValue(rank, out rankData))
            {
                RankLabel.text = Localization.Get(string.Format("Lobby.Profile.Rank.{0}", rankData.LocalizationID));

            }
            else
            {
                Debug.LogErrorFormat("PlayerProfile.InitBySteamId(steamId={0} side={1}) ERROR : rankID={2} not found", steamId, side, rank);
                RankLabel.text = string.Empty;
            }
            // RankView is updated only when a profile exists; without one it keeps its previous
            // award ID.
            RankView.AwardID = rank;
        }

        if (profile != null)
        {
            WinsLabel.text = "" + profile.GamesWon;
            BattlesLabel.text = "" + profile.GamesPlayed;
        }
        else
        {
            WinsLabel.text = string.Empty;
            BattlesLabel.text = string.Empty;
        }


        var medals = GetMedals(profile);
        var stripes = GetStripes(profile);
        var lifetimeAchievements = GetLifetimeAchievements(profile);

        int cellsCount = 0;

        cellsCount = SetAwards(AwardsCells, stripes, StripePrefab, editable, cellsCount);

        cellsCount = SetAwards(AchievementsCells, medals, MedalPrefab, editable, cellsCount);
        cellsCount = SetAwards(LifetimeAchievementsCells, lifetimeAchievements, LifetimeAchievementPrefab, editable, cellsCount);

        foreach (var item in EmptyCells)
        {
            var cell = item.GetComponent<EmptyAwardCell>();
            cell.Button.onClick.RemoveAllListeners();
            item.Recycle();
        }
        EmptyCells.Clear();
        var count = AwardsManager.Instance.PublicAwardsMaxCount;
        for (int i = cellsCount; i < count; ++i)
        {
            var pwd = EmptyCellPrefab.Spawn(AwardsRoot);
            var cell = pwd.GetComponent<EmptyAwardCell>();
            cell.Button.onClick.RemoveAllListeners();
            if (editable)
            {
                cell.Button.onClick.AddListener(() =>
                {
                    OnEmptyCellClicked.Invoke();
                });
            }
            cell.Button.interactable = editable;
            pwd.SetActiveWithTest(true);
            EmptyCells.Add(pwd);
        }
        // Without a profile the helmet is left as it was.
        if (profile != null)
        {
            SetHat(HatsManager.Instance.ConstructHatFromProfile(profile, SideID));
        }
    }

    /// <summary>
    /// Shows the local player's ID from PhotonStarter, editable by default.
    /// </summary>
    public void InitwithCurrentPlayer(int side, bool editable = true)
    {
        var playerID = CurrentPlayerID;
        InitByActorID(playerID, side, editable);
    }

    /// <summary>
    /// Recycles the category's previous cells, spawns one cell per award, and returns
    /// filledCellsCount plus the number spawned, so 3 in with 2 awards gives 5. Each view is reset
    /// to not public. The publicity toggle is shown, and the delete tooltip text is set, only when
    /// editable.
    /// </summary>
    private int SetAwards(List<GameObject> cells, List<Tuple<int, int>> awards, GameObject cellPrefab, bool editable, int filledCellsCount)
    {
        foreach (var item in cells)
        {
            item.Recycle();
        }
        cells.Clear();
        for (int i = 0, count = awards.N(); i < count; ++i)
        {
            var saw = cellPrefab.Spawn(AwardsRoot);
            var award = awards[i];
            var view = saw.GetComponent<AwardView>();
            view.AwardID = award.First;
            view.Count = award.Second;
            view.Tooltip.Parent = transform;
            view.SetPublicityToggleVisibility(editable);
            view.IsPublic = false;
            // Listeners are removed before adding, so each view ends with a single
            // OnToggleSwitched handler.
            view.ToggleSwitched.RemoveAllListeners();
            view.ToggleSwitched.AddListener(OnToggleSwitched);
            if (editable)
            {
                var tooltip = saw.GetComponent<Tooltip>();
                tooltip.SetTexts(2, string.Format("Lobby.Profile.Awards.ClickForDel"));
            }
            saw.SetActiveWithTest(true);
            cells.Add(saw);
            ++filledCellsCount;
        }
        return filledCellsCount;
    }

    private void OnToggleSwitched(int awardID, bool value)
    {
        // Only a switch to true is acted on, and it calls SetPublicityForAward with false for that
        // award.
        if (value)
        {
            AwardsManager.Instance.SetPublicityForAward(awardID, false);
        }
    }

    /// <summary>
    /// Callback passed to HatsManager.GetHatByActorID; its player ID and side arguments are not
    /// used.
    /// </summary>
    private void SetHat(int playerID, int side, PlayersHat hat)
    {
        var hview = HelmetView;
        if (hview != null)
        {
            hview.SetHat(hat);
        }
    }

    private void SetHat(PlayersHat hat)
    {
        var hview = HelmetView;
        if (hview != null)
        {
            hview.SetHat(hat);
        }
    }

    private void OnPlayersAwardsUpdated(int actorID)
    {
        // Redraws only when the update is for the actor this card shows, keeping the same side and
        // editability.
        if(actorID == ActorID)
        {
            InitByActorID(actorID, SideID, Editable);
        }
    }

    private void OnEnable()
    {
        // Subscribed only while enabled. OnDisable checks AwardsManager.Exists before
        // unsubscribing, so it does not reach for a manager that is gone.
        AwardsManager.Instance.PlayersAwardsUpdated.AddListener(OnPlayersAwardsUpdated);
    }
    private void OnDisable()
    {
        if (AwardsManager.Exists())
        {
            AwardsManager.Instance.PlayersAwardsUpdated.RemoveListener(OnPlayersAwardsUpdated);
        }
    }
}
