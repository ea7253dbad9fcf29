/*
 * Scene-level hub for a mission. One instance registers itself in Awake, and gameplay code reports
 * helicopter, soldier, trooper and destruction events through static methods, which raise them
 * again as UnityEvents wired in the inspector. Every static notifier does nothing while no
 * instance exists, and IsSinglePlayerMission tests exactly that. The hub tracks the local
 * helicopter from load until death and passes level results on to MapDescriptor. Awake shows the
 * mission HUD, and Start raises the mission-started event.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Events;

public class GameModeManager : MonoBehaviour
{
    /// <summary>
    /// These event types subclass the generic UnityEvent so that Unity can serialize them and show
    /// their listeners in the inspector.
    /// </summary>
    [System.Serializable]
    public class SoldierArrivedEvent : UnityEvent<int, Vector3> { }

    [System.Serializable]
    public class HelicopterSpottedEvent : UnityEvent<Transform> { }

    [System.Serializable]
    public class HelicopterSpottedByTurretEvent : UnityEvent<GunTurretController, Transform> { }

    [System.Serializable]
    public class ObjectWasDestroyedEvent : UnityEvent<GameObject, int> { }

    [System.Serializable]
    public class TrooperWasDestroyedEvent : UnityEvent<int, int> { }

    [System.Serializable]
    public class TrooperWasPickedUpEvent : UnityEvent<int> { }

    public UnityEvent OnHelicopterLoadEvent = new UnityEvent();
    public UnityEvent OnHelicopterDeadEvent = new UnityEvent();
    public UnityEvent OnHelicopterTakeOffEvent = new UnityEvent();
    public UnityEvent OnHelicopterLandedEvent = new UnityEvent();

    public SoldierArrivedEvent OnSoldierArrivedEvent = new SoldierArrivedEvent();
    public HelicopterSpottedEvent OnHelicopterSpottedEvent = new HelicopterSpottedEvent();
    public HelicopterSpottedByTurretEvent OnHelicopterSpottedByTurretEvent = new HelicopterSpottedByTurretEvent();
    public ObjectWasDestroyedEvent OnObjectWasDestroyedEvent = new ObjectWasDestroyedEvent();
    public TrooperWasDestroyedEvent OnTrooperWasDestroyedEvent = new TrooperWasDestroyedEvent();
    public TrooperWasPickedUpEvent OnTrooperWasPickedUpEvent = new TrooperWasPickedUpEvent();

    /// <summary>
    /// Singleton backing field, set in Awake and cleared in OnDestroy.
    /// </summary>
    private static GameModeManager InstanceValue = null;

    public static GameModeManager Instance
    {
        get
        {
            return InstanceValue;
        }
    }

    public static List<Transform> MissionsPointsPositions = new List<Transform>();

    //SECTION: FIELDS

    public string[] Objectives;

    // Properties

    public PhotonLocalHelicopter CurrentHelicopter { get; private set; }

    /// <summary>
    /// True whenever a GameModeManager is alive in the loaded scenes.
    /// </summary>
    public static bool IsSinglePlayerMission { get { return Instance != null; } }

    // STATIC METHODS

    public static void OnHelicopterLoad(PhotonLocalHelicopter helicopter)
    {
        if (Instance != null)
        {
            // The helicopter is stored before the event fires so that listeners can already read
            // CurrentHelicopter.
            Instance.CurrentHelicopter = helicopter;
            Instance.OnHelicopterLoadEvent.Invoke();
        }
    }

    public static void OnHelicopterDead()
    {
        if (Instance != null)
        {
            // The helicopter is cleared before the event fires, so listeners already see that
            // there is none.
            Instance.CurrentHelicopter = null;
            Instance.OnHelicopterDeadEvent.Invoke();
        }
    }

    public static void OnHelicopterTakeOff()
    {
        if (Instance != null)
        {
            Instance.OnHelicopterTakeOffEvent.Invoke();
        }
    }

    public static void OnHelicopterLanded()
    {
        if (Instance != null)
        {
            Instance.OnHelicopterLandedEvent.Invoke();
        }
    }

    public static void OnSoldierArrived(int type, Vector3 position)
    {
        if (Instance != null)
        {
            Instance.OnSoldierArrivedEvent.Invoke(type, position);
        }
    }

    public static void OnHelicopterSpotted(Transform helicoperTransform)
    {
        if (Instance != null)
        {
            Instance.OnHelicopterSpottedEvent.Invoke(helicoperTransform);
        }
    }

    public static void OnHelicopterSpottedByTurret(GunTurretController turretController, Transform helicoperTransform)
    {
        if (Instance != null)
        {
            Instance.OnHelicopterSpottedByTurretEvent.Invoke(turretController, helicoperTransform);
            // Also raises the general spotted event, so its listeners hear about turret spottings
            // too. That call checks Instance again, which is already non-null here.
            OnHelicopterSpotted(helicoperTransform);
        }
    }

    public static void OnObjectWasDestroyed(GameObject gameObject, int terminatorID)
    {
        if (Instance != null)
        {
            Instance.OnObjectWasDestroyedEvent.Invoke(gameObject, terminatorID);
        }
    }

    public static void OnTrooperWasDestroyed(int trooperID, int terminatorID)
    {
        if (Instance != null)
        {
            Instance.OnTrooperWasDestroyedEvent.Invoke(trooperID, terminatorID);
        }
    }

    public static void OnTrooperWasPickedUp(int trooperID)
    {
        if (Instance != null)
        {
            Instance.OnTrooperWasPickedUpEvent.Invoke(trooperID);
        }
    }

    public void OnLevelWasCompleted(bool isWon)
    {
        // Passes the win flag to MapDescriptor.Ref.SetCompletePercents.
        MapDescriptor.Ref.SetCompletePercents(isWon);
    }

    public void OnLevelWasCompleted(MissionAction.MissionActionResult result)
    {
        UnityEngine.Debug.Log("OnLevelWasCompleted2 result=" + result);
        // Only Success and Failed reach the bool overload; any other result is only logged.
        switch (result)
        {
            case MissionAction.MissionActionResult.Success:
                this.OnLevelWasCompleted(true);
                break;
            case MissionAction.MissionActionResult.Failed:
                this.OnLevelWasCompleted(false);
                break;
        }
    }



    // UNITY

    private void Awake()
    {
        // If a manager is already registered, an error is logged and this one then takes its
        // place.
        if (GameModeManager.InstanceValue != null)
        {
            Debug.LogError("Awake : GameModeManager's Instance is not null");
        }

        GameModeManager.InstanceValue = this;

        // The objectives are shown and the mission HUD is made visible as soon as the manager
        // wakes.
        MissionHUD.ShowObjectives();
        MissionHUD.SetVisible(true);
    }

    [Space(10.0f)]
    [SerializeField]
    private UnityEvent OnMissionStartedEvent = new UnityEvent();

    private void Start()
    {
        // Raised in Start, after the scene's objects have run Awake, so listeners can rely on
        // Instance being set.
        this.OnMissionStartedEvent.Invoke();
    }

    private void OnDestroy()
    {
        GameModeManager.InstanceValue = null;
    }

    private void Update()
    {
    }
}
