/*
 * Draws the local helicopter's weapon crosshair, target mark and troop-deploy pointer on the HUD
 * canvas each frame, and drives the heat-seeker readiness animation and tone. Update reads the
 * helicopter from IngameHUD.Ref. While landed it hides every per-weapon element; in the air it
 * calls SetCurrentWeapon when the selected weapon changes, so that only the aim and mark at that
 * weapon's index are active. DrawAim, DrawMark and DrawDeploerPointer then place the shared
 * parents. CurrentWeapon is the state these methods share, and DisableAll resets it so that the
 * next airborne frame selects the weapon again.
 */
using UnityEngine;

public class AimHUD : CameraHolder
{
    [SerializeField] RectTransform AimsParent;
    /// <summary>
    /// Indexed by weapon number. Every loop here starts at 1, so slot 0 is never toggled.
    /// </summary>
    [SerializeField] GameObject[] AimArray;
    [Space(10)]
    [SerializeField] RectTransform MarksParent;
    [SerializeField] GameObject[] MarksArray;
    /// <summary>
    /// Holds the first child of each mark. Awake fills it from the MACHINEGUN index up, DisableAll
    /// hides the entries, and slots below that index stay null.
    /// </summary>
    GameObject[] MarksFriendlyTexts;

    [Header("Hit confirmed")]
    [SerializeField] Animator HitConfirmedAnimator;
    static readonly int HitAnimatorHash = Animator.StringToHash("HitConfirmed");

    [Header("HeatSeeker")]
    [SerializeField] Animator HeatSeekerAnimator;
    [SerializeField] AudioSource HeatSeekerAudio;
    /// <summary>
    /// Controller of weapon slot 5. OnEnable sets it, and UpdateHeatSeeker fills it if it is still
    /// null.
    /// </summary>
    HeatSeekerController HeatSeeker;

    [Header("Troops Deployer")]
    [SerializeField] RectTransform TroopsDeployerAim;
    [SerializeField] GameObject PossibleDeployerAim;
    [SerializeField] GameObject ImpossibleDeployerAim;
    

    /// <summary>
    /// Compared with the helicopter's selected weapon every frame. A mismatch triggers
    /// SetCurrentWeapon.
    /// </summary>
    int CurrentWeapon = (int)Weapons.NONE;

    VisualElements Elements;

    /// <summary>
    /// These properties read IngameHUD.Ref on each access, so they follow a replaced helicopter.
    /// PLH may be null.
    /// </summary>
    PhotonLocalHelicopter PLH { get { return IngameHUD.Ref.plh; } }
    Vector2 CanvasSize { get { return IngameHUD.Ref.CanvasTransform.rect.size; } }
    float AimCenterHeight { get { return IngameHUD.Ref.AimCenterHeight; } }
    

    void Awake()
    {
        Elements = new VisualElements(gameObject);
        // Listeners registered here are removed in OnDestroy.
        Elements.SetListeners();

        MarksFriendlyTexts = new GameObject[MarksArray.Length];
        for (int i = (int)Weapons.MACHINEGUN; i < MarksArray.Length; ++i)
        {
            MarksFriendlyTexts[i] = MarksArray[i].transform.GetChild(0).gameObject;
        }

        // These checks only log an error; the loops still run over whatever length the arrays
        // have.
        if (AimArray.Length < 8)
        {
            Debug.LogError("Not enough elements in AimArray");
        }
        if (MarksArray.Length < 8)
        {
            Debug.LogError("Not enough elements in MarksArray");
        }
    }

    void OnEnable()
    {
        // Clears every marker and CurrentWeapon so that the next Update selects the weapon again.
        // If PLH is null, HeatSeeker keeps its previous value.
        DisableAll();

        if (PLH != null)
        {
            var weapons = PLH.GetWeapons();
            HeatSeeker = weapons.ContainsKey(5) ? (HeatSeekerController)weapons[5] : null;
        }
    }

    void OnDisable()
    {
        DisableAll();
    }

    void Update()
    {
        if (PLH == null)
            return;

        // DisableAll resets CurrentWeapon, so on the first airborne frame the comparison below
        // fails and SetCurrentWeapon runs again.
        if (PLH.IsLanded())
        {
            DisableAll();
            IngameHUD.Ref.DisableMetersHUD();
        }
        else
        {
            int weapon = PLH.GetCurrentWeapon();
            if (CurrentWeapon != weapon)
            {
                SetCurrentWeapon(weapon);
            }
            IngameHUD.Ref.EnableMetersHUD();
        }

        // These run even when landed. The parents still move, but DisableAll keeps their
        // per-weapon children hidden.
        DrawAim();
        DrawMark();
        DrawDeploerPointer();
    }

    void OnDestroy()
    {
        Elements.RemoveListeners();
    }

    public void HitConfirmed()
    {
        HitConfirmedAnimator.SetTrigger(HitAnimatorHash);
    }

    void DrawAim()
    {
        bool isActive = true;
        Vector2 position;

        if (PLH.IsCockpitMode())
        {
            // In cockpit mode the world aim point is projected, and a negative z (a point behind
            // the camera) hides the crosshair. Vector2.Scale uses x and y only; for example, 0.25
            // and 0.1 on a 1920×1080 canvas give (480, 108).
            Vector3 aimPoint = ConvertToViewport(PLH.GetCurrentAimPoint());
            position = Vector2.Scale(aimPoint, CanvasSize);
            if (aimPoint.z < 0.0f)
                isActive = false;
        }
        else
        {
            // Outside cockpit mode the crosshair is centred horizontally and raised by
            // (AimCenterHeight − 0.5) × height; for example, 0.6 on a canvas 1080 high gives 108.
            position = new Vector2(0, (AimCenterHeight-0.5f) * CanvasSize.y);
        }
        AimsParent.anchoredPosition = position;
        AimsParent.gameObject.SetActiveWithTest(isActive);
    }

    void DrawMark()
    {
        // A zero vector means there is no aim target, and the mark stays inactive.
        Vector3 target = CameraAim.ActualAim;
        bool isActive = false;
        if (target != Vector3.zero)
        {
            // The door gun marks the helicopter's own aim point; every other weapon marks the
            // camera aim.
            Vector3 point = ConvertToViewport(CurrentWeapon == (int)Weapons.DOOR_GUN ? PLH.GetCurrentAimPoint() : CameraAim.ActualAim);
            isActive = point.z > 0.0f;
            if (isActive)
            {
                MarksParent.anchoredPosition = Vector2.Scale(point, CanvasSize);
            }

            // UpdateHeatSeeker uses the HeatSeeker reference set in OnEnable, or looks it up if
            // the helicopter came later, so weapon 5 needs that slot filled.
            if (CurrentWeapon == 5)
            {
                UpdateHeatSeeker();
            }
        }
        // UpdateHeatSeeker controls the tone only while weapon 5 has a target, so in every other
        // case the tone is stopped here.
        if ((target == Vector3.zero || CurrentWeapon != 5) && HeatSeekerAudio.isPlaying)
        {
            HeatSeekerAudio.Stop();
        }

        // Only indices 1 to Length − 1 have a mark; any other weapon value skips the toggle.
        GameObject mark = (0 < CurrentWeapon && CurrentWeapon < MarksArray.Length) ? MarksArray[CurrentWeapon] : null;
        if (mark != null)
        {
            mark.SetActiveWithTest(isActive);
        }
    }

    void DrawDeploerPointer()
    {
        // The active pointer shows exactly one of its two variants, chosen by whether troops can
        // be deployed, at the same fixed height as the non-cockpit crosshair.
        bool isActive = PLH.ShowTroopsDeployer();
        TroopsDeployerSetActive(isActive);
        if (isActive)
        {
            bool isPossible = PLH.IsPossibleToDeployTroops();
            TroopsDeployerSetPossibility(isPossible);
            TroopsDeployerAim.anchoredPosition = new Vector2(0.0f, (AimCenterHeight-0.5f) * CanvasSize.y);
        }
    }

    void UpdateHeatSeeker()
    {
        if (HeatSeeker == null)
        {
            var weapons = PLH.GetWeapons();
            HeatSeeker = weapons.ContainsKey(5) ? (HeatSeekerController)weapons[5] : null;
        }
        float readiness = HeatSeeker.Readiness();
        // Readiness is passed to the animator only after it is initialized.
        if (HeatSeekerAnimator.isInitialized)
        {
            HeatSeekerAnimator.SetFloat("Readiness", readiness);
        }

        bool isReady = HeatSeeker.IsReady;
        // Play and Stop are called only when IsReady differs from the tone's state, so the tone is
        // not restarted every frame.
        if (isReady != HeatSeekerAudio.isPlaying)
        {
            if (isReady)
            {
                HeatSeekerAudio.Play();
            }
            else
            {
                HeatSeekerAudio.Stop();
            }
        }
    }

    void SetCurrentWeapon(int weapon)
    {
        CurrentWeapon = weapon;
        // Activates only the aim and mark whose index equals the weapon; every other entry from 1
        // up is deactivated.
        for (int i = 1; i < AimArray.Length; ++i)
        {
            AimArray[i].SetActiveWithTest(i == weapon);
        }
        for (int i = 1; i < MarksArray.Length; ++i)
        {
            MarksArray[i].SetActiveWithTest(i == weapon);
        }
    }

    void DisableAll()
    {
        CurrentWeapon = (int)Weapons.NONE;
        for (int i = 1; i < AimArray.Length; ++i)
        {
            AimArray[i].SetActiveWithTest(false);
        }
        for (int i = 1; i < MarksArray.Length; ++i)
        {
            MarksArray[i].SetActiveWithTest(false);
            MarksFriendlyTexts[i].SetActiveWithTest(false);
        }
    }

    void TroopsDeployerSetActive(bool value)
    {
        TroopsDeployerAim.gameObject.SetActiveWithTest(value);
    }

    void TroopsDeployerSetPossibility(bool isPossible)
    {
        PossibleDeployerAim.SetActiveWithTest(isPossible);
        ImpossibleDeployerAim.SetActiveWithTest(!isPossible);
    }
}
