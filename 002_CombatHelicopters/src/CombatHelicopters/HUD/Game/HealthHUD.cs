/*
 * Shows a helicopter's health as a rounded-up percentage with a slider, and draws the state of
 * each module. PictureModuleSystem reads a HelicopterModuleSystem and, for each module, switches a
 * 'damaged' and a 'critical' indicator and tints the module image from StagesColors.
 * AnimateModuleCritical raises a module image's 'critical' animator flag for a set time. Clear
 * resets the display to full health and hides every indicator. _currentHealth caches the shown
 * value so repeated equal updates skip the UI writes.
 */
namespace CombatHelicopters.HUD.Game
{
    using System;
    using System.Collections;
    using System.Diagnostics.CodeAnalysis;
    using HeliborneCommon.Utils.ModernBehaviour;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;

    public sealed class HealthHUD : ModernBehaviour
    {
        /// <summary>
        /// Starts below the 0–100 range so the first SetHealthPercent call, even with 100, always
        /// writes the text and the slider.
        /// </summary>
        public HealthHUD ()
        {
            _currentHealth = -1f;
        }

        /// <summary>
        /// Leaves module image colours and MotorTwo/Tail visibility as PictureModuleSystem last set
        /// them.
        /// </summary>
        public void Clear ()
        {
            SetHealthPercent (100);
            MotorLeftDamaged.SetActive (false);
            MotorLeftCritical.SetActive (false);
            MotorRightDamaged.SetActive (false);
            MotorRightCritical.SetActive (false);
            RotorDamaged.SetActive (false);
            RotorCritical.SetActive (false);
            TailDamaged.SetActive (false);
            TailCritical.SetActive (false);
            FuelDamaged.SetActive (false);
            FuelCritical.SetActive (false);
            HydraulicsDamaged.SetActive (false);
            HydraulicsCritical.SetActive (false);
            ClearAnimator (Rotor);
            ClearAnimator (Tail);
            ClearAnimator (Hydraulics);
            ClearAnimator (Fuel);
            ClearAnimator (MotorOne);
            ClearAnimator (MotorTwo);
        }

        /// <summary>
        /// Input is clamped to 0–100 and compared with the cached value, so an unchanged value
        /// writes nothing. The text rounds up: 42.1 shows '43%' while the slider gets 0.421, and
        /// 150 is clamped to 100.
        /// </summary>
        public void SetHealthPercent (float p)
        {
            p = Mathf.Clamp (p, 0f, 100f);
            if (Math.Abs (_currentHealth - p) > float.Epsilon)
            {
                _currentHealth = p;
                HealthText.text = $"{Mathf.CeilToInt (_currentHealth)}%";
                HealthSlider.value = p / 100f;
            }
        }

        /// <summary>
        /// IsModuleDamaged drives the 'critical' objects and IsModuleHit the 'damaged' ones. An
        /// image takes StagesColors[2] when critical, [1] when only hit and [0] otherwise, so the
        /// array needs at least three entries. The tail image is hidden when there is no tail
        /// module.
        /// </summary>
        public void PictureModuleSystem (HelicopterModuleSystem moduleSystem, bool fresh = false)
        {
            var rotorCritical = moduleSystem.IsModuleDamaged (moduleSystem.rotor);
            var rotorDamaged = moduleSystem.IsModuleHit (moduleSystem.rotor);

            RotorCritical.SetActive (rotorCritical);
            RotorDamaged.SetActive (rotorDamaged);

            var tailCritical = moduleSystem.IsModuleDamaged (moduleSystem.tail);
            var tailDamaged = moduleSystem.IsModuleHit (moduleSystem.tail);

            TailCritical.SetActive (tailCritical);
            TailDamaged.SetActive (tailDamaged);

            var hydraulicsCritical = moduleSystem.IsModuleDamaged (moduleSystem.hydraulics);
            var hydraulicsDamaged = moduleSystem.IsModuleHit (moduleSystem.hydraulics);

            HydraulicsCritical.SetActive (hydraulicsCritical);
            HydraulicsDamaged.SetActive (hydraulicsDamaged);

            var fuelCritical = moduleSystem.IsModuleDamaged (moduleSystem.fuel);
            var fuelDamaged = moduleSystem.IsModuleHit (moduleSystem.fuel);

            FuelCritical.SetActive (fuelCritical);
            FuelDamaged.SetActive (fuelDamaged);

            Rotor.color = rotorCritical ? StagesColors[2] : rotorDamaged ? StagesColors[1] : StagesColors[0];
            Tail.gameObject.SetActive (moduleSystem.tail != null);
            Tail.color = tailCritical ? StagesColors[2] : tailDamaged ? StagesColors[1] : StagesColors[0];
            Hydraulics.color = hydraulicsCritical ? StagesColors[2] : hydraulicsDamaged ? StagesColors[1] : StagesColors[0];
            Fuel.color = fuelCritical ? StagesColors[2] : fuelDamaged ? StagesColors[1] : StagesColors[0];

            // A single engine drives both the left and right indicators and MotorOne, and MotorTwo
            // is hidden.
            if (moduleSystem.engines.Count == 1)
            {
                var engineCritical = moduleSystem.IsModuleDamaged (moduleSystem.engines[0]);
                var engineDamaged = moduleSystem.IsModuleHit (moduleSystem.engines[0]);

                MotorLeftCritical.SetActive (engineCritical);
                MotorLeftDamaged.SetActive (engineDamaged);

                MotorRightCritical.SetActive (engineCritical);
                MotorRightDamaged.SetActive (engineDamaged);

                MotorOne.color = engineCritical ? StagesColors[2] : engineDamaged ? StagesColors[1] : StagesColors[0];
                MotorTwo.gameObject.SetActive (false);
            }
            else if (moduleSystem.engines.Count == 2)
            {
                // With two engines, engines[1] maps to the left indicators and MotorOne, and
                // engines[0] to the right ones and MotorTwo. Any other engine count leaves every
                // engine indicator and motor image as it was.
                var engineOneCritical = moduleSystem.IsModuleDamaged (moduleSystem.engines[1]);
                var engineOneDamaged = moduleSystem.IsModuleHit (moduleSystem.engines[1]);

                MotorLeftCritical.SetActive (engineOneCritical);
                MotorLeftDamaged.SetActive (engineOneDamaged);

                var engineTwoCritical = moduleSystem.IsModuleDamaged (moduleSystem.engines[0]);
                var engineTwoDamaged = moduleSystem.IsModuleHit (moduleSystem.engines[0]);

                MotorRightCritical.SetActive (engineTwoCritical);
                MotorRightDamaged.SetActive (engineTwoDamaged);

                MotorOne.color = engineOneCritical ? StagesColors[2] : engineOneDamaged ? StagesColors[1] : StagesColors[0];
                MotorTwo.color = engineTwoCritical ? StagesColors[2] : engineTwoDamaged ? StagesColors[1] : StagesColors[0];

                MotorTwo.gameObject.SetActive (true);
            }

            // fresh clears the critical animator flag on every module image.
            if (fresh)
            {
                ClearAnimator (Rotor);
                ClearAnimator (Tail);
                ClearAnimator (Hydraulics);
                ClearAnimator (Fuel);
                ClearAnimator (MotorOne);
                ClearAnimator (MotorTwo);
            }
        }

        /// <summary>
        /// Runs the coroutine on this component. ENGINE animates both motor images, including
        /// MotorTwo while it is hidden. Module types without a case do nothing, and images without
        /// an Animator are skipped.
        /// </summary>
        public void AnimateModuleCritical (HelicopterModule.HelicopterModuleType moduleType, float forTime)
        {
            switch (moduleType)
            {
                case HelicopterModule.HelicopterModuleType.ENGINE:
                    var motorOneAnimator = MotorOne.GetComponent<Animator> ();
                    if (motorOneAnimator != null)
                    {
                        StartCoroutine (AnimateModuleFor (motorOneAnimator, forTime));
                    }

                    var motorTwoAnimator = MotorTwo.GetComponent<Animator> ();
                    if (motorTwoAnimator != null)
                    {
                        StartCoroutine (AnimateModuleFor (motorTwoAnimator, forTime));
                    }

                    break;

                case HelicopterModule.HelicopterModuleType.FUEL:
                    var fuelAnimator = Fuel.GetComponent<Animator> ();
                    if (fuelAnimator != null)
                    {
                        StartCoroutine (AnimateModuleFor (fuelAnimator, forTime));
                    }

                    break;

                case HelicopterModule.HelicopterModuleType.HYDRAULICS:
                    var hydraulicsAnimator = Hydraulics.GetComponent<Animator> ();
                    if (hydraulicsAnimator != null)
                    {
                        StartCoroutine (AnimateModuleFor (hydraulicsAnimator, forTime));
                    }

                    break;

                case HelicopterModule.HelicopterModuleType.ROTOR:
                    var rotorAnimator = Rotor.GetComponent<Animator> ();
                    if (rotorAnimator != null)
                    {
                        StartCoroutine (AnimateModuleFor (rotorAnimator, forTime));
                    }

                    break;

                case HelicopterModule.HelicopterModuleType.TAIL:
                    var tailAnimator = Tail.GetComponent<Animator> ();
                    if (tailAnimator != null)
                    {
                        StartCoroutine (AnimateModuleFor (tailAnimator, forTime));
                    }

                    break;
            }
        }

        /// <summary>
        /// Sets the flag, waits inTime seconds of scaled game time, then clears it.
        /// </summary>
        private static IEnumerator AnimateModuleFor (Animator animatorToStop, float inTime)
        {
            animatorToStop.SetBool (Critical, true);

            yield return new WaitForSeconds (inTime);

            animatorToStop.SetBool (Critical, false);
        }

        /// <summary>
        /// An image without an Animator is left untouched.
        /// </summary>
        private static void ClearAnimator (Image image)
        {
            var animator = image.GetComponent<Animator> ();
            if (animator != null)
            {
                animator.SetBool (Critical, false);
            }
        }

        [SerializeField]
        private TextMeshProUGUI HealthText;

        [SerializeField]
        private Slider HealthSlider;

        [Space]
        [SerializeField]
        private GameObject MotorLeftDamaged;

        [SerializeField]
        private GameObject MotorLeftCritical;

        [SerializeField]
        private GameObject MotorRightDamaged;

        [SerializeField]
        private GameObject MotorRightCritical;

        [SerializeField]
        private GameObject RotorDamaged;

        [SerializeField]
        private GameObject RotorCritical;

        [SerializeField]
        private GameObject TailDamaged;

        [SerializeField]
        private GameObject TailCritical;

        [SerializeField]
        private GameObject FuelDamaged;

        [SerializeField]
        private GameObject FuelCritical;

        [SerializeField]
        private GameObject HydraulicsDamaged;

        [SerializeField]
        private GameObject HydraulicsCritical;

        /// <summary>
        /// Index 0 is used when a module is neither hit nor critical, 1 when it is hit, 2 when it
        /// is critical.
        /// </summary>
        [Space]
        [SerializeField]
        private Color[] StagesColors;

        [SerializeField]
        private Image Hydraulics;

        [SerializeField]
        private Sprite[] HydraulicStages;

        [SerializeField]
        private Image MotorOne;

        [SerializeField]
        private Image MotorTwo;

        [SerializeField]
        private Sprite[] MotorStages;

        [SerializeField]
        private Image Rotor;

        [SerializeField]
        private Sprite[] RotorStages;

        [SerializeField]
        private Image Fuel;

        [SerializeField]
        private Sprite[] FuelStages;

        [SerializeField]
        private Image Tail;

        [SerializeField]
        private Sprite[] TailStages;

        private float _currentHealth;

        /// <summary>
        /// Hashed once so each SetBool call avoids a string lookup.
        /// </summary>
        private static readonly int Critical = Animator.StringToHash ("critical");
    }
}
