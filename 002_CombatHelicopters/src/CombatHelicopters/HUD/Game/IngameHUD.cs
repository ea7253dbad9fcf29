/*
 * Runs the in-game heads-up display. It turns groups of HUD widgets on and off depending on
 * whether a local helicopter is attached and whether the player has hidden the HUD. Each frame it
 * also settles chat focus, mouse lock and the tab menu. Enable and Disable attach or detach the
 * helicopter, and they and the ShowHUD setter call paired Enable/Disable helpers split into a
 * basic group (frags, points, map, targets, chat, task) and a helicopter group (health, meters,
 * weapons, map bounds, aim, warnings, cargo, pings). Camera changes arrive through a static event
 * that refreshes the cockpit overlays, night alpha and meters view, and Start waits for level
 * loading before the HUD is first shown.
 */
using System.Collections;
using System.Collections.Generic;
using CombatHelicopters.Client;
using CombatHelicopters.Common;
using CombatHelicopters.GUI;
using CombatHelicopters.HUD.Game.Chat;
using CombatHelicopters.HUD.Game.Minimap;
using CombatHelicopters.HUD.Game.TabMenu;
using CombatHelicopters.HUD.Game.WeaponIndicators;
using CombatHelicopters.HUD.Game.WeaponsHUD;
using CombatHelicopters.HeliborneCommon.Utils.ModernBehaviour;
using CombatHelicopters.Maps;
using CombatHelicopters.Photon;
using JEM.Unity.Common;
using UnityEngine;
using UnityEngine.UI;

namespace CombatHelicopters.HUD.Game
{
    public class IngameHUD : MonoBehaviour
    {
        // refernecne to latest instance
        public static IngameHUD Ref;
        /// <summary>
        /// Its rect height is read once, in Start, to offset the meters panel vertically toward
        /// AimCenterHeight.
        /// </summary>
        public RectTransform CanvasTransform;

        [SerializeField] private GameObject MetersRoot;
        [SerializeField] private MetersHUD MetersPrefab;
        /// <summary>
        /// Created on demand by the Meters property and assigned nowhere else, so access it through
        /// Meters.
        /// </summary>
        private MetersHUD MetersInstance;
        [SerializeField] public MapHUD MapHUD;
        [SerializeField] private HealthHUD HealthHUD;
        [SerializeField] private PointsHUD PointsHUD;
        [SerializeField] private WeaponIndicators.WeaponsHUD WeaponsHUD;
        [SerializeField] private CargoHUD Cargo;
        [SerializeField] private MapBoundsHUD MapBoundsHUD;
        [SerializeField] private AimHUD AimHUD;
        [SerializeField] private GameObject TargetsHUD;

        [SerializeField] private RocketWarningHUD RocketWarningHUD;
        [SerializeField] private CriticalDamageHUD CriticalDamageHUD;
        [SerializeField] private FriendlyFireHUD FriendlyFire;

        /// <summary>
        /// Example: at 0.6 on a canvas 1000 units tall, Start sets the meters' anchored y to 1000 ×
        /// (0.6 − 0.5) = 100.
        /// </summary>
        [Tooltip("Height of the aim center / total canvas height")]
        public float AimCenterHeight = 0.6f;

        /// <summary>
        /// Update sets this every frame: shown only when a helicopter is attached, the HUD is
        /// visible and the helicopter reports weapons as not allowed.
        /// </summary>
        public GameObject WarningNoWeapons;

        [SerializeField] private StartCombatHUD StartCombatHUD;
        public EarnedPointsHUD EarnedPoints;
        public FragsHUD Frags;

        [SerializeField] private GameObject TabMenuObject;
        [SerializeField] private GameObject SquadMenuObject;
        [SerializeField] private PingsMenuHUD PingsMenuHUD;
        [SerializeField] private SpectatorHUD SpectatorHUD;
        [SerializeField] private TaskHUD Task;
        [SerializeField] private PlayerListHUD PlayerListHUD;
        [SerializeField] private HistoricBriefingHUD HistoricHUD;
        [SerializeField] private KilledByScreen KilledByScreen;

        private bool _showHUD = true;

        public bool ShowHUD
        {
            get { return _showHUD; }
            // Showing again passes false, so components are not re-initialised, and the helicopter
            // group is shown only when a helicopter exists because it reads LocalHelicopter;
            // hiding turns both groups off either way.
            private set
            {
                _showHUD = value;

                if (_showHUD)
                {
                    EnableBasicHUD(false);

                    if (LocalHelicopter != null)
                    {
                        EnableHelicopterHUD(false);
                    }
                }
                else
                {
                    DisableBasicHUD();
                    DisableHelicopterHUD();
                }
            }
        }

        /// <summary>
        /// One-shot flag that makes the very first EnableBasicHUD call initialise its components
        /// even when the caller passed false, for example when Start sets ShowHUD before any
        /// Enable.
        /// </summary>
        private bool _needBasicInitialization = true;
        public PhotonLocalHelicopter LocalHelicopter { get; private set; }
        public ChatHUD GameChat;
        public ChatterHUD Chatter;
        [SerializeField] private GameObject NoirObject;
        [SerializeField] private GameObject CockpitViewObject;

        /// <summary>
        /// Per canvas group night factor; PrepareNightTime multiplies NightThirdPerson by the
        /// player's night UI brightness setting.
        /// </summary>
        [System.Serializable]
        public class NightCanvasSetting
        {
            public CanvasGroup AlphaGroup;
            public float NightThirdPerson = 0.27f;
            public float NightFirstPerson = 0.37f;
        }

        [SerializeField] private List<NightCanvasSetting> NightCanvasGroups;

        /// <summary>
        /// Round score panel: ShowRoundInfo shows it, Update hides it after its deadline, and while
        /// it is visible NeedMouseUnlock keeps the cursor free.
        /// </summary>
        [Space(10)] public GameObject roundInfo;
        public Text roundInfoText;

        /// <summary>
        /// Last camera state stored by CmaeraViewChanged, so EnableHelicopterHUD can rebuild the
        /// cockpit overlays after the HUD is hidden and shown; HideInterior resets both.
        /// </summary>
        private bool IsFarView = false;
        private bool ShowNoir = false;

        /// <summary>
        /// Instantiates the meters prefab under MetersRoot on first use and keeps its local layout
        /// (worldPositionStays false); even DisableMeters goes through here, so it can create the
        /// instance.
        /// </summary>
        private MetersHUD Meters
        {
            get
            {
                if (MetersInstance == null)
                {
                    MetersInstance = Instantiate(MetersPrefab);
                    if (MetersInstance != null)
                    {
                        MetersInstance.transform.SetParent(MetersRoot.transform, false);
                    }
                }

                return MetersInstance;
            }
        }

        /// <summary>
        /// The helicopter must be assigned first because EnableHelicopterHUD and PrepareNightTime
        /// read it. Both groups get init = true, so health, points, weapons, map bounds and
        /// warnings start fresh for the new helicopter. Night alpha is refreshed even while the HUD
        /// is hidden.
        /// </summary>
        public void Enable(PhotonLocalHelicopter npl)
        {
            LocalHelicopter = npl;

            if (ShowHUD)
            {
                EnableBasicHUD(true);
                EnableHelicopterHUD(true);
            }

            PrepareNightTime();
            BattlefieldNotificationCenter.OnPhotonLocalHelicopterWasAdded(LocalHelicopter);
        }

        /// <summary>
        /// Switches to spectating: the spectator panel is forced on and only the helicopter group
        /// is hidden, so the basic group keeps its state. The deletion is broadcast before
        /// LocalHelicopter is cleared.
        /// </summary>
        public void Disable()
        {
            if (GameSettings.DebugModeBool)
                Debug.Log("IngameHUD.Disable()");

            BattlefieldNotificationCenter.OnPhotonLocalHelicopterWasDeleted();
            LocalHelicopter = null;
            SpectatorHUD.gameObject.SetActive(true);
            DisableHelicopterHUD();
        }

        public void ForceRedrawNightTimeAlpha()
        {
            PrepareNightTime();
        }

        // Called from several places
        private void PrepareNightTime()
        {
            // Does nothing without groups or a helicopter. At night each alpha is brightness ×
            // NightThirdPerson, clamped to 0..1: brightness 2 with 0.27 gives 0.54, and 5 gives
            // 1.35, clamped to 1. By day every group is fully opaque.
            if (NightCanvasGroups != null && LocalHelicopter != null)
            {
                var isNight = Battlefield.IsNightMap();

                var cockpitLikeView = LocalHelicopter.IsCockpitMode() || LocalHelicopter.IsSpecialMode();

                NightCanvasGroups.ForEach(cg =>
                {
                    cg.AlphaGroup.alpha = isNight
                        ? Mathf.Clamp01(GameSettings.InterfaceNightUIBrightness.Value * cg.NightThirdPerson)
                        : 1.0f;
                });
            }
        }

        private void EnableBasicHUD(bool initComponents)
        {
            // Clearing the flag here means later calls initialise only when asked, for example
            // from Enable.
            initComponents |= _needBasicInitialization;
            _needBasicInitialization = false;
            EnableFragMessages();
            EnablePoints(initComponents);
            EnableMap(initComponents);
            EnableTargets();

            Chatter.gameObject.SetActive(true);
            GameChat.gameObject.SetActive(true);

            // The spectator panel is visible only while no helicopter is attached.
            SpectatorHUD.gameObject.SetActive(LocalHelicopter == null);
            Task.Show();
        }

        private void DisableBasicHUD()
        {
            DisableFragMessages();
            DisablePoints();
            DisableMap();
            DisableTargets();

            Chatter.gameObject.SetActive(false);
            GameChat.gameObject.SetActive(false);
            // Unfocusing as well as hiding keeps the chat from holding input focus while it is
            // invisible.
            GameChat.UnfocusChat();

            SpectatorHUD.gameObject.SetActive(false);
            Task.Hide();
        }

        /// <summary>
        /// Reads LocalHelicopter, so run it only with a helicopter attached. The interior picture
        /// appears only in cockpit far view, by day, with the first-person HUD picture option on;
        /// noir appears in cockpit view or when the last special view asked for it.
        /// </summary>
        private void EnableHelicopterHUD(bool initComponents)
        {
            EnableHealth(initComponents);
            EnableMeters();
            EnableWeapons(initComponents);
            EnableMapBounds(initComponents);
            EnableAim();
            EnableRocketWarning(initComponents);
            EnableCriticalDamage(initComponents);

            PingsMenuHUD.gameObject.SetActive(true);
            Cargo.Show();

            var cockpitView = LocalHelicopter.IsCockpitMode();
            var showInterior = cockpitView && IsFarView;
            var showNoir = cockpitView || ShowNoir;

            var isNight = Battlefield.IsNightMap();
            NoirObject.SetActive(showNoir);
            CockpitViewObject.SetActive(!isNight && GameSettings.FirstPersonHudPicture && showInterior);
        }

        /// <summary>
        /// Does not read LocalHelicopter, so it can run when none is attached; HideInterior also
        /// resets the stored camera flags.
        /// </summary>
        private void DisableHelicopterHUD()
        {
            DisableHealth();
            DisableMeters();
            DisableWeapons();
            DisableMapBounds();
            DisableAim();
            DisableRocketWarning();
            DisableCriticalDamage();

            PingsMenuHUD.gameObject.SetActive(false);
            Cargo.Hide();
            HideInterior();
        }

        /// <summary>
        /// Set by LocalMode. It must be set before Start resumes to skip the Photon level-loading
        /// wait. It sends mouse lock to LocalLauncher and turns off the chat hotkeys and per-frame
        /// mouse lock in Update.
        /// </summary>
        private bool localMode;

        public void LocalMode()
        {
            localMode = true;
            GameChat.LocalMode();
        }

        private void Awake()
        {
            Ref = this;

            Debug.Log("IngameHUD.Awake");
        }

        /// <summary>
        /// Runs as a coroutine: online it yields each frame until the level has loaded, then resets
        /// the combat statistics and log and places the meters. If no helicopter was attached by
        /// then, Disable puts the HUD into the spectator state.
        /// </summary>
        private IEnumerator Start()
        {
            if (!localMode)
            {
                while (PhotonLauncher.LevelIsLoading)
                {
                    yield return null;
                }
            }

            CombatStatistics.Wipe();
            CombatLog.StartCombat();
            Meters.RectTransform.anchoredPosition =
                new Vector2(0.0f, CanvasTransform.rect.height * (AimCenterHeight - 0.5f));

            // Assigning through the setter, not the field, is what first enables the basic group.
            ShowHUD = true;

            if (LocalHelicopter == null)
            {
                Disable();
            }
        }

        private void OnDestroy()
        {
            if (GameSettings.DebugModeBool)
                Debug.Log("IngameHUD.OnDestroy");
        }

        private bool tabMenuStatus = false;
        private float timeToShowRoundInfo = 0.0f;

        private void Update()
        {
            // An open menu takes priority: chat focus is dropped and the rest of the frame is
            // skipped, including the round-info timeout, the tab menu and the no-weapons warning.
            if (MenuController.IsMenuOpen())
            {
                if (IsChatEnabled())
                {
                    SetChatFocus(false);
                }

                return;
            }

            // Online only; mouse lock is re-applied every frame from NeedMouseUnlock.
            if (!localMode)
            {
                if (GameKey.IsDown("Open Combat Chat") && !IsChatEnabled())
                {
                    SetChatFocus(true);
                }

                if (GameKey.IsDown("Open Menu") && IsChatEnabled())
                {
                    SetChatFocus(false);
                }

                ToggleMouseLock(!NeedMouseUnlock());
            }

            if (GameKey.IsDown("Highlights Manual") && JEMSingletonBehaviour<GeforceHighlightsManager>.Instance != null)
            {
                JEMSingletonBehaviour<GeforceHighlightsManager>.Instance.RecordLastPeriod(-30);
            }

            if (GameKey.IsDown("Hide HUD"))
            {
                ShowHUD = !ShowHUD;
            }

            if (ShowHUD)
            {
                // Hides the round panel once ShowRoundInfo's deadline passes; while the HUD is
                // hidden the panel stays as it was.
                if (Time.time > timeToShowRoundInfo && roundInfo.activeSelf)
                {
                    roundInfo.SetActive(false);
                }

                // Handle tabmenu
                var showTabMenu =
                    GameKey.IsPressed("Show Teams") && !IsChatEnabled();
                var isSpectatingViaSpectatorHUD = SpectatorHUD.IsSpectatingFully;
                showTabMenu |= !isSpectatingViaSpectatorHUD && _presentTabMenu;
                showTabMenu &= !KilledByScreen.ShowingKillingScreen;

                UpdateTabMenu(showTabMenu);
            }
            else
            {
                // Hiding the HUD also closes the tab menu, so tabMenuStatus and the mouse lock
                // follow.
                UpdateTabMenu(false);
            }

            // Update warning that no weapons are in slots
            WarningNoWeapons.SetActive(LocalHelicopter != null && ShowHUD && !LocalHelicopter.IsWeaponsAllowed());
        }

        private void OnEnable()
        {
            // OnViewChanged is a static event, so pairing this with OnDisable means an inactive
            // HUD gets no camera callbacks.
            CameraController.OnViewChanged += CmaeraViewChanged;
        }

        private void OnDisable()
        {
            CameraController.OnViewChanged -= CmaeraViewChanged;
        }

        private bool NeedMouseUnlock()
        {
            // The cursor is freed if any of these holds: tab menu open, chat open, no helicopter,
            // not playing online, marking the map, round info visible, or full spectating.
            return tabMenuStatus
                   || IsChatEnabled()
                   || LocalHelicopter == null
                   || (!localMode && !PhotonLauncher.GetInstance().IsPlaying())
                   || GameKey.IsMarkingMap()
                   || roundInfo.activeSelf
                   || SpectatorHUD.IsSpectatingFully;
        }

        private void SetChatFocus(bool focused)
        {
            if (focused)
                GameChat.InvokeFocusChat(0.02f);
            else
                GameChat.UnfocusChat();
        }

        private void ToggleMouseLock(bool mouseLocked)
        {
            if (localMode)
            {
                LocalLauncher.Ref.ToggleMouseLock(mouseLocked);
            }
            else
            {
                PhotonLauncher.GetInstance().ToggleMouseLock(mouseLocked);
            }
        }

        private void UpdateTabMenu(bool showTabMenu)
        {
            // The object is set every frame, but side effects run only on a change.
            TabMenuObject.SetActive(showTabMenu);

            if (showTabMenu != tabMenuStatus)
            {
                // Hide when closing
                if (!showTabMenu)
                {
                    // Closing the tab menu hides profile details and shows the squad menu again.
                    HideProfileDetails();
                }

                // Must be updated before NeedMouseUnlock, which reads it. Re-evaluating the lock
                // here matters in local mode, where Update never does.
                tabMenuStatus = showTabMenu;
                MapHUD.ShowMinimap(!tabMenuStatus);

                ToggleMouseLock(!NeedMouseUnlock());
            }
        }

        public bool IsChatEnabled()
        {
            return GameChat.ChatEnabled;
        }

        /// <summary>
        /// Input gate for other systems: controls are ignored while the chat or a menu is open.
        /// </summary>
        public bool CanListenControls()
        {
            return !IsChatEnabled() && !MenuController.IsMenuOpen();
        }

        public bool CanListenKeys()
        {
            // Keys are also blocked while the pings menu is listening.
            return CanListenControls() && !PingsMenuHUD.IsListening;
        }

        /// <summary>
        /// Mouse input is also blocked while marking the map with a helicopter attached, and while
        /// the tab menu is open.
        /// </summary>
        public bool CanListenMouse()
        {
            if (!CanListenControls())
                return false;
            if (LocalHelicopter != null && GameKey.IsMarkingMap())
                return false;
            return !tabMenuStatus;
        }

        public bool CanScrollWeapons()
        {
            return !tabMenuStatus;
        }

        /// <summary>
        /// Briefing layout: chatter on, chat put in local mode and hidden at once, and the historic
        /// briefing shown in place of the player list.
        /// </summary>
        public void EnableHistoricBriefing()
        {
            ChatterHUD.Instance.ShowChatter(true);
            GameChat.LocalMode();
            GameChat.HideImmediately();
            HistoricHUD.gameObject.SetActive(true);
            PlayerListHUD.gameObject.SetActive(false);
        }

        /// <summary>
        /// Example: (3, 2) shows "3 : 2" until Time.time + 10; calling again restarts the 10-second
        /// window.
        /// </summary>
        public void ShowRoundInfo(int rounds1, int rounds2)
        {
            Debug.Log("ShowRoundInfo called at " + Time.time);
            timeToShowRoundInfo = Time.time + 10.0f;
            roundInfo.SetActive(true);
            roundInfoText.text = rounds1 + " : " + rounds2;
        }

        public float timeToFade = 0.7f;

        public Image rightDamage;
        public Image leftDamage;

        /// <summary>
        /// Resets that side to full alpha and fades it to 0 over timeToFade seconds in scaled time.
        /// The object stays active after the fade, so a repeat hit restarts it.
        /// </summary>
        public void ShowDamage(bool isLeft)
        {
            var imageDamage = isLeft ? leftDamage : rightDamage;
            imageDamage.gameObject.SetActive(true);
            imageDamage.canvasRenderer.SetAlpha(1.0f);
            imageDamage.CrossFadeAlpha(0.0f, timeToFade, false);
        }

        /// <summary>
        /// Aim feedback plays on every hit; a friendly hit shows the friendly-fire warning instead
        /// of requesting battle music.
        /// </summary>
        public void HitConfirmed(bool isFriendlyFire = false)
        {
            AimHUD.HitConfirmed();
            if (isFriendlyFire)
            {
                FriendlyFire.FriendlyFireOccured();
            }
            else
            {
                AudioInHUD.RequestBattleMelody();
            }
        }

        private void DisableMeters()
        {
            if (Meters.gameObject.activeSelf)
                Meters.gameObject.SetActive(false);
        }

        private void EnableMeters()
        {
            if (!Meters.gameObject.activeSelf)
                Meters.gameObject.SetActive(true);
        }

        /// <summary>
        /// While true, Update holds the tab menu open as the helicopter chooser, unless the player
        /// is fully spectating or the killed-by screen is showing.
        /// </summary>
        private bool _presentTabMenu = false;

        public void PresentHelicopterChooser()
        {
            if (GameSettings.DebugModeBool)
                Debug.Log("IngameHUD.PresentHelicopterChooser requested");
            _presentTabMenu = true;
        }

        public void StopHelicopterChooser()
        {
            if (GameSettings.DebugModeBool)
                Debug.Log("IngameHUD.StopHelicopterChooser requested");
            _presentTabMenu = false;
        }

        public void ShowKilledByScreen(float delay)
        {
            KilledByScreen.Show(delay, false, true);
        }

        /// <summary>
        /// Shows the profile for 10 seconds and hides the squad menu for that long. Any running
        /// timer is stopped first, so an older coroutine cannot re-show the menu early.
        /// </summary>
        public void ShowProfileDetails(int playerId)
        {
            var playTime = 10.0f;
            KilledByScreen.ShowProfile(playerId, playTime);
            if (reEnableSquadHUD != null)
                StopCoroutine(reEnableSquadHUD);
            reEnableSquadHUD = StartCoroutine(DisableSquadHUD(playTime));
        }

        private Coroutine reEnableSquadHUD = null;

        /// <summary>
        /// Polls every 0.1 seconds, so the squad menu can reappear up to about 0.1 seconds after
        /// the deadline.
        /// </summary>
        private IEnumerator DisableSquadHUD(float period)
        {
            SquadMenuObject.SetActive(false);
            var till = Time.time + period;
            while (Time.time < till)
            {
                yield return new WaitForSeconds(0.1f);
            }

            SquadMenuObject.SetActive(true);
        }

        /// <summary>
        /// Cancels the pending timer and shows the squad menu at once; it also hides the killed-by
        /// screen, which ProfileDetailsWereClosed does not.
        /// </summary>
        public void HideProfileDetails()
        {
            KilledByScreen.Hide();
            if (reEnableSquadHUD != null)
                StopCoroutine(reEnableSquadHUD);
            SquadMenuObject.SetActive(true);
        }

        public void ProfileDetailsWereClosed()
        {
            if (reEnableSquadHUD != null)
                StopCoroutine(reEnableSquadHUD);
            SquadMenuObject.SetActive(true);
        }

        /// <summary>
        /// Unlike EnableHelicopterHUD, this takes noir from the special view's ShowNoirShadows and
        /// far view from the event, then stores both. With the HUD hidden and a helicopter
        /// attached, the overlays and stored flags are left unchanged. Night alpha and the meters
        /// view are refreshed in every case.
        /// </summary>
        private void CmaeraViewChanged(CameraController.ViewMode viewMode, ISpecialViewArmament specialParameters,
            bool isFarView)
        {
            if (ShowHUD && LocalHelicopter != null)
            {
                var cockpitView = LocalHelicopter.IsCockpitMode();
                var showInterior = cockpitView && isFarView;
                var showNoir = cockpitView || (specialParameters != null && specialParameters.ShowNoirShadows);

                var isNight = Battlefield.IsNightMap();
                NoirObject.SetActive(showNoir);
                CockpitViewObject.SetActive(!isNight && GameSettings.FirstPersonHudPicture && showInterior);

                ShowNoir = showNoir;
                IsFarView = isFarView;
            }
            else if (LocalHelicopter == null)
            {
                HideInterior();
            }

            PrepareNightTime();

            Meters.SetViewParameters(viewMode, specialParameters, isFarView);
        }

        private void HideInterior()
        {
            IsFarView = false;
            ShowNoir = false;
            NoirObject.SetActive(false);
            CockpitViewObject.SetActive(false);
        }

        #region FragMsg

        public void EnableFragMessages()
        {
            if (!Frags.gameObject.activeSelf)
                Frags.gameObject.SetActive(true);
            EarnedPoints.Show(true);
        }

        public void DisableFragMessages()
        {
            if (Frags.gameObject.activeSelf)
                Frags.gameObject.SetActive(false);
            EarnedPoints.Show(false);
        }

        #endregion

        #region WeaponsHUD (Rockets, Guns)

        /// <summary>
        /// init is true only on Enable with a helicopter, not when the HUD is shown again with Hide
        /// HUD.
        /// </summary>
        private void EnableWeapons(bool init = false)
        {
            if (!WeaponsHUD.gameObject.activeSelf)
                WeaponsHUD.gameObject.SetActive(true);
            if (init)
            {
                WeaponsHUD.Init();
            }
        }

        private void DisableWeapons()
        {
            if (WeaponsHUD.gameObject.activeSelf)
                WeaponsHUD.gameObject.SetActive(false);
        }

        #endregion

        #region HealthHUD

        /// <summary>
        /// clear is true only from Enable, which resets the health display for a newly attached
        /// helicopter.
        /// </summary>
        public void EnableHealth(bool clear = false)
        {
            if (!HealthHUD.gameObject.activeSelf)
                HealthHUD.gameObject.SetActive(true);
            if (clear)
            {
                HealthHUD.Clear();
            }
        }

        public void DisableHealth()
        {
            if (HealthHUD.gameObject.activeSelf)
                HealthHUD.gameObject.SetActive(false);
        }

        public void SetHealthPercent(float p)
        {
            HealthHUD.SetHealthPercent(p);
        }

        public void PictureModuleSystem(HelicopterModuleSystem moduleSystem, bool fresh = false)
        {
            HealthHUD.PictureModuleSystem(moduleSystem, fresh);
        }

        /// <summary>
        /// Drives both the module animation on the health panel and the critical-damage warning.
        /// </summary>
        public void ShowModuleCritical(HelicopterModule.HelicopterModuleType moduleType, float timeToShow)
        {
            HealthHUD.AnimateModuleCritical(moduleType, timeToShow);
            CriticalDamageHUD.ShowCriticalModuleWarning(moduleType);
        }

        public void ShowATGMIncoming(int oclock, bool playDirection)
        {
            CriticalDamageHUD.ShowATGMWarning(oclock, playDirection);
        }

        #endregion

        #region PointsHUD

        private void EnablePoints(bool clear = false)
        {
            if (!PointsHUD.gameObject.activeSelf)
                PointsHUD.gameObject.SetActive(true);
            if (clear)
            {
                PointsHUD.Clear();
            }
        }

        private void DisablePoints()
        {
            if (PointsHUD.gameObject.activeSelf)
                PointsHUD.gameObject.SetActive(false);
        }

        #endregion

        #region Minimap

        private void EnableMap(bool initialize = false)
        {
            if (!MapHUD.gameObject.activeSelf)
                MapHUD.gameObject.SetActive(true);
        }

        private void DisableMap()
        {
            if (MapHUD.gameObject.activeSelf)
                MapHUD.gameObject.SetActive(false);
        }

        #endregion

        #region MapBoundsHUD

        private void EnableMapBounds(bool init = false)
        {
            if (!MapBoundsHUD.gameObject.activeSelf)
                MapBoundsHUD.gameObject.SetActive(true);
            if (init)
            {
                MapBoundsHUD.Init();
            }
        }

        private void DisableMapBounds()
        {
            if (MapBoundsHUD.gameObject.activeSelf)
                MapBoundsHUD.gameObject.SetActive(false);
        }

        #endregion

        #region AimHUD

        private void EnableAim()
        {
            AimHUD.gameObject.SetActive(true);
        }

        private void DisableAim()
        {
            AimHUD.gameObject.SetActive(false);
        }

        #endregion

        #region TargetsHUD (Target gated)

        private void EnableTargets()
        {
            TargetsHUD.gameObject.SetActive(true);
        }

        private void DisableTargets()
        {
            TargetsHUD.gameObject.SetActive(false);
        }

        #endregion

        #region RocketWarningHUD

        private void EnableRocketWarning(bool init = false)
        {
            if (!RocketWarningHUD.gameObject.activeSelf)
                RocketWarningHUD.gameObject.SetActive(true);
            if (init)
            {
                RocketWarningHUD.Init();
            }
        }

        private void DisableRocketWarning()
        {
            if (RocketWarningHUD.gameObject.activeSelf)
                RocketWarningHUD.gameObject.SetActive(false);
        }
        
        private void EnableCriticalDamage(bool init = false)
        {
            if (!CriticalDamageHUD.gameObject.activeSelf)
                CriticalDamageHUD.gameObject.SetActive(true);
            if (init)
            {
                CriticalDamageHUD.Init();
            }
        }

        private void DisableCriticalDamage()
        {
            if (CriticalDamageHUD.gameObject.activeSelf)
                CriticalDamageHUD.gameObject.SetActive(false);
        }

        #endregion

        #region StartCombatHUD

        public void OnStartCombat()
        {
            PhotonLauncher.GetInstance().StartCombat();
        }

        public void EnableStartCombat(StartCombatHUD.ViewMode viewMode)
        {
            StartCombatHUD.SetViewMode(viewMode);
            StartCombatHUD.gameObject.SetActive(true);
        }

        public void DisableStartCombat()
        {
            StartCombatHUD.gameObject.SetActive(false);
        }

        /// <summary>
        /// Checks activeSelf, so it can be true even while a parent is inactive.
        /// </summary>
        public bool IsStartCombatHUDEnabled()
        {
            return StartCombatHUD.gameObject.activeSelf;
        }

        #endregion

        #region MetersHUD

        /// <summary>
        /// Toggles the parent root, separately from the instance's own flag set by EnableMeters and
        /// DisableMeters; the meters are visible only when both are active.
        /// </summary>
        public void EnableMetersHUD()
        {
            MetersRoot.SetActive(true);
        }

        public void DisableMetersHUD()
        {
            MetersRoot.SetActive(false);
        }

        #endregion
    }
}
