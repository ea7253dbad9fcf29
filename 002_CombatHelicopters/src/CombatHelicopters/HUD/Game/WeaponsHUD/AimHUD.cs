/*
 * Draws the aiming reticle, the target mark and the troop-deployer pointer for the local
 * helicopter each frame, picking one reticle and one mark per weapon index from serialized arrays.
 * Update first handles the landed state or a weapon switch, then runs DrawAim, DrawMark and
 * DrawDeployerPointer in that order. All of these read the local helicopter, so Update returns
 * early when it is missing. Slot 0 of both arrays is never toggled, because every loop and the
 * mark lookup start at index 1. The heat-seeker controller is cached from the helicopter's weapon
 * dictionary and drives an animator readiness value and a lock tone.
 */
using CombatHelicopters.HeliborneCommon.Utils;
using UnityEngine;

namespace CombatHelicopters.HUD.Game.WeaponsHUD
{
    public sealed class AimHUD : CameraHolder
    {
        [SerializeField]
        private RectTransform AimsParent;

        [SerializeField]
        private GameObject[] AimArray;

        [Space(10f)]
        [SerializeField]
        private RectTransform MarksParent;

        [SerializeField]
        private GameObject[] MarksArray;

        /// <summary>
        /// Per-mark "Friendly" child objects, cached in Awake under the same index as MarksArray;
        /// index 0 stays empty.
        /// </summary>
        private GameObject[] _marksFriendlyTexts;

        [Header("Hit confirmed")]
        [SerializeField]
        private Animator HitConfirmedAnimator;

        [Header("HeatSeeker")]
        [SerializeField]
        private Animator HeatSeekerAnimator;

        [SerializeField]
        private AudioSource HeatSeekerAudio;

        private HeatSeekerController _heatSeeker;

        [Header("Troops Deployer")]
        [SerializeField] 
        private RectTransform TroopsDeployerAim;

        [SerializeField] 
        private GameObject PossibleDeployerAim;

        [SerializeField] 
        private GameObject ImpossibleDeployerAim;

        private VisualElements _elements;

        private static readonly int HitAnimatorHash = Animator.StringToHash("HitConfirmed");
        private static readonly int Readiness = Animator.StringToHash("Readiness");

        private static PhotonLocalHelicopter LocalHelicopter => IngameHUD.Ref.LocalHelicopter;

        private static Vector2 CanvasSize => IngameHUD.Ref.CanvasTransform.rect.size;

        private static float AimCenterHeight => IngameHUD.Ref.AimCenterHeight;

        /// <summary>
        /// -1 means no weapon is selected, so the first airborne frame after DisableAll re-runs
        /// SetCurrentWeapon.
        /// </summary>
        private int _currentWeapon = -1;

        private void Awake()
        {
            _elements = new VisualElements(gameObject);
            _elements.SetListeners();

            _marksFriendlyTexts = new GameObject[MarksArray.Length];
            // Each non-null mark from index 1 up must have a child named "Friendly", which starts
            // hidden.
            for (var i = 1; i < MarksArray.Length; i++)
            {
                if (MarksArray[i] == null)
                    continue;

                _marksFriendlyTexts[i] = MarksArray[i].transform.Find("Friendly").gameObject;
                _marksFriendlyTexts[i].SetActive(false);
            }
            // Having fewer than 8 slots is only logged; Awake carries on.
            if (AimArray.Length < 8)
                Debug.LogError("Not enough elements in AimArray");
            if (MarksArray.Length < 8)
                Debug.LogError("Not enough elements in MarksArray");
        }

        private void OnEnable()
        {
            DisableAll();

            if (LocalHelicopter != null)
            {
                var weps = LocalHelicopter.GetWeapons();
                _heatSeeker = weps.ContainsKey(Constants.WEAPON_IR_MISSILE) ? (HeatSeekerController)weps[Constants.WEAPON_IR_MISSILE] : null;
            }
        }
        private void OnDisable()
        {
            DisableAll();
        }

        private void Update()
        {
            if (LocalHelicopter == null)
            {
                return;
            }

            if (LocalHelicopter.IsLanded())
            {
                DisableAll();
                IngameHUD.Ref.DisableMetersHUD();
            }
            else
            {
                // The weapon index is compared every frame, so reticles and marks are reshuffled
                // only on a switch.
                var weapon = LocalHelicopter.GetCurrentWeapon();
                if (_currentWeapon != weapon)
                    SetCurrentWeapon(weapon);

                IngameHUD.Ref.EnableMetersHUD();
            }

            DrawAim();
            DrawMark();
            DrawDeployerPointer();
        }

        private void OnDestroy()
        {
            _elements.RemoveListeners();
        }

        public void HitConfirmed()
        {
            HitConfirmedAnimator.SetTrigger(HitAnimatorHash);
        }

        private void DrawAim()
        {
            bool isActive = true;
            Vector2 position;

            if (LocalHelicopter.IsCockpitMode())
            {
                // In cockpit mode the reticle follows the converted aim point: its x and y are
                // scaled by the canvas size into an anchored offset, and a negative z hides the
                // reticle.
                var aim = ConvertToViewport(LocalHelicopter.GetCurrentAimPoint());

                position = Vector2.Scale(aim, CanvasSize);

                if (aim.z < 0f)
                {
                    isActive = false;
                }
            }
            else
            {
                // Otherwise the reticle sits at a fixed height; e.g. with AimCenterHeight 0.6 and
                // a 1080-high canvas, y = (0.6 - 0.5) * 1080 = 108 from the anchor.
                position = new Vector2(0f, (AimCenterHeight - 0.5f) * CanvasSize.y);
            }

            AimsParent.anchoredPosition = position;
            AimsParent.gameObject.SetActive(isActive);
        }

        private void DrawMark()
        {
            var targetMark = CameraAim.ActualAim;

            bool isActive = false;
            GameObject curMark;

            // A zero ActualAim counts as no target and leaves the mark inactive.
            if (targetMark != Vector3.zero)
            {
                // Weapon index 7 places its mark at the helicopter's aim point instead of the
                // camera aim.
                var canvasMark = ConvertToViewport(_currentWeapon == 7
                    ? LocalHelicopter.GetCurrentAimPoint()
                    : CameraAim.ActualAim);

                isActive = canvasMark.z > 0f;

                if (isActive == true)
                    MarksParent.anchoredPosition = Vector2.Scale(canvasMark, CanvasSize);

                if (_currentWeapon == 5)
                {
                    UpdateHeatSeeker();
                }
            }

            // The lock tone is stopped whenever there is no target or weapon 5 is not selected,
            // since only UpdateHeatSeeker starts it.
            if ((targetMark == Vector3.zero || _currentWeapon != 5) && HeatSeekerAudio.isPlaying)
                HeatSeekerAudio.Stop();

            // Indices outside 1 to Length - 1, including -1, have no mark to toggle.
            curMark = 0 < _currentWeapon && _currentWeapon < MarksArray.Length ? MarksArray[_currentWeapon] : null;

            if (curMark != null)
                curMark.SetActive(isActive);
        }

        private void DrawDeployerPointer()
        {
            var value = LocalHelicopter.ShowTroopsDeployer();
            TroopsDeployerSetActive(value);

            if (value)
            {
                var canDeploy = LocalHelicopter.IsPossibleToDeployTroops();
                TroopsDeployerSetPossibility(canDeploy);
                // Uses the same fixed-height offset as the non-cockpit reticle in DrawAim.
                TroopsDeployerAim.anchoredPosition = new Vector2(0f, (AimCenterHeight - 0.5f) * CanvasSize.y);
            }
        }

        private void UpdateHeatSeeker()
        {
            // Fetched again here if OnEnable found no heat seeker or ran before the helicopter
            // existed.
            if (_heatSeeker == null)
            {
                var weps = LocalHelicopter.GetWeapons();
                _heatSeeker = weps.ContainsKey(Constants.WEAPON_IR_MISSILE) ? (HeatSeekerController)weps[Constants.WEAPON_IR_MISSILE] : null;
            }

            var readiness = _heatSeeker.Readiness();
            if (HeatSeekerAnimator.isInitialized)
                HeatSeekerAnimator.SetFloat(Readiness, readiness);

            var isHeatSeekerReady = _heatSeeker.IsReady;
            // Play and Stop run only when readiness and playback disagree, so the tone is not
            // restarted each frame.
            if (isHeatSeekerReady != HeatSeekerAudio.isPlaying)
            {
                if (isHeatSeekerReady)
                    HeatSeekerAudio.Play();
                else
                    HeatSeekerAudio.Stop();
            }
        }

        private void SetCurrentWeapon(int weapon)
        {
            _currentWeapon = weapon;

            // From index 1 up, only the slot matching the weapon index stays visible in each
            // array.
            for (var i = 1; i < AimArray.Length; i++)
                AimArray[i].SetActive(i == weapon);

            for (var i = 1; i < MarksArray.Length; i++)
                MarksArray[i].SetActive(i == weapon);
        }

        private void DisableAll()
        {
            // Besides resetting the selection, this also hides every friendly text, which DrawMark
            // itself never touches.
            _currentWeapon = -1;

            for (var i = 1; i < AimArray.Length; i++)
                AimArray[i].SetActive(false);

            for (var i = 1; i < MarksArray.Length; i++)
            {
                MarksArray[i].SetActive(false);

                _marksFriendlyTexts[i].SetActive(false);
            }
        }

        private void TroopsDeployerSetActive(bool value)
        {
            TroopsDeployerAim.gameObject.SetActive(value);
        }

        private void TroopsDeployerSetPossibility(bool isPossible)
        {
            PossibleDeployerAim.SetActive(isPossible);
            ImpossibleDeployerAim.SetActive(!isPossible);
        }
    }
}
