/*
 * Runs the party matchmaking panel as a set of sub-panels: resolve party, preparing, party lobby
 * with chat, queue, ready check and starting game. Awake wires each button to the Matchmaking
 * singleton and shows only the resolve panel; the public Set…Active methods then switch the panels
 * as matchmaking progresses. Update refreshes one timer label about once per second. The
 * starting-game countdown takes precedence over the ready-check countdown, which takes precedence
 * over the queue count-up, and all three share the _delta accumulator. OnGUI sends party chat on
 * Enter and draws a small window for joining a party by numeric id.
 */
using System.Collections.Generic;
using JEM.Unity.UI.Animation;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using CombatHelicopters.GUI.Lobby.Matchmaking;
using JEM.Unity.Common;
using CombatHelicopters.Photon;
using System;
using System.Linq;
using JetBrains.Annotations;

namespace CombatHelicopters.GUI.Lobby
{
    public sealed class MatchmakingGUI : ContentMenuBase
    {
        public static MatchmakingGUI Instance { get; private set; }
        /// <summary>
        /// Set when the local player sends a chat line; the next AddChatMessage scrolls to the
        /// bottom and clears it.
        /// </summary>
        public static bool ResetChatScroll { get; private set; }

        [Header("Resolve Party")]
        public GameObject ResolveParty;
        public Button ResolveCreatePartyButton;
        public Button ResolveJoinPartyButton;

        [Header("Preparing Party")]
        public UIFadeAnimation PreparingParty;
        public Button PreparingPartyCancel;

        [Header("Party")]
        public GameObject PartyLobby;
        public Text PartyHeaderText;
        [FormerlySerializedAs("PatyLobbySlots")]
        public MMPlayerSlot[] PartyLobbySlots;
        public UIFadeAnimation SettingsInfo;
        public UIFadeAnimation SettingsEdit;
        public Button PartyLobbyStartButton;
        public Button PartyButtonSettingsButton;
        public Button PartyButtonSettingsBackButton;
        public Button PartyLobbyLeaveButton;

        [Header("Party (Chat)")]
		public RectTransform PartyChatContent;
		public GameObject PartyChatPrefab;
		public InputField PartyChatInput;
		public ScrollRect PartyScrollRect;
		/// <summary>
		/// Every chat line instantiated by AddChatMessage, kept so ClearChat can destroy them.
		/// </summary>
		private readonly List<GameObject> _chatCache = new List<GameObject>();

        [Header("Queue")]
        public UIFadeAnimation Queue;
        public Text QueueTime;
        public Text QueueTimeEstimated;
        public Button QueueCancelButton;

        [Header("Ready Check")]
        public UIFadeAnimation ReadyCheck;
        public Text ReadyCheckTimeout;
        public RectTransform ReadyCheckContent;
        public GameObject ReadyCheckSlot;
        public GameObject ReadyCheckAccepted;
        public Button ReadyCheckAccept;
        public Button ReadyCheckDecline;
        /// <summary>
        /// Ready-check rows created by SetReadyCheckPeer; destroyed whenever a new ready check is
        /// shown.
        /// </summary>
        private readonly List<MMReadyCheckSlot> _readyCheckSlots = new List<MMReadyCheckSlot>();

        [Header("Starting Game")]
        public UIFadeAnimation StartingGame;
        public Text StartingGameTime;
        public Image StartingGameMap;

        /// <summary>
        /// Seconds since the last timer label refresh; shared because only one timer branch runs
        /// per frame.
        /// </summary>
        private float _delta;
        /// <summary>
        /// Time.time when the queue panel was shown; the queue label counts up from it.
        /// </summary>
        private float _queueTime;
        /// <summary>
        /// Time.time deadline for the ready check; the label counts down to it.
        /// </summary>
        private float _readyCheckTime;
        /// <summary>
        /// Time.time deadline for the game start countdown.
        /// </summary>
        private float _preparingTime;
        private bool _isSettingsEditDrawn;

        /// <summary>
        /// While true, OnGUI draws the party id entry window in place of the resolve panel.
        /// </summary>
        private bool _testMatchmakingJoin;
        private string _testId;
        /// <summary>
        /// Listeners are registered once here, then every panel except resolve is hidden so the
        /// panel starts in its initial state.
        /// </summary>
        void Awake ()
        {
            Instance = this;

            // Make sure things are setup.
                RegisterResolveParty ();
            RegisterPreparingParty ();
                RegisterPartyLobby ();
                     RegisterQueue ();
                RegisterReadyCheck ();

            SetResolvePartyActive(true);
        SetPreparingLobbyActive (false);
            SetPartyLobbyActive (false);
                  SetReadyCheckActive (false);
            
            SetSettingsEditActive (false);
            SetStartingGameActive (false);

        }

        void OnDisable()
        {
            // Closes an open join window and restores the resolve panel so it is not left hidden
            // on the next enable.
            if (_testMatchmakingJoin)
            {
                SetResolvePartyActive(true);
                _testMatchmakingJoin = false;
            }

            SetSettingsEditActive (false);
        }

        void Update()
        {
            // Only the highest-priority active panel's timer updates; the others keep their last
            // text.
            if(StartingGame.IsActive)
            {
                _delta += Time.deltaTime;
                if(_delta > 1f)
                {
                    _delta = 0.0f;
                    // Remaining time is clamped at zero so the label stops at 00:00. For example,
                    // 125 s remaining shows as 02:05.
                    float remainingSeconds = _preparingTime - Time.time;

                    if (remainingSeconds <= 0f) remainingSeconds = 0f;

                    TimeSpan inSpan = TimeSpan.FromSeconds(remainingSeconds);
                    StartingGameTime.text = $"{inSpan.Minutes:00}:{inSpan.Seconds:00}";
                }
            }
            else if(ReadyCheck.IsActive)
            {
                _delta += Time.deltaTime;
                if(_delta > 1f)
                {
                    _delta = 0.0f;
                    float remainingSeconds = _readyCheckTime - Time.time;

                    if (remainingSeconds <= 0f) remainingSeconds = 0f;

                    TimeSpan inSpan = TimeSpan.FromSeconds(remainingSeconds);
                    ReadyCheckTimeout.text = $"{inSpan.Minutes:00}:{inSpan.Seconds:00}";
                }
            }
            else if(Queue.IsActive)
            {
                _delta += Time.deltaTime;
                if(_delta > 1f)
                {
                    _delta = 0.0f;

                    // Queue time counts up from when SetQueueActive(true) ran.
                    TimeSpan inSpan = TimeSpan.FromSeconds(Time.time - _queueTime);
                    QueueTime.text = $"{inSpan.Minutes:00}:{inSpan.Seconds:00}";
                }
            }
        }

        void OnGUI()
        {
            if(PartyChatInput.isActiveAndEnabled)
            {
                var e = Event.current;
                if(e.isKey && e.type == EventType.KeyDown && e.keyCode == KeyCode.Return)
                {
                    // Empty input is not sent, but the field is re-focused either way so typing
                    // can continue after Enter.
                    if(PartyChatInput.isFocused && !string.IsNullOrEmpty(PartyChatInput.text))
                    {
                        ResetChatScroll = true;

                        JEMSingletonBehaviour<CombatHelicopters.Photon.Matchmaking>.Instance.SendPartyChatMessage(PartyChatInput.text);
                        PartyChatInput.text = string.Empty;
                        PartyChatInput.MoveTextStart(true);
                    }

                    PartyChatInput.ActivateInputField();
                }
            }

            if(_testMatchmakingJoin)
            {
                // A centred 300×400 box drawn with immediate-mode GUI.
                GUILayout.BeginArea(new Rect(Screen.width / 2 - 150, Screen.height / 2 - 200, 300, 400), UnityEngine.GUI.skin.box);
                GUILayout.Label("Party Identity");

                _testId = GUILayout.TextField(_testId);

                if(GUILayout.Button("Join"))
                {
                    // Clicking Join always closes the window and shows the resolve panel again;
                    // JoinParty runs only when the text parses as an int.
                    _testMatchmakingJoin = false;
                    SetResolvePartyActive(true);

                    if (int.TryParse(_testId, out int id))
                    {
                        JEMSingletonBehaviour<CombatHelicopters.Photon.Matchmaking>.Instance.JoinParty(id);
                    }
                }

                GUILayout.EndArea();
            }
        }

        // Resolve
        private void RegisterResolveParty()
        {
            ResolveCreatePartyButton.onClick.AddListener(() => { JEMSingletonBehaviour<CombatHelicopters.Photon.Matchmaking>.Instance.CreateParty(); });
            ResolveJoinPartyButton.onClick.AddListener(() =>
            {
                SetResolvePartyActive(false);

                // Join does not connect yet; it hides the resolve panel and opens the id entry
                // window drawn in OnGUI.
                _testMatchmakingJoin = true;
            });
        }

        // Preparing
        private void RegisterPreparingParty()
        {
            PreparingPartyCancel.onClick.AddListener(() => { JEMSingletonBehaviour<CombatHelicopters.Photon.Matchmaking>.Instance.LeaveParty(); });
        }

#region PARTY
        // Party Lobby
        private void RegisterPartyLobby()
        {
            for (var i = 0; i < PartyLobbySlots.Length; i++)
            {
                // Each slot is given its array index.
                PartyLobbySlots[i].Register(i);
            }

            PartyLobbyStartButton.onClick.AddListener(() => { JEMSingletonBehaviour<CombatHelicopters.Photon.Matchmaking>.Instance.EnterQueue(); });

            PartyButtonSettingsButton.onClick.AddListener(() => { SetSettingsEditActive (true); });
            PartyButtonSettingsBackButton.onClick.AddListener(() => { SetSettingsEditActive (false); });

            PartyLobbyLeaveButton.onClick.AddListener(() => { JEMSingletonBehaviour<CombatHelicopters.Photon.Matchmaking>.Instance.LeaveParty(); });
        }

        public void RefreshPartyState()
        {
            // Only the party owner sees the start and settings buttons.
            bool isPartyOwner = JEMSingletonBehaviour<CombatHelicopters.Photon.Matchmaking>.Instance.IsPartyOwner;
            PartyLobbyStartButton.gameObject.SetActive(isPartyOwner);
            PartyButtonSettingsButton.gameObject.SetActive (isPartyOwner);
        }

        /// <summary>
        /// Fills one lobby slot; throws on a null name or an index outside PartyLobbySlots.
        /// </summary>
        public void SetPlayer(int slotIndex, ulong playerId, Sprite avatarSprite, [NotNull] string playerName, bool ghost)
        {
            if (playerName == null) throw new ArgumentNullException(nameof(playerName));
            if (slotIndex < 0) throw new ArgumentOutOfRangeException(nameof(slotIndex));
            if(slotIndex >= PartyLobbySlots.Length) throw new ArgumentOutOfRangeException(nameof(slotIndex), slotIndex, null);

            var playerSlot = PartyLobbySlots[slotIndex];
			playerSlot.SetPlayer(avatarSprite, playerName, playerId, ghost);

            // The header names the room after the player whose slot reports party ownership.
            if(playerSlot.IsPartyOwner())
            {
                PartyHeaderText.text = playerName + "'s ROOM";
            }

		}

        [CanBeNull]
		public MMPlayerSlot GetPlayer(string playerId)
        {
            for(var i = 0; i < PartyLobbySlots.Length; i++)
            {
				var playerSlot = PartyLobbySlots[i];
                if(playerSlot.PlayerId.ToString() == playerId)
                {
                    return playerSlot;
                }
            }

            return null;
		}

		public void ClearPlayers()
        {
			foreach(var playerSlot in PartyLobbySlots)
            {
                playerSlot.Clear();
            }
		}

		#region CHAT
        public void AddChatMessage([NotNull] string str)
        {
            if (str == null) throw new ArgumentNullException (nameof (str));
            // Instantiated under the chat content, with its local transform reset so the layout
            // places it.
            var go = Instantiate(PartyChatPrefab, PartyChatContent);
			go.transform.localPosition = Vector3.zero;
			go.transform.localRotation = Quaternion.identity;
			go.transform.localScale = Vector3.one;

            var text = go.GetComponent<Text>();
            text.text = str;

            _chatCache.Add(go);
            go.SetActive(true);

            // Scrolls to the bottom (a normalized position of 0) only after the local player sent
            // a message, so incoming lines alone do not move the view.
            if (MatchmakingGUI.ResetChatScroll)
            {
                PartyScrollRect.verticalNormalizedPosition = 0.0f;
                MatchmakingGUI.ResetChatScroll = false;
            }
        }
		public void ClearChat()
        {
            for(var i = 0; i < _chatCache.Count; i++)
            {
				// Destroys each cached line before clearing the list, so the cache never holds
				// destroyed objects.
				Destroy(_chatCache[i]);
            }

            _chatCache.Clear();
        }
        #endregion
#endregion

        // Queue
        private void RegisterQueue()
        {
            QueueCancelButton.onClick.AddListener(() => { JEMSingletonBehaviour<CombatHelicopters.Photon.Matchmaking>.Instance.ExitQueue(); });
        }

        // Ready Check
        private void RegisterReadyCheck()
        {
            ReadyCheckAccept.onClick.AddListener(() => { JEMSingletonBehaviour<CombatHelicopters.Photon.Matchmaking>.Instance.SendReadyCheckResponse(true); });
            ReadyCheckDecline.onClick.AddListener(() => { JEMSingletonBehaviour<CombatHelicopters.Photon.Matchmaking>.Instance.SendReadyCheckResponse(false); });
        }

        // Setting State
        public void SetResolvePartyActive(bool activeState)
        {
            ResolveParty.SetActive (activeState);
        }

        public void SetPreparingLobbyActive(bool activeState)
        {
            PreparingParty.SetActive (activeState);
        }

        public void SetPartyLobbyActive (bool activeState)
        {
            PartyLobby.SetActive (activeState);

            // Showing the lobby clears every slot so players from an earlier party are not shown.
            if(activeState)
                ClearPlayers();
        }

        public void SetQueueActive (bool activeState)
        {
            Queue.SetActive (activeState);

            if (activeState)
            {
                _queueTime = Time.time;

                QueueTime.text = "00:00";
                // The estimate is fixed text and does not come from matchmaking data.
                QueueTimeEstimated.text = "Estimated 03:00";
            }
        }

        public void SetReadyCheckActive (bool activeState)
        {
            ReadyCheck.SetActive (activeState);
            // The accepted marker is hidden whether the panel is shown or hidden;
            // SetReadyCheckPeer shows it again.
            ReadyCheckAccepted.SetActive(false);

            if(activeState)
            {
                // The deadline and the initial label both come from Matchmaking.ReadyCheckTimeout,
                // read as milliseconds.
                _readyCheckTime = Time.time + TimeSpan.FromMilliseconds(CombatHelicopters.Photon.Matchmaking.ReadyCheckTimeout).Seconds;
                TimeSpan inSpan = TimeSpan.FromMilliseconds(CombatHelicopters.Photon.Matchmaking.ReadyCheckTimeout);
                ReadyCheckTimeout.text = $"{inSpan.Minutes:00}:{inSpan.Seconds:00}";

                // Rows from a previous ready check are destroyed so the list starts empty.
                for(int i = 0; i < _readyCheckSlots.Count; i++)
                {
                    Destroy(_readyCheckSlots[i].gameObject);
                }

                _readyCheckSlots.Clear();
            }
        }

        public void SetReadyCheckPeer (string peerId, bool readyState)
        {
            // The local player accepting shows the accepted marker; a decline leaves it as it is.
            if(peerId == PhotonLauncher.GetSteamIdString() && readyState)
            {
                ReadyCheckAccepted.SetActive(true);
            }

            // Find our slot.
            var slot = _readyCheckSlots.FirstOrDefault(s => s.UserID == peerId);

            // Something doesn't match... 
            if(slot == null)
            {
                // Create Slot
                var go = Instantiate(ReadyCheckSlot, ReadyCheckContent);
                go.transform.localPosition = Vector3.zero;
                go.transform.localRotation = Quaternion.identity;
                go.transform.localScale = Vector3.one;

                // Get Slot
                slot = go.GetComponent<MMReadyCheckSlot>();
                slot.UserID = peerId;

                // Add Slot
                _readyCheckSlots.Add(slot);

                // Setup Object
                go.SetActive(true);
            }

            // Mark Slot As Ready
            slot.SetReadyState(readyState);

            // Sort Slots
            SortReadyCheckSlots();
        }

        public void SortReadyCheckSlots()
        {
            // Sorting on ReadyImage.enabled puts non-ready rows first in the list, since false
            // compares below true.
            _readyCheckSlots.Sort((x, y) => x.ReadyImage.enabled.CompareTo(y.ReadyImage.enabled));
            for(var i = 0; i < _readyCheckSlots.Count; i++)
            {
                var slot = _readyCheckSlots[i];
                // Each ready row is moved to the top in list order, so the last one moved ends up
                // first. For example, the list [A, B, readyC, readyD] becomes readyD, readyC, A, B
                // on screen.
                if(slot.ReadyImage.enabled)
                {
                    slot.transform.SetAsFirstSibling();
                }
            }
        }

        /// <summary>
        /// Swaps info for edit and settings for back as pairs, so exactly one of each pair is
        /// visible.
        /// </summary>
        public void SetSettingsEditActive(bool activeState)
        {
            _isSettingsEditDrawn = activeState;

            SettingsInfo.SetActive(!_isSettingsEditDrawn);
            SettingsEdit.SetActive(_isSettingsEditDrawn);

            PartyButtonSettingsButton.gameObject.SetActive(!_isSettingsEditDrawn);
            PartyButtonSettingsBackButton.gameObject.SetActive(_isSettingsEditDrawn);
        }

        public void SetStartingGameActive(bool activeState)
        {
            StartingGame.SetActive (activeState);

            // The deadline and label are reset from Matchmaking.StartingGameTime (milliseconds)
            // even when the panel is being hidden.
            _preparingTime = Time.time + TimeSpan.FromMilliseconds(CombatHelicopters.Photon.Matchmaking.StartingGameTime).Seconds;
            TimeSpan inSpan = TimeSpan.FromMilliseconds(CombatHelicopters.Photon.Matchmaking.StartingGameTime);
            StartingGameTime.text = $"{inSpan.Minutes:00}:{inSpan.Seconds:00}";
        }
    }
}
