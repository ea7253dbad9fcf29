/*
 * Gives scene-wide access to match objects: the sky scanner, turret and mortar controllers, and
 * spectator manager, all assigned in the inspector. It also holds inspector-tuned trooper values
 * for deploy and pick-up distances. The Singleton base supplies the shared instance. The deploy
 * pointer is created from its prefab on first access and reused on later calls.
 */
using UnityEngine;

public class MatchLogic : Singleton<MatchLogic> {

    #region Objects
    [Header( "Objects" )]
    [SerializeField]
    private SkyScanner SkyScannerInstance = null;

    [SerializeField]
    private DynamicTurretsManager DynamicTurretsManagerInstance = null;

    [SerializeField]
    private MortarsController MoartarsControllerInstance = null;

    [SerializeField]
    private SpectatorManager SpectatorManagerInstance = null;
    #endregion Objects

    #region Prefabs
    [Header( "Prefabs" )]
    [SerializeField]
    private GameObject DeployTrooperPointerPrefab = null;
    /// <summary>
    /// Spawned instance of the pointer prefab; the DeployTrooperPointer getter fills it the first
    /// time it is read.
    /// </summary>
    private GameObject DeployTrooperPointerInstance = null;
    #endregion Prefabs

    #region Trooper's Parameters
    [Header( "Trooper's Parameters" )]
    [SerializeField]
    private float DeployMaxDistanceValue = 100f;

    [SerializeField]
    private float DeployPointerDistanceValue = 200f;

    [SerializeField]
    private float DeployDeltaValue = 2.5f;

    [SerializeField]
    private float PickUpMaxDistanceValue = 100f;

    /// <summary>
    /// Defaults to (1, 1); it is exposed unchanged through TrooperThresholdSpeed.
    /// </summary>
    [SerializeField]
    private Vector2 TrooperThresholdSpeedValue = Vector2.one;
    #endregion Trooper's Parameters

    #region Getters
    public SkyScanner SkyScanner
    {
        get { return SkyScannerInstance; }
    }

    public DynamicTurretsManager DynamicTurretsManager
    {
        get { return DynamicTurretsManagerInstance; }
    }

    public MortarsController MortarsController
    {
        get { return MoartarsControllerInstance; }
    }

    public SpectatorManager SpectatorManager
    {
        get { return SpectatorManagerInstance; }
    }

    public GameObject DeployTrooperPointer
    {
        get
        {
            // Unity's overloaded null check is also true for a destroyed object, so a destroyed
            // pointer is spawned again on the next read.
            if ( null == DeployTrooperPointerInstance )
            {
                DeployTrooperPointerInstance = DeployTrooperPointerPrefab.Spawn();
            }

            return DeployTrooperPointerInstance;
        }
    }

    public float DeployTrooperMaxDistance
    {
        get { return DeployMaxDistanceValue; }
    }

    public float DeployTrooperPointerDistance
    {
        get { return DeployPointerDistanceValue; }
    }

    public float DeployTrooperDelta
    {
        get { return DeployDeltaValue; }
    }

    public float PickUpTrooperMaxDistance
    {
        get { return PickUpMaxDistanceValue; }
    }

    public Vector2 TrooperThresholdSpeed
    {
        get { return TrooperThresholdSpeedValue; }
    }
    #endregion Getters
}
