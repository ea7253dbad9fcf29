/*
 * Armament entry that fires nothing itself but requests a special camera view. Its
 * ISpecialViewArmament properties hide HUD meters except the compass, turn filters on and show
 * noir shadows, with a 180° rotation sector.
 */
using System.Collections;
using CombatHelicopters;
using PhotonHashtable = ExitGames.Client.Photon.Hashtable;
using UnityEngine;
public class MortarAimController : ArmamentController, ISpecialViewArmament
{
    public override bool NeedsSpecialView 
    {
        get { return true; }
    }

    [Tooltip("Угол поворота вправо/влево от направления вертолета при поиске цели")]
    [SerializeField] 
    private float maxSector = 180f;
    public float MaxRotateSector { get => maxSector; }

    private bool TurnCameraATGMFilters = true;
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

    public bool ShowNoirShadows
    {
        get { return true; }
    }
    protected override void PostAwake()
    {
    }




    /// <summary>
    /// Always returns false.
    /// </summary>
    public override bool Shoot()
    {
        return false;
    }

    /// <summary>
    /// Logs an error and returns -1 for any name.
    /// </summary>
    protected override int GetShortnameIndex(string shortName)
    {
        Debug.LogError("MortarAimController GetShortnameIndex not implemented");
        return -1;
    }
}
