/*
 * Lets a vehicle carry others and release them once it fortifies. VehicleFortify records the
 * carrier Vehicle and schedules the first deploy check startDeployIn seconds later, optionally
 * lowering a ramp over the same time. Then, on the leading client, Update tries one deployment per
 * deployCooldown: it takes the head of closedVehicleNames, spawned at closedSpawnPoint after an
 * overlap check, or of openExamples, prebuilt objects that are hidden and replaced, and publishes
 * it with a CarrierDeployOrder carrying a ground-snapped backup position. Other clients act on it
 * in NetworkDeployOrder, producing locally or falling back to backup production, and
 * NetworkDeployedAmount trims the lists to a reported count.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Beebyte.Obfuscator;

[SkipRename]
public class VehicleCarrier : MonoBehaviour {

    [SkipRename]
    public Transform dropLineCenter;
    [SkipRename]
    public Transform closedSpawnPoint;

    [SkipRename]
    public List<string> closedVehicleNames;
    [SkipRename]
    public bool closedCarrier = true;

    [SkipRename]
    public bool openCarrier;
    [SkipRename]
    public List<Transform> openExamples;

    [SkipRename]
    public bool deployAfterFortify = true;
    [SkipRename]
    public float startDeployIn = 10f;
    /// <summary>
    /// Zero means the carrier has not fortified yet, which keeps Update from deploying.
    /// </summary>
    float nextDeployCheck;

    [SkipRename]
    public bool deployRamp;
    [SkipRename]
    public Transform rampTransform;
    Coroutine rampLowering;
    [SkipRename]
    public float rampAngleX = 29.15f;

    /// <summary>
    /// Bitmask selecting only layer 8, used for the ground raycasts.
    /// </summary>
    int groundLayers = 1 << 8;

    /// <summary>
    /// Null until VehicleFortify and again after VehicleDead; gates both Update and
    /// InDeployableState.
    /// </summary>
    Vehicle carrier;
    float deployCooldown = 5f;

    void Start () {
        // Tells other components on this object that a carrier is present; no error if nothing
        // handles the message.
        gameObject.SendMessage("AcknowledgeCarrier", SendMessageOptions.DontRequireReceiver);
	}

    /// <summary>
    /// A closed carrier drives from its spawn point to the drop line centre. An open one advances
    /// only along dropForward, by the component of the vector to the centre along that axis: centre
    /// 10 right and 30 ahead gives a point 30 ahead. Closed wins if both flags are set; neither
    /// returns null.
    /// </summary>
    public List<Vector3> GetDropPath(Vector3 dropPosition, Vector3 dropForward)
    {
        if (closedCarrier)
        {
            return new List<Vector3>() { closedSpawnPoint.position, dropLineCenter.position };
        }
        if (openCarrier)
        {
            Vector3 toCenter = dropLineCenter.position - dropPosition;
            Vector3 weAlign = Vector3.Project(toCenter, dropForward);
            return new List<Vector3>() { dropPosition, dropPosition + weAlign };
        }
        return null;
    }

    public List<Vector3> GetDropPath(Transform dropUnit)
    {
        return GetDropPath(dropUnit.position, dropUnit.forward);
    }

    void Update()
    {
        //dont launch ondeploy if we are not lead
        if (!Battlefield.IsLeading())
        {
            return;
        }

        if(nextDeployCheck == 0 || Time.time < nextDeployCheck)
        {      
            return;
        }

        // The cooldown is set before the carrier check, so a missing carrier is not re-checked
        // every frame.
        nextDeployCheck = Time.time + deployCooldown;

        if (carrier == null)
        {
            return;
        }

        if (closedCarrier)
        {
            TryDeployClosed();
        }
        else if (openCarrier)
        {
            TryDeployOpen();
        }
    }

    void TryDeployClosed()
    {
        if (closedVehicleNames.Count <= 0)
        {
            return;
        }

        // Vehicles leave in list order, first entry first.
        string nameToSpawn = closedVehicleNames[0];
        Transform whereToSpawn = closedSpawnPoint;
        // A 4 x 4 x 10 box lifted by its half height so it sits on the spawn point; any collider
        // inside delays the spawn to the next cooldown.
        Vector3 halfExtents = new Vector3(2f, 2f, 5f);
        Vector3 boxCenter = whereToSpawn.position + Vector3.up * halfExtents.y;
        if (Physics.CheckBox(boxCenter, halfExtents, whereToSpawn.rotation))
        {
            Debug.Log("TryDeployClosed cant spawn, checbox found something inside checkbox");
            return;
        }

        RaycastHit hit;
        Vector3 backupPosition = dropLineCenter.position;
        Vector3 backupDirection = dropLineCenter.eulerAngles;
        // Casts 50 units down from 20 above, finding ground between 20 above and 30 below the
        // centre; with no hit the unsnapped position is kept.
        if (Physics.Raycast(backupPosition + Vector3.up * 20f, Vector3.down, out hit, 50f, groundLayers))
        {
            backupPosition = hit.point;
        }

        var deployOrder = new Battlefield.CarrierDeployOrder() { LanderId = carrier.id, Name = nameToSpawn, BackupPosition = backupPosition, BackupDirection = backupDirection };
        List<Vector3> path = GetDropPath(whereToSpawn);
        Battlefield.PublishLanderProduceVehicle(whereToSpawn.position, whereToSpawn.rotation, nameToSpawn, carrier.GetTeam(), path, deployOrder);
        // Removed only after publishing, so a blocked spawn leaves the entry for the next attempt.
        closedVehicleNames.RemoveAt(0);
    }

    void TryDeployOpen()
    {
        if (openExamples.Count <= 0)
        {
            return;
        }

        string nameToSpawn = openExamples[0].name;
        Transform whereToSpawn = openExamples[0];

        RaycastHit hit;
        Vector3 backupPosition = dropLineCenter.position;
        Vector3 backupDirection = dropLineCenter.eulerAngles;
        if (Physics.Raycast(backupPosition + Vector3.up * 20f, Vector3.down, out hit, 50f, groundLayers))
        {
            backupPosition = hit.point;
        }

        var deployOrder = new Battlefield.CarrierDeployOrder() { LanderId = carrier.id, Name = nameToSpawn, BackupPosition = backupPosition, BackupDirection = backupDirection };
        
        // The placeholder is hidden before the real vehicle is published at its pose.
        openExamples[0].gameObject.SetActiveWithTest(false);
        List<Vector3> path = GetDropPath(whereToSpawn);
        Battlefield.PublishLanderProduceVehicle(whereToSpawn.position, whereToSpawn.rotation, nameToSpawn, carrier.GetTeam(), path, deployOrder);
        openExamples.RemoveAt(0);
    }

    /// <summary>
    /// Remaining vehicles for whichever mode is set, checked open first, or 0 if neither is.
    /// </summary>
    public int GetDeploymentAmount()
    {
        if (openCarrier)
        {
            return openExamples.Count;
        }
        if (closedCarrier)
        {
            return closedVehicleNames.Count;
        }
        return 0;
    }

    public bool HaveSomethingToDeploy()
    {
        if (openCarrier)
        {
            return openExamples.Count > 0;
        }

        // Reached for any carrier that is not open, whatever closedCarrier holds.
        return closedVehicleNames.Count > 0;
    }

    /// <summary>
    /// Drops entries from the front until at most size remain: 5 names with size 3 removes the
    /// first two. A size at or above the count changes nothing, and open placeholders removed this
    /// way are hidden.
    /// </summary>
    public void NetworkDeployedAmount(int size)
    {
        if (closedCarrier)
        {
            if (closedVehicleNames.Count <= 0)
            {
                return;
            }
            while (closedVehicleNames.Count > size)
            {
                closedVehicleNames.RemoveAt(0);
            }
        }
        else if (openCarrier)
        {
            if (openExamples.Count <= 0)
            {
                return;
            }
            while (openExamples.Count > size)
            {
                openExamples[0].gameObject.SetActiveWithTest(false);
                openExamples.RemoveAt(0);
            }
        }
    }

    public bool InDeployableState   //dont produce lander on backup assumptions unless it is a local deployment, last chance to produce lander without depending on master client
    {
        // True only between VehicleFortify and VehicleDead.
        get { return carrier != null; }
    }

    public void NetworkDeployOrder(Battlefield.CarrierDeployOrder deployOrder)
    {
        if (InDeployableState)
        {
            // A ramp still lowering is snapped to its final angle before producing.
            if(rampLowering != null)
            {
                StopCoroutine(rampLowering);
                PutRampInFinalPosition();
            }
            ProduceAccordingToOrder(deployOrder);
        }
        else
        {
            Battlefield.LocalLanderBackupProduce(deployOrder);
        }
    }

    /// <summary>
    /// Produces the named vehicle if this carrier still holds it, removing that entry. Otherwise it
    /// hands the order to backup production. The closed branch takes the team from the order; the
    /// open branch takes it from the carrier.
    /// </summary>
    void ProduceAccordingToOrder(Battlefield.CarrierDeployOrder deployOrder)
    {
        if (closedCarrier)
        {
            // Remove takes out only the first matching name and reports whether one was found.
            if (closedVehicleNames.Remove(deployOrder.Name))
            {
                string vehicleName = deployOrder.Name;
                Transform whereToSpawn = closedSpawnPoint;
                List<Vector3> path = GetDropPath(whereToSpawn);
                Battlefield.LocalLanderProduceVehicle(whereToSpawn.position, whereToSpawn.rotation, vehicleName, deployOrder.Team, path, deployOrder.VehicleId);
            }
            else
            {
                Battlefield.LocalLanderBackupProduce(deployOrder);
            }
        }
        else if (openCarrier)
        {
            if (openExamples.Exists(ex => ex.name == deployOrder.Name))
            {
                int found = openExamples.FindIndex(ex => ex.name == deployOrder.Name);
                string vehicleName = deployOrder.Name;
                Transform whereToSpawn = openExamples[found];

                openExamples[found].gameObject.SetActiveWithTest(false);
                List<Vector3> path = GetDropPath(whereToSpawn); //temporary without offset
                Battlefield.LocalLanderProduceVehicle(whereToSpawn.position, whereToSpawn.rotation, vehicleName, carrier.GetTeam(), path, deployOrder.VehicleId);
                openExamples.RemoveAt(found);
            }
            else
            {
                Battlefield.LocalLanderBackupProduce(deployOrder);
            }
        }
    }

    /// <summary>
    /// Must run before any deployment: it sets the carrier and starts the first-deploy timer.
    /// </summary>
    public void VehicleFortify()
    {
        carrier = GetComponent<Vehicle>();
        nextDeployCheck = Time.time + startDeployIn;
        if (deployRamp)
        {
            rampLowering = StartCoroutine(StartRampDeployment());
        }
    }

    public void VehicleDead()
    {
        carrier = null;
    }

    /// <summary>
    /// Lowers the ramp linearly from 0 to rampAngleX over startDeployIn seconds: with 29.15 and 10,
    /// it is at 14.575 after 5 seconds. A zero duration skips the loop and sets the final angle.
    /// </summary>
    IEnumerator StartRampDeployment()
    {
        float deployTill = Time.time + startDeployIn;
        while(Time.time < deployTill)
        {
            float currentRampAngle = rampAngleX - (deployTill - Time.time) * (rampAngleX / startDeployIn);
            rampTransform.localEulerAngles = new Vector3(currentRampAngle, 0f, 0f);
            yield return null;
        }
        PutRampInFinalPosition();
        rampLowering = null;
    }

    void PutRampInFinalPosition()
    {
        rampTransform.localEulerAngles = new Vector3(rampAngleX, 0f, 0f);
    }
}
