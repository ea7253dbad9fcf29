/*
 * Builds the end-of-battle team lists from the combat statistics, with one participant row per
 * Steam ID: team 1 on the left and other nonzero teams on the right. Each row has a name, rank
 * badge, avatar, Steam buttons, a hidden button that opens the profile panel, and per-helicopter
 * sortie counts. Avatars Steam has not yet loaded stay hidden. The persona-change callback
 * registered in Start fills them in later by finding rows in the participants dictionary, and
 * OnDestroy releases that callback.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

using Steamworks;


public class TeamResultsGUI : MonoBehaviour
{
    public Transform rightSideRoot;
    public Transform leftSideRoot;

    public GameObject rightSidePrefab;
    public GameObject leftSidePrefab;

    public ShowProfileGUI profilePanel;

    protected Callback<PersonaStateChange_t> callbackPersonaChange;

    /// <summary>
    /// Rows keyed by Steam ID, used by OnPersonaChange to find the row to update.
    /// </summary>
    private Dictionary<CSteamID, BattleParticipantGUI> participants = new Dictionary<CSteamID, BattleParticipantGUI>();

    /// <summary>
    /// The profile panel starts hidden; ProfileRequested opens it.
    /// </summary>
    void Awake()
    {
        profilePanel.gameObject.SetActiveWithTest(false);
    }

    void Start()
    {
        callbackPersonaChange = Callback<PersonaStateChange_t>.Create(OnPersonaChange);
        FillTeams();
    }

	void OnDestroy()
	{
        Debug.Log("Disposing of callbacks");
        if (callbackPersonaChange != null)
        {
            callbackPersonaChange.Unregister();
            callbackPersonaChange.Dispose();
        }
    }

	/// <summary>
	/// Existing rows are destroyed and the dictionary is cleared first, so a refill starts from
	/// empty.
	/// </summary>
	void FillTeams()
    {
        ClearChildren(rightSideRoot);
        ClearChildren(leftSideRoot);
        participants.Clear();

        Dictionary<int, CombatStatistics.PlayerRecord> records = CombatStatistics.FullRecords;
        List<int> keysList = new List<int>(records.Keys);
        // Keys are walked from last to first in the dictionary's enumeration order.
        for (int kliy = keysList.Count - 1, key = 0; kliy >= key; kliy--)
        {
            int orderInCombat = keysList[kliy];
            CombatStatistics.PlayerRecord record = records[orderInCombat];

            // steamId is parsed as a 64-bit number; a non-numeric value throws from ulong.Parse.
            CSteamID steamId = new CSteamID(ulong.Parse(record.steamId));
            // For a repeated Steam ID, only the first row built in this reverse walk is kept.
            if (participants.ContainsKey(steamId))
            {
                // у нас в матче два окна одного игрока???
                continue;
            }

            // Team 0 means no side was chosen, so no row is built.
            if (record.team == 0)
            {
                // участники не определились со сторонами(((
                continue;
            }
            else
            {
                BattleParticipantGUI gui = CreateFromRecord(steamId, record);
                if (participants.ContainsKey(steamId))
                {
                    participants[steamId] = gui;
                }
                else
                {
                    participants.Add(steamId, gui);
                }
            }
        }
    }

    BattleParticipantGUI CreateFromRecord(CSteamID steamPlayer, CombatStatistics.PlayerRecord record)
    {
        BattleParticipantGUI battleParticipant = null;
        if (record.team == 1)
        {
            // участники красного снаружи слева
            GameObject team1 = leftSidePrefab.Spawn(leftSideRoot);
            battleParticipant = team1.GetComponent<BattleParticipantGUI>();
        }
        else
        {
            // участники синего снаружи справа
            GameObject team2 = rightSidePrefab.Spawn(rightSideRoot);
            battleParticipant = team2.GetComponent<BattleParticipantGUI>();
        }

        battleParticipant.name.text = record.name;
        battleParticipant.rank.AwardID = Singleton<PlayersProfilesManager>.Instance.GetUserProfileFor(record.steamId).Rank;

        // Steamworks returns true when the user's data still has to be downloaded. The avatar then
        // stays hidden until OnPersonaChange arrives for this ID.
        if (SteamFriends.RequestUserInformation(steamPlayer, false))
        {
            battleParticipant.avatar.gameObject.SetActiveWithTest(false);
        }
        else
        {
            int faceIndex = SteamFriends.GetSmallFriendAvatar(steamPlayer);
            // отражённая по горизонтали аватарка
            Texture2D facePicture = SteamFriendsGUI.GetFlippedTexture(faceIndex);
            // The rect covers a 32 by 32 texture, the size of Steam's small avatar.
            battleParticipant.avatar.overrideSprite = Sprite.Create(facePicture, new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f));
            battleParticipant.avatar.gameObject.SetActiveWithTest(true);
        }

        UpdateSteamButtons(steamPlayer, battleParticipant);

        battleParticipant.hiddenButton.onClick.RemoveAllListeners();
        // The lambda captures this record's team and name, so each row opens its own player's
        // profile.
        battleParticipant.hiddenButton.onClick.AddListener(() =>
        {
            ProfileRequested(steamPlayer, record.team, record.name);
        });

        int helicoptersDone = 0;
        // Slots are filled in the order the sortie dictionary enumerates helicopter IDs, stopping
        // when slots run out. The image, sortie and tooltip lists are indexed alongside
        // helicopters, so each needs at least as many entries.
        foreach (string heliId in record.sortieAmount.Keys)
        {
            int count = record.sortieAmount[heliId];

            battleParticipant.helicopterImages[helicoptersDone].overrideSprite = GameData.GetHelicopterInfo(heliId).iconActive;
            battleParticipant.helicopterSorties[helicoptersDone].text = "" + count;
            battleParticipant.helicopterTooltips[helicoptersDone].SetTexts(0, GameData.GetHelicopterNameCode(heliId, 0));
            battleParticipant.helicopters[helicoptersDone].SetActiveWithTest(true);
            battleParticipant.helicopterSorties[helicoptersDone].gameObject.SetActiveWithTest(true);
            helicoptersDone++;
            if (helicoptersDone >= battleParticipant.helicopters.Count)
            {
                // all aircraft slots are occupied
                break;
            }
        }
        // Unused slots are hidden. For example, 2 helicopter types and 4 slots show slots 0 and 1
        // and hide 2 and 3. Types beyond the slot count are not shown.
        if (helicoptersDone < battleParticipant.helicopters.Count)
        {
            for (int hid = helicoptersDone, hie = battleParticipant.helicopters.Count; hid < hie; hid++)
            {
                battleParticipant.helicopters[hid].SetActiveWithTest(false);
                battleParticipant.helicopterSorties[hid].gameObject.SetActiveWithTest(false);
            }
        }

        return battleParticipant;
    }

    /// <summary>
    /// Chooses buttons by relationship: the local player gets neither the friend nor the message
    /// button, an immediate friend gets message, and anyone else gets add-friend. The Steam profile
    /// button is shown in every case. Listeners are replaced each time, so repeated calls from
    /// OnPersonaChange don't stack handlers.
    /// </summary>
    void UpdateSteamButtons(CSteamID steamPlayer, BattleParticipantGUI participant)
    {
        if (PhotonLauncher.Ref.GetSteamIdString() == steamPlayer.ToString())
        {
            // this is me! no buttons
            participant.steamFriendButton.gameObject.SetActiveWithTest(false);
            participant.steamMessageButton.gameObject.SetActiveWithTest(false);
        }
        else if (SteamFriends.HasFriend(steamPlayer, EFriendFlags.k_EFriendFlagImmediate))
        {
            //friend send message
            participant.steamFriendButton.gameObject.SetActiveWithTest(false);

            participant.steamMessageButton.gameObject.SetActiveWithTest(true);
            participant.steamMessageButton.onClick.RemoveAllListeners();
            participant.steamMessageButton.onClick.AddListener(() =>
            {
                ChatRequested(steamPlayer);
            });
        }
        else
        {
            // add user
            participant.steamFriendButton.gameObject.SetActiveWithTest(true);
            participant.steamFriendButton.onClick.RemoveAllListeners();
            participant.steamFriendButton.onClick.AddListener(() =>
            {
                FriendshipRequested(steamPlayer);
            });

            participant.steamMessageButton.gameObject.SetActiveWithTest(false);
        }

        participant.steamProfileButton.gameObject.SetActiveWithTest(true);
        participant.steamProfileButton.onClick.RemoveAllListeners();
        participant.steamProfileButton.onClick.AddListener(() =>
        {
             SteamProfileRequested(steamPlayer);
        });
    }

    /// <summary>
    /// Fires for any Steam user whose data changes. Only IDs with a row are handled, by rebuilding
    /// the avatar and rechecking the buttons.
    /// </summary>
    private void OnPersonaChange(PersonaStateChange_t personaChange)
    {
        CSteamID playerId = new CSteamID(personaChange.m_ulSteamID);

        if (participants.ContainsKey(playerId))
        {
            int faceIndex = SteamFriends.GetSmallFriendAvatar(playerId);
            // отражённая по горизонтали аватарка
            Texture2D facePicture = SteamFriendsGUI.GetFlippedTexture(faceIndex);
            participants[playerId].avatar.overrideSprite = Sprite.Create(facePicture, new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f));
            participants[playerId].avatar.gameObject.SetActiveWithTest(true);

            UpdateSteamButtons(playerId, participants[playerId]);
        }
    }

    /// <summary>
    /// Each of these requests opens the Steam overlay dialog named by the first argument for that
    /// user.
    /// </summary>
    private void SteamProfileRequested(CSteamID withPlayer)
    {
        Debug.Log("SteamProfileRequested = " + withPlayer.m_SteamID);
        SteamFriends.ActivateGameOverlayToUser("steamid", withPlayer);
    }

    private void ChatRequested(CSteamID withPlayer)
    {
        Debug.Log("ChatRequested = " + withPlayer.m_SteamID);
        SteamFriends.ActivateGameOverlayToUser("chat", withPlayer);
    }

    private void FriendshipRequested(CSteamID withPlayer)
    {
        Debug.Log("FriendshipRequested = " + withPlayer.m_SteamID);
        SteamFriends.ActivateGameOverlayToUser("friendadd", withPlayer);
    }

    private void ProfileRequested(CSteamID ofPlayer, int side, string playerName)
    {
        Debug.Log("ProfileRequested = " + ofPlayer.m_SteamID);

        // The panel is updated before activation so its OnEnable or Start applies the new player.
        profilePanel.UpdateProfile(ofPlayer.ToString(), side, playerName);
        profilePanel.gameObject.SetActiveWithTest(true);
    }

    private void ClearChildren(Transform inside)
    {
        // Children are destroyed from the last index down. Destroy takes effect at frame end, so
        // the child count does not change during the loop.
        for (int i = inside.childCount - 1; i >= 0; i--)
        {
            Destroy(inside.GetChild(i).gameObject);
        }
    }
}
