/*
 * Switches the lobby between content menus: OpenMenu activates the requested one of eight menus,
 * hides the others, and sets the background cover, chat, friends list and top menu to match. A
 * training flight runs through a coroutine that hides the menus, waits for the play camera and
 * hands over to the hangar HUD. The coroutine also subscribes StopTrainingFlight, so the end of
 * the flight reopens the menu remembered in menuToReturnTo. Instance points at this component from
 * Awake or OnEnable until OnDestroy. The progress button flickers once progress data reports
 * unresearched basic items.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MainMenuGUI : MonoBehaviour
{

	public static MainMenuGUI Instance;
	
	public TopMenuGUI topMenuScript;

	public GameObject backgroundCover;
	public Image CustomBackground;

	public AerodromeCameraSwitcher cameraSwitcher;
	public ChatModuleGUI ChatModule;
	public SteamFriendsGUI steamFriends;

	public Animator topButtonFlickerAnimator;

	public PlayMenuGUI playMenuScript;
	public SquadronsMenuGUI squadronsMenuScript;
	public HangarMenuGUI hangarMenuScript;
	
	public CareerMenuGUI careerMenuScript;
	public SettingsMenuGUI SettingsMenuScript;
	public SinglePlayerMenuGUI singlePlayerMenuScript;
	public BattleResultGUI BattleResultGUI;
	public ProgressMenuGUI ProgressMenuGUI;

	/// <summary>
	/// Menu that StopTrainingFlight reopens; whichever launch method ran last sets it.
	/// </summary>
	private ContentMenuBase menuToReturnTo;
	
	/// <summary>
	/// Blocks a second launch coroutine while one is still waiting for the camera.
	/// </summary>
	private bool launchingFlightCoroutine;

	private bool startedOnce;

	private void Awake() 
	{ 
		Instance = this;
	}
	
	private void Start()
	{
		StartFlickingProgression();

		Singleton<ProgressManager>.Instance.ProgressManagerUpdated.AddListener(StartFlickingProgression);
	}

	private void OnDestroy()
	{
		Instance = null;

		if(Singleton<ProgressManager>.Exists(false))
			Singleton<ProgressManager>.Instance.ProgressManagerUpdated.RemoveListener(StartFlickingProgression);
	}

	private void Update()
	{
		// The Hide HUD key toggles the top menu together with the menu that belongs to the current
		// aerodrome camera. Other screens ignore the key.
		if (GameKey.IsDown("Hide HUD"))
		{
			switch (AerodromeCameraSwitcher.Instance.CurrentScreen)
			{
				case AerodromeCameraSwitcher.Screen.Camera1:
					if (squadronsMenuScript.gameObject.activeSelf)
					{
						topMenuScript.gameObject.SetActive(false);
						squadronsMenuScript.gameObject.SetActive(false);
					}
					else
					{
						squadronsMenuScript.LaunchWithoutCurtain();
						topMenuScript.gameObject.SetActive(true);
						squadronsMenuScript.gameObject.SetActive(true);
					}
					
					break;
					
				case AerodromeCameraSwitcher.Screen.Camera2:
						
					if (hangarMenuScript.gameObject.activeSelf)
					{
						topMenuScript.gameObject.SetActive(false);
						hangarMenuScript.gameObject.SetActive(false);
					}
					else
					{
						hangarMenuScript.ContinueSavedWithNoCurtain();
						topMenuScript.gameObject.SetActive(true);
						hangarMenuScript.gameObject.SetActive(true);
					}
					break;
			}				
		}
	}

	private void OnEnable()
	{
		if (Instance == null)
		{
			Instance = this;
		}
		
		// An unread combat log opens the after-battle report; otherwise the squadrons menu is the
		// starting view.
		if (CombatLog.IsUnread())
		{
				BattleResultGUI.ShowAfterBattleReport();
				OpenMenu(BattleResultGUI);
		}
		else
		{
			squadronsMenuScript.LaunchWithoutCurtain();
			OpenMenu(squadronsMenuScript);
		}
	}

	public void LaunchTrainingFlight(bool fromBase, string model, int armament, int gunners, bool flares, int camo = 0)
	{
		menuToReturnTo = hangarMenuScript;
		StartCoroutine(LaunchTrainingFlightCoroutine(fromBase, model, armament, gunners, flares, camo));
	}
	
	public void LaunchTrainingFlightFromSquadrons(string model, int armament, int gunners, bool flares, int camo = 0)
	{
		menuToReturnTo = squadronsMenuScript;
		StartCoroutine(LaunchTrainingFlightCoroutine(true, model, armament, gunners, flares, camo));
	}

	IEnumerator LaunchTrainingFlightCoroutine(bool fromBase, string model, int armament, int gunners, bool flares, int camo = 0)
	{
		if (launchingFlightCoroutine) yield break;
		
		launchingFlightCoroutine = true;
		
		HideMainMenu();
		topMenuScript.HideTopMenu();
		cameraSwitcher.SwitchToPlay();
  
		// Polls every 0.1 s for Camera3, but gives up after 5 s and continues anyway. With
		// Time.time at 12 the deadline is 17, which allows about 50 polls.
		var maxTime = Time.time + 5f;

		while (Time.time < maxTime &&
		       cameraSwitcher.CurrentScreen != AerodromeCameraSwitcher.Screen.Camera3)
		{
			yield return new WaitForSeconds(0.1f);
		}

		PhotonLauncher.Ref.PrepareForTrainingFlight();
        
		// StopTrainingFlight removes this listener again, so each launch keeps one subscription.
		PhotonLauncher.Ref.TrainingFlightFinished.AddListener(StopTrainingFlight);
		
		yield return new WaitForSeconds(0.1f);

		HangarHUD.Ref.LoadTrainingHelicopter(fromBase, model, armament, gunners, flares, camo);
		
		// The flag is cleared only here, so a launch requested during the wait is dropped, not
		// queued.
		launchingFlightCoroutine = false;
	}

	public void StopTrainingFlight()
	{
		HangarHUD.Ref.CleanUpTrainingFlight();
		
        topMenuScript.ShowTopMenu();
        OpenMenu(menuToReturnTo);
        
        PhotonLauncher.Ref.TrainingFlightFinished.RemoveListener(StopTrainingFlight);
	}

	public void HideMainMenu()
	{
		ChangeStateWithCheck(playMenuScript, false);
		ChangeStateWithCheck(squadronsMenuScript, false);
		ChangeStateWithCheck(hangarMenuScript, false);
		ChangeStateWithCheck(careerMenuScript, false);
		ChangeStateWithCheck(ProgressMenuGUI, false);
		ChangeStateWithCheck(SettingsMenuScript, false);
		ChangeStateWithCheck(singlePlayerMenuScript, false);
		ChangeStateWithCheck(BattleResultGUI, false);
	}

	public void ChangeBack(Sprite sprite)
	{
		CustomBackground.sprite = sprite;
		CustomBackground.gameObject.SetActive(true);
	}

	public void ResetBack()
	{
		CustomBackground.gameObject.SetActive(false);
	}
	
	public void OpenMenu(ContentMenuBase menuScript, bool resetBackground = true)
	{
		// With unsaved hangar edits the hangar decides whether to proceed to menuScript, and
		// nothing else changes here.
		if (hangarMenuScript.gameObject.activeSelf && hangarMenuScript.HasUnsavedEdits())
		{
			hangarMenuScript.DecideIfProceedTo(menuScript);
			return;
		}

		if (resetBackground) ResetBack();
		
		// Each menu is active only if it is the requested one. A null menuScript leaves every menu
		// as it was.
		EnableWithCheck(playMenuScript, menuScript);
		EnableWithCheck(squadronsMenuScript, menuScript);
		EnableWithCheck(hangarMenuScript, menuScript);
		EnableWithCheck(careerMenuScript, menuScript);
		EnableWithCheck(ProgressMenuGUI, menuScript);
		EnableWithCheck(SettingsMenuScript, menuScript);
		EnableWithCheck(singlePlayerMenuScript, menuScript);
		EnableWithCheck(BattleResultGUI, menuScript);
		
		// While any of these menus is active, the camera returns to its default view and the cover
		// is shown. Otherwise, as for squadrons or hangar, the cover is hidden.
		if (singlePlayerMenuScript.gameObject.activeSelf || playMenuScript.gameObject.activeSelf || careerMenuScript.gameObject.activeSelf || BattleResultGUI.gameObject.activeSelf || ProgressMenuGUI.gameObject.activeSelf || SettingsMenuScript.gameObject.activeSelf)
		{
			cameraSwitcher.SwitchToDefault(false);
			backgroundCover.SetActiveWithTest(true);
		}
		else
		{
			backgroundCover.SetActiveWithTest(false);
		}
		
		// Chat and the friends list appear only for the play, career, battle result and single
		// player menus.
		if (menuScript == playMenuScript || menuScript == careerMenuScript || menuScript == BattleResultGUI || menuScript == singlePlayerMenuScript)
		{
			ChatModule.gameObject.SetActiveWithTest(true);
			
			steamFriends.Show();
			
		}
		else
		{
			ChatModule.gameObject.SetActiveWithTest(false);
			
			steamFriends.Hide();
		}

		// Opening the progress menu stops the flicker that StartFlickingProgression started.
		if (menuScript == ProgressMenuGUI)
		{
			topButtonFlickerAnimator.SetBool("flicker",false);
		}
		
		topMenuScript.PaintItOrange();
	}
	
	public void OpenDefaultTab()
	{
		OpenMenu(squadronsMenuScript);
	}
	
	public void OpenProfile()
	{
		OpenMenu(careerMenuScript, false);
	}
	
	public void MakeSurePlayMenuEnabled()
	{
		if (!playMenuScript.gameObject.activeSelf)
			OpenMenu(playMenuScript);
	}
	
	private void EnableWithCheck(ContentMenuBase toEnable, ContentMenuBase checkAgainst)
	{
		// Null menus are skipped, so an unassigned field does not stop the others from switching.
		if (toEnable != null && checkAgainst != null)
        	toEnable.gameObject.SetActiveWithTest(toEnable == checkAgainst);
	}

	private void ChangeStateWithCheck(ContentMenuBase toEnable, bool to)
	{
		if (toEnable != null)
			toEnable.gameObject.SetActiveWithTest(to);
	}

	void StartFlickingProgression()
	{
		// This runs on Start and on every ProgressManager update, and it retries until progress is
		// ready. Because of startedOnce, the flicker is switched on at most once per component
		// lifetime, so stopping it from the progress menu lasts.
		if (Singleton<ProgressManager>.Instance.IsReady() &&
		    Singleton<ProgressManager>.Instance.HaveBasicItemsNotResearched() &&
		    !startedOnce)
		{
			startedOnce = true;
			Debug.Log("PROGRESS START FLICKING");
			topButtonFlickerAnimator.SetBool("flicker", true);
		}
	}
}
