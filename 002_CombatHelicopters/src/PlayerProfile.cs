/*
 * Fills a player card with nickname, rank label and icon, wins and battles, public award cells and
 * a hat. InitByActorID reads everything through the managers for an actor id. InitBySteamId reads
 * a GameUserProfile fetched by Steam id and takes awards from its FavouriteAwards. Both place
 * stripes, then medals, then lifetime achievements under the single AwardsRoot, then pad with
 * empty cells up to AwardsManager.PublicAwardsMaxCount. While enabled, a PlayersAwardsUpdated
 * event for the stored ActorID reruns InitByActorID with the stored side and editable flag.
 */
#define ENABLE_LOG
#define PLAYER_PROFILE_DEBUG

using System;
using System.Collections.Generic;
using CombatHelicopters.Client;
using CombatHelicopters.HeliborneCommon.Utils;
using CombatHelicopters.HeliborneCommon.Utils.Extensions;
using CombatHelicopters.HUD;
using CombatHelicopters.Photon;
using CombatHelicopters.WorldCommon.Managers;
using CombatHelicopters.WorldCommon.UI.Hats;
using JEM.Unity.Common;
using ServerCommon.DataClasses;
using AwardsManager = CombatHelicopters.WorldCommon.Managers.AwardsManager;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public sealed class PlayerProfile : MonoBehaviour
{
    [SerializeField]
    int ActorID = -1;
    [SerializeField]
    int SideID;
    [SerializeField]
    bool Editable;
    [SerializeField]
    TextMeshProUGUI NicknameText;
    [SerializeField]
    TextMeshProUGUI RankLabel;
    [SerializeField]
    AwardView RankView;
    [SerializeField]
    TextMeshProUGUI RatingLabel;
    [SerializeField]
    TextMeshProUGUI WinsLabel;
    [SerializeField]
    TextMeshProUGUI BattlesLabel;
    [SerializeField]
    Transform AwardsRoot;
    [SerializeField]
    GameObject MedalPrefab;
    [SerializeField]
    GameObject StripePrefab;
    [SerializeField]
    GameObject LifetimeAchievementPrefab;
    [SerializeField]
    GameObject EmptyCellPrefab;
    
    /// <summary>
    /// Invoked when an empty cell is clicked; only editable cards attach this to the cells.
    /// </summary>
    public UnityEvent OnEmptyCellClicked = new UnityEvent();
    /// <summary>
    /// Holds the stripe cells, as passed by both init methods.
    /// </summary>
    List<GameObject> AwardsCells = new List<GameObject>();
    /// <summary>
    /// Holds the medal cells.
    /// </summary>
    List<GameObject> AchievementsCells = new List<GameObject>();
    List<GameObject> LifetimeAchievementsCells = new List<GameObject>();
    List<GameObject> EmptyCells = new List<GameObject>();
    /// <summary>
    /// Looked up with GetComponentInChildren on every access and may be null, which both SetHat
    /// overloads check.
    /// </summary>
    HelmetView HelmetView => this.GetComponentInChildren<HelmetView>();

    public HelmetRotator HelmetRotator => this.HelmetView.HelmetRotator;

    /// <summary>
    /// Local player's id from PhotonStarter; used by InitwithCurrentPlayer.
    /// </summary>
    static int CurrentPlayerID => PhotonStarter.Ref.LocalPlayer.ID;

    List<Tuple<int, int>> GetMedals(int actorID) {
        Dictionary<int, AwardData> data = JEMSingletonBehaviour<AwardsManager>.Instance.Medals.Data;
        return this.GetAwards(actorID, data);
    }
    List<Tuple<int, int>> GetStripes(int actorID) {
        Dictionary<int, AwardData> data = JEMSingletonBehaviour<AwardsManager>.Instance.Strips.Data;
        return this.GetAwards(actorID, data);
    }
    List<Tuple<int, int>> GetLifetimeAchievements(int actorID) {
        Dictionary<int, AwardData> data = JEMSingletonBehaviour<AwardsManager>.Instance.LifetimeAchievements.Data;
        return this.GetAwards(actorID, data);
    }
    
    /// <summary>
    /// These overloads read the profile's FavouriteAwards; a null profile passes null, and
    /// ParseAwardsFrom turns that into an empty list.
    /// </summary>
    List<Tuple<int, int>> GetMedals(GameUserProfile profile) {
        return this.ParseAwardsFrom(profile?.FavouriteAwards, JEMSingletonBehaviour<AwardsManager>.Instance.Medals.Data);
    }
    List<Tuple<int, int>> GetStripes(GameUserProfile profile) {
        return this.ParseAwardsFrom(profile?.FavouriteAwards, JEMSingletonBehaviour<AwardsManager>.Instance.Strips.Data);
    }
    List<Tuple<int, int>> GetLifetimeAchievements(GameUserProfile profile) {
        return this.ParseAwardsFrom(profile?.FavouriteAwards, JEMSingletonBehaviour<AwardsManager>.Instance.LifetimeAchievements.Data);
    }

    /// <summary>
    /// Keeps the actor's public awards from AwardsManager whose ids belong to this category, in the
    /// order given. A null list yields an empty result.
    /// </summary>
    List<Tuple<int, int>> GetAwards(int actorID, Dictionary<int, AwardData> allAwards) {
        var awards = new List<Tuple<int, int>>();
            
        List<Tuple<int, int>> favouriteAwards =  JEMSingletonBehaviour<AwardsManager>.Instance.GetPublicAwards(actorID);
        if (favouriteAwards != null) {
            foreach (Tuple<int, int> favourite in favouriteAwards) {
                if (allAwards.ContainsKey(favourite.Item1)) {
                    awards.Add(new Tuple<int, int>(favourite.Item1, favourite.Item2));
                } 
            }            
        }
            
        return awards;
    }

    /// <summary>
    /// Filters the profile's awards to ids in this category, keeping Id and Num; a null or empty
    /// array yields an empty list.
    /// </summary>
    List<Tuple<int, int>> ParseAwardsFrom(GameUserAward[] awards, Dictionary<int, AwardData> allAwards) {
        var _result = new List<Tuple<int, int>>();
        if (awards != null && awards.Length != 0) {
            foreach (var award in awards) {
                if (allAwards.ContainsKey(award.Id)) {
                    _result.Add(new Tuple<int, int>(award.Id, award.Num));
                } 
            }            
        }
        
        return _result;
    }
    int GetCurrentMilitaryRank(int actorID)
    {
        return JEMSingletonBehaviour<PlayersProfilesManager>.Instance.GetPlayerRank(actorID);
    }

    /// <summary>
    /// The order matters here. SetAwards runs for stripes, medals and lifetime achievements in
    /// turn, passing filledCellsCount along, and the empty-cell loop starts from that total.
    /// Example: 2 stripes, 1 medal, 0 lifetime and PublicAwardsMaxCount 5 give 3 award cells and 2
    /// empty ones; 6 filled cells would add no empty ones.
    /// </summary>
    public void InitByActorID(int actorID, int sideID, bool editable = false) {
        if (GameSettings.DebugModeBool)
        {
            Debug.LogFormat("PlayerProfile.InitByActorID actorID={0} side={1}", actorID, sideID);
        }
        
        this.ActorID = actorID;
        this.SideID = sideID;
        this.Editable = editable;
    
        // Actor -1 takes its nickname from PhotonLauncher; any other id takes it from
        // CombatStatistics.
        this.NicknameText.text = actorID == -1 ? JEMSingletonBehaviour<PhotonLauncher>.Instance.GetNickname() : CombatStatistics.GetName(actorID);

        int _rank = GetCurrentMilitaryRank(actorID);
        // The label key is "Lobby.Profile.Rank." plus the rank's LocalizationID. An unknown rank
        // logs an error and blanks the label, yet RankView still receives the id.
        if (JEMSingletonBehaviour<AwardsManager>.Instance.Ranks.Data.TryGetValue(_rank, out AwardData _data))
        {
            RankLabel.text = CombatHelicopters.HUD.Localization.Get(string.Format("Lobby.Profile.Rank.{0}", _data.LocalizationID));
        }
        else
        {
            Debug.LogErrorFormat("PlayerProfile.InitByActorID(actorID={0} side={1}) ERROR : rankID={2} not found",actorID, sideID, _rank);
            RankLabel.text = string.Empty;
        }
        
        this.RankView.AwardID = _rank;
        
        
        GameUserProfile _profile =
            JEMSingletonBehaviour<PlayersProfilesManager>.Instance.GetPlayerProfile(actorID);
        if (_profile != null)
        {
            this.WinsLabel.text = $"{_profile.GamesWon}";
            this.BattlesLabel.text = $"{_profile.GamesPlayed}";
        }
        else
        {
            this.WinsLabel.text = "";
            this.BattlesLabel.text = "";
        }

        List<Tuple<int, int>> _medals = this.GetMedals(actorID);
        List<Tuple<int, int>> _stripes = this.GetStripes(actorID);
        List<Tuple<int, int>> _lifetimeAchievements = this.GetLifetimeAchievements(actorID);
            
        int filledCellsCount = 0;
        filledCellsCount = this.SetAwards(this.AwardsCells, _stripes, this.StripePrefab, editable, filledCellsCount);
        filledCellsCount = this.SetAwards(this.AchievementsCells, _medals, this.MedalPrefab, editable, filledCellsCount);
        filledCellsCount = this.SetAwards(this.LifetimeAchievementsCells, _lifetimeAchievements, this.LifetimeAchievementPrefab, editable, filledCellsCount);

        foreach (GameObject cell in this.EmptyCells) {
            // Click listeners are removed before recycling so no old handler stays on the object.
            cell.GetComponent<EmptyAwardCell>().Button.onClick.RemoveAllListeners();
            cell.Recycle();
        }
        this.EmptyCells.Clear();
        
        for(int i = filledCellsCount, cnt = JEMSingletonBehaviour<AwardsManager>.Instance.PublicAwardsMaxCount; i < cnt; i ++) {
            GameObject _emptyCellObject = this.EmptyCellPrefab.Spawn(this.AwardsRoot);
            EmptyAwardCell _emptyCell = _emptyCellObject.GetComponent<EmptyAwardCell>();

            _emptyCell.Button.onClick.RemoveAllListeners();
            // Only editable cards get a click handler, and non-editable empty cells are also set
            // non-interactable.
            if (editable) {
                _emptyCell.Button.onClick.AddListener(() => { this.OnEmptyCellClicked.Invoke(); });
            }
            _emptyCell.Button.interactable = editable;
        
            _emptyCellObject.SetActive(true);
            this.EmptyCells.Add(_emptyCellObject);
        }
        
            // The hat arrives through the SetHat(int, int, PlayersHat) callback instead of a
            // return value.
            JEMSingletonBehaviour<HatsManager>.Instance.GetHatByActorID(actorID, sideID, this.SetHat);
    }

    void InitWithProfile(GameUserProfile playerProfile)
    {

    }

    /// <summary>
    /// Builds a read-only card from a profile fetched by Steam id, with the nickname taken from the
    /// name argument. It leaves ActorID and Editable unchanged, so award update events still match
    /// the last actor set by InitByActorID.
    /// </summary>
    public void InitBySteamId(string steamId, int side, string name)
    {
        bool editable = false;
        GameUserProfile _profile =
            JEMSingletonBehaviour<PlayersProfilesManager>.Instance.GetUserProfileFor(steamId);

        
        SideID = side;
    
        NicknameText.text = name;

        // Without a profile the rank label is left blank.
        if (_profile == null)
        {
            RankLabel.text = string.Empty;
        }
        else
        {
            // With a profile, the rank comes from its Rank field, and RankView is assigned only in
            // this branch.
            int _rank = _profile.Rank;
            if (JEMSingletonBehaviour<AwardsManager>.Instance.Ranks.Data.TryGetValue(_rank, out AwardData _data))
            {
                RankLabel.text = CombatHelicopters.HUD.Localization.Get(string.Format("Lobby.Profile.Rank.{0}", _data.LocalizationID));
            }
            else
            {
                Debug.LogErrorFormat("PlayerProfile.InitBySteamId(steamId={0} side={1}) ERROR : rankID={2} not found",steamId, side, _rank);
                RankLabel.text = string.Empty;
            }
            
            RankView.AwardID = _rank;
        }
        
        
        
        if (_profile != null)
        {
            WinsLabel.text = $"{_profile.GamesWon}";
            BattlesLabel.text = $"{_profile.GamesPlayed}";
        }
        else
        {
            WinsLabel.text = "";
            BattlesLabel.text = "";
        }

        // A null profile gives three empty lists, so the card shows only empty cells.
        List<Tuple<int, int>> _medals = this.GetMedals(_profile);
        List<Tuple<int, int>> _stripes = this.GetStripes(_profile);
        List<Tuple<int, int>> _lifetimeAchievements = this.GetLifetimeAchievements(_profile);
            
        int filledCellsCount = 0;
        filledCellsCount = SetAwards(this.AwardsCells, _stripes, this.StripePrefab, editable, filledCellsCount);
        filledCellsCount = SetAwards(this.AchievementsCells, _medals, this.MedalPrefab, editable, filledCellsCount);
        filledCellsCount = this.SetAwards(this.LifetimeAchievementsCells, _lifetimeAchievements, this.LifetimeAchievementPrefab, editable, filledCellsCount);

        foreach (GameObject cell in this.EmptyCells) {
            cell.GetComponent<EmptyAwardCell>().Button.onClick.RemoveAllListeners();
            cell.Recycle();
        }
        this.EmptyCells.Clear();
        
        for(int i = filledCellsCount, cnt = JEMSingletonBehaviour<AwardsManager>.Instance.PublicAwardsMaxCount; i < cnt; i ++) {
            GameObject _emptyCellObject = this.EmptyCellPrefab.Spawn(this.AwardsRoot);
            EmptyAwardCell _emptyCell = _emptyCellObject.GetComponent<EmptyAwardCell>();

            _emptyCell.Button.onClick.RemoveAllListeners();
            if (editable) {
                _emptyCell.Button.onClick.AddListener(() => { this.OnEmptyCellClicked.Invoke(); });
            }
            _emptyCell.Button.interactable = editable;
        
            _emptyCellObject.SetActive(true);
            this.EmptyCells.Add(_emptyCellObject);
        }
        
        // The hat is built directly from the profile; without a profile the current hat is left as
        // it is.
        if (_profile != null)
        {
            SetHat(JEMSingletonBehaviour<HatsManager>.Instance.ConstructHatFromProfile(_profile, SideID));
        }
    }
    
    /// <summary>
    /// Shows the local player, editable by default, through the actor-id path.
    /// </summary>
    public void InitwithCurrentPlayer(int side, bool editable = true)
    {
        InitByActorID(CurrentPlayerID,  side, editable);
                
    }

    /// <summary>
    /// Recycles this category's old cells and spawns one cell per award under the shared
    /// AwardsRoot. It returns the running total plus that category's count. Every cell starts
    /// non-public, and both its publicity toggle and the ClickForDel tooltip appear only when
    /// editable.
    /// </summary>
    int SetAwards(List<GameObject> cells, List<Tuple<int, int>> awards, GameObject cellPrefab, bool editable, int filledCellsCount) {
        foreach (GameObject cell in cells) {
            cell.Recycle();
        }
        cells.Clear();
        
        int cellsCount = awards.Count();
        for (int i = 0; i < cellsCount; i ++) {
            GameObject _cell = cellPrefab.Spawn(this.AwardsRoot);
            
            Tuple<int, int> _award = awards[i];
            AwardView _view = _cell.GetComponent<AwardView>();

            _view.AwardID = _award.Item1;
            _view.Count = _award.Item2;
            _view.SetPublicityToggleVisibility(editable);
            _view.IsPublic = false;

            _view.toggleSwitched.RemoveAllListeners();
            // The listener is attached even when not editable; in that case only the toggle's
            // visibility is off.
            _view.toggleSwitched.AddListener(this.OnToggleSwitched);

            if (editable) {
                _cell.GetComponent<Tooltip>().SetTexts(2, "Lobby.Profile.Awards.ClickForDel");
            }
            _cell.SetActive(true);
        
            cells.Add(_cell);
            filledCellsCount ++;
        }
        
        return filledCellsCount;
    }
    
    /// <summary>
    /// Only switching on reacts, by calling SetPublicityForAward with false; switching off does
    /// nothing.
    /// </summary>
    void OnToggleSwitched(int awardID, bool value) {
        if (value) {
            JEMSingletonBehaviour<AwardsManager>.Instance.SetPublicityForAward(awardID, false);
        }
    }

    /// <summary>
    /// Callback form used by HatsManager.GetHatByActorID; the player id and side arguments are not
    /// used.
    /// </summary>
    void SetHat(int playerID, int side, PlayersHat hat)
    {
        var helmetView = this.HelmetView;
        if (helmetView != null)
        {
            helmetView.SetHat(hat);
        }
    }
    
    private void SetHat(PlayersHat hat)
    {
        var helmetView = this.HelmetView;
        if (helmetView != null)
        {
            helmetView.SetHat(hat);
        }
    }
    
    void OnPlayersAwardsUpdated(int actorID)
    {
        // Rebuilds only for this card's actor, reusing its stored side and editable flag.
        if(actorID == this.ActorID) {
            this.InitByActorID(actorID, this.SideID, this.Editable);
        }
    }

    void OnEnable() {
        // Subscribes only if AwardsManager exists at enable time; if it is created later, this
        // card gets no updates until it is enabled again.
        if (JEMSingletonBehaviour<AwardsManager>.Instance != null)
        {
            JEMSingletonBehaviour<AwardsManager>.Instance.PlayersAwardsUpdated.AddListener(this.OnPlayersAwardsUpdated);
        }
    }
    void OnDisable() {
        if (JEMSingletonBehaviour<AwardsManager>.Instance != null)
        {
            JEMSingletonBehaviour<AwardsManager>.Instance.PlayersAwardsUpdated.RemoveListener(this.OnPlayersAwardsUpdated);
        }
    }
}
