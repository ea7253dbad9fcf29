/*
 * Acts as a scene-wide hub that turns gameplay notifications into UnityEvents that can be bound in
 * the Inspector. The static On... methods can be called from anywhere. Each one does nothing
 * unless a manager instance is alive, and IsSinglePlayerMission reports that same condition. Awake
 * registers the instance and shows the mission HUD, Start raises the mission-started event, and
 * OnDestroy clears the instance. Mission action components subscribe to these events while their
 * objective is active. They also read CurrentHelicopter, which is set on load and cleared on
 * death.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using MissionAction;

public class GameModeManager : MonoBehaviour {

    public string[] Objectives;

    public UnityEvent OnHelicopterLoadEvent = new UnityEvent();
    public UnityEvent OnHelicopterDeadEvent = new UnityEvent();
    public UnityEvent OnHelicopterTakeOffEvent = new UnityEvent();
    public UnityEvent OnHelicopterLandedEvent = new UnityEvent();
    [Serializable]
    public class SoldierArrivedEvent : UnityEvent<int, Vector3> { }
    public SoldierArrivedEvent OnSoldierArrivedEvent = new SoldierArrivedEvent();
    [Serializable]
    public class HelicopterSpottedEvent : UnityEvent<Transform> { }
    public HelicopterSpottedEvent OnHelicopterSpottedEvent = new HelicopterSpottedEvent();
    [Serializable]
    public class HelicopterSpottedByTurretEvent : UnityEvent<GunTurretController, Transform> { }
    public HelicopterSpottedByTurretEvent OnHelicopterSpottedByTurretEvent = new HelicopterSpottedByTurretEvent();
    [Serializable]
    public class ObjectWasDestroyedEvent : UnityEvent<GameObject, int> { }
    public ObjectWasDestroyedEvent OnObjectWasDestroyedEvent = new ObjectWasDestroyedEvent();
    [Serializable]
    public class TrooperWasDestroyedEvent : UnityEvent<int, int> { }
    public TrooperWasDestroyedEvent OnTrooperWasDestroyedEvent = new TrooperWasDestroyedEvent();
    [Serializable]
    public class TrooperWasPickedUpEvent : UnityEvent<int> { }
    public TrooperWasPickedUpEvent OnTrooperWasPickedUpEvent = new TrooperWasPickedUpEvent();

    [SerializeField]
    [Space(10)]
    private UnityEvent OnMissionStartedEvent = new UnityEvent();

    /// <summary>
    /// Null until OnHelicopterLoad runs, and null again after OnHelicopterDead; the checkpoint and
    /// landing actions read its position.
    /// </summary>
    public PhotonLocalHelicopter CurrentHelicopter { get; private set; }

    /// <summary>
    /// True exactly while a manager instance is registered, so scenes without this component count
    /// as non-single-player.
    /// </summary>
    public static bool IsSinglePlayerMission
    {
        get
        {
            return Instance != null;
        }
    }

    public static GameModeManager Instance
    {
        get
        {
            return InstanceValue;
        }
    }

    public static void OnHelicopterLoad(PhotonLocalHelicopter helicopter)
    {
        if (Instance != null)
        {
            Instance.CurrentHelicopter = helicopter;
            Instance.OnHelicopterLoadEvent.Invoke();
        }        
    }

    public static void OnHelicopterDead()
    {
        if (Instance != null)
        {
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
            // The generic spotted event is raised as well, so listeners of
            // OnHelicopterSpottedEvent also hear turret sightings.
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
        // Forwards the win flag unchanged to MapDescriptor.Ref.SetCompletePercents.
        MapDescriptor.Ref.SetCompletePercents(isWon);
    }

    public void OnLevelWasCompleted(MissionActionResult result)
    {
        Debug.Log("OnLevelWasCompleted2 result=" + result);
        // Only Success and Failed complete the level; Cancel or any other result is logged and
        // otherwise ignored.
        switch (result)
        {
            case MissionActionResult.Success:
                OnLevelWasCompleted(true);
                break;
            case MissionActionResult.Failed:
                OnLevelWasCompleted(false);
                break;
        }
    }

    //--------------------------------------------------------------------------------------------
    private static GameModeManager InstanceValue = null;
    /// <summary>
    /// Shared static list of transforms kept up by MissionAction.AddPositionToMap and
    /// RemovePositionFromMap. It holds transforms rather than copied positions, and it is not
    /// cleared when the manager is destroyed.
    /// </summary>
    public static List<Transform> MissionsPointsPositions = new List<Transform>();
    //--------------------------------------------------------------------------------------------

    void Awake()
    {
        // A second manager only logs an error and then replaces the first one as Instance.
        if (InstanceValue != null)
        {
            Debug.LogError("Awake : GameModeManager's Instance is not null");
        }
        InstanceValue = this;
        // The HUD objectives are shown as soon as the manager wakes, before its Start runs.
        MissionHUD.ShowObjectives();
        MissionHUD.SetVisible(true);
    }

    void Start()
    {
        // For objects present when the scene loads, Start follows every Awake. Mission actions
        // have therefore already registered with their MissionAction before listeners of this
        // event can activate them.
        OnMissionStartedEvent.Invoke();
    }

    void OnDestroy()
    {
        // Clearing the static reference turns later static notifications into no-ops and lets a
        // new manager register without the error.
        InstanceValue = null;
    }

    void Update()
    {

    }
}
