/*
 * Drives the helicopter damage HUD: a health percentage with an inverted slider, plus per-module
 * warning overlays and stage sprites for rotor, tail, hydraulics, fuel and up to two engines.
 * Health and module state arrive through separate calls, SetHealthPercent and PictureModuleSystem,
 * which read nothing back from the HUD except the cached CurrentHealth. Critical flashing is a
 * timed animator bool "critical", set by AnimateModuleCritical through a coroutine and cleared
 * early by PictureModuleSystem with fresh set or by Clear. Clear returns health to full and hides
 * every overlay, but leaves sprites and motor visibility as they were.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HealthHUD : ModernBehaviour
{
    [SerializeField]
    private Text HealthText;

    [SerializeField]
    private Slider HealthSlider;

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
    /// The four Sprite[] stage arrays are indexed 0 (intact), 1 (hit) and 2 (critical), so each
    /// needs at least three entries.
    /// </summary>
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

    /// <summary>
    /// Starts at -1, outside the clamped 0..100 range, so the first SetHealthPercent call always
    /// refreshes the text and slider.
    /// </summary>
    private float CurrentHealth = -1.0f;

    /// <summary>
    /// Rejects values outside 0..100 by clamping and skips UI writes when the value is unchanged.
    /// The text rounds up and the slider fills as health drops: p = 42.3 shows "43%" and a slider
    /// value of 0.577, while p = 100 shows "100%" with an empty slider.
    /// </summary>
    public void SetHealthPercent(float p)
    {
        p = Mathf.Clamp(p, 0.0f, 100.0f);
        if(CurrentHealth != p)
        {
            CurrentHealth = p;
            HealthText.text = Mathf.CeilToInt(CurrentHealth) + "%";
            HealthSlider.value = 1.0f - p / 100.0f;
        }
    }
    
    /// <summary>
    /// Maps each module to two overlays and one sprite, where IsModuleDamaged drives the critical
    /// state and IsModuleHit the damaged state; for sprites critical wins over damaged, so the
    /// stage index is 2, then 1, then 0.
    /// </summary>
    public void PictureModuleSystem(HelicopterModuleSystem moduleSystem, bool fresh = false)
    {
        bool iRotorCritical = moduleSystem.IsModuleDamaged(moduleSystem.rotor);
        bool iRotorDamaged = moduleSystem.IsModuleHit(moduleSystem.rotor);

        RotorCritical.SetActiveWithTest(iRotorCritical);
        RotorDamaged.SetActiveWithTest(iRotorDamaged);

        bool iTailCritical = moduleSystem.IsModuleDamaged(moduleSystem.tail);
        bool iTailDamaged = moduleSystem.IsModuleHit(moduleSystem.tail);

        TailCritical.SetActiveWithTest(iTailCritical);
        TailDamaged.SetActiveWithTest(iTailDamaged);

        bool iHyCritical = moduleSystem.IsModuleDamaged(moduleSystem.hydraulics);
        bool iHyDamaged = moduleSystem.IsModuleHit(moduleSystem.hydraulics);

        HydraulicsCritical.SetActiveWithTest(iHyCritical);
        HydraulicsDamaged.SetActiveWithTest(iHyDamaged);

        bool iFuelCritical = moduleSystem.IsModuleDamaged(moduleSystem.fuel);
        bool iFuelDamaged = moduleSystem.IsModuleHit(moduleSystem.fuel);

        FuelCritical.SetActiveWithTest(iFuelCritical);
        FuelDamaged.SetActiveWithTest(iFuelDamaged);

        Rotor.overrideSprite = iRotorCritical ? RotorStages[2] : iRotorDamaged ? RotorStages[1] : RotorStages[0];

        // The tail image is hidden when the helicopter has no tail module, but its sprite is still
        // assigned below.
        Tail.gameObject.SetActiveWithTest(moduleSystem.tail != null);
        Tail.overrideSprite = iTailCritical ? TailStages[2] : iTailDamaged ? TailStages[1] : TailStages[0];

        Hydraulics.overrideSprite = iHyCritical ? HydraulicStages[2] : iHyDamaged ? HydraulicStages[1] : HydraulicStages[0];

        Fuel.overrideSprite = iFuelCritical ? FuelStages[2] : iFuelDamaged ? FuelStages[1] : FuelStages[0];

        // With one engine, both left and right overlays mirror that engine and the second motor
        // image is hidden; engine counts other than 1 or 2 leave all motor visuals as they were.
        if (moduleSystem.engines.Count == 1)
        {
            bool iMotorOneCritical = moduleSystem.IsModuleDamaged(moduleSystem.engines[0]);
            bool iMotorOneDamaged = moduleSystem.IsModuleHit(moduleSystem.engines[0]);

            MotorLeftCritical.SetActiveWithTest(iMotorOneCritical);
            MotorLeftDamaged.SetActiveWithTest(iMotorOneDamaged);

            MotorRightCritical.SetActiveWithTest(iMotorOneCritical);
            MotorRightDamaged.SetActiveWithTest(iMotorOneDamaged);

            MotorOne.overrideSprite = iMotorOneCritical ? MotorStages[2] : iMotorOneDamaged ? MotorStages[1] : MotorStages[0];
            MotorTwo.gameObject.SetActiveWithTest(false);
        }
        // With two engines, engines[1] feeds the left overlays and MotorOne, and engines[0] feeds
        // the right overlays and MotorTwo.
        if (moduleSystem.engines.Count == 2)
        {
            bool iMotorOneCritical = moduleSystem.IsModuleDamaged(moduleSystem.engines[1]);
            bool iMotorOneDamaged = moduleSystem.IsModuleHit(moduleSystem.engines[1]);

            MotorLeftCritical.SetActiveWithTest(iMotorOneCritical);
            MotorLeftDamaged.SetActiveWithTest(iMotorOneDamaged);

            bool iMotorTwoCritical = moduleSystem.IsModuleDamaged(moduleSystem.engines[0]);
            bool iMotorTwoDamaged = moduleSystem.IsModuleHit(moduleSystem.engines[0]);

            MotorRightCritical.SetActiveWithTest(iMotorTwoCritical);
            MotorRightDamaged.SetActiveWithTest(iMotorTwoDamaged);

            MotorOne.overrideSprite = iMotorOneCritical ? MotorStages[2] : iMotorOneDamaged ? MotorStages[1] : MotorStages[0];
            MotorTwo.overrideSprite = iMotorTwoCritical ? MotorStages[2] : iMotorTwoDamaged ? MotorStages[1] : MotorStages[0];
            MotorTwo.gameObject.SetActiveWithTest(true);
        }

        // With fresh set, any running "critical" animation is switched off so the new picture
        // starts without flashing.
        if (fresh)
        {
            ClearAnimator(Rotor);
            ClearAnimator(Tail);
            ClearAnimator(Hydraulics);
            ClearAnimator(Fuel);
            ClearAnimator(MotorOne);
            ClearAnimator(MotorTwo);
        }
    }

    /// <summary>
    /// Flashes the images for one module type for forTime seconds; ENGINE flashes both motor
    /// images, and a type not listed here or an image without an Animator does nothing.
    /// </summary>
    public void AnimateModuleCritical(HelicopterModule.HelicopterModuleType moduleType, float forTime)
    {
        switch (moduleType)
        {
            case HelicopterModule.HelicopterModuleType.ENGINE:
                {
                    var animatorToStop = MotorOne.GetComponent<Animator>();
                    if (animatorToStop != null)
                    {
                        StartCoroutine(AnimateModuleFor(animatorToStop, forTime));
                    }
                    var animatorToStopR = MotorTwo.GetComponent<Animator>();
                    if (animatorToStopR != null)
                    {
                        StartCoroutine(AnimateModuleFor(animatorToStopR, forTime));
                    }
                }
                break;
            case HelicopterModule.HelicopterModuleType.FUEL:
                {
                    var animatorToStop = Fuel.GetComponent<Animator>();
                    if (animatorToStop != null)
                    {
                        StartCoroutine(AnimateModuleFor(animatorToStop, forTime));
                    }
                }
                break;
            case HelicopterModule.HelicopterModuleType.HYDRAULICS:
                {
                    var animatorToStop = Hydraulics.GetComponent<Animator>();
                    if (animatorToStop != null)
                    {
                        StartCoroutine(AnimateModuleFor(animatorToStop, forTime));
                    }
                }
                break;
            case HelicopterModule.HelicopterModuleType.ROTOR:
                {
                    var animatorToStop = Rotor.GetComponent<Animator>();
                    if (animatorToStop != null)
                    {
                        StartCoroutine(AnimateModuleFor(animatorToStop, forTime));
                    }
                }
                break;
            case HelicopterModule.HelicopterModuleType.TAIL:
                {
                    var animatorToStop = Tail.GetComponent<Animator>();
                    if (animatorToStop != null)
                    {
                        StartCoroutine(AnimateModuleFor(animatorToStop, forTime));
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Holds the animator's "critical" bool true for inTime seconds of scaled game time, then sets
    /// it back to false.
    /// </summary>
    private System.Collections.IEnumerator AnimateModuleFor(Animator animatorToStop, float inTime)
    {
        animatorToStop.SetBool("critical", true);
        yield return new WaitForSeconds(inTime);
        animatorToStop.SetBool("critical", false);
    }

    /// <summary>
    /// Images without an Animator are skipped, so not every module image needs one.
    /// </summary>
    private void ClearAnimator(Image image)
    {
        var animator = image.GetComponent<Animator>();
        if (animator != null)
        {
            animator.SetBool("critical", false);
        }
    }

    /// <summary>
    /// Passing 100 goes through the normal path, so the HUD shows "100%" and an empty slider.
    /// </summary>
    public void Clear()
    {        
        SetHealthPercent(100.0f);

        MotorLeftDamaged.SetActiveWithTest(false);
        MotorLeftCritical.SetActiveWithTest(false);
        MotorRightDamaged.SetActiveWithTest(false);
        MotorRightCritical.SetActiveWithTest(false);

        RotorDamaged.SetActiveWithTest(false);
        RotorCritical.SetActiveWithTest(false);

        TailDamaged.SetActiveWithTest(false);
        TailCritical.SetActiveWithTest(false);

        FuelDamaged.SetActiveWithTest(false);
        FuelCritical.SetActiveWithTest(false);

        HydraulicsDamaged.SetActiveWithTest(false);
        HydraulicsCritical.SetActiveWithTest(false);

        // Sprites and MotorTwo visibility are not reset here; the next PictureModuleSystem call
        // sets them again.
        ClearAnimator(Rotor);
        ClearAnimator(Tail);
        ClearAnimator(Hydraulics);
        ClearAnimator(Fuel);
        ClearAnimator(MotorOne);
        ClearAnimator(MotorTwo);
    }
}
