/*
 * Each frame, casts the player's aim ray from the camera through the screen point at the HUD's
 * aim-centre height and publishes the result in static fields (aim point and layer, the ray's
 * angle off screen centre, and a separate unmasked far aim point), so other code reads them
 * without holding a reference. Alongside this it keeps a single static locked enemy helicopter.
 * While locked, the aim distance follows the target and the lock drops on death or after enough
 * time outside a 30° sector. While unlocked, a direct hit or a periodic sphere sweep can lock one.
 * ToggleLocking goes through the Instance that Start sets, so Start must run first.
 */
using JetBrains.Annotations;
using UnityEngine;
using CombatHelicopters.Common;

using CombatHelicopters.Client;
using CombatHelicopters.HUD.Game;
using CombatHelicopters.HeliborneCommon.Utils.Extensions;

[Beebyte.Obfuscator.SkipRename]
public class CameraAim : MonoBehaviour
{
    /// <summary>
    /// Aim point for this frame: the ray hit point, or a point at CheckLayerDistance along the ray.
    /// </summary>
    public static Vector3 Aim = Vector3.zero;
    public static int AimLayer = 0;
    public static float AimAngle = 0;
    public static Vector3 ActualAim = Vector3.zero;
    public static int ActualLayer = 0;

    public static bool FriendlyBody = false;
    /// <summary>
    /// Length of the main aim ray; set from the locked target's distance, by CycleAimDistance, and
    /// eased back to the default while nothing is locked.
    /// </summary>
    public static float CheckLayerDistance = 1400;
    public static float DefaultCheckLayerDistance = 1400;
    private static float MaximumLockingSector = 30f;
    private static float DefaultTimeToDropTarget = 1.5f;

    public static Vector3 FarAim = Vector3.zero;
    public static int FarAimLayer = 0;
    public static float FarAimDistance = 2500;

    /// <summary>
    /// The sweep fills at most 8 hits; any beyond that are dropped.
    /// </summary>
    private RaycastHit[] helicopterTargets = new RaycastHit[8];
    private float nextAutoTargetCooldown = 0.1f;

    private static float timeToDropTarget = DefaultTimeToDropTarget;

    public static Ray ViewerRay;

    private static CameraAim Instance;

    void Start()
    {
        camera = GetComponent<Camera>();
        Instance = this;
    }

    private Camera camera;

    private static PhotonHelicopterBase lockedTarget;

    public static bool IsHelicopterLocked(PhotonHelicopterBase phb)
    {
        return lockedTarget != null && lockedTarget == phb;
    }

    private float nextAutoTargetCheck = 0f;

    void Update()
    {
        if (IngameHUD.Ref == null)
            return;
        // The y coordinate is a fraction of screen height, e.g. AimCenterHeight 0.6 on a
        // 1080-pixel screen gives 648 pixels up from the bottom.
        ViewerRay = camera.ScreenPointToRay(new Vector2(Screen.width / 2f, IngameHUD.Ref.AimCenterHeight * Screen.height));

        Ray centerRay = camera.ScreenPointToRay(new Vector2(Screen.width / 2f, Screen.height / 2f));
        // Degrees between the aim ray and the screen-centre ray.
        AimAngle = Vector3.Angle(ViewerRay.direction, centerRay.direction);

        RaycastHit hit;
        int layer = 0;
        Vector3 target = Vector3.zero;

        if (lockedTarget != null)
        {
            var toTargetVector = lockedTarget.GetCenterPosition() - transform.position;
            // Distance has a floor of 70: a target 40 units away still gives 70.
            CheckLayerDistance = Mathf.Max(toTargetVector.magnitude, 70f);

            // While locked, Aim stays on the ray at the target's distance; the unmasked raycast,
            // which starts 20 units along the ray, only supplies the layer.
            target = ViewerRay.GetPoint(CheckLayerDistance);
            if (Physics.Raycast(ViewerRay.origin + ViewerRay.direction * 20, ViewerRay.direction, out hit, CheckLayerDistance))
            {
                layer = hit.collider.gameObject.layer;
            }

            Aim = target;
            AimLayer = layer;

            if (Mathf.Abs(Vector3.Angle(ViewerRay.direction, toTargetVector.normalized)) > MaximumLockingSector)
            {
                // The timer is not restored when the view returns into the sector, so outside time
                // adds up: 1.0 s outside, back in, then 0.5 s outside drops the lock.
                timeToDropTarget -= Time.deltaTime;
            }

            if (timeToDropTarget <= 0 || lockedTarget.IsDead())
                lockedTarget = null;
        }
        else
        {
            if (CheckLayerDistance != DefaultCheckLayerDistance)
            {
                // Eases back at 300 units per second, so from 100 to 1400 takes about 4.3 s.
                CheckLayerDistance = Mathf.MoveTowards(CheckLayerDistance, DefaultCheckLayerDistance, 300f * Time.deltaTime);
                if (Mathf.Approximately(CheckLayerDistance, DefaultCheckLayerDistance))
                {
                    // Snaps exactly, so the inequality test above stops firing.
                    CheckLayerDistance = DefaultCheckLayerDistance;
                }
            }
            
            if (Physics.Raycast(ViewerRay.origin + ViewerRay.direction * 20, ViewerRay.direction, out hit, CheckLayerDistance, (int)Helper.AimLayers))
            {
                layer = hit.collider.gameObject.layer;

                // Any direct hit on the aim layers postpones the sphere sweep, so it runs only
                // after 0.1 s without one.
                nextAutoTargetCheck = Time.time + nextAutoTargetCooldown;

                if (layer == UnityConstants.Layers.Helicopters)
                {
                    // A Helicopters-layer hit locks at once. The search accepts any team and then
                    // rejects the player's own. Death is not checked on this path.
                    PhotonHelicopterBase target_in_layer = Battlefield.FindPhotonHelicopter(hit.collider.attachedRigidbody.transform, EnhancedNationTeam.Unknown);
                    if (target_in_layer != null && target_in_layer.GetTeam() != PlayerData.CurrentTeam)
                    {
                        lockedTarget = target_in_layer;
                        timeToDropTarget = DefaultTimeToDropTarget;
                    }
                }
                target = hit.point;
            }
            else
            {
                target = ViewerRay.GetPoint(CheckLayerDistance);
            }

            if (Time.time > nextAutoTargetCheck)
            {
                nextAutoTargetCheck = Time.time + nextAutoTargetCooldown;
                // A direct hit above may already have locked a target this frame, so the sweep is
                // skipped then.
                if (lockedTarget == null)
                {
                    // A sphere of radius 40 starting 40 units along the ray and limited to the air
                    // target layers.
                    int found = Physics.SphereCastNonAlloc(ViewerRay.origin + ViewerRay.direction * 40, 40, ViewerRay.direction, helicopterTargets, CheckLayerDistance, (int)Helper.AirTargetLayers);
                    if (found > 0)
                    {
                        for (int i = 0, cnt = found; i < cnt; i++)
                        {
                            var targetHit = helicopterTargets[i];
                            // The helicopter lookup needs the rigidbody's transform, so colliders
                            // without one are skipped.
                            if (targetHit.collider.attachedRigidbody == null)
                                continue;
                            PhotonHelicopterBase targetHelicopter = Battlefield.FindPhotonHelicopter(targetHit.collider.attachedRigidbody.transform, PlayerData.CurrentEnemyTeam);
                            if (targetHelicopter != null && targetHelicopter.GetTeam() != PlayerData.CurrentTeam && !targetHelicopter.IsDead() && lockedTarget != targetHelicopter)
                            {
                                // The first valid hit locks; later hits replace it only if nearer
                                // the camera, so the nearest enemy in the sweep wins. Several
                                // colliders of the same helicopter are skipped by the inequality
                                // test.
                                if (lockedTarget == null)
                                {
                                    lockedTarget = targetHelicopter;
                                    timeToDropTarget = DefaultTimeToDropTarget;
                                }
                                else if (Vector3.Distance(transform.position, lockedTarget.GetCenterPosition())
                                         > Vector3.Distance(transform.position, targetHelicopter.GetCenterPosition()))
                                {
                                    lockedTarget = targetHelicopter;
                                    timeToDropTarget = DefaultTimeToDropTarget;
                                }
                            }
                        }
                    }
                }
            }

            Aim = target;
            AimLayer = layer;
        }
        
        // far aim
        int farAimLayer = 0;
        Vector3 farAimTarget = Vector3.zero;

        RaycastHit farAimHit;
        // Independent of the lock and of CheckLayerDistance, with no layer mask.
        if (Physics.Raycast(ViewerRay.origin + ViewerRay.direction * 20, ViewerRay.direction, out farAimHit,
                    FarAimDistance))
        {
            farAimTarget = farAimHit.point;
            farAimLayer = farAimHit.collider.gameObject.layer;
        }
        else
        {
            farAimTarget = ViewerRay.GetPoint(FarAimDistance);
        }

        FarAim = farAimTarget;
        FarAimLayer = farAimLayer;
    }

    public static void CycleAimDistance()
    {
        // Cycles 100, 200, 500, 900 and back to 100; any other value, such as the default 1400 or
        // one mid-easing, goes to 100.
        if (CheckLayerDistance == 100f)
        {
            CheckLayerDistance = 200f;
        }
        
        else if (CheckLayerDistance == 200f)
        {
            CheckLayerDistance = 500f;
        }
        else if (CheckLayerDistance == 500f)
        {
            CheckLayerDistance = 900f;
        }

        else
        {
            CheckLayerDistance = 100f;
        }
    }

    public static bool ToggleLocking()
    {
        return Instance.TryToggleLocking();
    }

    /// <summary>
    /// A second call while locked just unlocks and returns true. Otherwise it picks, among opposing
    /// helicopters within 800 units, the one with the smallest angle to the aim ray, and returns
    /// false if none lies within the 30° sector.
    /// </summary>
    private bool TryToggleLocking()
    {
        if (lockedTarget != null)
        {
            lockedTarget = null;
            return true;
        }

        // A team other than TeamA is treated as TeamB, so its enemies are TeamA.
        var targets = Battlefield.GetPhotonHelicoptersInRange(PlayerData.CurrentTeam == EnhancedNationTeam.TeamA ? EnhancedNationTeam.TeamB : EnhancedNationTeam.TeamA, transform.position, 800f);
        targets.RemoveAll((p) => {
            return Mathf.Abs(Vector3.Angle(ViewerRay.direction, (p.GetCenterPosition() - transform.position).normalized)) > MaximumLockingSector;
        });

        if (targets.Count > 0)
        {
            // Ascending by angle, so First is the target nearest the crosshair.
            targets.Sort((p1, p2) => AngleToTarget(p1).CompareTo(AngleToTarget(p2)));
            
            lockedTarget = targets.First();
            timeToDropTarget = DefaultTimeToDropTarget;
            return true;
        }

        return false;
    }

    private float AngleToTarget(PhotonHelicopterBase phb)
    {
        // Angle in degrees, from 0 to 180, between the aim ray and the direction to the target's
        // centre.
        return Mathf.Abs(Vector3.Angle(ViewerRay.direction, (phb.GetCenterPosition() - transform.position).normalized));
    }
}
