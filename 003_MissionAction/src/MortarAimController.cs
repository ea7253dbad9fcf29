/*
 * Acts as an armament that never fires by itself but asks for a special camera view. It reports a
 * rotation sector of maxSector degrees, optional ATGM-style camera filters, hiding of every HUD
 * meter except the compass, and noir shadows.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public class MortarAimController : ArmamentController, ISpecialViewArmament
{
    [Tooltip("Включить эффекты на камере как у ATGM")]
    [SerializeField]
    private bool TurnCameraATGMFilters;

    [Tooltip("Угол поворота вправо/влево от направления вертолета при поиске цели")]
    [SerializeField]
    private float maxSector = 180;

    #region ISpecialViewArmament implementation

    public override bool NeedsSpecialView
    {
        get { return true; }
    }

    public float MaxRotateSector
    {
        get { return maxSector; }
    }

    public bool TurnFiltersIfNeeded
    {
        get { return TurnCameraATGMFilters; }
    }

    public bool HideMetersHUDExceptCompass
    {
        get { return true; }
    }

    public bool HideCompass
    {
        get { return false; }
    }

    #endregion


    public bool ShowNoirShadows
    {
        get { return true; }
    }

    // PhotonBehaviour's post-Awake, after the owner and team is set
    protected override void PostAwake()
    {
    }

    public override bool Shoot()
    {
        // Shoot always returns false.
        return false;
    }

    protected override int GetShortnameIndex(string shortName)
    {
        // There is no name table for this armament, so the lookup logs an error and returns -1.
        Debug.LogError("MortarAimController GetShortnameIndex not implemented");
        return -1;
    }
}
