/*
 * Builds the mortar HUD. It shows one info row per team mortar, a damage-radius label and four
 * corner markers that frame the aim point on screen, and it switches between normal mortar mode
 * and a massive-strike panel. Awake caches the match's mortars controller, which OnEnable and
 * OnDisable then subscribe to and unsubscribe from, so Awake must run first. The controller's
 * events drive the rows and the strike text. Update moves the markers and flips the two mode roots
 * every frame.
 */
using CombatHelicopters.HeliborneCommon.Utils.ModernBehaviour;
using CombatHelicopters.HUD.Game;
using UnityEngine;
using CombatHelicopters.HUD;
using CombatHelicopters.HeliborneCommon.Utils;

public class MortarsHUD : ModernBehaviour
{
    [SerializeField] private MortarInfoHUD MortarInfoPrefab;
    [SerializeField] private RectTransform MortarInfosRoot;
    [SerializeField] private AreaIndicators AimAreaIndicators;
    [SerializeField] private RectTransform AimCenter;
    [SerializeField] private GUILocalizeText RadiusText;
    [SerializeField] private GameObject MortarModeRoot;
    [SerializeField] private GameObject MassiveStrikeRoot;
    [SerializeField] private UnityEngine.UI.Text MassiveStrikeDetail;

    private MortarsController Controller;
    /// <summary>
    /// Pool of spawned info rows. Rows are reused and only switched on or off, never removed, so
    /// the list size is the highest mortar count seen so far.
    /// </summary>
    private System.Collections.Generic.List<MortarInfoHUD> MortarObjects = new System.Collections.Generic.List<MortarInfoHUD>();

    private VisualElements Elements;
    /// <summary>
    /// Starts at -1 so the first UpdateRadius call always writes the label, because a ceiling of
    /// any radius of zero or more cannot equal -1.
    /// </summary>
    private int CurrentRadius = -1;

    void Awake()
    {
        Elements = new VisualElements(gameObject);
        Elements.SetListeners();
        Controller = MatchLogic.Instance.MortarsController;
    }

    void Start()
    {
        UnityEngine.Vector2 canvasSize = AimAreaIndicators.CanvasSize;
        // Offsets the aim center from the canvas middle. For example, a canvas height of 1080 and
        // an AimCenterHeight of 0.6 give 1080 * 0.1 = 108 units above the center.
        AimCenter.anchoredPosition = new Vector2(0, canvasSize.y * (IngameHUD.Ref.AimCenterHeight - 0.5f));
    }

    void OnEnable()
    {
        Controller.OnMortarsUpdated += MortarsUpdated;
        Controller.OnDamageRadiusChanged += UpdateRadius;
        Controller.OnMassiveStrikeUpdated += MassiveStrikeUpdated;
        // Refreshes everything right away so the HUD is current without waiting for the next
        // controller event.
        MortarsUpdated();
        MassiveStrikeUpdated();
        UpdateRadius(Controller.DamageRadius);
    }

    void OnDisable()
    {
        Controller.OnMortarsUpdated -= MortarsUpdated;
        Controller.OnDamageRadiusChanged -= UpdateRadius;
        Controller.OnMassiveStrikeUpdated -= MassiveStrikeUpdated;
    }

    void OnDestroy()
    {
        Elements.RemoveListeners();
    }

    void Update()
    {
        AimAreaIndicators.UpdateImages(Controller.DamageRadius);
        // A pending strike on the squad switches the HUD from mortar mode to the massive-strike
        // panel.
        bool isDefaultMode = !PlayerData.CurrentSquad.Features.HasStrikeWaiting();
        MortarModeRoot.SetActiveWithTest(isDefaultMode);
        MassiveStrikeRoot.SetActiveWithTest(!isDefaultMode);
    }

    private void MassiveStrikeUpdated()
    {
        if (PlayerData.CurrentSquad.Features.HasStrikeWaiting())
        {
            // The localization key ends in the numeric value of the next strike's enum.
            MassiveStrikeDetail.text = Localization.Get("Combat.Mortars.MassiveDetail." + (int)PlayerData.CurrentSquad.Features.ShowNextStrike());
        }
        else
        {
            MassiveStrikeDetail.text = string.Empty;
        }
    }

    private void MortarsUpdated()
    {
        var mortars = MatchLogic.Instance.MortarsController.TeamMortars;
        // Fills the rows in two passes: the player's visible mortars first, then all the others.
        // Because each mortar passes exactly one of the two tests, currentIndex ends at
        // mortars.Count and stays within the pool sized just above.
        CreateMortarInfos(mortars.Count);
        int currentIndex = 0;
        for (int i = 0; i < mortars.Count; i++)
        {
            var state = mortars[i];
            if (state.IsVisiblyOurs)
            {
                MortarObjects[currentIndex++].SetMortar(state);
            }
        }
        for (int i = 0; i < mortars.Count; i++)
        {
            var state = mortars[i];
            if (!state.IsVisiblyOurs)
            {
                MortarObjects[currentIndex++].SetMortar(state);
            }
        }
    }

    private void CreateMortarInfos(int amount)
    {
        // Spawns only the missing rows. With 3 pooled rows and 5 mortars, it spawns 2; with 5
        // pooled rows and 2 mortars, it spawns none and the loop below hides rows 2 to 4.
        for (int i = 0, needInfos = amount - MortarObjects.Count; i < needInfos; i++)
        {
            MortarInfoHUD infoObject = MortarInfoPrefab.Spawn(MortarInfosRoot);
            Elements.AddElements(infoObject.gameObject);
            MortarObjects.Add(infoObject);
        }
        for (int i = 0; i < MortarObjects.Count; i++)
        {
            MortarObjects[i].gameObject.SetActive(i < amount);
        }
    }

    private void UpdateRadius(float radius)
    {
        // Rounds up, so a radius of 12.3 shows as 13. The label is rebuilt only when this whole
        // number changes.
        int newRadius = Mathf.CeilToInt(radius);
        if (newRadius != CurrentRadius)
        {
            CurrentRadius = newRadius;
            RadiusText.UpdateParams(CurrentRadius);
        }
    }

    [System.Serializable]
    private class AreaIndicators : CameraSimpleHolder
    {
        [SerializeField] private RectTransform TopLeft;
        [SerializeField] private RectTransform TopRight;
        [SerializeField] private RectTransform BottomLeft;
        [SerializeField] private RectTransform BottomRight;
        [SerializeField, Range(0.01f, 1)] private float LerpFactor = 0.8f;
        [SerializeField, Range(-0.1f, 0.3f)] private float SafeArea = 0.15f;
        [SerializeField, Range(0, 0.2f)] private float MinimalDistance = 0.1f;

        public Vector2 CanvasSize
        {
            get { return IngameHUD.Ref.CanvasTransform.rect.size; }
        }

        /// <summary>
        /// Places the four corner markers around the aim point at the given world radius, in
        /// fractions of the canvas centered on zero, so x and y run from -0.5 to 0.5.
        /// </summary>
        public void UpdateImages(float radius)
        {
            Vector3 aim = CameraAim.Aim;
            // Uses the horizontal direction from the camera to the aim, with height removed, so
            // the up and down markers follow the ground forward and back of the target, and the
            // right markers follow the ground to its side.
            Vector3 toTarget = aim - Camera.transform.position;
            toTarget.y = 0;
            toTarget.Normalize();
            Vector3 upDistance = toTarget * radius;
            Vector3 rightDistance = Vector3.Cross(Vector3.up, toTarget) * radius;

            // Keeps markers out of a border of width SafeArea. The default 0.15 limits them to the
            // range -0.35 to 0.35.
            float clampY = 0.5f - SafeArea;
            float clampBottomY = -0.5f + SafeArea;

            Vector3 outerRight = ConvertToViewport(aim + rightDistance);
            // Takes the half width from the projected right edge, mirrored for the left side, and
            // keeps it at least MinimalDistance / 2 apart from the center. When the projected
            // point has a negative z, the outer limit is used.
            float rightDirectionX = outerRight.z >= 0 ? Mathf.Clamp(Mathf.Abs(outerRight.x), MinimalDistance / 2, clampY) : clampY;
            Vector3 outerTop = ConvertToViewport(aim + upDistance);
            float upDirectionY = outerTop.z >= 0 ? Mathf.Clamp(outerTop.y, clampBottomY, clampY) : clampY;
            Vector3 outerBottom = ConvertToViewport(aim + -upDistance);
            float bottomDirectionY = outerBottom.z >= 0 ? Mathf.Clamp(outerBottom.y, clampBottomY, clampY) : clampBottomY;
            // Enforces a minimum vertical gap by splitting the shortfall evenly. For example, up
            // 0.02 and bottom -0.02 with MinimalDistance 0.1 give a shortfall of 0.06, so up
            // becomes 0.05 and bottom becomes -0.05.
            float minDistanceDif = MinimalDistance - (upDirectionY - bottomDirectionY);
            if (minDistanceDif > 0)
            {
                upDirectionY += minDistanceDif / 2;
                bottomDirectionY -= minDistanceDif / 2;
            }

            SetPosition(TopLeft, -rightDirectionX, upDirectionY);
            SetPosition(TopRight, rightDirectionX, upDirectionY);
            SetPosition(BottomLeft, -rightDirectionX, bottomDirectionY);
            SetPosition(BottomRight, rightDirectionX, bottomDirectionY);
        }

        private void SetPosition(RectTransform image, float x, float y)
        {
            Vector2 targetPosition = Vector2.Scale(new Vector2(x, y), CanvasSize);
            // Moves the marker a fraction LerpFactor of the remaining distance each call. The
            // default 0.8 covers 80 percent per frame, which smooths jumps.
            image.anchoredPosition = Vector2.Lerp(image.anchoredPosition, targetPosition, LerpFactor);
        }
    }
}
