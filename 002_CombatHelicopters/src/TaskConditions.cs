/*
 * Tracks whether a task's objectives are met. Start subscribes to the capture event of the
 * assigned landing zone and the destruction event of the assigned vehicle respawn, the handlers
 * set the done flags, and IsCompleted combines them. An objective with no target assigned counts
 * as met, so a task with neither target is complete at once.
 */
using UnityEngine;
using UnityEngine.UI;

public class TaskConditions : MonoBehaviour
{
    public string taskCode = "default";
    
    /// <summary>
    /// Only a capture by this team marks the zone objective done; captures by any other team are
    /// ignored.
    /// </summary>
    public int captureTeam = NationTeam.TEAM2;
    public LandingZone lzToCapture;
    public VehicleRespawn spawnToDestroy;

    bool captureRequired;
    bool captureDone;
    bool destructionRequired;
    bool destructionDone;

    // Use this for initialization
    void Start ()
    {
        // if we need to capture lz
        if (lzToCapture != null)
        {
            captureRequired = true;
            captureDone = false;
            lzToCapture.OnZoneWasCaptured.AddListener(OnRelatedZoneWasCaptured);
        }

        // if we need to destroy helicopter respawn
        if (spawnToDestroy != null)
        {
            destructionRequired = true;
            destructionDone = false;
            spawnToDestroy.OnRespawnDestroyed.AddListener(OnRelatedRespawnWasDestroyed);
        }
    }

    public bool IsCompleted()
    {
        // Each check passes when its objective is not required or is already done, and both checks
        // must pass.
        if ((captureRequired && captureDone) || !captureRequired)
        {
            if ((destructionRequired && destructionDone) || !destructionRequired)
            {
                return true;
            }
		}
        return false;
    }

    public void OnRelatedZoneWasCaptured(LandingZone lz, int capturingTeam)
    {
        // Ignores calls naming any zone other than lzToCapture. Once set, captureDone stays true,
        // because only Start clears it.
        if (lz != lzToCapture) { return; }
        if (capturingTeam == captureTeam)
        {
            captureDone = true;
            Debug.Log("Task " + this.name + " related landing zone was captured by proper team!");
        }
    }

    public void OnRelatedRespawnWasDestroyed(VehicleRespawn resp)
    {
        if (resp != spawnToDestroy) { return; }
        destructionDone = true;
        Debug.Log("Task " + this.name + " related spawn was destroyed!");
    }
}
