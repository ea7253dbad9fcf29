/*
 * Shows one multiplayer lobby room as a clickable entry and joins it when clicked. SetPregameInfo
 * and both SetRoomInfo overloads store an index and an EnhancedRoomInfo, then redraw every label
 * through RefreshUI. A click runs OnRoomSelected. For rooms without a hash it calls Join at once;
 * otherwise it first checks the typed text through the browser's shared password dialog. Join
 * picks a team from the counts that GetAmountOfPlayers reads off the stored RoomInfo. It then
 * either enters a pregame room or reloads the map of a running battle that this player fought
 * last.
 */
using CombatHelicopters.Common;
using CombatHelicopters.HUD;
using CombatHelicopters.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using JEM.Unity.Common;
using JetBrains.Annotations;
using Photon.LoadBalancing.GameCommon.DataClasses;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CombatHelicopters.Enhanced.GUI.Lobby
{
    /// <summary>
    /// Represents a sole room selection in multiplayer lobby. Serves as a combiner of partial data into one sole structure.
    /// </summary>
    public sealed class EnhancedGUIPlayBrowserRoom : MonoBehaviour
    {
        public TextMeshProUGUI nameText;
        public TextMeshProUGUI playersText;
        public TextMeshProUGUI generationText;
        public TextMeshProUGUI modeText;
        public TextMeshProUGUI statusText;
        public TextMeshProUGUI passwordText;
        [Space(20)]
        public Sprite defaultArt;
        public Image[] artImages;
        public TextMeshProUGUI mapNameText;
        [Space(20)]
        public Button selectionButton;
        /// <summary>
        /// Position of this entry as given by the caller; it is set only through the three setters.
        /// </summary>
        public int RoomIndex { get; private set; }
        /// <summary>
        /// RefreshUI, GetAmountOfPlayers and Join all read this value directly, so one of the
        /// setters has to run before the entry can be clicked.
        /// </summary>
        public EnhancedRoomInfo RoomInfo { get; set; }

        private void Awake()
        {
            // The listener is added once. OnRoomSelected reads RoomInfo at click time, so later
            // setter calls need no rewiring.
            selectionButton.onClick.AddListener(OnRoomSelected);
        }

        /// <summary>
        /// Both reference arguments are checked before any state changes, so a throw leaves the
        /// previously shown room untouched.
        /// </summary>
        public void SetPregameInfo(in int roomIndex, [NotNull] in string roomName, [NotNull] PregameRoom pregameInfo)
        {
            if (roomName == null)
            {
                throw new ArgumentNullException(nameof(roomName));
            }

            if (pregameInfo == null)
            {
                throw new ArgumentNullException(nameof(pregameInfo));
            }

            RoomIndex = roomIndex;
            RoomInfo = new EnhancedRoomInfo(in roomName, in pregameInfo);
            RefreshUI();
        }

        /// <summary>
        /// Same as SetPregameInfo, but the room comes from the Photon load-balancing room list.
        /// </summary>
        public void SetRoomInfo(in int roomIndex, [NotNull] in string roomName, [NotNull] in RoomInfo roomInfo)
        {
            if (roomName == null)
            {
                throw new ArgumentNullException(nameof(roomName));
            }

            if (roomInfo == null)
            {
                throw new ArgumentNullException(nameof(roomInfo));
            }

            RoomIndex = roomIndex;
            RoomInfo = new EnhancedRoomInfo(in roomName, in roomInfo);
            RefreshUI();
        }

        /// <summary>
        /// Takes an already combined info as is, without validation.
        /// </summary>
        public void SetRoomInfo(in int roomIndex, in EnhancedRoomInfo roomInfo)
        {
            RoomIndex = roomIndex;
            RoomInfo = roomInfo;
            RefreshUI();
        }

        private void RefreshUI()
        {
            nameText.text = RoomInfo.RoomName;
            // Night modes share the localization key of their day mode: a mode name such as
            // a_night_b is looked up as GameMode.a_b, while day modes use the name unchanged.
            modeText.text = Localization.Get("GameMode." + (!RoomInfo.IsNight ? RoomInfo.ModeName : RoomInfo.ModeName.Replace("_night_", "_")));

            // The PvE or PvP tag is appended in parentheses directly after the mode name, with no
            // space.
            if (RoomInfo.IsMission)
            {
                modeText.text += "(" + Localization.Get("Lobby.Play.Mode.PvE") + ")";
            }
            else
            {
                modeText.text += "(" + Localization.Get("Lobby.Play.Mode.PvP") + ")";
            }

            GUIHelper.GetMapDisplayName(RoomInfo.MapName, RoomInfo.IsNight, out var mapDisplayName);
            mapNameText.text = mapDisplayName;

            var mapSprite = GameData.GetMapPicture(RoomInfo.MapName);

            // Maps without a picture fall back to defaultArt, so every art image gets the same
            // sprite either way.
            if (mapSprite == null)
            {
                mapSprite = defaultArt;
            }

            for (int i = 0; i < artImages.Length; i++)
            {
                artImages[i].sprite = mapSprite;
            }

            // With no generations the label shows N/A and with one it shows its name. More than
            // one shows a range from the first to the last entry, so three entries show first-last
            // and the middle one is not displayed.
            switch (RoomInfo.Generations.Count)
            {
                case 0:
                    generationText.text = "N/A";
                    break;

                case 1:
                    generationText.text = GUIHelper.GetGenerationDisplayName(RoomInfo.Generations[0], GenerationDisplayType.NoPrefix);
                    break;

                default:
                    generationText.text = GUIHelper.GetGenerationDisplayName(RoomInfo.Generations[0], GenerationDisplayType.NoPrefix)
                          + "-" + GUIHelper.GetGenerationDisplayName(RoomInfo.Generations[RoomInfo.Generations.Count - 1], GenerationDisplayType.NoPrefix);
                    break;
            }

            if (RoomInfo.IsPregame)
            {
                statusText.text = Localization.Get("Lobby.Play.Mode.Multiplayer.Room.Status.WaitingInLobby");
            }
            else
            {
                // Time left is shown in whole minutes by integer division, so 150 seconds shows 2;
                // -1 shows --.
                statusText.text = string.Format(Localization.Get("Lobby.Squad.MapList.TimeLeft"), RoomInfo.SecondsLeft != -1 ? string.Format("{0}", RoomInfo.SecondsLeft / 60) : "--");
            }

            // Both teams are counted together against MaxPlayers, so 3 + 2 in an 8-player room
            // shows 5/8.
            playersText.text = string.Format("{0}/{1}", RoomInfo.TeamA.Count + RoomInfo.TeamB.Count, RoomInfo.MaxPlayers);
            // Any non-empty hash marks the room as password protected.
            passwordText.text = string.IsNullOrEmpty(RoomInfo.Hash) ? "No" : "Yes";
        }

        /// <summary>
        /// Get the amount of players on specified side.
        /// </summary>
        /// <exception cref="InvalidEnumArgumentException"></exception>
        public int GetAmountOfPlayers(in EnhancedNationTeam side)
        {
            // Undefined values throw before the switch; the default branch returns 0 for any other
            // defined value.
            if (!Enum.IsDefined(typeof(EnhancedNationTeam), side))
            {
                throw new InvalidEnumArgumentException(nameof(side), (int)side, typeof(EnhancedNationTeam));
            }
            switch (side)
            {
                case EnhancedNationTeam.TeamA:
                    return RoomInfo.TeamA.Count;

                case EnhancedNationTeam.TeamB:
                    return RoomInfo.TeamB.Count;

                default:
                    return 0;
            }
        }

        private void OnRoomSelected()
        {
            if (string.IsNullOrEmpty(RoomInfo.Hash))
            {
                Join();
                return;
            }

            var browser = EnhancedGUIPlayBrowser.GetInstance();

            // The browser's event is shared by every room entry, so it is reset before
            // subscribing. Without the reset, the handler of a previously clicked room would also
            // run on the next password.
            browser.enterPasswordContinueEvent = null;
            browser.enterPasswordContinueEvent += (password) =>
            {
                // The typed text is compared with the hash string as is. On a match the dialog
                // closes and Join runs; on a mismatch an error is shown and the dialog stays open.
                if (password == RoomInfo.Hash)
                {
                    browser.enterPassword.SetActive(false);
                    Join();
                    return;
                }

                EnhancedGUIPlayBrowser.GetInstance().ShowBrowserError("Invalid password.");
            };

            // Opening the dialog also clears text left over from an earlier attempt.
            browser.enterPassword.SetActive(true);
            browser.enterPasswordInput.text = string.Empty;
        }

        public void Join()
        {
            var slots = new List<EnhancedNationTeam>();

            // Missions offer all MaxPlayers to one side, while PvP splits them: 8 gives 4 per
            // team, and odd counts round down.
            var maxSlots = RoomInfo.IsMission ? RoomInfo.MaxPlayers : RoomInfo.MaxPlayers / 2;
            var slotsA = GetAmountOfPlayers(EnhancedNationTeam.TeamA);
            var slotsB = GetAmountOfPlayers(EnhancedNationTeam.TeamB);

            // In missions at most one side is offered. TeamA qualifies if it already has players
            // and room left, otherwise TeamB under the same rule. If neither side has anyone yet,
            // no slot is found and the error below is shown.
            if (RoomInfo.IsMission)
            {
                if (slotsA != 0 && slotsA < maxSlots)
                {
                    slots.Add(EnhancedNationTeam.TeamA);
                }
                else if (slotsB != 0 && slotsB < maxSlots)
                {
                    slots.Add(EnhancedNationTeam.TeamB);
                }
            }
            else
            {
                // In PvP every side under its cap is offered, so both sides can be listed.
                if (slotsA < maxSlots)
                {
                    // Team A
                    slots.Add(EnhancedNationTeam.TeamA);
                }

                if (slotsB < maxSlots)
                {
                    // Team B
                    slots.Add(EnhancedNationTeam.TeamB);
                }
            }


            if (slots.Count == 0)
            {
                EnhancedGUIPlayBrowser.GetInstance().ShowBrowserError(Localization.Get("Lobby.Pregame.Error.NoSlotInPregame"));
                return;
            }

            // A running battle is rejoined only when the total is below MaxPlayers and its name
            // equals the last battle this player fought. In that case the last battle squad and,
            // for missions, the room's sandbox settings are restored before the map loads and the
            // room is joined.
            if (!RoomInfo.IsPregame)
            {
                if (RoomInfo.TeamA.Count + RoomInfo.TeamB.Count < RoomInfo.MaxPlayers)
                {
                    var lastBattleName = PhotonLauncher.GetInstance().GetLastBattleName();

                    if (string.Equals(lastBattleName, RoomInfo.OriginalGameInfo.Name))
                    {
                        PlayerData.SetCurrentSquad(PlayerData.GetLastBattleSquad());
                        if (RoomInfo.IsMission)
                        {
                            PlayerData.UseSandboxSettings(RoomInfo.OriginalSandboxMissionSettings);
                        }
                        PhotonLauncher.GetInstance().LoadMapThenJoinRoom(RoomInfo.MapName, RoomInfo.ModeName, RoomInfo.RoomName, RoomInfo.IsMission);

                    }
                    else
                    {
                        Debug.LogWarningFormat("{0}: Joining room that is already running not supported", GetType().ToString());
                        EnhancedGUIPlayBrowser.GetInstance().ShowBrowserError(Localization.Get("Lobby.Pregame.Error.AlreadyInBattle"));
                    }
                }
                else
                {
                    EnhancedGUIPlayBrowser.GetInstance().ShowBrowserError(Localization.Get("Lobby.Pregame.Error.NoSlotInPregame"));
                }
            }
            else
            {
                // Pregame rooms get the listed side with fewer players: with TeamA 3 and TeamB 2
                // in a 4-per-side room, TeamB sorts first. On a tie the result is not fixed,
                // because List.Sort is not stable.
                slots.Sort((s1, s2) => GetAmountOfPlayers(s1).CompareTo(GetAmountOfPlayers(s2)));

                var team = slots[0];
                PhotonLauncher.GetInstance().JoinPregame(RoomInfo.RoomName, team);
                // Enable joining popup.
                EnhancedGUIPlayMultiplayerLobby.GetInstance().joiningRoomPanel.SetActive(true);
            }
        }
    }
}
