/*
 * Keeps an on-screen Steam friends list in step with the Steam client. The list is rebuilt in
 * Start, every three seconds from Update, and after each mode switch or invite change.
 * RefreshFriendList gathers non-offline immediate friends into sorted SteamFriendPackage snapshots
 * and builds a coloured status from rich presence. It reuses or spawns one SteamFriendEntryGUI row
 * per CSteamID in friendDict. Pending lobby invites replace a row's action button with follow and
 * decline buttons until they expire. In the other cases inviteMode decides whether the action
 * button invites a friend or joins their battle.
 */
using System;
using System.Collections.Generic;
using Steamworks;
using UnityEngine;
using UnityEngine.UI;

public class SteamFriendsGUI : MonoBehaviour
{

    public GameObject contentRoot;

    public Transform friendListRoot;

    public GameObject friendPrefab;

    /// <summary>
    /// Hex colour without the '#', inserted into rich-text color tags for friends in Heliborne;
    /// colorHexElsewhere is used for every other friend.
    /// </summary>
    public string colorHexIngame = "94B732";

    public string colorHexElsewhere = "5FA3C1";

    private const int HELIBORNE_ID = 433530;

    /// <summary>
    /// Seconds between the automatic refreshes driven by Update.
    /// </summary>
    private float updateCooldown = 3f;

    private bool inviteMode = false;

    /// <summary>
    /// One row per friend, kept for the life of this component. Rows of friends who go offline are
    /// hidden, not removed, and are reused when those friends return.
    /// </summary>
    private Dictionary<CSteamID, SteamFriendEntryGUI> friendDict = new Dictionary<CSteamID, SteamFriendEntryGUI>();

    /// <summary>
    /// Holds at most one invite per friend, because AddLobbyInvite first drops any earlier invite
    /// from the same friend.
    /// </summary>
    private List<FriendInviteToLobby> lobbyInvites = new List<FriendInviteToLobby>();

    /// <summary>
    /// Cleared and refilled on every refresh; it holds the sorted snapshot that the rows are drawn
    /// from, in order.
    /// </summary>
    private List<SteamFriendPackage> lastFriendPackages = new List<SteamFriendPackage>();

    public static SteamFriendsGUI Instance;

    private float timeToUpdate;

    private CSteamID previousHiddenPressed;

    private float previousHiddenTime = 0f;

    private float minimumDoubleClickTime = 0.5f;

    public void Show()
    {
        contentRoot.SetActiveWithTest(true);
    }

    public void Hide()
    {
        contentRoot.SetActiveWithTest(false);
    }

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        // Cleared so that callers of Instance get null rather than a destroyed component.
        Instance = null;
    }

    // Use this for initialization
    void Start()
    {
        // clear
        for (int i = friendListRoot.childCount - 1; i >= 0; i--)
        {
            // Removes any rows already placed under friendListRoot, so that only rows tracked in
            // friendDict appear in the list.
            Destroy(friendListRoot.GetChild(i).gameObject);
        }

        RefreshFriendList();
        timeToUpdate = Time.time + updateCooldown;
    }

    // Update is called once per frame
    void Update()
    {
        // Throttle example: after a refresh at 7.1 the deadline is 10.1. The first frame past it,
        // say at 10.2, refreshes and moves the deadline to 13.2. Every other frame returns early.
        if (Time.time > timeToUpdate)
        {
            timeToUpdate = Time.time + updateCooldown;
        }
        else
        {
            return;
        }

        RefreshFriendList();
    }

    public void SwitchToInviteMode()
    {
        inviteMode = true;
        // Refreshes at once so that the button labels and handlers follow the new mode without
        // waiting for the next cycle.
        RefreshFriendList();
    }

    public void SwitchToJoinMode()
    {
        inviteMode = false;
        RefreshFriendList();
    }

    public void AddLobbyInvite(CSteamID friend, CSteamID lobby)
    {
        var newInvite = new FriendInviteToLobby
        {
            friend = friend,
            lobby = lobby,
            tillTime = Time.time + 40f // 40 seconds for an invite to expire
        };

        // A new invite from the same friend replaces the old one and restarts the 40 s window.
        lobbyInvites.RemoveAll(li => li.friend == friend);
        lobbyInvites.Add(newInvite);

        RefreshFriendList();
    }

    public void RemoveLobbyInvite(CSteamID friend, CSteamID lobby)
    {
        // Matching is by lobby only, so every invite that points at that lobby is dropped,
        // whichever friend sent it.
        lobbyInvites.RemoveAll(li => li.lobby == lobby);

        RefreshFriendList();
    }

    private void RefreshFriendList()
    {
        // Only immediate friends are read. Offline friends are skipped, so they get no package,
        // their rows receive no fresh timestamp, and the rows end up hidden at the end of the
        // pass.
        int friendsCount = SteamFriends.GetFriendCount(EFriendFlags.k_EFriendFlagImmediate);
        lastFriendPackages.Clear();

        for (int i = 0; i < friendsCount; i++)
        {
            CSteamID friendId = SteamFriends.GetFriendByIndex(i, EFriendFlags.k_EFriendFlagImmediate);

            EPersonaState friendState = SteamFriends.GetFriendPersonaState(friendId);
            if(friendState == EPersonaState.k_EPersonaStateOffline)
            {
                continue;
            }

            ulong currentFriendGameId = 0ul;


            // playing some app/game?
            bool inHeliborne = false;

            FriendGameInfo_t gameInfo = new FriendGameInfo_t();
            // When the friend is playing any game, its id is stored. A nonzero id outside
            // Heliborne is later shown as "another game"; zero means no game.
            if (SteamFriends.GetFriendGamePlayed(friendId, out gameInfo))
            {                
                if(gameInfo.m_gameID.m_GameID == 433530)
                {
                    inHeliborne = true;
                }

                currentFriendGameId = gameInfo.m_gameID.m_GameID;
            }

            string name = SteamFriends.GetFriendPersonaName(friendId);
            lastFriendPackages.Add(new SteamFriendPackage
                {
                  friendId = friendId,
                  name = name,
                  status = friendState,
                  inHeliborne = inHeliborne,
                  gameId = currentFriendGameId
                }
            );
        }

        // sort by in heliborne
        lastFriendPackages.Sort((fr1, fr2) =>
        {
            // Friends in Heliborne come first, because the comparison is reversed so that true
            // sorts before false; ties are ordered by persona name. Example: Bob (out), Cid (in),
            // Ann (in) sorts as Ann, Cid, Bob.
            if (fr1.inHeliborne != fr2.inHeliborne)
            {
                return fr2.inHeliborne.CompareTo(fr1.inHeliborne);
            }
            return fr1.name.CompareTo(fr2.name);
        });

        // Expired invites are dropped only here, so an invite's buttons can outlive its 40 s by up
        // to one refresh cycle.
        lobbyInvites.RemoveAll(li => Time.time > li.tillTime);

        for (int i = 0, cnt = lastFriendPackages.Count; i < cnt; i++)
        {
            SteamFriendPackage fpackage = lastFriendPackages[i];
            CSteamID friend = fpackage.friendId;
            string fname = fpackage.name;


            string fstatus = string.Empty;
            // actionAllowed gates the invite button and isBattle gates the join button. By default
            // a friend can be invited but not joined.
            bool actionAllowed = true;
            bool isBattle = false;

            if (fpackage.status == EPersonaState.k_EPersonaStateOnline)
            {
                if (fpackage.inHeliborne)
                {
                    string server = Singleton<SteamRichPresence>.Instance.GetFriendServer(friend);
                    // An empty server entry in presence leaves a Heliborne friend shown only as in
                    // game, with no join option.
                    if (server != string.Empty)
                    {
                        // if we are on the same master server
                        if (server == PhotonLauncher.Ref.MasterName)
                        {
                            string state = Singleton<SteamRichPresence>.Instance.GetFriendState(friend);
                            // "hangar" gets a plain label. "lobby", "pve" and "pvp" make the
                            // friend joinable, but inviting is switched off when the friend's
                            // battle equals SteamRichPresence.LastBattle.
                            if (state == "hangar")
                            {
                                fstatus = Localization.Get("Steam.Friends.State." + state);
                            }
                            else if (state == "lobby")
                            {
                                fstatus = Localization.Get("Steam.Friends.State." + state);
                                isBattle = true; // to call friend
                                actionAllowed = Singleton<SteamRichPresence>.Instance.GetFriendBattle(friend) != SteamRichPresence.LastBattle;
                            }
                            else
                            {
                                if (state == "pve" || state == "pvp")
                                {
                                    isBattle = true; // to call friend
                                    actionAllowed = Singleton<SteamRichPresence>.Instance.GetFriendBattle(friend) != SteamRichPresence.LastBattle;
                                }

                                // Battle states use a format string that takes the localized
                                // helicopter name as {0} and the map name as {1}. Without a
                                // helicopter name the friend is shown simply as in game.
                                string heliName = Singleton<SteamRichPresence>.Instance.GetFriendHelicopterName(friend);
                                if (heliName != string.Empty)
                                {
                                    int armament = Singleton<SteamRichPresence>.Instance.GetFriendHelicopterArmament(friend);
                                    string mapName = Singleton<SteamRichPresence>.Instance.GetFriendMapname(friend);

                                    string localHeliName = GameData.GetHelicopterName(heliName, armament);
                                    string localMapName = GameData.GetLocalizedMapName(mapName);

                                    fstatus = string.Format(Localization.Get("Steam.Friends.State." + state), localHeliName, localMapName);
                                }
                                else
                                {
                                    fstatus = Localization.Get("Steam.Friends.Ingame");
                                }
                            }
                        }
                        else
                        {
                            // A friend on a different master server sees the server name in the
                            // status, but the friend stays neither joinable nor marked as in
                            // battle.
                            fstatus = string.Format(Localization.Get("Steam.Friends.AnotherServer"), server);
                        }
                    }
                    else
                    {
                        fstatus = Localization.Get("Steam.Friends.Ingame");
                    }
                }
                else if(fpackage.gameId != 0)
                {
                    fstatus = Localization.Get("Steam.Friends.AnotherGame", Localization.Get("Steam.Friends.Online"));
                }
                else
                {
                    fstatus = Localization.Get("Steam.Friends.Online");
                }
            }
            else if(fpackage.status == EPersonaState.k_EPersonaStateAway)
            {
                fstatus = Localization.Get("Steam.Friends.Away");
            }
            else if(fpackage.status == EPersonaState.k_EPersonaStateSnooze)
            {
                fstatus = Localization.Get("Steam.Friends.Snooze");
            }



            // Name and status are both wrapped in a color tag: the in-game colour for Heliborne
            // players and the other colour for everyone else.
            if (fpackage.inHeliborne)
            {
                fname = string.Format("<color=#{0}>{1}</color>", colorHexIngame, fname);
                fstatus = string.Format("<color=#{0}>{1}</color>", colorHexIngame, fstatus);
            }
            else
            {
                fname = string.Format("<color=#{0}>{1}</color>", colorHexElsewhere, fname);
                fstatus = string.Format("<color=#{0}>{1}</color>", colorHexElsewhere, fstatus);
            }

            SteamFriendEntryGUI fr;
            // Rows are reused across refreshes, so each row is looked up by friend id before a new
            // one is spawned.
            if (friendDict.ContainsKey(friend))
            {
                fr = friendDict[friend];
            }
            else
            {
                // create new instance
                fr = friendPrefab.Spawn(friendListRoot).GetComponent<SteamFriendEntryGUI>();
                friendDict.Add(friend, fr);
            }

            fr.nameText.text = fname;
            fr.statusText.text = fstatus;

            // avatar
            int iImage = SteamFriends.GetSmallFriendAvatar(friend); // small for 32x32
            // The raw Steam image is flipped vertically into a new texture and then destroyed. If
            // no image is available, both textures are null and the row keeps its previous avatar.
            Texture2D rawTex = GetSteamImageAsTexture2D(iImage);
            Texture2D tex = FlipTexture(rawTex);
            if (rawTex != null)
            {
                Destroy(rawTex);
            }
            if (tex != null)
            {
                // A new sprite is made on every refresh. The previous override sprite and its
                // texture are destroyed so that repeated refreshes do not pile up textures.
                Sprite av_sprite = Sprite.Create(tex, new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f));
                Sprite oldSprite = fr.avatarImage.overrideSprite;
                fr.avatarImage.overrideSprite = av_sprite;
                if (oldSprite != null)
                {
                    Destroy(oldSprite.texture);
                    Destroy(oldSprite);
                }
            }

            // A pending invite takes priority over both modes: its follow and decline buttons
            // replace the action button, and the status set above is overwritten.
            if(lobbyInvites.Exists(li => li.friend == friend))
            {
                FriendInviteToLobby invite = lobbyInvites.Find(li => li.friend == friend);

                // Listeners are cleared before being added because rows are reused. Without this,
                // one click would run the handler once for every past refresh.
                fr.inviteButton.onClick.RemoveAllListeners();
                fr.inviteButton.onClick.AddListener(() =>
                    {
                        FollowInvite(friend, invite.lobby);
                    }
                );

                fr.declineButton.onClick.RemoveAllListeners();
                fr.declineButton.onClick.AddListener(() =>
                    {
                        DeclineInvite(friend);
                    }
                );

                fstatus = Localization.Get("Steam.Friends.State.invite");
                fr.statusText.text = string.Format("<color=#{0}>{1}</color>", colorHexIngame, fstatus);

                fr.inviteButton.GetComponentInChildren<Text>().text = Localization.Get("Steam.Friends.FollowInvite");
                fr.declineButton.GetComponentInChildren<Text>().text = Localization.Get("Steam.Friends.DeclineInvite");

                fr.actionButton.gameObject.SetActiveWithTest(false);
                fr.inviteButton.gameObject.SetActiveWithTest(true);
                fr.declineButton.gameObject.SetActiveWithTest(true);
            }
            else
            {
                fr.inviteButton.gameObject.SetActiveWithTest(false);
                fr.declineButton.gameObject.SetActiveWithTest(false);

                // join button
                if (inviteMode)
                {
                    if (actionAllowed)
                    {
                        fr.actionButton.GetComponentInChildren<Text>().text = Localization.Get("Steam.Friends.Invite");
                        fr.actionButton.onClick.RemoveAllListeners();
                        fr.actionButton.onClick.AddListener(() =>
                        {
                            InviteFriend(friend);
                        });
                        fr.actionButton.gameObject.SetActiveWithTest(true);
                    }
                    else
                    {
                        fr.actionButton.gameObject.SetActiveWithTest(false);
                    }
                }
                else
                {
                    if(isBattle)
                    {
                        fr.actionButton.GetComponentInChildren<Text>().text = Localization.Get("Steam.Friends.Join");
                        fr.actionButton.onClick.RemoveAllListeners();
                        fr.actionButton.onClick.AddListener(() =>
                        {
                            JoinFriend(friend);
                        });
                        fr.actionButton.gameObject.SetActiveWithTest(true);
                    }
                    else
                    {
                        fr.actionButton.gameObject.SetActiveWithTest(false);
                    }
                }
            }

            // hidden button (overlay dialog)
            fr.hiddenButton.onClick.RemoveAllListeners();
            // Clicking the row outside its buttons opens the Steam overlay chat with that friend.
            fr.hiddenButton.onClick.AddListener(() =>
            {
                FriendHiddenPressed(friend);
            });

            fr.gameObject.SetActiveWithTest(true);
            // Moves the row to the friend's position in the sorted list, so the on-screen order
            // follows the sort above.
            fr.transform.SetSiblingIndex(i);
            // This timestamp marks the row as current for this pass; the hiding loop below relies
            // on it.
            fr.lastTimeUpdated = Time.time;
        }

        // remove friends that were not updated longer than a second ago
        foreach (KeyValuePair<CSteamID, SteamFriendEntryGUI> pair in friendDict)
        {
            // Any row whose stamp is more than a second old was not reached in this pass, because
            // the friend is offline or no longer listed. Such a row is hidden but kept for reuse.
            if (Time.time > (pair.Value.lastTimeUpdated + 1f))
            {
                pair.Value.gameObject.SetActiveWithTest(false);
            }
        }

    }

    private void InviteFriend(CSteamID friend)
    {
        Debug.Log("Friend invite requested for " + friend.ToString());

        Singleton<SteamRichPresence>.Instance.SendInviteToFriend(friend);
    }

    private void JoinFriend(CSteamID friend)
    {
        Debug.Log("Friend join requested for " + friend.ToString());

        // Joining is handed to PhotonLauncher with only the friend's id; the battle to join is
        // resolved there.
        PhotonLauncher.Ref.JoinFriendRequested(friend);
    }

    private void FriendActionPressed(CSteamID friend)
    {
        Debug.Log("Friend action pressed for " + friend.ToString());

        SteamFriends.ActivateGameOverlayToUser("chat", friend);
    }

    private void FollowInvite(CSteamID friend, CSteamID lobby)
    {
        Debug.Log("Friend follow invite pressed for " + friend.ToString());

        // Once the follow request has been passed to PhotonLauncher, every invite to that lobby is
        // cleared and the list is redrawn without them.
        PhotonLauncher.Ref.ExternalRequestToJoinSteamLobby(lobby);

        lobbyInvites.RemoveAll(li => li.lobby == lobby);
        RefreshFriendList();
    }

    private void DeclineInvite(CSteamID friend)
    {
        Debug.Log("Friend decline invite pressed for " + friend.ToString());

        lobbyInvites.RemoveAll(li => li.friend == friend);
        RefreshFriendList();
    }

    private void FriendHiddenPressed(CSteamID friend)
    {
        SteamFriends.ActivateGameOverlayToUser("chat", friend);
    }

    /// <summary>
    /// Converts a Steam image handle into an RGBA32 texture. The size is read first, then a buffer
    /// of width*height*4 bytes is filled (for example, 32x32 needs 4096 bytes). The result is null
    /// if either Steam call fails. The texture has no mipmaps and uses linear colour, and the
    /// caller owns it.
    /// </summary>
    public static Texture2D GetSteamImageAsTexture2D(int iImage)
    {
        Texture2D ret = null;
        uint ImageWidth;
        uint ImageHeight;
        bool bIsValid = SteamUtils.GetImageSize(iImage, out ImageWidth, out ImageHeight);

        if(bIsValid)
        {
            byte[] Image = new byte[ImageWidth * ImageHeight * 4];

            bIsValid = SteamUtils.GetImageRGBA(iImage, Image, (int)(ImageWidth * ImageHeight * 4));
            if(bIsValid)
            {
                ret = new Texture2D((int) ImageWidth, (int) ImageHeight, TextureFormat.RGBA32, false, true);
                ret.LoadRawTextureData(Image);
                ret.Apply();
            }
        }

        return ret;
    }

    /// <summary>
    /// Returns a new texture with its rows mirrored top to bottom: pixel (i, j) moves to (i,
    /// height-1-j), so with height 32 row 0 lands on row 31. The input is left unchanged, and a
    /// null input gives null.
    /// </summary>
    public static Texture2D FlipTexture(Texture2D original)
    {
        if (original == null)
        {
            return null;
        }

        Texture2D flipped = new Texture2D(original.width, original.height);

        int xN = original.width;
        int yN = original.height;

        for (int i = 0; i < xN; i++)
        {
            for (int j = 0; j < yN; j++)
            {
                flipped.SetPixel(i, yN - j - 1, original.GetPixel(i, j));
            }
        }
        flipped.Apply();

        return flipped;
    }

    public static Texture2D GetFlippedTexture(int iImage)
    {
        return FlipTexture(GetSteamImageAsTexture2D(iImage));
    }

    /// <summary>
    /// Snapshot of one friend for a single refresh, taken before sorting so that the sort and the
    /// row building read the same data.
    /// </summary>
    public struct SteamFriendPackage
    {
        public CSteamID friendId;
        public string name;
        public EPersonaState status;
        public bool inHeliborne;
        public ulong gameId;
    }

    public class FriendInviteToLobby
    {
        public CSteamID friend;
        public CSteamID lobby;
        /// <summary>
        /// Deadline on the Time.time clock, set 40 s after the invite arrives. Refreshes after this
        /// moment drop the invite.
        /// </summary>
        public float tillTime;
    }
}
