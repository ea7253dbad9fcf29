/*
 * Spawns infantry, casualties and vehicles around landing zones and along convoy routes, and
 * defines sandbox events and the serializable settings types the mission master reads. Soldier and
 * casualty placement share one scheme: step a randomised heading around a center, sweep a capsule
 * down from 201 units above, and accept only ground hits with a gentle slope and level footing,
 * making at most twice the requested number of attempts. The sandbox difficulty in PlayerData
 * raises counts and shifts soldier-type chances before the spawn helpers run. Each SandboxEvent
 * subclass carries a numeric id, performs its action through the MissionMaster passed to Execute,
 * and packs that id and its string arguments into a Photon hashtable, which DecodeNetworkMessage
 * turns back into a localized message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Beebyte.Obfuscator;
using CombatHelicopters.Common;
using CombatHelicopters.HeliborneCommon.Utils;
using CombatHelicopters.HeliborneCommon.Utils.Extensions;
using CombatHelicopters.HUD;
using CombatHelicopters.Photon;
using ExitGames.Client.Photon;
using JEM.Unity.Common;
using JetBrains.Annotations;
using UnityEngine;
// ReSharper disable once RedundantUsingDirective.Global
using Object = System.Object;
using Random = UnityEngine.Random;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public abstract partial class MissionMaster : MonoBehaviour
{
    /// <summary>
    /// Places friendly-only cover soldiers in a ring around a landing zone; every soldier comes
    /// from the friendly chance of 1.0, and the difficulty only changes how many are spawned.
    /// </summary>
    protected void SpawnCoverAround(LandingZone lz, EnhancedNationTeam team)
    {
        // Integer Random.Range excludes its upper bound, so this gives 1 or 2; Medium gives 1–3,
        // Hard 2–4 and Expert 2–5.
        var amount = Random.Range(1, 3);

        var friendlyChance = 1.0f;
        var conscriptChance = 0.0f;
        var specForcesChance = 0.0f;
        var officerChance = 0.0f;


        if (PlayerData.SandboxSettings.Difficulty == (int) SandboxMissionDifficulty.Medium)
        {
            amount = Random.Range(1, 4);
        }
        else if (PlayerData.SandboxSettings.Difficulty == (int) SandboxMissionDifficulty.Hard)
        {
            amount = Random.Range(2, 5);
        }
        else if (PlayerData.SandboxSettings.Difficulty == (int) SandboxMissionDifficulty.Expert)
        {
            amount = Random.Range(2, 6);
        }

        var soldiers = BuildSoldierChances(friendlyChance, conscriptChance,specForcesChance, officerChance);

        // These two locals are passed to SpawnSoldiersAround in the order (maxRadius, minRadius),
        // so placement distances are drawn between zoneRadius + 0.4·LZSurroundRadius and
        // zoneRadius + LZSurroundRadius; with zoneRadius 50 and LZSurroundRadius 100 that is 90 to
        // 150 units.
        var minRadius = lz.zoneRadius + LZSurroundRadius;
        var maxRadius = lz.zoneRadius + 0.4f * LZSurroundRadius;
        SpawnSoldiersAround(lz.transform.position, maxRadius, minRadius, BuildSoldierTypes(amount, soldiers), team);
    }

    /// <summary>
    /// Spreads ambush squads along the convoy path from a convoy zone to a landing zone. The route
    /// is cut into equal index segments and one ambush is placed in each, beside the road. Each
    /// ambush gets its own cleanup time shortly after cleanupFrom.
    /// </summary>
    public void SpawnAmbushesAlongRoute(ConvoyZone from, LandingZone to, EnhancedNationTeam byTeam, float cleanupFrom)
    {
        var route = PathMap.GetPath(from.GetConvoyRouteTo(to, true));
        // GetConvoyRouteTo may yield no path; in that case an error is logged and nothing spawns.
        if (route == null)
        {
            Debug.LogErrorFormat("SpawnAmbushesAlongRoute could not find route from {0} to {1}", from.Alias, to.Alias);
            return;
        }

        // Routes of 7 points or fewer are rejected, which also keeps the segment width below at
        // one index or more for every ambush count this method can draw.
        if (route.Count <= 7)
        {
            Debug.LogErrorFormat("SpawnAmbushesAlongRoute could not spawn ambushed, because route from {0} to {1} is too short", from.Alias, to.Alias);
            return;
        }

        // Easy/default values: 1–3 ambushes of 2–6 soldiers each, mostly friendly type with some
        // conscripts. The harder branches below raise both counts and move chance toward
        // conscripts, special forces and officers.
        var ambushAmount = Random.Range(1, 4);
        var soldierAmount = Random.Range(2, 7);

        // chance for all different soldiers
        var friendlyChance = 0.8f;
        var conscriptChance = 0.2f;
        var specForcesChance = 0f;
        var officerChance = 0f;

        if (PlayerData.SandboxSettings.Difficulty == (int) SandboxMissionDifficulty.Medium)
        {
            ambushAmount = Random.Range(2, 5);
            soldierAmount = Random.Range(2, 7);
            friendlyChance = 0.65f;
            conscriptChance = 0.25f;
            specForcesChance = 0.1f;
        }
        else if (PlayerData.SandboxSettings.Difficulty == (int) SandboxMissionDifficulty.Hard)
        {
            ambushAmount = Random.Range(3, 6);
            soldierAmount = Random.Range(3, 7);
            friendlyChance = 0.5f;
            conscriptChance = 0.3f;
            specForcesChance = 0.1f;
            officerChance = 0.1f;
        }
        else if (PlayerData.SandboxSettings.Difficulty == (int) SandboxMissionDifficulty.Expert)
        {
            ambushAmount = Random.Range(3, 7);
            soldierAmount = Random.Range(3, 8);
            friendlyChance = 0.4f;
            conscriptChance = 0.4f;
            specForcesChance = 0.1f;
            officerChance = 0.1f;
        }

        // Ambushes start at route index 10, leaving the first stretch clear. Routes of 10 points
        // or fewer use index 0 so a segment is still left to spread over.
        var missionStart = 10;
        if (route.Count <= missionStart)
        {
            missionStart = 0;
        }

        // Integer division sets the segment width. Example: 40 points, start 10, 3 ambushes gives
        // (40−10)/3 = 10, so the segments are [10,20), [20,30) and [30,40).
        var between = (route.Count - missionStart) / ambushAmount;

        // i advances only when an ambush actually spawned someone, while p caps the total tries at
        // 20, so terrain that keeps rejecting placements cannot loop forever.
        for (int i = 0, p = 0;i < ambushAmount && p < 20; p++)
        {
            var betweenFrom = missionStart + between * i;
            // The upper bound is clamped to route.Count so the last segment never indexes past the
            // end of the path.
            var betweenTo = Mathf.Min(missionStart + between * (i + 1), route.Count);
            var pick = Random.Range(betweenFrom, betweenTo);
            var onRoute = route[pick];
            // The neighbouring point gives the local road direction; index 0 has no predecessor,
            // so the next point is used instead.
            var near = pick > 0 ? route[pick - 1] : route[pick + 1];
            var direction = onRoute.GetXZ() - near.GetXZ();
            // Rotates the horizontal road direction by 90° to get a unit vector pointing off to
            // one side of the road.
            var side = new Vector2(direction.y, -direction.x).normalized;
          
            var soldiers = BuildSoldierChances(friendlyChance, conscriptChance,specForcesChance, officerChance);
            var ambushCleanup = cleanupFrom + Random.Range(1f, 10f);
            // Chooses the side of the road by a coin flip: +1 or −1 multiplies the sideways
            // offset.
            var onLeft = (Random.Range(0, 1f) > 0.5f ? 1f : -1f);
            var lateral = onLeft * Random.Range(30f, 70f);
            var along = Random.Range(-30f, 30f);
            // The offset is made of lateral along the sideways unit vector plus along along the
            // perpendicular (−side.y, side.x), which runs with the road. The squad therefore sits
            // 30–70 units off the road and up to 30 units ahead of or behind the picked point.
            var ambushAt = onRoute + new Vector3(lateral * side.x - along * side.y, 0, lateral * side.y + along * side.x);
            // Soldiers are scattered 10–25 units around the ambush point with no invulnerability
            // and the ambush's own cleanup time. Only a nonzero spawn count counts as a placed
            // ambush.
            if (SpawnSoldiersAround(ambushAt, 10, 25f, BuildSoldierTypes(soldierAmount, soldiers), byTeam, 0f, ambushCleanup) > 0)
            {
                i++;
            }
        }
    }

    /// <summary>
    /// Tries to drop one soldier per entry of soldierTypes on valid ground around position and
    /// returns how many were spawned. This can be fewer than requested, because only 2·Count
    /// placement attempts are made. An empty list means the loop never runs and 0 is returned.
    /// </summary>
    public int SpawnSoldiersAround(Vector3 position, float minRadius, float maxRadius, List<int> soldierTypes,
        EnhancedNationTeam team, float invulnerableTill = 0f, float cleanupTimer = 0f)
    {
        var soldierAmount = soldierTypes.Count;

        // The average heading step is 720/n degrees. For 4 soldiers that is 180°, and each attempt
        // then advances the heading by a random 18°–360°, scattering soldiers around the circle
        // rather than lining them up.
        var deltaHeading = 360f / (soldierAmount / 2f);
        var randomOffset = Random.Range(0f, 360f);

        int i = 0;
        int amount = 0;
        while (i < soldierAmount * 2 && amount < soldierAmount)
        {
            var atDistance = Random.Range(minRadius, maxRadius);
            // The probe starts 201 units above the ground point so the downward cast begins above
            // nearby terrain and objects.
            var vecDistance = Quaternion.Euler(0, randomOffset, 0) * Vector3.forward * atDistance + Vector3.up * 201f;
            // A 6-unit-radius capsule swept up to 400 units downward finds the landing spot with
            // room around it, so narrow gaps are rejected.
            if (Physics.CapsuleCast(position + vecDistance, position + vecDistance - Vector3.up * 1f, 6f, Vector3.down,
                out var hit, 400f))
            {
                // A hit is accepted only on the Ground layer, with a slope under 45°, and when a
                // thin ray 0.7 units to the side lands within 5 units of the same height. This
                // last check rejects ledges and uneven footing that the capsule alone would
                // accept.
                if (hit.collider.gameObject.layer == UnityConstants.Layers.Ground && Vector3.Angle(hit.normal, Vector3.up) < 45f &&
                    Physics.Raycast(position + vecDistance + Vector3.left * 0.7f, Vector3.down, out var hitRay,
                        500f) && Mathf.Abs(hit.point.y - hitRay.point.y) < 5f)
                {
                    // Types are taken in list order, one per successful placement.
                    var type = soldierTypes.Count > amount ? soldierTypes[amount] : soldierTypes[amount % soldierTypes.Count];

                    int variant = 0;
                    // Heavy machine gunners get their variant from a chain of rules. A nonzero
                    // mission default wins. Otherwise battle generations up to 2 use variant 2 for
                    // TeamA and 1 for the other team. On map_khost the non-player team takes the
                    // mission-specific variant. All other cases use 0 for TeamA and 1 for the
                    // other team.
                    if (type == WarriorController.WARRIOR_HEAVY_MG)
                    {
                        var missionSpecificVariant =
                            PlayerData.GetDefaultSoldierVariantForThisGame(WarriorController.WARRIOR_HEAVY_MG, team);
                        if (missionSpecificVariant != 0)
                        {
                            variant = missionSpecificVariant;
                        }
                        else
                        {
                            if (PlayerData.BattleGeneration <= 2)
                            {
                                if (team == EnhancedNationTeam.TeamA)
                                {
                                    variant = 2;
                                }
                                else
                                {
                                    variant = 1;
                                }
                            }
                            else if (PhotonLauncher.Instance.LoadedMapName == "map_khost" && team != PlayerTeam)
                            {
                                variant = GetMissionSpecificSoldierVariant(type, team);
                            }
                            else
                            {
                                if (team == EnhancedNationTeam.TeamA)
                                {
                                    variant = 0;
                                }
                                else
                                {
                                    variant = 1;
                                }
                            }
                        }
                    }
                    else
                    {
                        variant = GetMissionSpecificSoldierVariant(type, team);
                    }

                    Debug.DrawLine(hit.point, hit.point + 40f * hit.normal, Color.red, 120f);
                    // Spawns locally at the capsule hit point with a random yaw, passing the
                    // caller's invulnerability and cleanup times through.
                    Battlefield.LocalSoldierDrop(hit.point, hit.point, Quaternion.Euler(0f, Random.Range(0f, 360f), 0f), team, type, 0, variant, invulnerableTill, cleanupTimer);
                    amount++;
                }

                // Both the accepted and rejected branches use up one attempt, so the loop bound
                // counts hits and misses alike.
                i++;
            }
            else
            {
                i++;
            }
            randomOffset += Random.Range(0.1f * deltaHeading, 2f * deltaHeading);
        }

        return amount;
    }

    /// <summary>
    /// Scatters 2–4 casualties between 5 units and maxRadius around a point.
    /// </summary>
    private List<WarriorController> SpawnCasualtiesAround(Vector3 around, float maxRadius,
        EnhancedNationTeam team)
    {
        var soldierAmount = Random.Range(2, 5);
        return SpawnCasualties(around, 5f, maxRadius, soldierAmount, team);
    }

    /// <summary>
    /// Casualty count scales with difficulty: 4–6 by default, 8–10 on Medium, 12–16 on Hard and
    /// 17–23 on Expert, each upper bound excluded by integer Random.Range.
    /// </summary>
    private List<WarriorController> SpawnCasualtiesOnLZ(LandingZone lz, EnhancedNationTeam team)
    {
        var soldierAmount = Random.Range(4, 7);

        if (PlayerData.SandboxSettings.Difficulty == (int) SandboxMissionDifficulty.Medium)
        {
            soldierAmount = Random.Range(8, 11);
        }
        else if (PlayerData.SandboxSettings.Difficulty == (int) SandboxMissionDifficulty.Hard)
        {
            soldierAmount = Random.Range(12, 17);
        }
        else if (PlayerData.SandboxSettings.Difficulty == (int) SandboxMissionDifficulty.Expert)
        {
            soldierAmount = Random.Range(17, 24);
        }

        // The bounds handed to SpawnCasualties are 0.35 and 0.25 of the zone radius, keeping
        // casualties near the landing zone center.
        var maxRadius = 0.25f * lz.zoneRadius;
        var minRadius = 0.35f * lz.zoneRadius;
        return SpawnCasualties(lz.transform.position, minRadius, maxRadius, soldierAmount, team);
    }

    /// <summary>
    /// Uses the same ring-probing placement as SpawnSoldiersAround, but every casualty is soldier
    /// type 0 and variant 0, dropped through the immediate spawn path with the trailing flag set to
    /// true. It returns the created controllers, which may be fewer than soldierAmount.
    /// </summary>
    public List<WarriorController> SpawnCasualties(Vector3 position, float minRadius, float maxRadius, int soldierAmount,
        EnhancedNationTeam team, float invulnerableTill = 0f)
    {
        var deltaHeading = 360f / (soldierAmount / 2f);
        var randomOffset = Random.Range(0f, 360f);

        int i = 0;
        var casualties = new List<WarriorController>();
        while (i < soldierAmount * 2 && casualties.Count < soldierAmount)
        {
            var atDistance = Random.Range(minRadius, maxRadius);
            var vecDistance = Quaternion.Euler(0, randomOffset, 0) * Vector3.forward * atDistance + Vector3.up * 201f;
            if (Physics.CapsuleCast(position + vecDistance, position + vecDistance - Vector3.up * 1f, 6f, Vector3.down,
                out var hit, 400f))
            {
                if (hit.collider.gameObject.layer == UnityConstants.Layers.Ground && Vector3.Angle(hit.normal, Vector3.up) < 45f &&
                    Physics.Raycast(position + vecDistance + Vector3.left * 0.7f, Vector3.down, out var hitRay,
                        500f) && Mathf.Abs(hit.point.y - hitRay.point.y) < 5f)
                {
                    var type = 0;
                    var variant = 0;
                    Debug.DrawLine(hit.point, hit.point + 20f * hit.normal, Color.red, 120f);
                    var casualty = Battlefield.LocalSoldierImmediateDrop(hit.point, hit.point,
                        Quaternion.Euler(0f, Random.Range(0f, 360f), 0f), team, type, 0, variant, invulnerableTill, true);
                    casualties.Add(casualty);
                }

                i++;
            }
            else
            {
                // Misses are logged here, unlike in SpawnSoldiersAround, and still use up one
                // attempt.
                Debug.Log("casualty no hit");
                i++;
            }

            randomOffset += Random.Range(0.1f * deltaHeading, 2f * deltaHeading);
        }

        return casualties;
    }
    
    /// <summary>
    /// Places one vehicle per prefab at evenly spaced headings around center. The random start
    /// angle is shared by all of them, so with 4 prefabs they sit 90° apart. A prefab whose ray
    /// finds no surface is silently skipped.
    /// </summary>
    public virtual void ProduceVehiclesTo(List<string> prefabs, EnhancedNationTeam team, Transform center,
        float radius, float invulnerableTill = 0f, string path = "")
    {
        var deltaHeading = 360f / prefabs.Count;
        var randomOffset = Random.Range(0f, 360f);

        Debug.DrawLine(center.position, center.position + 20 * Vector3.up, Color.blue, 120f);

        for (int i = 0, p = prefabs.Count; i < p; i++)
        {
            var heading = randomOffset + i * deltaHeading;
            // Distances never fall below 10 units, nor below a quarter of the radius, so vehicles
            // are kept out of the middle of the area.
            var atDistance = Random.Range(Mathf.Max(10, 0.25f * radius), radius);
            // The probe point is given in center's local space and converted with TransformPoint,
            // so center's rotation and scale affect where vehicles land.
            var toLook = Quaternion.Euler(0, heading, 0) * Vector3.forward * atDistance + Vector3.up * 200f;
            if (Physics.Raycast(new Ray(center.TransformPoint(toLook), Vector3.down), out var hit, 300f))
            {
                Debug.DrawLine(hit.point, hit.point + 20f * hit.normal, Color.red, 120f);

                var random = Quaternion.Euler(0, Random.Range(0f, 360f), 0) * Vector3.forward;
                // The vehicle faces a random horizontal direction while its up axis follows the
                // ground normal, so it sits flush on slopes.
                var rotation = Quaternion.LookRotation(random, hit.normal);
                var pos = hit.point;
                var prefab = prefabs[i];
                var callLocalInstance = Battlefield.LocalDefensivePositionProduceVehicle(in pos, in rotation, in prefab, in team, in path);
                // Invulnerability is applied only when a positive time was given and the spawn
                // call returned a vehicle.
                if (invulnerableTill > 0f && callLocalInstance != null)
                {
                    callLocalInstance.SetInvulnerabilityTill(invulnerableTill);
                }
            }
        }
    }

    /// <summary>
    /// Spawns a single vehicle on the surface below point, facing lookDirection. It returns null
    /// when another vehicle is within 3 units or no surface is found within 300 units below a probe
    /// 200 units above.
    /// </summary>
    [CanBeNull]
    public virtual Vehicle ProduceVehicleAt(string prefab, EnhancedNationTeam team, Vector3 point, Vector3 lookDirection, string path = "")
    {
        if (Battlefield.GetVehiclesInRange(point, 3f).Count != 0)
        {
            return null;
        }
        
        var toLook = point + Vector3.up * 200f;
        if (Physics.Raycast(new Ray(toLook, Vector3.down), out var hit, 300f))
        {
            Debug.DrawLine(hit.point, hit.point + 20f * hit.normal, Color.red, 120f);
            // Unlike ProduceVehiclesTo, the rotation ignores the ground normal; the vehicle is
            // oriented purely by lookDirection.
            var rotation = Quaternion.LookRotation(lookDirection);
            var pos = hit.point;
            return Battlefield.LocalDefensivePositionProduceVehicle(in pos, in rotation, in prefab, in team, in path);
        } 
        return null;
    }

    

    /// <summary>
    /// Per-difficulty mission setup, including how far cover spawns reach around a landing zone and
    /// what each side starts with.
    /// </summary>
    [Serializable]
    [SkipRename]
    public class DifficultySetting
    {
        public SandboxMissionDifficulty difficulty;
        public float LZSurroundRadius = 100f;
        public SideLZStartSetting playerSide;
        public SideLZStartSetting enemySide;
        public List<SideUnitSetting> units;
        public SimpleStartSetting simpleSides;
    }

    /// <summary>
    /// How many positions of each kind one side holds at the start, plus landing zones named to be
    /// captured regardless of the counts.
    /// </summary>
    [Serializable]
    [SkipRename]
    public class SideLZStartSetting
    {
        public List<string> specificallyCaptured;
        public int firstLineAmount;
        public int secondLineAmount;
        public int thirdLineAmount;
        public int fourthLineAmount;
        public int defensesAmount;
        public int postAmount;
    }
    
    /// <summary>
    /// Start-state counts for the simpler setup, kept as separate friendly and enemy numbers, plus
    /// landing zones forced to each side.
    /// </summary>
    [Serializable]
    [SkipRename]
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
    /// Unit pools for one side, split into small post, big post and boat post setups.
    /// </summary>
    [Serializable]
    [SkipRename]
    public class SideUnitSetting
    {
        public int side = 1;
        public PostSetup smallPost;
        public PostSetup bigPost;
        public PostSetup boatPost;
    }

    [Serializable]
    [SkipRename]
    public class PostSetup
    {
        /// <summary>
        /// The two components of the Vector2 hold the bounds of how many units a post gets.
        /// </summary>
        public Vector2 unitAmount;
        /// <summary>
        /// Weighted prefab options from which the post's units are picked.
        /// </summary>
        public List<UnitChoice> choices;
    }

    [Serializable]
    [SkipRename]
    public class UnitChoice
    {
        public GameObject prefab;
        public float chance;
    }

    /// <summary>
    /// The Vector2 fields hold per-role count bounds for rifles, RPG, MANPAD and MG soldiers.
    /// </summary>
    [Serializable]
    [SkipRename]
    public class InfantryGroup
    {
        public Vector2 rifles;
        public Vector2 rpg;
        public Vector2 manpad;
        public Vector2 mg;
    }

    /// <summary>
    /// A chatter line to play once afterTime has passed; played records that it has already fired,
    /// so it is not repeated.
    /// </summary>
    [Serializable]
    [SkipRename]
    public class ChatterAtTime
    {
        public string chatterCode;
        public float afterTime;

        public bool played;
    }

    /// <summary>
    /// Pairs a soldier type code with a weight, as used when building mixed squads.
    /// </summary>
    public class SoldierChance
    {
        public int soldierType;
        public float chance;

        public SoldierChance (int soldierType, float chance)
        {
            this.soldierType = soldierType;
            this.chance = chance;
        }
    }

    /// <summary>
    /// Base for scripted sandbox events. A subclass sets SandboxEventId in its constructor,
    /// implements Execute, and can supply a localized message and the string arguments that message
    /// needs on other clients.
    /// </summary>
    public abstract class SandboxEvent
    {
        public int SandboxEventId;
        
        public abstract void Execute(MissionMaster master, EnhancedNationTeam team);

        public virtual bool HasMessage()
        {
            return false;
        }

        public virtual string GetEventMessage(bool positive)
        {
            return "";
        }

        /// <summary>
        /// Builds the network payload: "t" marks it as an event, "ev" holds the id, "si" holds the
        /// positive/negative flag and "ar" holds the arguments as a string array.
        /// DecodeNetworkMessage reads these same keys back, so they must stay in sync.
        /// </summary>
        public Hashtable GetNetworkMessage(bool positive)
        {
            var hash = new Hashtable();
            hash.Add("t", "event");
            hash.Add("ev", SandboxEventId);
            hash.Add("si", positive);
            hash.Add("ar", GetEventArguments(positive).ToArray());
            return hash;
        }

        public virtual List<string> GetEventArguments(bool positive)
        {
            return new List<string>();
        }

        /// <summary>
        /// Rebuilds the display text from a received payload using only the id, the flag and the
        /// arguments, since the receiver does not have the event's zone or spawn objects. Missing
        /// "ar" yields an empty argument list. The ids in this switch must match the values each
        /// subclass constructor assigns.
        /// </summary>
        public static string DecodeNetworkMessage(Hashtable message)
        {
            // The casts throw if "ev" or "si" is missing or holds a different type.
            var eventId = (int)message["ev"];
            var isSuccess = (bool)message["si"];

            var arguments = new List<string>();
            if (message.ContainsKey("ar"))
            {
                arguments = new List<string>((string[])message["ar"]);
            }

            switch (eventId)
            {
                case 1:
                    return MissionMaster.CaptureDefensePoint.GetEventMessageWithArguments(isSuccess, arguments.ToArray());
                case 2:
                    return MissionMaster.CaptureDefensePost.GetEventMessageWithArguments(isSuccess, arguments.ToArray());
                case 3:
                    return MissionMaster.EnemyVehicleAttack.GetEventMessageWithArguments(isSuccess, arguments.ToArray());
                case 4:
                    return MissionMaster.CaptureLandingZone.GetEventMessageWithArguments(isSuccess, arguments.ToArray());
                case 5:
                    return MissionMaster.ReinforceLandingZone.GetEventMessageWithArguments(isSuccess, arguments.ToArray());
                case 6:
                    return MissionMaster.VehicleConvoyReinforcement.GetEventMessageWithArguments(isSuccess, arguments.ToArray());
                case 7:
                    return MissionMaster.EstablishAttackOutpost.GetEventMessageWithArguments(isSuccess, arguments.ToArray());
                case 8:
                    return MissionMaster.AttackFromOutpost.GetEventMessageWithArguments(isSuccess, arguments.ToArray());
                case 9:
                    return MissionMaster.PatrolFromOutpost.GetEventMessageWithArguments(isSuccess, arguments.ToArray());
                case 10:
                    return MissionMaster.AmbushLandingZone.GetEventMessageWithArguments(isSuccess, arguments.ToArray());
                case 11:
                    return MissionMaster.CoverLandingZone.GetEventMessageWithArguments(isSuccess, arguments.ToArray());
                case 12:
                    return MissionMaster.DestroyDefensePost.GetEventMessageWithArguments(isSuccess, arguments.ToArray());
                // Unknown ids produce a fixed text instead of throwing.
                default:
                    return "Decode sandbox event: event id not recognized";
            }
        }
    }

    /// <summary>
    /// Event id 1: the given team takes over a defense tied to a unit spawn. The message names one
    /// of the spawn's linked landing zones.
    /// </summary>
    public class CaptureDefensePoint : SandboxEvent
    {
        private UnitSpawn atSpawn;

        public CaptureDefensePoint(UnitSpawn spawn)
        {
            SandboxEventId = 1;
            atSpawn = spawn;
        }

        public override void Execute(MissionMaster master, EnhancedNationTeam team)
        {
            master.CaptureLandingZoneDefense(atSpawn, team);
        }
        
        public override bool HasMessage()
        {
            return true;
        }

        public override string GetEventMessage(bool positive)
        {
            if (!positive)
            {
                // The zone named is picked from linkedLZ through the Random extension each time a
                // message is built.
                return string.Format(Localization.Get("Sandbox.Event.CaptureDefensePoint.Negative"), atSpawn.linkedLZ.Random().Alias);
            }
            return string.Format(Localization.Get("Sandbox.Event.CaptureDefensePoint.Positive"), atSpawn.linkedLZ.Random().Alias);
        }

        public override List<string> GetEventArguments(bool positive)
        {
            var arguments = new List<string>();
            
            arguments.Add(atSpawn.linkedLZ.Random().Alias);
            return arguments;
        }

        /// <summary>
        /// Static counterpart used on decode: the received argument array fills the placeholders of
        /// the same localization entry.
        /// </summary>
        public static string GetEventMessageWithArguments(bool positive, string[] stringParams)
        {
            if (!positive)
            {
                return string.Format(Localization.Get("Sandbox.Event.CaptureDefensePoint.Negative"), stringParams);
            }
            return string.Format(Localization.Get("Sandbox.Event.CaptureDefensePoint.Positive"), stringParams);
        }
    }
    
    /// <summary>
    /// Event id 2: the given team captures a post defense. The message has no placeholders, so no
    /// arguments are sent.
    /// </summary>
    public class CaptureDefensePost : SandboxEvent
    {
        private UnitSpawn atSpawn;

        public CaptureDefensePost(UnitSpawn spawn)
        {
            SandboxEventId = 2;
            atSpawn = spawn;
        }

        public override void Execute(MissionMaster master, EnhancedNationTeam team)
        {
            master.CapturePostDefense(atSpawn, team);
        }
        
        public override bool HasMessage()
        {
            return true;
        }

        public override string GetEventMessage(bool positive)
        {
            if (!positive)
            {
                return Localization.Get("Sandbox.Event.CaptureDefensePost.Negative");
            }
            return Localization.Get("Sandbox.Event.CaptureDefensePost.Positive");
        }

        public override List<string> GetEventArguments(bool positive)
        {
            return new List<string>();
        }
        
        public static string GetEventMessageWithArguments(bool positive, string[] stringParams)
        {
            if (!positive)
            {
                return Localization.Get("Sandbox.Event.CaptureDefensePost.Negative");
            }
            return Localization.Get("Sandbox.Event.CaptureDefensePost.Positive");
        }
    }
    
    /// <summary>
    /// Event id 12: destroys a post defense, but only when the spawn is an infantry spawn; for any
    /// other spawn kind Execute does nothing.
    /// </summary>
    public class DestroyDefensePost : SandboxEvent
    {
        private UnitSpawn atSpawn;

        public DestroyDefensePost(UnitSpawn spawn)
        {
            SandboxEventId = 12;
            atSpawn = spawn;
        }

        public override void Execute(MissionMaster master, EnhancedNationTeam team)
        {
            if (atSpawn is InfantryUnitSpawn)
            {
                master.DestroyPostDefense(atSpawn, team);
            }
        }
        
        public override bool HasMessage()
        {
            return true;
        }

        public override string GetEventMessage(bool positive)
        {
            if (!positive)
            {
                return Localization.Get("Sandbox.Event.DestroyDefensePost.Negative");
            }
            return Localization.Get("Sandbox.Event.DestroyDefensePost.Positive");
        }

        public override List<string> GetEventArguments(bool positive)
        {
            return new List<string>();
        }
        
        public static string GetEventMessageWithArguments(bool positive, string[] stringParams)
        {
            if (!positive)
            {
                return Localization.Get("Sandbox.Event.DestroyDefensePost.Negative");
            }
            return Localization.Get("Sandbox.Event.DestroyDefensePost.Positive");
        }
    }

    /// <summary>
    /// Event id 3: sends an attack convoy from a convoy zone to a landing zone. The team argument
    /// is not used by Execute.
    /// </summary>
    public class EnemyVehicleAttack : SandboxEvent
    {
        private ConvoyZone czFrom;
        private LandingZone lzTo;

        public EnemyVehicleAttack(ConvoyZone from, LandingZone to)
        {
            SandboxEventId = 3;
            czFrom = from;
            lzTo = to;
        }

        public override void Execute(MissionMaster master, EnhancedNationTeam team)
        {
            czFrom.ProduceAttackConvoyTo(lzTo);
        }
        
        public override bool HasMessage()
        {
            return true;
        }

        public override string GetEventMessage(bool positive)
        {
            if (!positive)
            {
                return string.Format(Localization.Get("Sandbox.Event.EnemyVehicleAttack.Negative"), lzTo.Alias);
            }
            return string.Format(Localization.Get("Sandbox.Event.EnemyVehicleAttack.Positive"), lzTo.Alias);
        }

        /// <summary>
        /// Only the target zone's alias travels over the network, which is enough to fill the
        /// single placeholder of the localized text.
        /// </summary>
        public override List<string> GetEventArguments(bool positive)
        {
            var arguments = new List<string>();
            
            arguments.Add(lzTo.Alias);
            return arguments;
        }
        
        public static string GetEventMessageWithArguments(bool positive, string[] stringParams)
        {
            if (!positive)
            {
                return string.Format(Localization.Get("Sandbox.Event.EnemyVehicleAttack.Negative"), stringParams);
            }
            return string.Format(Localization.Get("Sandbox.Event.EnemyVehicleAttack.Positive"), stringParams);
        }
    }

    /// <summary>
    /// Event id 4: hands a landing zone to the given team through CaptureLZ.
    /// </summary>
    public class CaptureLandingZone : SandboxEvent
    {
        private LandingZone landingZone;

        public CaptureLandingZone(LandingZone lz)
        {
            SandboxEventId = 4;
            landingZone = lz;
        }

        public override void Execute(MissionMaster master, EnhancedNationTeam team)
        {
            master.CaptureLZ(landingZone, team);
        }
        
        public override bool HasMessage()
        {
            return true;
        }

        public override string GetEventMessage(bool positive)
        {
            if (!positive)
            {
                return string.Format(Localization.Get("Sandbox.Event.CaptureLandingZone.Negative"), landingZone.Alias);
            }
            return string.Format(Localization.Get("Sandbox.Event.CaptureLandingZone.Positive"), landingZone.Alias);
        }

        public override List<string> GetEventArguments(bool positive)
        {
            var arguments = new List<string>();
            
            arguments.Add(landingZone.Alias);
            return arguments;
        }
        
        public static string GetEventMessageWithArguments(bool positive, string[] stringParams)
        {
            if (!positive)
            {
                return string.Format(Localization.Get("Sandbox.Event.CaptureLandingZone.Negative"), stringParams);
            }
            return string.Format(Localization.Get("Sandbox.Event.CaptureLandingZone.Positive"), stringParams);
        }
    }

    /// <summary>
    /// Event id 5: Execute also calls CaptureLZ on the zone, like CaptureLandingZone, and differs
    /// only in its id and localization entries.
    /// </summary>
    public class ReinforceLandingZone : SandboxEvent
    {
        private LandingZone landingZone;

        public ReinforceLandingZone(LandingZone lz)
        {
            SandboxEventId = 5;
            landingZone = lz;
        }

        public override void Execute(MissionMaster master, EnhancedNationTeam team)
        {
            master.CaptureLZ(landingZone, team);
        }
        
        public override bool HasMessage()
        {
            return true;
        }

        public override string GetEventMessage(bool positive)
        {
            if (!positive)
            {
                return string.Format(Localization.Get("Sandbox.Event.ReinforceLandingZone.Negative"), landingZone.Alias);
            }
            return string.Format(Localization.Get("Sandbox.Event.ReinforceLandingZone.Positive"), landingZone.Alias);
        }

        public override List<string> GetEventArguments(bool positive)
        {
            var arguments = new List<string>();
            
            arguments.Add(landingZone.Alias);
            return arguments;
        }
        
        public static string GetEventMessageWithArguments(bool positive, string[] stringParams)
        {
            if (!positive)
            {
                return string.Format(Localization.Get("Sandbox.Event.ReinforceLandingZone.Negative"), stringParams);
            }
            return string.Format(Localization.Get("Sandbox.Event.ReinforceLandingZone.Positive"), stringParams);
        }
    }

    /// <summary>
    /// Event id 6: sends a supply convoy to a landing zone. Its message uses the VehicleConvoy
    /// localization entries.
    /// </summary>
    public class VehicleConvoyReinforcement : SandboxEvent
    {
        private ConvoyZone czFrom;
        private LandingZone lzTo;

        public VehicleConvoyReinforcement(ConvoyZone from, LandingZone to)
        {
            SandboxEventId = 6;
            czFrom = from;
            lzTo = to;
        }

        public override void Execute(MissionMaster master, EnhancedNationTeam team)
        {
            // Under a COINMissionMaster the convoy is sized to the number of free vehicle fortify
            // positions at the target zone for this team. Other mission masters fall back to the
            // default attack convoy.
            if (master is COINMissionMaster coinMissionMaster)
            {
                var amount = Battlefield.GetAmountOfFreeVehicleFortifyPositions(lzTo, team);
                var vehicles = coinMissionMaster.CreateFriendlyConvoyVehicles(amount);
                czFrom.ProduceAttackConvoyTo(lzTo, vehicles);
            }
            else
            {
                czFrom.ProduceAttackConvoyTo(lzTo);
            }
        }
        
        public override bool HasMessage()
        {
            return true;
        }

        public override string GetEventMessage(bool positive)
        {
            if (!positive)
            {
                return string.Format(Localization.Get("Sandbox.Event.VehicleConvoy.Negative"), lzTo.Alias);
            }
            return string.Format(Localization.Get("Sandbox.Event.VehicleConvoy.Positive"), lzTo.Alias);
        }

        public override List<string> GetEventArguments(bool positive)
        {
            var arguments = new List<string>();
            
            arguments.Add(lzTo.Alias);
            return arguments;
        }
        
        public static string GetEventMessageWithArguments(bool positive, string[] stringParams)
        {
            if (!positive)
            {
                return string.Format(Localization.Get("Sandbox.Event.VehicleConvoy.Negative"), stringParams);
            }
            return string.Format(Localization.Get("Sandbox.Event.VehicleConvoy.Positive"), stringParams);
        }
    }

    public partial class EstablishAttackOutpost : SandboxEvent
    {
        private UnitSpawn atSpawn;

        /// <summary>
        /// Event id 7, built around an outpost spawn.
        /// </summary>
        public EstablishAttackOutpost(UnitSpawn outpost)
        {
            SandboxEventId = 7;
            atSpawn = outpost;
        }

        public override void Execute(MissionMaster master, EnhancedNationTeam team)
        {
            // For an infantry outpost Execute only logs an error; a vehicle outpost is captured
            // for the team, and any other spawn kind is ignored.
            if (atSpawn is InfantryOutpost)
            {
                Debug.LogErrorFormat("EstablishAttackOutpost not implemented for InfantryOutpost");
            }
            else if (atSpawn is VehicleOutpost)
            {
                master.CaptureOutpost((VehicleOutpost) atSpawn, team);
            }
        }
        
        public override bool HasMessage()
        {
            return true;
        }
    }
}
