/*
 * Holds the vehicles a carrier will unload and releases them one at a time. Closed carriers spawn
 * named vehicles at a spawn point, and open carriers replace visible example transforms.
 * VehicleFortify starts the timer and an optional ramp animation. After that, the leading client's
 * Update publishes one deploy every deployCooldown seconds with a ground-snapped backup order.
 * Other clients act on NetworkDeployOrder and NetworkDeployedAmount, falling back to Battlefield's
 * backup produce when they cannot match the order, and VehicleDead stops all deployment.
 */
using System.Collections.Generic;
using CombatHelicopters.Client;
using UnityEngine;
using Beebyte.Obfuscator;
using CombatHelicopters.Common;

[SkipRename]
public class VehicleCarrier : MonoBehaviour {
    [SkipRename] public bool closedCarrier = true;
    [SkipRename] public Transform dropLineCenter;
    [SkipRename] public Transform closedSpawnPoint;
    [SkipRename] public List<string> closedVehicleNames;
    [SkipRename] public bool openCarrier = false;
    [SkipRename] public List<Transform> openExamples;
    /// <summary>
    /// Layers hit by the downward ray that snaps the backup drop position to the ground.
    /// </summary>
    private int groundLayers = UnityConstants.Layers.GroundMask;
    [SkipRename] public bool deployAfterFortify = true;
    [SkipRename] public float startDeployIn = 10f;
    [SkipRename] public bool deployRamp = false;
    [SkipRename] public float rampAngleX = 29.15f;
    [SkipRename] public Transform rampTransform;
    private float deployCooldown = 5f; //not very good idea to change - please do not any vehicle with quantity carrier right after deployment
    /// <summary>
    /// 0 means VehicleFortify has not run yet, and Update waits for it.
    /// </summary>
    private float nextDeployCheck = 0f;
    /// <summary>
    /// Handle of the running ramp coroutine. It is null once the ramp has finished.
    /// </summary>
    private Coroutine rampLowering;
    /// <summary>
    /// Set by VehicleFortify and cleared by VehicleDead. While it is null the carrier cannot
    /// deploy.
    /// </summary>
    private Vehicle carrier;

    private void Start() {
        // Tells other components on this GameObject about the carrier. It raises no error if none
        // handles the message.
        gameObject.SendMessage("AcknowledgeCarrier", SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// Closed carriers go from the spawn point to the drop line centre. Open carriers go from the
    /// unit along its forward to the point level with the centre. For example, a unit at (0,0,0)
    /// facing +Z with the centre at (5,0,20) gets (0,0,0)→(0,0,20). Closed is checked first, and
    /// the result is null if neither flag is set.
    /// </summary>
    public List<Vector3> GetDropPath(Vector3 dropPosition, Vector3 dropForward) {
        if (closedCarrier) {
            var path = new List<Vector3>();
            path.Add(closedSpawnPoint.position);
            path.Add(dropLineCenter.position);
            return path;
        }
        if (openCarrier) {
            Vector3 projection = Vector3.Project(dropLineCenter.position - dropPosition, dropForward);
            var path = new List<Vector3>();
            path.Add(dropPosition);
            path.Add(dropPosition + projection);
            return path;
        }
        return null;
    }

    public List<Vector3> GetDropPath(Transform dropUnit) {
        return GetDropPath(dropUnit.position, dropUnit.forward);
    }

    private void Update() {
        if (!Battlefield.IsLeading()) {
            return;
        }

        // Nothing happens before fortify or while the cooldown runs.
        if (nextDeployCheck == 0f || Time.time < nextDeployCheck) {
            return;
        }

        // One vehicle per cooldown. With startDeployIn 10 and a cooldown of 5, tries come 10, 15
        // and 20 s after fortify.
        nextDeployCheck = Time.time + deployCooldown;
        if (carrier == null) {
            return;
        }

        if (closedCarrier) {
            TryDeployClosed();
            return;
        }

        if (openCarrier) {
            TryDeployOpen();
        }
    }

    /// <summary>
    /// Deploys the first name in the list, but only if a 4×4×10 box just above the spawn point is
    /// free of colliders. If it is blocked, the try waits for the next check and the list stays the
    /// same.
    /// </summary>
    private void TryDeployClosed() {
        if (closedVehicleNames.Count == 0) {
            return;
        }
        string name = closedVehicleNames[0];
        Transform spawn = closedSpawnPoint;
        Vector3 halfExtents = new Vector3(2f, 2f, 5f);
        if (Physics.CheckBox(spawn.position + Vector3.up * halfExtents.y, halfExtents, spawn.rotation)) {
            Debug.Log("TryDeployClosed cant spawn, checbox found something inside checkbox");
            return;
        }
        
        RaycastHit ray;
        // Backup spot for Battlefield's backup produce: the drop line centre projected onto ground
        // found between 20 units above and 30 below it.
        Vector3 backupPosition = dropLineCenter.position;
        Vector3 backupDirection = dropLineCenter.eulerAngles;
        if (Physics.Raycast(backupPosition + Vector3.up * 20f, Vector3.down, out ray, 50f, groundLayers)) {
            backupPosition = ray.point;
        }
        Battlefield.CarrierDeployOrder order = new Battlefield.CarrierDeployOrder() {
            LanderId = carrier.id,
            Name = name,
            BackupPosition = backupPosition,
            BackupDirection = backupDirection
        };
        List<Vector3> path = GetDropPath(spawn);
        Battlefield.PublishLanderProduceVehicle(spawn.position, spawn.rotation, name, carrier.GetTeam(), path, order);
        // The name is removed only after the publish, so a blocked spawn keeps it queued.
        closedVehicleNames.RemoveAt(0);
    }

    /// <summary>
    /// Same as TryDeployClosed without the overlap check. The example is hidden so that the
    /// produced vehicle takes its place.
    /// </summary>
    private void TryDeployOpen() {
        if (openExamples.Count == 0) {
            return;
        }
        string name = openExamples[0].name;
        Transform prefab = openExamples[0];
        RaycastHit ray;
        Vector3 backupPosition = dropLineCenter.position;
        Vector3 backupDirection = dropLineCenter.eulerAngles;
        if (Physics.Raycast(backupPosition + Vector3.up * 20f, Vector3.down, out ray, 50f, groundLayers)) {
            backupPosition = ray.point;
        }
        Battlefield.CarrierDeployOrder order = new Battlefield.CarrierDeployOrder() {
            LanderId = carrier.id,
            Name = name,
            BackupPosition = backupPosition,
            BackupDirection = backupDirection
        };
        prefab.gameObject.SetActive(false);
        List<Vector3> path = GetDropPath(prefab);
        Battlefield.PublishLanderProduceVehicle(prefab.position, prefab.rotation, name, carrier.GetTeam(), path, order);
        openExamples.RemoveAt(0);
    }

    /// <summary>
    /// Open is checked before closed here, while GetDropPath checks closed first.
    /// </summary>
    public int GetDeploymentAmount() {
        if (openCarrier) {
            return openExamples.Count;
        }

        if (closedCarrier) {
            return closedVehicleNames.Count;
        }

        return 0;
    }

    public bool HaveSomethingToDeploy() {
        if (openCarrier) {
            return openExamples.Count > 0;
        }

        // Falls back to the closed list whenever the carrier is not open.
        return closedVehicleNames.Count > 0;
    }

    /// <summary>
    /// Drops entries from the front until size remain, so closed names [A,B,C] with size 1 leave
    /// [C]. Open examples are hidden as they are dropped. Empty lists are left as they are.
    /// </summary>
    public void NetworkDeployedAmount(int size) {
        if (closedCarrier) {
            if (closedVehicleNames.Count > 0) {
                while (closedVehicleNames.Count > size) {
                    closedVehicleNames.RemoveAt(0);
                }
                return;
            } else {
                //there is nothing we can do to replicate clients... :/
            }
        } else if (openCarrier) {
            if (openExamples.Count > 0) { //we start on ToDeploy status
                while (openExamples.Count > size) {
                    openExamples[0].gameObject.SetActive(false);
                    openExamples.RemoveAt(0);
                }
            } else {
                //this situation is too complex, most likely reason - multiple deaths before Fortify are completed, so there are none 
            }
        }
    }
    /// <summary>
    /// A ramp still lowering is snapped to its end before the vehicle is produced. Before fortify
    /// or after death, the backup produce is used instead.
    /// </summary>
    public void NetworkDeployOrder(Battlefield.CarrierDeployOrder deployOrder) {
        if (InDeployableState) {
            if (rampLowering != null) {
                StopCoroutine(rampLowering);
                PutRampInFinalPosition();
            }
            ProduceAccordingToOrder(deployOrder);
        } else {
            Battlefield.LocalLanderBackupProduce(deployOrder);
        }
    }

    /// <summary>
    /// Produces the named vehicle locally if it is still queued and removes it from the queue.
    /// Closed carriers take the team from the order, open carriers from the carrier. An unknown
    /// name goes to backup produce.
    /// </summary>
    private void ProduceAccordingToOrder(Battlefield.CarrierDeployOrder deployOrder) {
        if (closedCarrier) {
            if (closedVehicleNames.Remove(deployOrder.Name)) {
                string name = deployOrder.Name;
                Transform prefab = closedSpawnPoint;
                List<Vector3> path = GetDropPath(prefab);
                Battlefield.LocalLanderProduceVehicle(prefab.position, prefab.rotation, name, (EnhancedNationTeam)deployOrder.Team, path, deployOrder.VehicleId);
            } else {
                Battlefield.LocalLanderBackupProduce(deployOrder);
            }
        } else if (openCarrier) {
            if (openExamples.Exists(ex => ex.name == deployOrder.Name)) {
                int index = openExamples.FindIndex(ex => ex.name == deployOrder.Name);
                string name = deployOrder.Name;
                Transform prefab = openExamples[index];
                prefab.gameObject.SetActive(false);
                List<Vector3> path = GetDropPath(prefab);
                Battlefield.LocalLanderProduceVehicle(prefab.position, prefab.rotation, name, carrier.GetTeam(), path, deployOrder.VehicleId);
                openExamples.RemoveAt(index);
            } else {
                Battlefield.LocalLanderBackupProduce(deployOrder);
            }
        }
    }

    public bool InDeployableState => carrier != null;
    
    /// <summary>
    /// Deployment starts startDeployIn seconds from now, and the ramp takes that same span to
    /// lower.
    /// </summary>
    public void VehicleFortify() {
        this.carrier = GetComponent<Vehicle>();
        this.nextDeployCheck = Time.time + startDeployIn;
        if (deployRamp) {
            rampLowering = StartCoroutine(StartRampDeployment());
        }
    }

    public void VehicleDead() {
        this.carrier = null;
    }
    private System.Collections.IEnumerator StartRampDeployment() {
        float deployTill = Time.time + startDeployIn;
        while (Time.time < deployTill) {
            // Linear from 0 to rampAngleX. With 29.15 over 10 s, the angle is 29.15 − 5 × 2.915 ≈
            // 14.6 after 5 s.
            float alpha = rampAngleX - (deployTill - Time.time) * (rampAngleX / startDeployIn);
            rampTransform.localEulerAngles = new Vector3(alpha, 0f, 0f);
            yield return null;
        }
        PutRampInFinalPosition();
        rampLowering = null;
    }
    private void PutRampInFinalPosition() {
        rampTransform.localEulerAngles = new Vector3(rampAngleX, 0f, 0f);
    }
}
