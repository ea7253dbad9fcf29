/*
 * Shows and hides the in-game HUD in two layers: a basic layer (frags, points, map, targets, chat,
 * spectator view, task) that works without a helicopter, and a helicopter layer (health, meters,
 * weapons, bounds, aim, rocket and critical warnings, pings, cargo). Enable stores the local
 * helicopter and shows both layers, while Disable clears it and falls back to the spectator view.
 * Start waits for level loading unless LocalMode ran first, then sets ShowHUD, whose setter drives
 * which layers are visible. Each frame Update polls keys for chat focus, HUD hiding, the tab menu
 * and mouse lock. Camera view changes adjust the cockpit overlays and the night-time canvas alpha.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using COMM;
using UnityEngine.UI;

//First time actually creating one instead of *Switch alternatives
//Here goes the stuff to handle showing and hiding HUD stuff
public class IngameHUD : MonoBehaviour
{
	/// <summary>
	/// Assigned in Awake, so it points at the most recently awakened instance.
	/// </summary>
	public static IngameHUD Ref;
	public RectTransform CanvasTransform;
	[SerializeField]
	private GameObject MetersRoot;
	[SerializeField]
	private MetersHUD MetersPrefab;
	/// <summary>
	/// Filled lazily by the Meters property; stays null until the meters are first used.
	/// </summary>
	private MetersHUD MetersInstance;
	[SerializeField]
	public MapHUD MapHUD;
	[SerializeField]
	private HealthHUD HealthHUD;
	[SerializeField]
	private PointsHUD PointsHUD;
	[SerializeField]
	private WeaponsHUD WeaponsHUD;
	[SerializeField]
	private CargoHUD Cargo;
	[SerializeField]
	private MapBoundsHUD MapBoundsHUD;
	[SerializeField]
	private AimHUD AimHUD;
	[SerializeField]
	private GameObject TargetsHUD;
	[SerializeField]
	private RocketWarningHUD RocketWarningHUD;
	[SerializeField]
	private CriticalDamageHUD CriticalDamageHUD;
	[SerializeField]
	private FriendlyFireHUD FriendlyFire;
	public GameObject WarningNoWeapons;
	[SerializeField]
	private StartCombatHUD StartCombatHUD;
	public EarnedPointsHUD EarnedPoints;
	public FragsHUD Frags;
	[SerializeField]
	private GameObject TabMenuObject;
	[SerializeField]
	private GameObject SquadMenuObject;
	[SerializeField]
	private PingsMenuHUD PingsMenuHUD;
	[SerializeField]
	private SpectatorHUD SpectatorHUD;
	[SerializeField]
	private TaskHUD Task;
	[SerializeField]
	private PlayerListHUD PlayerListHUD;
	[SerializeField]
	private HistoricBriefingHUD HistoricHUD;
	[SerializeField]
	private KilledByScreen KilledByScreen;
	public ChatHUD GameChat;
	public ChatterHUD Chatter;
	[SerializeField]
	private GameObject NoirObject;
	[SerializeField]
	private GameObject CockpitViewObject;

	// Christmas related elements
	[SpaceAttribute(10)]
	public GameObject roundInfo;
	public Text roundInfoText;
	private bool localMode = false;

	/// <summary>
	/// Per canvas group multipliers for the player's night brightness setting, with separate values
	/// for first-person and third-person views.
	/// </summary>
	[Serializable] public class NightCanvasSetting
	{
		public CanvasGroup AlphaGroup;
		public float NightThirdPerson = 0.27f;
		public float NightFirstPerson = 0.37f;
	}
	[SerializeField]
	private List< NightCanvasSetting > NightCanvasGroups;

	// Tooltip for inspector
	[Tooltip("Height of the aim center / total canvas height")]
	public float AimCenterHeight = 0.6f;

	//We need that for turning the HUD back
	private bool _ShowHUD = true;
	/// <summary>
	/// Only Start and the "Hide HUD" key assign this. Turning it on always shows the basic layer
	/// but shows the helicopter layer only while plh is set; turning it off hides both and, through
	/// DisableHelicopterHUD, the cockpit overlays too.
	/// </summary>
	public bool ShowHUD
	{
		get
		{
			return _ShowHUD;
		}
		private set
		{
			_ShowHUD = value;
			if(_ShowHUD)
			{
				EnableBasicHUD();
				if(plh != null)
				{
					EnableHelicopterHUD();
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
	/// Forces the first EnableBasicHUD call to clear its components even when it comes from the
	/// ShowHUD setter, which passes no init flag.
	/// </summary>
	private bool NeedBasicInitialization = true;


	//Ordering doesn't seem to fuck up!
	public PhotonLocalHelicopter plh
	{
		get;
		private set;
	}

	public PhotonLauncher pl 
	{
		get;
		private set;
	}

	/// <summary>
	/// The first access of any kind, including DisableMeters or a camera view change, instantiates
	/// the prefab. Passing false to SetParent keeps the prefab's local layout under MetersRoot
	/// instead of preserving its world position.
	/// </summary>
	private MetersHUD Meters
	{
		get
		{
			if(null == MetersInstance)
			{
				MetersInstance = Instantiate(MetersPrefab);
				if(MetersInstance != null)
				{
					MetersInstance.transform.SetParent(MetersRoot.transform, false);
				}
			}
			return MetersInstance;
		}
	}

	/// <summary>
	/// If the player has hidden the HUD, the helicopter is still stored but nothing is shown.
	/// Toggling ShowHUD back on later enables the helicopter layer without the init pass. The added
	/// notification fires after plh is set, so listeners can read it from here.
	/// </summary>
	public void Enable(PhotonLocalHelicopter npl)
	{
		plh = npl;
		if(ShowHUD)
		{
			EnableBasicHUD(true);
			EnableHelicopterHUD(true);
		}
		PrepareNightTime();
		BattlefieldNotificationCenter.Instance.PhotonLocalHelicopterWasAdded.Invoke(plh);
	}

	/// <summary>
	/// The deleted notification fires before plh is cleared. The spectator view is activated here
	/// directly, whatever ShowHUD is.
	/// </summary>
	public void Disable()
	{
		BattlefieldNotificationCenter.Instance.PhotonLocalHelicopterWasDeleted.Invoke();
		plh = null;
		SpectatorHUD.gameObject.SetActiveWithTest(true);
		DisableHelicopterHUD();
	}

	public void ForceRedrawNightTimeAlpha()
	{
		PrepareNightTime();
	}

	/// <summary>
	/// Does nothing until a helicopter is present. Example: with a brightness setting of 1.5 at
	/// night, a group at the defaults gets 1.5 × 0.27 = 0.405 in third person or 1.5 × 0.37 = 0.555
	/// in cockpit or special mode. The result is clamped to 0–1, and on day maps it is always 1.
	/// </summary>
	private void PrepareNightTime()
	{
		if (NightCanvasGroups != null &&
			plh != null)
		{
			bool isNight = Battlefield.IsNightMap();
			bool isFirstPerson = plh.IsCockpitMode() ||
								 plh.IsSpecialMode();
			NightCanvasGroups.ForEach(cg => {
				cg.AlphaGroup.alpha = isNight ? Mathf.Clamp01(GameSettings.InterfaceNightUIBrightness.Value * (isFirstPerson ? cg.NightFirstPerson : cg.NightThirdPerson)) : 1;
			});
		}
	}

	//Basics of battlefield are available even outside the helicopter - for spectating, for example!
	private void EnableBasicHUD(bool initComponents = false)
	{
		// Reads the flag before clearing it, so only the first call is forced to initialize.
		initComponents = initComponents || NeedBasicInitialization;
		NeedBasicInitialization = false;
		EnableFragMessages();
		EnablePoints(initComponents);
		EnableMap(initComponents);
		EnableTargets();
		Chatter.gameObject.SetActiveWithTest(true);
		GameChat.gameObject.SetActive(true);
		// The spectator view is visible only while there is no local helicopter.
		SpectatorHUD.gameObject.SetActiveWithTest(plh == null);
		Task.Show();
	}

	private void DisableBasicHUD()
	{
		DisableFragMessages();
		DisablePoints();
		DisableMap();
		DisableTargets();
		Chatter.gameObject.SetActiveWithTest(false);
		GameChat.gameObject.SetActive(false);
		// Drops chat focus as well as hiding the chat, so a hidden chat does not keep capturing
		// input.
		GameChat.UnfocusChat();
		SpectatorHUD.gameObject.SetActiveWithTest(false);
		Task.Hide();
	}

	//All the other stuff
	private void EnableHelicopterHUD(bool initComponents = false)
	{
		EnableHealth(initComponents);
		EnableMeters();
		EnableWeapons(initComponents);
		EnableMapBounds(initComponents);
		EnableAim();
		EnableRocketWarning(initComponents);
		EnableCriticalDamage(initComponents);
		PingsMenuHUD.gameObject.SetActiveWithTest(true);
		Cargo.Show();
	}

	private void DisableHelicopterHUD()
	{
		DisableHealth();
		DisableMeters();
		DisableWeapons();
		DisableMapBounds();
		DisableAim();
		DisableRocketWarning();
		DisableCriticalDamage();
		PingsMenuHUD.gameObject.SetActiveWithTest(false);
		Cargo.Hide();
		HideInterior();
	}

	public void LocalMode()
	{
		localMode = true;
		GameChat.LocalMode();
	}

	void Awake()
	{
		Ref = this;
	}

	/// <summary>
	/// Runs as a coroutine: outside local mode it yields one frame at a time until the launcher
	/// reports the level has loaded, so LocalMode must be called before this starts for the
	/// launcher lookup to be skipped.
	/// </summary>
	IEnumerator Start()
	{
		if(!localMode) {
			pl = GameObject.Find("PhotonRoot").GetComponent<PhotonLauncher>();
			while(pl.levelIsLoading)
			{
				yield return null;
			}
		}
		CombatStatistics.Wipe();
		CombatLog.StartCombat();
		// Offsets the meters by (AimCenterHeight − 0.5) of the canvas height, for example 1080 ×
		// 0.1 = 108 units upward with the default 0.6.
		Meters.RectTransform.anchoredPosition = new Vector2(0, CanvasTransform.rect.height * (AimCenterHeight - 0.5f));
		// Goes through the setter, so the basic layer gets its first, initializing enable here.
		ShowHUD = true;
		// With no helicopter yet, this drops to the spectator view and also raises the deleted
		// notification.
		if(plh == null)
		{
			Disable();
		}
	}

	/// <summary>
	/// Deadline set by ShowRoundInfo; Update hides the round info once Time.time passes it.
	/// </summary>
	private float timeToShowRoundInfo;

	void Update()
	{
		//If menu is open, disable everything
		if(MenuController.IsMenuOpen())
		{
			if(IsChatEnabled())
			{
				SetChatFocus(false);
			}
			return;
		}

		//When pl is destroyed, we are switching to a local player!
		if(!this.localMode)
		{
			if(GameKey.IsDown("Open Combat Chat") && !IsChatEnabled())
			{
				SetChatFocus(true);
			}

			if(GameKey.IsDown("Open Menu") && IsChatEnabled())
			{
				SetChatFocus(false);
			}
			ToggleMouseLock(!NeedMouseUnlock());
		}

		if(GameKey.IsDown("Highlights Manual") && Singleton<GeforceHighlightsManager>.Instance != null) {
			Singleton<GeforceHighlightsManager>.Instance.RecordLastPeriod(-30);
		}

		if(GameKey.IsDown("Hide HUD")) {
			ShowHUD = !ShowHUD;
		}


		//If we are spectating, we should show a map e.g.
		if(ShowHUD) {

			// Hide the Christmas round info if 10 seconds since its last appearance
			if (Time.time > timeToShowRoundInfo && roundInfo.activeSelf) {
				roundInfo.SetActive(false);
			}

			// The tab menu shows while "Show Teams" is held with the chat closed, or while the
			// helicopter chooser is requested and the player is not fully spectating. The
			// killed-by screen always suppresses it.
			bool isShowTeamsPressed = GameKey.IsPressed("Show Teams") && !IsChatEnabled();
			bool isSpectatingFully = SpectatorHUD.IsSpectatingFully;
			bool showTabMenu = isShowTeamsPressed || (!isSpectatingFully && presentTabMenu);
			showTabMenu &= !KilledByScreen.ShowingKillingScreen;
			UpdateTabMenu(showTabMenu);
		}
		else {
			UpdateTabMenu(false);
		}

		//Update other stuff
		this.WarningNoWeapons.SetActiveWithTest(plh != null && ShowHUD && !plh.IsWeaponsAllowed());
	}

	void OnEnable()
	{
		CameraController.OnViewChanged += CmaeraViewChanged;
	}

	void OnDisable()
	{
		CameraController.OnViewChanged -= CmaeraViewChanged;
	}

	//Decide if mouse should display mouse cursor
	private bool NeedMouseUnlock()
	{
		// The cursor is freed if any of these holds. In local mode the short-circuit on localMode
		// keeps pl, which is never looked up there, from being read.
		return tabMenuStatus || IsChatEnabled() || plh == null || (!localMode && !pl.IsPlaying()) || GameKey.IsMarkingMap() || roundInfo.activeSelf || SpectatorHUD.IsSpectatingFully;
	}

	private void SetChatFocus(bool focused)
	{
		if(focused)
		{
			GameChat.InvokeFocusChat(2f / 100f);
		}
		else
		{ 
			GameChat.UnfocusChat();
		}
	}

	//Well known method of how this is done in official game
	private void ToggleMouseLock(bool mouseLocked)
	{
		// Local mode routes the lock to LocalLauncher, because pl is only set outside local mode.
		if(localMode)
			LocalLauncher.Ref.ToggleMouseLock(mouseLocked);
		else
			pl.ToggleMouseLock(mouseLocked);
	}

	//To make sure the map does not attempt to update when tabMenu is enabled
	public Image rightDamage,leftDamage;	//very inelegant
	/// <summary>
	/// Last applied tab menu state. Comparing against it means the minimap switch, profile hiding
	/// and mouse-lock update run once per transition rather than every frame.
	/// </summary>
	private bool tabMenuStatus = false;
	private void UpdateTabMenu(bool showTabMenu)
	{
		TabMenuObject.SetActiveWithTest(showTabMenu);
		if(showTabMenu != tabMenuStatus)
		{
			// Closing the tab menu also closes any profile view opened from it.
			if(!showTabMenu) HideProfileDetails();
			tabMenuStatus = showTabMenu;
			MapHUD.ShowMinimap(!tabMenuStatus);
			ToggleMouseLock(!NeedMouseUnlock());
		}
	}

	public bool IsChatEnabled()
	{
		return GameChat.ChatEnabled;
	}

	public bool CanListenControls()
	{
		return !IsChatEnabled() && !MenuController.IsMenuOpen();
	}

	public bool CanListenKeys()
	{
		return CanListenControls() && !PingsMenuHUD.IsListening;
	}

	public bool CanListenMouse()
	{
		// Mouse input is blocked while marking the map only when a helicopter exists, and always
		// while the tab menu is open.
		return CanListenControls() && (plh == null || !GameKey.IsMarkingMap()) && !tabMenuStatus;
	}

	public bool CanScrollWeapons()
	{
		return !tabMenuStatus;
	}

	public void EnableHistoricBriefing()
	{
		ChatterHUD.Instance.ShowChatter(true);
		GameChat.LocalMode();
		GameChat.HideImmediately();
		HistoricHUD.gameObject.SetActiveWithTest(true);
		PlayerListHUD.gameObject.SetActiveWithTest(false);
	}

	// As we currently do not have a generic place to put code for events, misc. gamemode specific hooks can be
	// placed here
	public void ShowRoundInfo(int rounds1, int rounds2) {
		Debug.Log("ShowRoundInfo called at " + Time.time);
		// The round info stays for 10 seconds, but only Update's ShowHUD branch hides it, so the
		// timeout is not applied while the HUD is hidden.
		timeToShowRoundInfo = Time.time+10;
		roundInfo.SetActive(true);
		roundInfoText.text = rounds1 + " : " + rounds2 ;
	}

	public void ShowDamage(bool isLeft){

		// Restarts the fade from full alpha to 0 over timeToFade seconds (0.7 by default). The
		// image object is left active after it fades out.
		Image im = (isLeft ? leftDamage : rightDamage);

			im.gameObject.SetActive(true);
			im.canvasRenderer.SetAlpha(1.0f);
			im.CrossFadeAlpha(0, timeToFade, false);
	}

	/// <summary>
	/// Friendly hits notify the friendly-fire HUD instead of requesting the battle music.
	/// </summary>
	public void HitConfirmed(bool isFriendlyFire = false) {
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

	//All meters-related stuff
	private void DisableMeters()
	{
		// Reading Meters here creates the meters instance if it does not exist yet.
		if(Meters.gameObject.activeSelf)
		{
			Meters.gameObject.SetActive(false);
		}
	}

	private void EnableMeters()
	{
		if(!Meters.gameObject.activeSelf)
		{
			Meters.gameObject.SetActive(true);
		}
	}

	//Tab-menu controls
	public float timeToFade = 0.7f;
	/// <summary>
	/// Set and cleared by the chooser calls below; Update reads it to keep the tab menu open.
	/// </summary>
	private bool presentTabMenu;
	public void PresentHelicopterChooser()
	{
		Debug.Log("IngameHUD.PresentHelicopterChooser requested");
		presentTabMenu = true;
	}

	public void StopHelicopterChooser()
	{
		Debug.Log("IngameHUD.StopHelicopterChooser requested");
		presentTabMenu = false;
	}

	public void ShowKilledByScreen(float delay)
	{
		KilledByScreen.Show(delay, false, true);
	}

	/// <summary>
	/// Opens the profile for 10 seconds and hides the squad menu for the same period. A repeat call
	/// stops the running timer and restarts it, so the squad menu returns 10 seconds after the
	/// latest call.
	/// </summary>
	public void ShowProfileDetails(int playerId)
	{
		float period = 10f;
		KilledByScreen.ShowProfile(playerId, period);
		if (reEnableSquadHUD != null)
		{
			StopCoroutine(reEnableSquadHUD);
		}
		reEnableSquadHUD = StartCoroutine(DisableSquadHUD(period));
	}

	private Coroutine reEnableSquadHUD;
	/// <summary>
	/// Polls every 0.1 seconds, so the squad menu can reappear up to 0.1 seconds after the period
	/// ends.
	/// </summary>
	private IEnumerator DisableSquadHUD(float period)
	{
		SquadMenuObject.SetActive(false);
		float till = Time.time + period;
		while (Time.time < till)
		{
			yield return new WaitForSeconds(0.1f);
		}
		SquadMenuObject.SetActive(true);
	}

	/// <summary>
	/// Also restores the squad menu right away instead of waiting for the timer.
	/// </summary>
	public void HideProfileDetails()
	{
		KilledByScreen.Hide();
		if (reEnableSquadHUD != null)
		{
			StopCoroutine(reEnableSquadHUD);
		}
		SquadMenuObject.SetActive(true);
	}

	/// <summary>
	/// Stops the timer and restores the squad menu, but leaves the killed-by screen alone.
	/// </summary>
	public void ProfileDetailsWereClosed()
	{
		if (reEnableSquadHUD != null)
		{
			StopCoroutine(reEnableSquadHUD);
		}
		SquadMenuObject.SetActive(true);
	}

	/// <summary>
	/// Subscribed in OnEnable. The noir overlay is on in the cockpit or when the special view asks
	/// for noir shadows. The cockpit picture needs daytime, the FirstPersonHUDPicture setting, and
	/// a far cockpit view. Night alpha and meter view parameters are refreshed on every change,
	/// even when the HUD is hidden.
	/// </summary>
	private void CmaeraViewChanged(CameraController.ViewMode viewMode, ISpecialViewArmament specialParameters, bool isFarView)
	{
		if(ShowHUD && plh != null)
		{
			bool isCockpitMode = plh.IsCockpitMode();
			bool isCockpitFarView = isCockpitMode && isFarView;
			bool isNoir = isCockpitMode || (specialParameters != null && specialParameters.ShowNoirShadows);
			bool isNight = Battlefield.IsNightMap();
			NoirObject.SetActiveWithTest(isNoir);
			CockpitViewObject.SetActiveWithTest(!isNight && GameSettings.FirstPersonHUDPicture && isCockpitFarView);
		}
		else if(plh == null)
		{
			HideInterior();
		}

		PrepareNightTime();
		Meters.SetViewParameters(viewMode, specialParameters, isFarView);
	}

	private void HideInterior()
	{
		NoirObject.SetActiveWithTest(false);
		CockpitViewObject.SetActiveWithTest(false);
	}

	//Things ported from FragHUD
	public void EnableFragMessages()
	{
		if (!Frags.gameObject.activeSelf)
		{
			Frags.gameObject.SetActive(true);
		}
		EarnedPoints.Show(true);
	}

	public void DisableFragMessages()
	{
		if (Frags.gameObject.activeSelf)
		{
			Frags.gameObject.SetActive(false);
		}
		EarnedPoints.Show(false);
	}

	//Functions used by gun aiming stuff
	private void EnableWeapons(bool init = false)
	{
		if(!this.WeaponsHUD.gameObject.activeSelf)
		{
			this.WeaponsHUD.gameObject.SetActive(true); 
		}
		if(init)
		{
			WeaponsHUD.Init();
		}
	}

	private void DisableWeapons()
	{
		if(this.WeaponsHUD.gameObject.activeSelf)
		{
			this.WeaponsHUD.gameObject.SetActive(false); 
		}
	}

	//Similar for meters
	public void EnableHealth(bool clear = false)
	{
		if(!this.HealthHUD.gameObject.activeSelf)
		{
			this.HealthHUD.gameObject.SetActive(true); 
		}
		if(clear)
			HealthHUD.Clear();
	}

	public void DisableHealth()
	{
		if(this.HealthHUD.gameObject.activeSelf)
		{
			this.HealthHUD.gameObject.SetActive(false); 
		}
	}

	public void SetHealthPercent(float p) {
		HealthHUD.SetHealthPercent(p);
	}

	public void PictureModuleSystem(HelicopterModuleSystem moduleSystem, bool fresh = false)
	{
		HealthHUD.PictureModuleSystem(moduleSystem, fresh);
	}
	public void ShowModuleCritical(HelicopterModule.HelicopterModuleType moduleType, float timeToShow)
	{
		HealthHUD.AnimateModuleCritical(moduleType, timeToShow);
		CriticalDamageHUD.ShowCriticalModuleWarning(moduleType);
	}

	// playDirection should be true for the first ATGM sound played - later will jsut
	// update directional indicator
	public void ShowATGMIncoming(int oclock, bool playDirection)
	{
		CriticalDamageHUD.ShowATGMWarning(oclock, playDirection);
	}

	private void EnablePoints(bool clear = false)
	{
		if(!this.PointsHUD.gameObject.activeSelf)
		{
			this.PointsHUD.gameObject.SetActive(true); 
		}
		if(clear)
			this.PointsHUD.Clear();
	}

	private void DisablePoints()
	{
		if(this.PointsHUD.gameObject.activeSelf)
		{
			this.PointsHUD.gameObject.SetActive(false); 
		}
	}

	private void EnableMap(bool initialize = false)
	{
		if(!this.MapHUD.gameObject.activeSelf)
		{
			this.MapHUD.gameObject.SetActive(true);
		}
	}

	private void DisableMap()
	{
		if(this.MapHUD.gameObject.activeSelf)
		{
			this.MapHUD.gameObject.SetActive(false);
		}
	}


	private void EnableMapBounds(bool init = false)
	{
		if(!this.MapBoundsHUD.gameObject.activeSelf)
		{
			this.MapBoundsHUD.gameObject.SetActive(true);
		}
		if(init)
		{
			MapBoundsHUD.Init();
		}
	}

	private void DisableMapBounds()
	{
		if(this.MapBoundsHUD.gameObject.activeSelf)
		{
			this.MapBoundsHUD.gameObject.SetActive(false);
		}
	}


	/// <summary>
	/// Unlike most toggles here, this calls SetActive without checking activeSelf first.
	/// </summary>
	private void EnableAim()
	{
		this.AimHUD.gameObject.SetActive(true);
	}

	private void DisableAim()
	{
		this.AimHUD.gameObject.SetActive(false);
	}

	private void EnableTargets()
	{
		TargetsHUD.gameObject.SetActive(true);
	}

	private void DisableTargets()
	{
		TargetsHUD.gameObject.SetActive(false);
	}

	private void EnableRocketWarning(bool init = false)
	{
		if(!RocketWarningHUD.gameObject.activeSelf)
		{
			RocketWarningHUD.gameObject.SetActive(true);
		}
		if(init)
		{
			RocketWarningHUD.Init();
		}
	}

	private void DisableRocketWarning()
	{
		if(RocketWarningHUD.gameObject.activeSelf)
		{
			RocketWarningHUD.gameObject.SetActive(false);
		}
	}

	private void EnableCriticalDamage(bool init = false)
	{
		if(!CriticalDamageHUD.gameObject.activeSelf)
		{
			CriticalDamageHUD.gameObject.SetActive(true);
		}
		if(init)
		{
			CriticalDamageHUD.Init();
		}
	}

	private void DisableCriticalDamage()
	{
		if(CriticalDamageHUD.gameObject.activeSelf)
		{
			CriticalDamageHUD.gameObject.SetActive(false);
		}
	}

	public void OnStartCombat()
	{
		pl.StartCombat();
	}

	public void EnableStartCombat(StartCombatHUD.ViewMode viewMode)
	{
		StartCombatHUD.SetViewMode(viewMode);
		StartCombatHUD.gameObject.SetActiveWithTest(true);
	}

	public void DisableStartCombat()
	{
		StartCombatHUD.gameObject.SetActiveWithTest(false);
	}

	public bool IsStartCombatHUDEnabled()
	{
		return StartCombatHUD.gameObject.activeSelf;
	}

	public void EnableMetersHUD()
	{
		MetersRoot.SetActiveWithTest(true);
	}

	public void DisableMetersHUD()
	{
		MetersRoot.SetActiveWithTest(false);
	}
}
