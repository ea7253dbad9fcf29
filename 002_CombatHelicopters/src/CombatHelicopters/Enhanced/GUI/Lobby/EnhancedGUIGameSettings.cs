/*
 * Holds the lobby's game-setting selectors and converts between their selection indices and the
 * values the game uses, such as difficulty, task counts and player counts. Awake registers the
 * selectors, sets defaults, hooks change events and starts in the non-PvP layout; SetPvPMode then
 * decides which option rows are shown. AdjustSettings and the Set* methods push a room's values
 * into the selectors, and the read-only properties turn the current selections back into values.
 * ResetSettings reapplies the current selections while _isRefreshing is set, and the
 * singleplayer-mode handler does nothing while that flag is true.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using CombatHelicopters.Enhanced.Common.UI;
using CombatHelicopters.Enhanced.Platform;
using JEM.Unity.Common;
using JEM.Unity.Extension;
using JEM.Unity.UI.Animation;
using UnityEngine;
using UnityEngine.Serialization;

namespace CombatHelicopters.Enhanced.GUI.Lobby
{
    public sealed class EnhancedGUIGameSettings : MonoBehaviour
    {
        [Space]
        public EnhancedUITextSelection optionDifficulty;
        [FormerlySerializedAs("optionWinCondition")]
        public EnhancedUITextSelection optionTotalTasks;
        public EnhancedUITextSelection optionObjectiveTimer;
        [FormerlySerializedAs("optionGameMode")]
        public EnhancedUITextSelection optionHardcore;
        public EnhancedUITextSelection optionSingleplayerMode;
        [FormerlySerializedAs("optionSimultaneousObjectives")]
        public EnhancedUITextSelection optionConcurrentTasks;
        public EnhancedUITextSelection optionTimeOfDay;

        [Space]
        public EnhancedUITextSelection optionPVEPlayers;
        public EnhancedUITextSelection optionPVPPlayers;

        [Space]
        public EnhancedUITextSelection optionAllowPrototypes;
        
        [Space]
        public UIFadeAnimation noProgressInOfflineInfo;
        
        /// <summary>
        /// Every selector, filled once in Awake; the shared change hook, SetOptionsDisableState and
        /// ResetSettings all walk this list.
        /// </summary>
        private readonly List<EnhancedUITextSelection> _options = new List<EnhancedUITextSelection>();

        /// <summary>
        /// True only for the body of ResetSettings; while it is set, the singleplayer-mode handler
        /// returns without touching the notice or raising its event.
        /// </summary>
        private bool _isRefreshing;
        /// <summary>
        /// Becomes true after the first ResetSettings that runs with the singleplayer selector
        /// active; before that, an online refresh forces selection 1.
        /// </summary>
        private bool _firstRefresh;
        /// <summary>
        /// Re-entrancy guard for OnSettingChanged: if a subscriber changes an option and that
        /// raises OnSelectionChanged again, the nested call returns early, so one change gives one
        /// notification.
        /// </summary>
        private bool _isChanging;

        /// <summary>
        /// Index 1 of the time-of-day selector is night; SetTimeOfDay writes the same mapping.
        /// </summary>
        public bool IsNight => optionTimeOfDay.Selection == 1;
        /// <summary>
        /// Index 0 of the singleplayer selector means offline; ResetSettings forces it when the
        /// platform reports offline.
        /// </summary>
        public bool IsOfflineMode => optionSingleplayerMode.Selection == 0;
        
        /// <summary>
        /// One-based: index 0 reads as difficulty 1, and SetDifficulty subtracts one on the way
        /// back.
        /// </summary>
        public int Difficulty
        {
            get
            {
                return optionDifficulty.Selection + 1;
            }
        }

        /// <summary>
        /// Same one-based shift as Difficulty: index 2 reads as 3 concurrent tasks.
        /// </summary>
        public int ConcurrentTasks
        {
            get
            {
                return optionConcurrentTasks.Selection + 1;
            }
        }

        /// <summary>
        /// Maps indices 0 to 3 to 5, 12, 20 and 30 tasks; any other index, including the 4 that
        /// SetTotalTasks picks for unlisted counts, reads as -1.
        /// </summary>
        public int TotalTasks
        {
            get
            {
                switch (optionTotalTasks.Selection)
                {
                    case 0:
                        return 5;
                
                    case 1:
                        return 12;
                
                    case 2:
                        return 20;
                
                    case 3:
                        return 30;
                }

                return -1;
            }
        }
        /// <summary>
        /// Index 1 has no case and falls to the default, so the mapping is 0 → 1, 1 → 0, 2 → 2, 3 →
        /// 3; SetAdditionalTime applies the reverse.
        /// </summary>
        public int AdditionalTimer
        {
            get
            {
                switch (optionObjectiveTimer.Selection)
                {
                    case 0:
                        return 1;
                    
                    case 2:
                        return 2;
                    
                    case 3:
                        return 3;
                }

                return 0;
            }
        }
        /// <summary>
        /// The selector index is passed through unchanged, here and in SetHardcoreMode.
        /// </summary>
        public int HardcoreModeValue { get { return optionHardcore.Selection; } }

        /// <summary>
        /// Raised only by the singleplayer selector's handler, and not while _isRefreshing is set.
        /// </summary>
        public event Action OnSingleplayerModeChanged;
        /// <summary>
        /// Carries the raw time-of-day index, 0 for day and 1 for night.
        /// </summary>
        public event Action<int> OnTimeOfDayChanged;
        /// <summary>
        /// Raised once per change to any selector in _options.
        /// </summary>
        public event Action OnSettingChanged;
        
        private void Awake()
        {
            // The player-count and prototype selectors are registered too, so they also raise
            // OnSettingChanged and follow SetOptionsDisableState.
            _options.AddRange(new []
            {
                optionDifficulty, optionTotalTasks, optionObjectiveTimer, optionHardcore, optionSingleplayerMode, optionConcurrentTasks, 
                optionTimeOfDay, optionPVEPlayers, optionPVPPlayers, optionAllowPrototypes
            });
		
            // Defaults: second entry for difficulty, total tasks (12), concurrent tasks and the
            // timer (index 1, which reads as 0 extra time), online mode (index 1), day and
            // hardcore index 0; player-count and prototype selectors keep their starting
            // selection.
            optionDifficulty.SetSelection(1);
            optionTotalTasks.SetSelection(1);
            optionObjectiveTimer.SetSelection(1);
            optionHardcore.SetSelection(0);
            optionSingleplayerMode.SetSelection(1);
            optionConcurrentTasks.SetSelection(1);
            optionTimeOfDay.SetSelection(0);

            // Every selector shares one handler that forwards to OnSettingChanged; its index and
            // name arguments are ignored.
            for (int optionIndex = 0; optionIndex < _options.Count; optionIndex++)
            {
                _options[optionIndex].OnSelectionChanged += (i, s) =>
                {
                    if (_isChanging == true)
                        return;

                    _isChanging = true;
                    OnSettingChanged?.Invoke();
                    _isChanging = false;
                };
            }
            
            // Extra handler for the singleplayer selector: index 0 (offline) shows the no-progress
            // notice, any other index hides it, then subscribers are told the mode changed.
            optionSingleplayerMode.OnSelectionChanged += (index, optionName) =>
            {
                if (_isRefreshing)
                    return;

                if (noProgressInOfflineInfo != null)
                    noProgressInOfflineInfo.SetActive(index == 0);

                OnSingleplayerModeChanged?.Invoke();
            };
		
            // This handler has no _isRefreshing check, unlike the singleplayer one.
            optionTimeOfDay.OnSelectionChanged += (index, optionName) =>
            {
                OnTimeOfDayChanged?.Invoke(index);
            };

            // The notice starts hidden regardless of the default mode selection.
            if (noProgressInOfflineInfo != null)
                noProgressInOfflineInfo.SetActive(false, true);

            // Start in the non-PvP layout, which shows the mission options and hides the
            // player-count and prototype rows.
            const GameSettingsPVPType pvpType = GameSettingsPVPType.None;
            SetPvPMode(pvpType);
        }
        
        /// <summary>
        /// Applies one disable state to every registered selector; ResetSettings re-enables all of
        /// them.
        /// </summary>
        public void SetOptionsDisableState(bool disableState)
        {
            for (int i = 0; i < _options.Count; i++)
                _options[i].SetDisableState(disableState);
        }
        
        /// <summary>
        /// Mission rooms copy every sandbox setting into the selectors; other rooms set only the
        /// PvP player count from MaxPlayers. Time of day and prototypes are set in both cases, and
        /// the offline notice is hidden last.
        /// </summary>
        public void AdjustSettings(EnhancedRoomInfo roomInfo)
        {
            if (roomInfo.IsMission == true)
            {
                SetDifficulty(roomInfo.OriginalSandboxMissionSettings.Difficulty);
                SetConcurrentTasks(roomInfo.OriginalSandboxMissionSettings.ConcurrentTasks);
                SetTotalTasks(roomInfo.OriginalSandboxMissionSettings.TotalTasks);
                SetAdditionalTime(roomInfo.OriginalSandboxMissionSettings.AdditionalTimer);
                SetHardcoreMode(roomInfo.OriginalSandboxMissionSettings.HardcoreModeValue);
                SetPvEPlayers(roomInfo.OriginalSandboxMissionSettings.PlayerAmount);
            }
            else
                SetPvPPlayers(roomInfo.MaxPlayers);
            
            SetTimeOfDay(roomInfo.IsNight);
            SetPrototypesAllow(roomInfo.AllowsPrototypes);

            if (noProgressInOfflineInfo != null)
                noProgressInOfflineInfo.SetActive(false);
        }

        public void SetDifficulty(int difficulty)
        {
            optionDifficulty.SetSelection(difficulty - 1);
        }
        public void SetConcurrentTasks(int concurrentTasks)
        {
            optionConcurrentTasks.SetSelection(concurrentTasks - 1);
        }
        /// <summary>
        /// Unlisted counts fall to index 4, e.g. 15 tasks selects index 4.
        /// </summary>
        public void SetTotalTasks(int totalTasks)
        {
            switch (totalTasks)
            {
                case 5:
                    optionTotalTasks.SetSelection(0); 
                    break;
                
                case 12:
                    optionTotalTasks.SetSelection(1);
                    break;
                
                case 20:
                    optionTotalTasks.SetSelection(2);
                    break;
                
                case 30:
                    optionTotalTasks.SetSelection(3);
                    break;
                
                default:
                    optionTotalTasks.SetSelection(4);
                    break;
            }
        }
        /// <summary>
        /// Example: 0 or any unlisted value selects index 1; 1 selects index 0.
        /// </summary>
        public void SetAdditionalTime(int additionalTime)
        {
            switch (additionalTime)
            {
                default:
                    optionObjectiveTimer.SetSelection(1);
                    break;
                
                case 1:
                    optionObjectiveTimer.SetSelection(0);
                    break;
                    
                case 2:
                    optionObjectiveTimer.SetSelection(2);
                    break;
                    
                case 3:
                    optionObjectiveTimer.SetSelection(3);
                    break;
            }
        }
        public void SetHardcoreMode(int hardcoreMode)
        {
            optionHardcore.SetSelection(hardcoreMode);
        }
        public void SetTimeOfDay(bool isNight)
        {
            optionTimeOfDay.SetSelection(isNight ? 1 : 0);
        }
        public void SetPrototypesAllow(bool allowPrototypes)
        {
            optionAllowPrototypes.SetSelection(allowPrototypes ? 1 : 0);
        }
        /// <summary>
        /// Only exactly 4 players picks index 1; any other count picks index 0.
        /// </summary>
        public void SetPvEPlayers(int totalPlayers)
        {
            switch (totalPlayers)
            {
                case 4:
                    optionPVEPlayers.SetSelection(1);
                    break;
                
                default:
                    optionPVEPlayers.SetSelection(0);
                    break;
            }
        }
        public void SetPvPPlayers(int totalPlayers)
        {
            // Integer division halves the total: 8 or 9 players → 4 → index 1, 10 or 11 → 5 →
            // index 2, anything else → index 0.
            switch (totalPlayers / 2)
            {
                case 4:
                    optionPVPPlayers.SetSelection(1);
                    break;
                
                case 5:
                    optionPVPPlayers.SetSelection(2);
                    break;
                
                default:
                    optionPVPPlayers.SetSelection(0);
                    break;
            }
        }
		
        /// <summary>
        /// Re-enables every selector, reapplies each current selection and settles the singleplayer
        /// mode from platform state. Singleplayer and player-count selectors are skipped when not
        /// active and enabled, which SetPvPMode controls through their parent rows.
        /// </summary>
        public void ResetSettings()
        {
            // Held true until the last line so the singleplayer handler stays quiet for the whole
            // refresh.
            _isRefreshing = true;
            
            for (int i = 0; i < _options.Count; i++)
                _options[i].SetDisableState(false);
            
            optionDifficulty.SetSelection(optionDifficulty.Selection);
            optionConcurrentTasks.SetSelection(optionConcurrentTasks.Selection);
            optionTotalTasks.SetSelection(optionTotalTasks.Selection);
            optionObjectiveTimer.SetSelection(optionObjectiveTimer.Selection);
            optionHardcore.SetSelection(optionHardcore.Selection);

            if (optionSingleplayerMode.isActiveAndEnabled)
            {
                bool isOffline = EnhancedPlatform.GetInstance().IsOffline;
                // An offline platform forces 0; otherwise the first refresh picks 1 (online) and
                // later refreshes keep the current choice.
                int selection = isOffline ? 0 : _firstRefresh == false ? 1 : optionSingleplayerMode.Selection;
			
                optionSingleplayerMode.SetSelection(selection);
                // Locked only when the platform is offline, overriding the enable pass above.
                optionSingleplayerMode.SetDisableState(isOffline);
			
                _firstRefresh = true;
            }

            optionTimeOfDay.SetSelection(optionTimeOfDay.Selection);

            if (optionPVEPlayers.isActiveAndEnabled)
                optionPVEPlayers.SetSelection(optionPVEPlayers.Selection);

            if (optionPVPPlayers.isActiveAndEnabled)
                optionPVPPlayers.SetSelection(optionPVPPlayers.Selection);

            // Set directly because the handler was muted: shown only when the singleplayer row is
            // active and set to offline.
            if (noProgressInOfflineInfo != null)
                noProgressInOfflineInfo.SetActive(optionSingleplayerMode.isActiveAndEnabled == true && optionSingleplayerMode.Selection == 0);

            optionAllowPrototypes.SetSelection(optionAllowPrototypes.Selection);
            
            _isRefreshing = false;
        }
		
        /// <summary>
        /// Shows or hides each option's parent row: None shows the mission options and singleplayer
        /// mode; PvE swaps singleplayer mode for PvE players and prototypes; PvP shows only time of
        /// day, PvP players and prototypes.
        /// </summary>
        public void SetPvPMode(in GameSettingsPVPType type)
        {
            // Undefined values, such as a cast integer, throw here; the default branch below
            // covers defined values that have no case.
            if (Enum.IsDefined(typeof(GameSettingsPVPType), type) == false)
                throw new InvalidEnumArgumentException("type", (int)type, typeof(GameSettingsPVPType));

            switch (type)
            {
                case GameSettingsPVPType.None:
                    optionDifficulty.transform.parent.SetActive(true);
                    optionTotalTasks.transform.parent.SetActive(true);
                    optionHardcore.transform.parent.SetActive(true);
                    optionObjectiveTimer.transform.parent.SetActive(true);
                    optionSingleplayerMode.transform.parent.SetActive(true);
                    optionConcurrentTasks.transform.parent.SetActive(true);
                    optionTimeOfDay.transform.parent.SetActive(true);
                    optionPVEPlayers.transform.parent.SetActive(false);
                    optionPVPPlayers.transform.parent.SetActive(false);
                    optionAllowPrototypes.transform.parent.SetActive(false);
                    break;
				
                case GameSettingsPVPType.PvE:
                    optionDifficulty.transform.parent.SetActive(true);
                    optionTotalTasks.transform.parent.SetActive(true);
                    optionHardcore.transform.parent.SetActive(true);
                    optionObjectiveTimer.transform.parent.SetActive(true);
                    optionSingleplayerMode.transform.parent.SetActive(false);
                    optionConcurrentTasks.transform.parent.SetActive(true);
                    optionTimeOfDay.transform.parent.SetActive(true);
                    optionPVEPlayers.transform.parent.SetActive(true);
                    optionPVPPlayers.transform.parent.SetActive(false);
                    optionAllowPrototypes.transform.parent.SetActive(true);
                    break;
				
                case GameSettingsPVPType.PvP:
                    optionDifficulty.transform.parent.SetActive(false);
                    optionTotalTasks.transform.parent.SetActive(false);
                    optionHardcore.transform.parent.SetActive(false);
                    optionObjectiveTimer.transform.parent.SetActive(false);
                    optionSingleplayerMode.transform.parent.SetActive(false);
                    optionConcurrentTasks.transform.parent.SetActive(false);
                    optionTimeOfDay.transform.parent.SetActive(true);
                    optionPVEPlayers.transform.parent.SetActive(false);
                    optionPVPPlayers.transform.parent.SetActive(true);
                    optionAllowPrototypes.transform.parent.SetActive(true);
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }
    }
}
