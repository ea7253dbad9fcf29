// This will be added to every Mission master

using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract partial class MissionMaster : MonoBehaviour
{
    /// <summary>
    /// Spawns one soldier per entry in soldierTypes on a rough ring around position and returns how
    /// many were placed. Each attempt picks a random distance between minRadius and maxRadius at
    /// the current angle, then tests the spot. An attempt that fails is not retried at the same
    /// angle; the loop simply moves on. The loop stops after soldierTypes.Count * 2 attempts, so
    /// the result can be lower than the list size. An empty list runs no attempts and returns 0.
    /// </summary>
    public int SpawnSoldiersAround(Vector3 position, float minRadius, float maxRadius, List<int> soldierTypes, int team, float invulnerableTill = 0f, float cleanupTimer = 0f)
    {
        //SpawnSoldiersAround and SpawnCasualties are similar but much different, do not merge them together
        var soldierAmount = soldierTypes.Count;
        // Dividing by half the count gives an average step of 720 / count degrees. For 4 soldiers
        // the step is 180, and each advance is drawn from 18 to 360 degrees.
        float angleStep = 360 / (soldierAmount / 2.0f);
        float startAngle = UnityEngine.Random.Range(0f, 360f);
        float currentAngle = startAngle;
        var tries = 0;
        var spawnedSoldiers = 0;
        // Both branches below add to tries, so every attempt counts, whether it succeeds or not.
        // With 3 types the loop ends after 6 attempts or 3 spawns, whichever comes first.
        while (tries < (soldierAmount * 2) && spawnedSoldiers < soldierAmount)
        {
            var rr = UnityEngine.Random.Range(minRadius, maxRadius);
            // The offset is horizontal at the chosen angle and radius, raised 201 units, so the
            // cast starts well above the terrain around the point.
            var dir = Quaternion.Euler(0f, currentAngle, 0f) * Vector3.forward * rr + Vector3.up * 201f;
            RaycastHit hit;
            var startPos = position + dir;
            var capsuleCastTail = startPos - Vector3.up * 1f;
            // A capsule of radius 6 is swept straight down for up to 400 units. Its width means a
            // spot is found only where a body of that size reaches the ground.
            if (Physics.CapsuleCast(startPos, capsuleCastTail, 6f, Vector3.down, out hit, 400f))
            {
                // The spot is accepted only when the surface is on layer 8 and its slope is under
                // 45 degrees from vertical-up. A 50-degree hillside is skipped.
                if (hit.collider.gameObject.layer == 8 && Vector3.Angle(hit.normal, Vector3.up) < 45)
                {
                    RaycastHit floor;
                    // A thin ray 0.7 units to the side checks the real floor height next to the
                    // capsule's contact. This ray has no layer filter, so it stops at the first
                    // collider of any kind.
                    if (Physics.Raycast(startPos + Vector3.left * 0.7f, Vector3.down, out floor, 500f))
                    {
                        // The capsule contact and the ray's floor must be within 5 units in
                        // height. A contact at y=10 with the floor at y=16 is rejected; with the
                        // floor at y=13 it is accepted.
                        if (Mathf.Abs(hit.point.y - floor.point.y) < 5f)
                        {
                            // Soldiers take the types in list order, so the nth spawn uses
                            // soldierTypes[n].
                            var index = soldierTypes.Count > spawnedSoldiers ? soldierTypes[spawnedSoldiers] : soldierTypes[spawnedSoldiers % soldierTypes.Count];
                            var variant = 0;
                            // Type 5 has its own variant rules. A non-zero default variant for
                            // this game wins. Otherwise, battle generation 2 or lower gives team 1
                            // variant 2 and any other team variant 1. Next, map_khost uses the
                            // mission-specific variant for teams other than the player's. In every
                            // other case team 1 gets 0 and other teams get 1.
                            if (index == 5)
                            {
                                var defaultVariant = PlayerData.GetDefaultSoldierVariantForThisGame(5, team);
                                if (defaultVariant != 0)
                                {
                                    variant = defaultVariant;
                                }
                                else if (PlayerData.BattleGeneration <= 2)
                                {
                                    if (team == 1)
                                    {
                                        variant = 2;
                                    }
                                    else
                                    {
                                        variant = 1;
                                    }
                                }
                                else if (PhotonLauncher.Ref.LoadedMapName == "map_khost" && team != PlayerTeam)
                                {
                                    variant = GetMissionSpecificSoldierVariant(index, team);
                                }
                                else
                                {
                                    if (team == 1)
                                    {
                                        variant = 0;
                                    }
                                    else
                                    {
                                        variant = 1;
                                    }
                                }
                            }
                            else
                            {
                                // Every type other than 5 takes its variant only from the
                                // mission-specific lookup.
                                variant = GetMissionSpecificSoldierVariant(index, team);
                            }

                            // Marks the accepted spot along the surface normal in the editor's
                            // scene view for 120 seconds.
                            Debug.DrawLine(hit.point, hit.point + 40f * hit.normal, Color.red, 120);
                            // The soldier faces a random yaw. The accepted hit point is passed as
                            // both position arguments.
                            Battlefield.LocalSoldierDrop(hit.point, hit.point, Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f), team, index, 0, variant, invulnerableTill, cleanupTimer);
                            spawnedSoldiers++;
                        }
                    }
                }
                tries++;
            }
            else
            {
                tries++;
            }

            // The angle advances by a random 0.1 to 2 steps, so spawns spread unevenly around the
            // circle. Because it can exceed 360, the angle may wrap past its start.
            currentAngle += UnityEngine.Random.Range(0.1f * angleStep, 2 * angleStep);
        }

        return spawnedSoldiers;
    }
    /// <summary>
    /// Drops 2 to 4 casualties, since the integer Random.Range excludes its upper bound. They land
    /// between 5 units and maxRadius from the point.
    /// </summary>
    private List<WarriorController> SpawnCasualtiesAround(Vector3 around, float maxRadius, int team)
    {
        var amount = UnityEngine.Random.Range(2, 5);
        return SpawnCasualties(around, 5f, maxRadius, amount, team);
    }
    /// <summary>
    /// Sets the casualty count from the sandbox difficulty and drops them inside the landing zone.
    /// Difficulty 2 gives 8 to 10, 3 gives 12 to 16 and 4 gives 17 to 23. Any other value keeps the
    /// default of 4 to 6.
    /// </summary>
    private List<WarriorController> SpawnCasualtiesOnLZ(LandingZone lz, int team)
    {
        var amount = UnityEngine.Random.Range(4, 7);
        if (PlayerData.SandboxSettings.Difficulty == 2)
        {
            amount = UnityEngine.Random.Range(8, 11);
        }
        else if (PlayerData.SandboxSettings.Difficulty == 3)
        {
            amount = UnityEngine.Random.Range(12, 17);
        }
        else if (PlayerData.SandboxSettings.Difficulty == 4)
        {
            amount = UnityEngine.Random.Range(17, 24);
        }

        // For a zone radius of 100 these radii are 25 and 35. The larger one is passed as
        // minRadius, so each distance falls between 25 and 35 units from the zone's position.
        var outerRadius = 0.25f * lz.zoneRadius;
        var innerRadius = 0.35f * lz.zoneRadius;
        return SpawnCasualties(lz.transform.position, innerRadius, outerRadius, amount, team);
    }
    /// <summary>
    /// Uses the same ring search and ground tests as SpawnSoldiersAround. Every casualty is soldier
    /// type 0 with variant 0. Each one is placed at once through LocalSoldierImmediateDrop, with
    /// true as its final argument. The returned list holds one entry per successful drop. The
    /// attempt budget is soldierAmount * 2, so fewer than soldierAmount may come back. A count of 0
    /// returns an empty list.
    /// </summary>
    public List<WarriorController> SpawnCasualties(Vector3 position, float minRadius, float maxRadius, int soldierAmount, int team, float invulnerableTill = 0f)
    {
        // The average angular step is 720 / soldierAmount degrees. With 6 casualties it is 120,
        // and each advance falls between 12 and 240 degrees.
        float angleStep = 360 / (soldierAmount / 2.0f);
        float startAngle = UnityEngine.Random.Range(0f, 360f);
        float currentAngle = startAngle;
        var tries = 0;
        var spawnedSoldiers = new List<WarriorController>();
        while (tries < (soldierAmount * 2) && spawnedSoldiers.Count < soldierAmount)
        {
            var rr = UnityEngine.Random.Range(minRadius, maxRadius);
            var dir = Quaternion.Euler(0f, currentAngle, 0f) * Vector3.forward * rr + Vector3.up * 201f;
            RaycastHit hit;
            var startPos = position + dir;
            var capsuleCastTail = startPos - Vector3.up * 1f;
            // Same capsule sweep as the soldier spawner: radius 6, starting 201 units up, reaching
            // 400 units down.
            if (Physics.CapsuleCast(startPos, capsuleCastTail, 6f, Vector3.down, out hit, 400f))
            {
                if (hit.collider.gameObject.layer == 8 && Vector3.Angle(hit.normal, Vector3.up) < 45)
                {
                    RaycastHit floor;
                    if (Physics.Raycast(startPos + Vector3.left * 0.7f, Vector3.down, out floor, 500f))
                    {
                        // Rejects spots where the side ray's floor differs from the capsule
                        // contact by 5 units or more in height.
                        if (Mathf.Abs(hit.point.y - floor.point.y) < 5f)
                        {
                            var index = 0;
                            var variant = 0;

                            Debug.DrawLine(hit.point, hit.point + 20f * hit.normal, Color.red, 120);
                            // The soldier faces a random yaw, and the return value of the
                            // immediate drop is collected for the caller.
                            var soldier = Battlefield.LocalSoldierImmediateDrop(hit.point, hit.point, Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f), team, index, 0, variant, invulnerableTill, true);
                            spawnedSoldiers.Add(soldier);
                        }
                    }
                }
                tries++;
            }
            else
            {
                // A sweep that hits nothing is logged, then still counts as an attempt.
                Debug.Log("casualty no hit");
                tries++;
            }

            currentAngle += UnityEngine.Random.Range(0.1f * angleStep, 2 * angleStep);
        }

        return spawnedSoldiers;
    }

    /// <summary>
    /// Places one vehicle per prefab name around center at evenly spaced angles, starting from a
    /// random angle. Prefab q sits at startAngle + q * 360 / count. There is no retry: a prefab
    /// whose ray misses is skipped, and no result is returned. An empty list runs no iterations.
    /// </summary>
    public virtual void ProduceVehiclesTo(List<string> prefabs, int team, Transform center, float radius, float invulnerableTill = 0f, string path = "")
    {

        float angleStep = 360f / prefabs.Count;
        float startAngle = UnityEngine.Random.Range(0f, 360f);
        Debug.DrawLine(center.position, center.position + 20f * Vector3.up, Color.blue, 120);

        for (int q = 0, num = prefabs.Count; q < num; q++)
        {
            float currentAngle = startAngle + q * angleStep;
            // Distance is drawn from at least a quarter of radius, never below 10, up to radius.
            // For radius 100 it is 25 to 100; for radius 20 it is 10 to 20.
            var radiusRandom = UnityEngine.Random.Range(Mathf.Max(10f, 0.25f * radius), radius);
            Vector3 dir = Quaternion.Euler(0f, currentAngle, 0f) * Vector3.forward * radiusRandom + Vector3.up * 200f;
            // TransformPoint reads the offset in center's local space, so center's rotation and
            // scale change where the ray starts. The ray itself always points straight down in
            // world space.
            Ray ray = new Ray(center.TransformPoint(dir), Vector3.down);
            RaycastHit hit;
            // The ray starts 200 units above and reaches 300 units down. It has no layer filter,
            // so the vehicle lands on whatever collider it meets first.
            if (Physics.Raycast(ray, out hit, 300f))
            {

                Debug.DrawLine(hit.point, hit.point + 20f * hit.normal, Color.red, 120);
                // LookRotation with hit.normal as the up vector tilts the vehicle to match the
                // ground, while the random forward vector gives it a random heading.
                var localVehicleRotation = Quaternion.LookRotation(Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f) * Vector3.forward, hit.normal);
                var newVehicle = Battlefield.LocalDefensivePositionProduceVehicle(hit.point, localVehicleRotation, prefabs[q], team, path);

                // Invulnerability is applied only for a positive time; the default of 0 leaves the
                // vehicle as produced.
                if (invulnerableTill > 0f)
                {
                    newVehicle.SetInvulnerabilityTill(invulnerableTill);
                }
            }
        }
    }
    /// <summary>
    /// Places a single vehicle under point, facing lookDirection, and returns it. It returns null
    /// when another vehicle is within 3 units of point, or when the downward ray finds no ground.
    /// Unlike ProduceVehiclesTo, the vehicle is not tilted to the surface normal; its up direction
    /// comes from LookRotation's default.
    /// </summary>
    public virtual Vehicle ProduceVehicleAt(string prefab, int team, Vector3 point, Vector3 lookDirection, string path = "")
    {
        // check for place
        if (Battlefield.GetVehiclesInRange(point, 3f).Count > 0)
        {
            return null;
        }

        // Raycast 
        Vector3 rayInitPosition = point + Vector3.up * 200f;
        // The ray starts 200 units above point and is cast 300 units down, so ground up to 100
        // units below point is still found.
        Ray ray = new Ray(rayInitPosition, Vector3.down);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, 300f))
        {
            Debug.DrawLine(hit.point, hit.point + 20f * hit.normal, Color.red, 120);
            // Only lookDirection sets the facing; the hit normal plays no part here.
            var localVehicleRotation = Quaternion.LookRotation(lookDirection);
            var newVehicle = Battlefield.LocalDefensivePositionProduceVehicle(hit.point, localVehicleRotation, prefab, team, path);
            return newVehicle;
        }
        return null;
    }

    #region Abstract logic

    /// <summary>
    /// Groups a difficulty level with the start settings for both sides, the per-side unit setups,
    /// a simple start layout and the radius around landing zones, which defaults to 100.
    /// </summary>
    [Serializable, Beebyte.Obfuscator.SkipRename]
    public class DifficultySetting
    {
        /// <summary>
        /// Difficulty level to which the settings of this instance belong.
        /// </summary>
        public SandboxMissionDifficulty difficulty;
        public SideLZStartSetting playerSide;
        public SideLZStartSetting enemySide;
        public List<SideUnitSetting> units;
        public SimpleStartSetting simpleSides;
        public float LZSurroundRadius = 100f;
    }
    /// <summary>
    /// Describes how one side starts: which zones it holds by alias, and how many units go into
    /// four lines, defenses and posts.
    /// </summary>
    [Serializable, Beebyte.Obfuscator.SkipRename]
    public class SideLZStartSetting
    {
        /// <summary>
        /// Aliases of capture points that this side holds at the start.
        /// </summary>
        public List<string> specificallyCaptured;         //predefined zones (capture point aliases)
        public int firstLineAmount;
        public int secondLineAmount;
        public int thirdLineAmount;
        public int fourthLineAmount;
        public int defensesAmount;
        public int postAmount;
    }
    /// <summary>
    /// A simpler start layout that lists friendly and enemy landing zones by name. It also gives,
    /// for each side, counts of captured zones, posts and defenses.
    /// </summary>
    [Serializable, Beebyte.Obfuscator.SkipRename]
    public class SimpleStartSetting
    {
        public List<string> specificallyFriendlyLZs;
        public List<string> specificallyEnemyLZs;
        public int enemyCaptured;
        public int friendlyCaptured;
        public int enemyPosts;
        public int friendlyPosts;
        public int enemyDefenses;
        public int friendlyDefenses;
    }
    /// <summary>
    /// Unit setups for one side's small, big and boat posts; side defaults to 1.
    /// </summary>
    [Serializable, Beebyte.Obfuscator.SkipRename]
    public class SideUnitSetting
    {
        public int side = 1;
        public PostSetup smallPost;
        public PostSetup bigPost;
        public PostSetup boatPost;
    }
    [Serializable, Beebyte.Obfuscator.SkipRename]
    public class PostSetup
    {
        /// <summary>
        /// Amount of units for the post, stored as a Vector2; how its two components are read is
        /// decided by the code that uses this setup.
        /// </summary>
        public Vector2 unitAmount;
        /// <summary>
        /// Candidate units for the post, each with its own chance.
        /// </summary>
        public List<UnitChoice> choices;
    }
    [Serializable, Beebyte.Obfuscator.SkipRename]
    public class UnitChoice
    {
        public GameObject prefab;           //prefab of unit to instantiate
        /// <summary>
        /// Weight or chance with which this prefab is picked.
        /// </summary>
        public float chance;
    }
    
    /// <summary>
    /// Four unit kinds, each given as a Vector2 amount.
    /// </summary>
    [Serializable, Beebyte.Obfuscator.SkipRename]
    public class InfantryGroup
    {
        public Vector2 rifles;
        public Vector2 rpg;
        public Vector2 manpad;
        public Vector2 mg;
    }
    [Serializable, Beebyte.Obfuscator.SkipRename]
    public class ChatterAtTime
    {
        public string chatterCode;
        public float afterTime;
        public bool played;
    }


    /// <summary>
    /// Pairs a soldier type number with a chance value; both are set only through the constructor.
    /// </summary>
    public class SoldierChance
    {
        public int soldierType;
        public float chance;
        public SoldierChance(int t, float c)
        {
            soldierType = t;
            chance = c;
        }
    }


    /// <summary>
    /// Base for sandbox events. Execute performs the event against a mission master for a team. The
    /// localization members turn the event into a message, either directly or from network
    /// arguments. SandboxEventId is set by each subclass constructor to a value from 1 to 12. It
    /// must match the case in DecodeNetworkMessage that rebuilds that subclass's message.
    /// </summary>
    public abstract class SandboxEvent
    {
        /// <summary>
        /// Identifies the event type on the network; it is written under key "ev" and selects the
        /// case in DecodeNetworkMessage.
        /// </summary>
        public int SandboxEventId;

        /// <summary>
        /// Applies the event's effect for the given team, using the data captured when the event
        /// was constructed.
        /// </summary>
        public abstract void Execute(MissionMaster master, int team);

        #region Localization

        // Methods needed to restore the event from network, should be overriden by child classes
        /// <summary>
        /// Tells whether the event has a notification message
        /// </summary>
        public virtual bool HasMessage()
        {
            // Default for events with no notification; every subclass shown here overrides it to
            // return true.
            return false;
        }

        /// <summary>
        /// Returns the localized notification message of the event
        /// </summary>
        public virtual string GetEventMessage(bool positive)
        {
            // An empty string is the default when a subclass supplies no message.
            return string.Empty;
        }

        // Used to restore the hashtable message from network
        public ExitGames.Client.Photon.Hashtable GetNetworkMessage(bool positive)
        {
            // Keys: "t" marks the message as an event, "ev" is the event id, "si" the positive
            // flag and "ar" the argument strings. DecodeNetworkMessage reads "ev", "si" and "ar"
            // back.
            ExitGames.Client.Photon.Hashtable message = new ExitGames.Client.Photon.Hashtable();
            message.Add("t", "event");
            message.Add("ev", SandboxEventId);
            message.Add("si", positive);
            // Sent as a string array rather than a list, because DecodeNetworkMessage casts "ar"
            // back to string[].
            message.Add("ar", GetEventArguments(positive).ToArray());  // Network event variables

            return message;
        }

        // Used to restore the hashtable message from network
        public virtual List<string> GetEventArguments(bool positive)
        {
            // Default return for events with no parameters
            return new List<string>();
        }

        // Method is used to decode the restored message from outside
        public static string DecodeNetworkMessage(ExitGames.Client.Photon.Hashtable mes)
        {
            // "ev" must hold a boxed int and "si" a boxed bool; a value of another type makes
            // these casts throw.
            var eventType = (int)mes["ev"];
            var positive = (bool)mes["si"];

            List<string> networkArguments = new List<string>();
            // "ar" is optional; without it each handler gets an empty array.
            if (mes.ContainsKey("ar"))
            {
                networkArguments = new List<string>((string[])mes["ar"]);
            }

            // Each id maps to the static formatter of the subclass that sets that SandboxEventId.
            // The arguments fill the placeholders of its localized text in order.
            switch (eventType)
            {
                // Defense Point
                case 1:
                    return CaptureDefensePoint.GetEventMessageWithArguments(positive, networkArguments.ToArray());
                // Defense Post
                case 2:
                    return CaptureDefensePost.GetEventMessageWithArguments(positive, networkArguments.ToArray());
                // Attack Convoy
                case 3:
                    return EnemyVehicleAttack.GetEventMessageWithArguments(positive, networkArguments.ToArray());
                // Capture LZ
                case 4:
                    return CaptureLandingZone.GetEventMessageWithArguments(positive, networkArguments.ToArray());
                // Reinforce LZ
                case 5:
                    return ReinforceLandingZone.GetEventMessageWithArguments(positive, networkArguments.ToArray());
                // Send Tanks
                case 6:
                    return VehicleConvoyReinforcement.GetEventMessageWithArguments(positive, networkArguments.ToArray());
                // Outpost Conduct Attack
                case 7:
                    return EstablishAttackOutpost.GetEventMessageWithArguments(positive, networkArguments.ToArray());
                // Outpost Begin Attack
                case 8:
                    return AttackFromOutpost.GetEventMessageWithArguments(positive, networkArguments.ToArray());
                // Outpost Patrol
                case 9:
                    return PatrolFromOutpost.GetEventMessageWithArguments(positive, networkArguments.ToArray());
                // Ambush Landing Zone
                case 10:
                    return AmbushLandingZone.GetEventMessageWithArguments(positive, networkArguments.ToArray());
                // Cover Landing Zone
                case 11:
                    return CoverLandingZone.GetEventMessageWithArguments(positive, networkArguments.ToArray());
                // Destroy Defense Post
                case 12:
                    return DestroyDefensePost.GetEventMessageWithArguments(positive, networkArguments.ToArray());
            }

            // Event not recognized
            return "Decode sandbox event: event id not recognized";
        }
        #endregion
    }

    /// <summary>
    /// Event 1: captures the defense at a unit spawn for a team. Its message names one of the
    /// spawn's linked landing zones.
    /// </summary>
    public class CaptureDefensePoint : SandboxEvent
    {
        UnitSpawn atSpawn;

        public CaptureDefensePoint(UnitSpawn spawn)
        {
            SandboxEventId = 1;
            atSpawn = spawn;
        }

        public override void Execute(MissionMaster master, int team)
        {
            // The work is done by the master; the event only carries the spawn.
            master.CaptureLandingZoneDefense(atSpawn, team);
        }

        #region Localization section
        public override bool HasMessage()
        {
            return true;
        }

        public override string GetEventMessage(bool positive)
        {
            // Each call takes the Alias of whatever atSpawn.linkedLZ.Random() returns and puts it
            // into {0} of the positive or negative text.
            return positive
                ? string.Format(Localization.Get("Sandbox.Event.CaptureDefensePoint.Positive"), atSpawn.linkedLZ.Random().Alias)
                : string.Format(Localization.Get("Sandbox.Event.CaptureDefensePoint.Negative"), atSpawn.linkedLZ.Random().Alias);
        }

        public override List<string> GetEventArguments(bool positive)
        {
            // The single argument is a linked zone alias; on the receiving side it fills {0} of
            // the same localized text.
            return new List<string>
            {
                atSpawn.linkedLZ.Random().Alias
            };
        }

        public static string GetEventMessageWithArguments(bool positive, string[] stringParams)
        {
            // The string array is passed as the params argument of string.Format, so element 0
            // fills {0}, element 1 fills {1}, and so on.
            return positive
                ? string.Format(Localization.Get("Sandbox.Event.CaptureDefensePoint.Positive"), stringParams)
                : string.Format(Localization.Get("Sandbox.Event.CaptureDefensePoint.Negative"), stringParams);
        }
        #endregion
    }

    /// <summary>
    /// Event 2: captures a post defense at a unit spawn. Its message has no arguments.
    /// </summary>
    public class CaptureDefensePost : SandboxEvent
    {
        UnitSpawn atSpawn;

        public CaptureDefensePost(UnitSpawn spawn)
        {
            SandboxEventId = 2;
            atSpawn = spawn;
        }

        public override void Execute(MissionMaster master, int team)
        {
            // The capture itself runs in the master's CapturePostDefense.
            master.CapturePostDefense(atSpawn, team);
        }

        #region Localization section
        // Initial message with friendlyNotification display or not
        public override bool HasMessage()
        {
            return true;
        }

        // Event Message
        public override string GetEventMessage(bool positive)
        {
            // Only the positive flag selects the text; there are no placeholders to fill.
            return positive
                ? Localization.Get("Sandbox.Event.CaptureDefensePost.Positive")
                : Localization.Get("Sandbox.Event.CaptureDefensePost.Negative");
        }

        // Returns event arguments as list of strings or empty list of no arguments for the event
        public override List<string> GetEventArguments(bool positive)
        {
            return new List<string>();
        }

        /// <summary>
        /// Arguments are ignored since nothing need to be passed for current message
        /// </summary>
        public static string GetEventMessageWithArguments(bool positive, string[] stringParams)
        {
            // Returns the same text as GetEventMessage, so local and network messages match.
            return positive
                ? Localization.Get("Sandbox.Event.CaptureDefensePost.Positive")
                : Localization.Get("Sandbox.Event.CaptureDefensePost.Negative");
        }
        #endregion
    }
    /// <summary>
    /// Event 12: destroys a post defense, but only when the spawn is an InfantryUnitSpawn.
    /// </summary>
    public class DestroyDefensePost : SandboxEvent
    {
        UnitSpawn atSpawn;

        public DestroyDefensePost(UnitSpawn spawn)
        {
            SandboxEventId = 12;
            atSpawn = spawn;
        }

        public override void Execute(MissionMaster master, int team)
        {
            // Any other kind of spawn makes Execute do nothing.
            if (atSpawn is InfantryUnitSpawn)
            {
                master.DestroyPostDefense(atSpawn, team);
            }
        }

        #region Localization section
        // Initial message with friendlyNotification display or not
        public override bool HasMessage()
        {
            return true;
        }

        // Event Message
        public override string GetEventMessage(bool positive)
        {
            return positive
                ? Localization.Get("Sandbox.Event.DestroyDefensePost.Positive")
                : Localization.Get("Sandbox.Event.DestroyDefensePost.Negative");
        }

        // Returns event arguments as list of strings or empty list of no arguments for the event
        public override List<string> GetEventArguments(bool positive)
        {
            return new List<string>();
        }

        /// <summary>
        /// Arguments are ignored since nothing need to be passed for current message
        /// </summary>
        public static string GetEventMessageWithArguments(bool positive, string[] stringParams)
        {
            return positive
                ? Localization.Get("Sandbox.Event.DestroyDefensePost.Positive")
                : Localization.Get("Sandbox.Event.DestroyDefensePost.Negative");
        }
        #endregion
    }

    /// <summary>
    /// Event 3: sends an attack convoy from a convoy zone to a landing zone. Its message names the
    /// target zone.
    /// </summary>
    public class EnemyVehicleAttack : SandboxEvent
    {
        ConvoyZone czFrom;
        LandingZone lzTo;

        public EnemyVehicleAttack(ConvoyZone from, LandingZone to)
        {
            SandboxEventId = 3;
            czFrom = from;
            lzTo = to;
        }

        public override void Execute(MissionMaster master, int team)
        {
            // The master and team are not used; the convoy zone produces the convoy with a null
            // prefab list and 0.
            czFrom.ProduceAttackConvoyTo(lzTo, null, 0);
        }

        #region Localization section
        public override bool HasMessage()
        {
            return true;
        }

        // Event Message
        public override string GetEventMessage(bool positive)
        {
            // The target zone's Alias fills {0}.
            return positive
                ? string.Format(Localization.Get("Sandbox.Event.EnemyVehicleAttack.Positive"), lzTo.Alias)
                : string.Format(Localization.Get("Sandbox.Event.EnemyVehicleAttack.Negative"), lzTo.Alias);
        }

        // Returns event arguments as list of strings or empty list of no arguments for the event
        public override List<string> GetEventArguments(bool positive)
        {
            return new List<string>
            {
                lzTo.Alias
            };
        }

        public static string GetEventMessageWithArguments(bool positive, string[] stringParams)
        {
            return positive
                ? string.Format(Localization.Get("Sandbox.Event.EnemyVehicleAttack.Positive"), stringParams)
                : string.Format(Localization.Get("Sandbox.Event.EnemyVehicleAttack.Negative"), stringParams);
        }
        #endregion
    }

    /// <summary>
    /// Event 4: makes the master capture a landing zone for the team. Its message names the zone.
    /// </summary>
    public class CaptureLandingZone : SandboxEvent
    {
        LandingZone landingZone;

        public CaptureLandingZone(LandingZone lz)
        {
            SandboxEventId = 4;
            landingZone = lz;
        }

        public override void Execute(MissionMaster master, int team)
        {
            // Passes true and 0 as the last two arguments of CaptureLZ.
            master.CaptureLZ(landingZone, team, true, 0f);
        }

        #region Localization section

        // Initial message with friendlyNotification display or not
        public override bool HasMessage()
        {
            return true;
        }

        // Event Message
        public override string GetEventMessage(bool positive)
        {
            return positive
                ? string.Format(Localization.Get("Sandbox.Event.CaptureLandingZone.Positive"), landingZone.Alias)
                : string.Format(Localization.Get("Sandbox.Event.CaptureLandingZone.Negative"), landingZone.Alias);
        }

        // Returns event arguments as list of strings or empty list of no arguments for the event
        public override List<string> GetEventArguments(bool positive)
        {
            return new List<string>
            {
                landingZone.Alias
            };
        }

        public static string GetEventMessageWithArguments(bool positive, string[] stringParams)
        {
            return positive
                ? string.Format(Localization.Get("Sandbox.Event.CaptureLandingZone.Positive"), stringParams)
                : string.Format(Localization.Get("Sandbox.Event.CaptureLandingZone.Negative"), stringParams);
        }
        #endregion
    }

    /// <summary>
    /// Event 5 runs the same CaptureLZ call as event 4 with the same arguments. It differs only in
    /// its id and localized texts.
    /// </summary>
    public class ReinforceLandingZone : SandboxEvent
    {
        LandingZone landingZone;

        public ReinforceLandingZone(LandingZone lz)
        {
            SandboxEventId = 5;
            landingZone = lz;
        }

        public override void Execute(MissionMaster master, int team)
        {
            // Same call as CaptureLandingZone.Execute.
            master.CaptureLZ(landingZone, team, true, 0f);
        }

        #region Localization section
        public override bool HasMessage()
        {
            return true;
        }
        public override string GetEventMessage(bool positive)
        {
            return positive
                ? string.Format(Localization.Get("Sandbox.Event.ReinforceLandingZone.Positive"), landingZone.Alias)
                : string.Format(Localization.Get("Sandbox.Event.ReinforceLandingZone.Negative"), landingZone.Alias);
        }

        // Returns event arguments as list of strings or empty list of no arguments for the event
        public override List<string> GetEventArguments(bool positive)
        {
            return new List<string>
            {
                landingZone.Alias
            };
        }

        public static string GetEventMessageWithArguments(bool positive, string[] stringParams)
        {
            return positive
                ? string.Format(Localization.Get("Sandbox.Event.ReinforceLandingZone.Positive"), stringParams)
                : string.Format(Localization.Get("Sandbox.Event.ReinforceLandingZone.Negative"), stringParams);
        }
        #endregion
    }

    /// <summary>
    /// Event 6: sends a convoy to a landing zone. Under a COIN mission master the convoy is built
    /// from that master's vehicle list; otherwise a null list is passed.
    /// </summary>
    public class VehicleConvoyReinforcement : SandboxEvent
    {
        ConvoyZone czFrom;
        LandingZone lzTo;

        public VehicleConvoyReinforcement(ConvoyZone from, LandingZone to)
        {
            SandboxEventId = 6;
            czFrom = from;
            lzTo = to;
        }

        public override void Execute(MissionMaster master, int team)
        {
            if (master is COINMissionMaster)
            {
                // Counts the free vehicle fortify positions at the target zone for the team, so
                // the convoy is built to fill those positions.
                var freePositions = Battlefield.GetAmountOfFreeVehicleFortifyPositions(lzTo, team);
                // The cast is safe only because of the type check above; the prefab list is built
                // for exactly freePositions slots.
                var prefabsList = ((COINMissionMaster)master).CreateFriendlyConvoyVehicles(freePositions);
                czFrom.ProduceAttackConvoyTo(lzTo, prefabsList, 0);
            }
            else
            {
                // Non-COIN masters pass a null list, as EnemyVehicleAttack does.
                czFrom.ProduceAttackConvoyTo(lzTo, null, 0);
            }
        }
        #region Localization section
        public override bool HasMessage()
        {
            return true;
        }
        public override string GetEventMessage(bool positive)
        {
            // Uses the VehicleConvoy keys, not ones named after the class, and fills {0} with the
            // target zone's Alias.
            return positive
                ? string.Format(Localization.Get("Sandbox.Event.VehicleConvoy.Positive"), lzTo.Alias)
                : string.Format(Localization.Get("Sandbox.Event.VehicleConvoy.Negative"), lzTo.Alias);
        }

        // Returns event arguments as list of strings or empty list of no arguments for the event
        public override List<string> GetEventArguments(bool positive)
        {
            return new List<string>
            {
                lzTo.Alias
            };
        }

        public static string GetEventMessageWithArguments(bool positive, string[] stringParams)
        {
            return positive
                ? string.Format(Localization.Get("Sandbox.Event.VehicleConvoy.Positive"), stringParams)
                : string.Format(Localization.Get("Sandbox.Event.VehicleConvoy.Negative"), stringParams);

        }
        #endregion
    }

    /// <summary>
    /// Event 7: captures a vehicle outpost for a team. Its message gives the outpost's map grid
    /// position as two arguments.
    /// </summary>
    public class EstablishAttackOutpost : SandboxEvent
    {
        private UnitSpawn atSpawn;

        public EstablishAttackOutpost(UnitSpawn outpost)
        {
            SandboxEventId = 7;
            atSpawn = outpost;
        }

        public override void Execute(MissionMaster master, int team)
        {
            // An InfantryOutpost only logs an error. A VehicleOutpost is captured by the master.
            // Any other spawn type does nothing.
            if (atSpawn is InfantryOutpost)
            {
                Debug.LogErrorFormat("EstablishAttackOutpost not implemented for InfantryOutpost");
            }
            else if (atSpawn is VehicleOutpost)
            {
                master.CaptureOutpost((VehicleOutpost)atSpawn, team);
            }
        }
        #region Localization section
        public override bool HasMessage()
        {
            return true;
        }
        public override string GetEventMessage(bool positive)
        {
            // Grid coordinates come from the map HUD, so this needs IngameHUD.Ref and its MapHUD
            // to exist when called.
            var gridCoordinates = IngameHUD.Ref.MapHUD.GetMapGridCoordinates(atSpawn.transform.position, false);

            // The grid x value fills {0} and the grid y value fills {1}.
            return positive
                ? string.Format(Localization.Get("Sandbox.Event.EstablishAttackOutpost.Positive"), gridCoordinates.x.ToString(), gridCoordinates.y.ToString())
                : string.Format(Localization.Get("Sandbox.Event.EstablishAttackOutpost.Negative"), gridCoordinates.x.ToString(), gridCoordinates.y.ToString());
        }

        protected Vector2 GetGridCoordinates(bool positive)
        {
            // Reads the same grid position as GetEventMessage; the positive flag does not change
            // the result.
            return IngameHUD.Ref.MapHUD.GetMapGridCoordinates(atSpawn.transform.position, false);
        }
        public override List<string> GetEventArguments(bool positive)
        {
            var gridCoordinates = GetGridCoordinates(positive);
            // Both coordinates are sent as strings. A receiver given "3" and "7" formats them into
            // {0} and {1}, giving the same text the sender showed.
            return new List<string>
            {
                gridCoordinates.x.ToString(),
                gridCoordinates.y.ToString()
            };
        }

        public static string GetEventMessageWithArguments(bool positive, string[] stringParams)
        {
            return positive
                ? string.Format(Localization.Get("Sandbox.Event.EstablishAttackOutpost.Positive"), stringParams)
                : string.Format(Localization.Get("Sandbox.Event.EstablishAttackOutpost.Negative"), stringParams);
        }
        #endregion
    }


    /// <summary>
    /// Event 8: sends one convoy from a vehicle outpost to a landing zone. Its message names the
    /// zone.
    /// </summary>
    public class AttackFromOutpost : SandboxEvent
    {
        UnitSpawn fromSpawn;
        LandingZone toLZ;

        public AttackFromOutpost(UnitSpawn outpost, LandingZone landingZone)
        {
            SandboxEventId = 8;
            fromSpawn = outpost;
            toLZ = landingZone;
        }

        public override void Execute(MissionMaster master, int team)
        {
            // An InfantryOutpost only logs an error, and any other non-vehicle spawn does nothing.
            if (fromSpawn is InfantryOutpost)
            {
                Debug.LogErrorFormat("AttackFromOutpost not implemented from InfantryOutpost");
            }
            else if (fromSpawn is VehicleOutpost)
            {
                var vehicleOutpost = (VehicleOutpost)fromSpawn;
                // Passes the target zone, unlike PatrolFromOutpost, which passes null.
                master.SpawnOneConvoyFromOutpost(vehicleOutpost, team, toLZ);
            }
        }
        #region Localization section
        public override bool HasMessage()
        {
            return true;
        }
        public override string GetEventMessage(bool positive)
        {
            // The target zone's Alias fills {0}.
            return positive
                ? string.Format(Localization.Get("Sandbox.Event.AttackFromOutpost.Positive"), toLZ.Alias)
                : string.Format(Localization.Get("Sandbox.Event.AttackFromOutpost.Negative"), toLZ.Alias);
        }

        // Returns event arguments as list of strings or empty list of no arguments for the event
        public override List<string> GetEventArguments(bool positive)
        {
            return new List<string>
            {
                toLZ.Alias
            };
        }

        public static string GetEventMessageWithArguments(bool positive, string[] stringParams)
        {
            return positive
                ? string.Format(Localization.Get("Sandbox.Event.AttackFromOutpost.Positive"), stringParams)
                : string.Format(Localization.Get("Sandbox.Event.AttackFromOutpost.Negative"), stringParams);
        }
        #endregion

    }


    /// <summary>
    /// Event 9: sends one convoy from a vehicle outpost with no target zone. It keeps the base
    /// GetEventArguments, so it sends an empty argument list.
    /// </summary>
    public class PatrolFromOutpost : SandboxEvent
    {
        UnitSpawn fromSpawn;

        public PatrolFromOutpost(UnitSpawn outpost)
        {
            SandboxEventId = 9;
            fromSpawn = outpost;
        }

        public override void Execute(MissionMaster master, int team)
        {
            if (fromSpawn is InfantryOutpost)
            {
                Debug.LogErrorFormat("PatrolFromOutpost not implemented from InfantryOutpost");
            }
            else if (fromSpawn is VehicleOutpost)
            {
                var vehicleOutpost = (VehicleOutpost)fromSpawn;
                // A null landing zone is what separates this from AttackFromOutpost, which uses
                // the same call.
                master.SpawnOneConvoyFromOutpost(vehicleOutpost, team, null);
            }
        }
        #region Localization section
        public override bool HasMessage()
        {
            return true;
        }
        public override string GetEventMessage(bool positive)
        {
            // string.Format gets no arguments here, so the localized text is used without filling
            // any placeholder.
            return positive
                ? string.Format(Localization.Get("Sandbox.Event.PatrolFromOutpost.Positive"))
                : string.Format(Localization.Get("Sandbox.Event.PatrolFromOutpost.Negative"));
        }
        public static string GetEventMessageWithArguments(bool positive, string[] stringParams)
        {
            // Ignores stringParams, matching the empty argument list this event sends.
            return positive
                ? string.Format(Localization.Get("Sandbox.Event.PatrolFromOutpost.Positive"))
                : string.Format(Localization.Get("Sandbox.Event.PatrolFromOutpost.Negative"));
        }
        #endregion
    }

    /// <summary>
    /// Event 10: has the master prepare an ambush at a landing zone for the given team. Its message
    /// names the zone.
    /// </summary>
    public class AmbushLandingZone : SandboxEvent
    {
        private LandingZone landingZone;

        public AmbushLandingZone(LandingZone lz)
        {
            SandboxEventId = 10;
            landingZone = lz;
        }

        public override void Execute(MissionMaster master, int byTeam)
        {
            // The team parameter is passed on unchanged as the ambushing side.
            master.PrepareAmbushLandingZone(landingZone, byTeam);
        }
        #region Localization section
        public override bool HasMessage()
        {
            return true;
        }
        public override string GetEventMessage(bool positive)
        {
            // The zone's Alias fills {0}.
            return positive
                ? string.Format(Localization.Get("Sandbox.Event.AmbushLandingZone.Positive"), landingZone.Alias)
                : string.Format(Localization.Get("Sandbox.Event.AmbushLandingZone.Negative"), landingZone.Alias);
        }

        // Returns event arguments as list of strings or empty list of no arguments for the event
        public override List<string> GetEventArguments(bool positive)
        {
            return new List<string>
            {
                landingZone.Alias
            };
        }

        public static string GetEventMessageWithArguments(bool positive, string[] stringParams)
        {
            return positive
                ? string.Format(Localization.Get("Sandbox.Event.AmbushLandingZone.Positive"), stringParams)
                : string.Format(Localization.Get("Sandbox.Event.AmbushLandingZone.Negative"), stringParams);
        }
        #endregion
    }

    /// <summary>
    /// Event 11: has the master prepare cover for a landing zone for the given team. Its message
    /// names the zone.
    /// </summary>
    public class CoverLandingZone : SandboxEvent
    {
        private LandingZone landingZone;

        public CoverLandingZone(LandingZone lz)
        {
            SandboxEventId = 11;
            landingZone = lz;
        }

        public override void Execute(MissionMaster master, int byTeam)
        {
            // The team parameter is passed on unchanged to PrepareCoverLandingZone.
            master.PrepareCoverLandingZone(landingZone, byTeam);
        }

        #region Localization section
        // Initial message with friendlyNotification display or not
        public override bool HasMessage()
        {
            return true;
        }

        // Event Message
        public override string GetEventMessage(bool positive)
        {
            // The zone's Alias fills {0}.
            return positive
                ? string.Format(Localization.Get("Sandbox.Event.CoverLandingZone.Positive"), landingZone.Alias)
                : string.Format(Localization.Get("Sandbox.Event.CoverLandingZone.Negative"), landingZone.Alias);
        }

        // Returns event arguments as list of strings or empty list of no arguments for the event
        public override List<string> GetEventArguments(bool positive)
        {
            // The single Alias argument lets the receiver rebuild the same text.
            return new List<string>
            {
                landingZone.Alias
            };
        }

        public static string GetEventMessageWithArguments(bool positive, string[] stringParams)
        {
            // Element 0 of stringParams fills {0} of the positive or negative text.
            return positive
                ? string.Format(Localization.Get("Sandbox.Event.CoverLandingZone.Positive"), stringParams)
                : string.Format(Localization.Get("Sandbox.Event.CoverLandingZone.Negative"), stringParams);
        }
        #endregion
    }


    #endregion
}
