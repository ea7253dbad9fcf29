/*
 * Builds static lookup tables for helicopter prices, soldier prices and map settings from arrays
 * set in the Unity inspector, and answers static queries against them. Awake fills these tables
 * and sets Instance, so every static price and map lookup gives defaults or fails until it has
 * run. Enemy unit profiles arrive as generic UnitProfile records. UpdateProfiles turns each one
 * into a typed subclass that reads its numbers from Details and StringDetails, then files it into
 * a per-type list. The Find methods pick from those lists by the loaded map and the current
 * mission difficulty. Other helpers build localized armament text from helicopter prefab
 * controllers, and award queries need ProvideRawAwardsData to have run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using JetBrains.Annotations;
using UnityEngine;
using CombatHelicopters.HUD;
using JEM.Unity.Common;
using ServerCommon.DataClasses;
using Beebyte.Obfuscator;
using CombatHelicopters.Common;
using CombatHelicopters.Photon;

public class GameData : MonoBehaviour
{
    /// <summary>
    /// Keyed "model.modification", for example "X.2". Each value is the configured price plus
    /// justTemporary, so every reader must subtract that offset again.
    /// </summary>
    private static Dictionary<string, int> prices = new Dictionary<string, int>();
    /// <summary>
    /// Filled by Awake in ascending MapConditions.order and keyed by mapname. Because it is static,
    /// a second GameData waking up clears and replaces the whole table.
    /// </summary>
    private static Dictionary<string, MapConditions> maps = new Dictionary<string, MapConditions>();
    /// <summary>
    /// Offset added to every stored helicopter and soldier price. Awake replaces the initial 3 with
    /// Random.Range(1, 7), an int from 1 to 6, since the integer overload excludes its upper bound.
    /// PriceHelicopter and PriceSoldier subtract it, so callers get the configured values back.
    /// </summary>
    private static int justTemporary = 3;

    public Sprite aerodromeTacticalMap;
    public List<ArmorUnitProfile> armorProfiles;
    public List<MovingTurretProfile> movingTurretProfiles;
    public List<RPGProfile> rpgProfiles;
    public List<GunTurretProfile> gunTurretProfiles;
    public List<HMGProfile> hmgProfiles;
    public List<AAHealthProfile> aaHealthProfiles;
    public List<MissileTurretProfile> missileTurretProfiles;
    public HelicopterModificationPrice[] priceArray;
    public int[] soldierPriceArray;
    public MapConditions[] mapArray;
    public List<HistoricCampaign> _historics;
    /// <summary>
    /// Copy of soldierPriceArray made in Awake, with the offset added to each entry, indexed by
    /// soldier type.
    /// </summary>
    private static int[] soldierPrice;

    /// <summary>
    /// One inspector row for the price table. Awake joins model and modification into the key
    /// "model.modification" that PriceHelicopter looks up.
    /// </summary>
    [Serializable]
    public class HelicopterModificationPrice
    {
        public string model;
        public int modification;
        public int price;

        public HelicopterModificationPrice(string name, int mod, int p)
        {
            model = name;
            modification = mod;
            price = p;
        }
    }

    /// <summary>
    /// Generic unit record as it arrives before conversion. Type picks the subclass in Process,
    /// Name and Map are matched by the Find methods, and Difficulty is the minimum mission
    /// difficulty at which this profile may be chosen.
    /// </summary>
    [Serializable]
    public class UnitProfile
    {
        /// <summary>
        /// Values compared against Type in Process. The rpg and rpg_bot values both produce an
        /// RPGProfile, and RPGProfile tells them apart through isMob.
        /// </summary>
        public const string RPG_BOT = "rpg_bot";
        public const string RPG = "rpg";
        public const string MOVING_TURRET = "mtc";
        public const string ARMOR = "armor";
        public const string GUN_TURRET = "gtc";
        public const string AA_HEALTH = "zenitka";
        public const string HMG = "hmg";
        public const string MISSILE_TURRET = "missile";

        public string Type;
        public List<string> Name = new List<string>();
        public List<string> Map = new List<string>();
        public int Difficulty;
        /// <summary>
        /// Numeric settings read by name in each subclass's Initialize. The dictionary indexer
        /// throws KeyNotFoundException when a key is absent, so one missing entry stops
        /// construction of that profile.
        /// </summary>
        public Dictionary<string, float> Details = new Dictionary<string, float>();
        public Dictionary<string, string> StringDetails = new Dictionary<string, string>();

        public UnitProfile()
        {
        }

        /// <summary>
        /// Copies references only. The converted profile shares the same Name, Map, Details and
        /// StringDetails instances as the record it came from, so a change through either one shows
        /// in both.
        /// </summary>
        public UnitProfile(UnitProfile other)
        {
            Type = other.Type;
            Name = other.Name;
            Map = other.Map;
            Difficulty = other.Difficulty;
            Details = other.Details;
            StringDetails = other.StringDetails;
        }

        /// <summary>
        /// Subclass constructors call this right after the base copy, so every override may assume
        /// Details and StringDetails are already set.
        /// </summary>
        public virtual void Initialize()
        {
        }

        /// <summary>
        /// Maps the Type string to a typed profile and fills its fields through that subclass's
        /// constructor. Comparison is exact and case-sensitive. An unknown or null Type gives null,
        /// and UpdateProfiles then silently drops the record.
        /// </summary>
        public static UnitProfile Process(UnitProfile original)
        {
            if (original.Type == ARMOR)
            {
                return new ArmorUnitProfile(original);
            }

            if (original.Type == MOVING_TURRET)
            {
                return new MovingTurretProfile(original);
            }

            // Both the player-facing and bot variants become RPGProfile. RPGProfile.Initialize
            // sets isMob from which of the two strings matched.
            if (original.Type == RPG || original.Type == RPG_BOT)
            {
                return new RPGProfile(original);
            }

            if (original.Type == GUN_TURRET)
            {
                return new GunTurretProfile(original);
            }

            if (original.Type == AA_HEALTH)
            {
                return new AAHealthProfile(original);
            }

            if (original.Type == HMG)
            {
                return new HMGProfile(original);
            }

            if (original.Type == MISSILE_TURRET)
            {
                return new MissileTurretProfile(original);
            }

            return null;
        }
    }

    [Serializable]
    public class ArmorUnitProfile : UnitProfile
    {
        public float health;
        public ArmorValue armorFront;
        public ArmorValue armorSide;
        public ArmorValue armorBack;
        public ArmorValue armorTop;

        public ArmorUnitProfile(UnitProfile other)
            : base(other)
        {
            Initialize();
        }

        /// <summary>
        /// Each armor face comes from a pair of keys, "&lt;face&gt; full" and "&lt;face&gt; none".
        /// Health and all eight armor keys must be present in Details.
        /// </summary>
        public override void Initialize()
        {
            health = Details["health"];
            armorFront = new ArmorValue {full = Details["front full"], none = Details["front none"]};
            armorSide = new ArmorValue {full = Details["side full"], none = Details["side none"]};
            armorBack = new ArmorValue {full = Details["back full"], none = Details["back none"]};
            armorTop = new ArmorValue {full = Details["top full"], none = Details["top none"]};
        }
    }

    [Serializable]
    public class MovingTurretProfile : UnitProfile
    {
        public string GunPrefabName;
        public bool shootHelos;
        public bool shootGround;
        /// <summary>
        /// These initial values are overwritten by Initialize, which runs in the constructor. They
        /// only matter for instances that Unity creates through serialization.
        /// </summary>
        public float shootPeriod = 1f;
        public float waitPeriod = 1f;
        public float heloRange = 500f;
        public float groundRange = 500f;
        public float timeToMaxAccuracy = 40f;

        public MovingTurretProfile(UnitProfile other)
            : base(other)
        {
            Initialize();
        }

        public override void Initialize()
        {
            GunPrefabName = StringDetails["t_gunPrefabName"];
            shootPeriod = Details["shootPeriod"];
            waitPeriod = Details["waitPeriod"];
            // A flag counts as on only when the stored float is exactly 1. Values such as 0.5 or 2
            // count as off.
            shootHelos = Details["helo"] == 1f;
            heloRange = Details["helo range"];
            shootGround = Details["ground"] == 1f;
            groundRange = Details["ground range"];
            timeToMaxAccuracy = Details["time to max acc"];
        }
    }

    [Serializable]
    public class RPGProfile : UnitProfile
    {
        /// <summary>
        /// True only for profiles whose Type was the bot variant. FindRPGProfile filters on it.
        /// </summary>
        public bool isMob;
        public float airMissChance = 50f;
        public float groundMissChange = 20f;

        public RPGProfile(UnitProfile other)
            : base(other)
        {
            Initialize();
        }

        public override void Initialize()
        {
            airMissChance = Details["air miss"];
            groundMissChange = Details["ground miss"];
            // Type still holds the original string here, because the base copy constructor ran
            // before Initialize.
            isMob = Type == RPG_BOT;
        }
    }

    [Serializable]
    public class GunTurretProfile : UnitProfile
    {
        public float aimingTime = 1f;
        public float shootPeriod = 1f;
        public float waitPeriod = 1f;
        public float heloRange = 500f;
        public float timeToMaxAccuracy = 40f;

        public GunTurretProfile(UnitProfile other)
            : base(other)
        {
            Initialize();
        }

        /// <summary>
        /// Reads only the timing and range keys. It reads no health, so HMGProfile adds that on
        /// top.
        /// </summary>
        public override void Initialize()
        {
            heloRange = Details["helo range"];
            aimingTime = Details["aimingTime"];
            shootPeriod = Details["shootPeriod"];
            waitPeriod = Details["waitPeriod"];
            timeToMaxAccuracy = Details["time to max acc"];
        }
    }

    /// <summary>
    /// Derives from GunTurretProfile. UpdateProfiles therefore has to test for this type before
    /// GunTurretProfile, or HMG profiles would be filed as gun turrets.
    /// </summary>
    [Serializable]
    public class HMGProfile : GunTurretProfile
    {
        public float health = 20f;

        public HMGProfile(UnitProfile other)
            : base(other)
        {
            Initialize();
            // HMGProfile does not override Initialize, so the inherited method fills the turret
            // fields. Health has to be read here, and a missing "health" key throws just like the
            // other keys.
            health = Details["health"];
        }
    }

    [Serializable]
    public class AAHealthProfile : UnitProfile
    {
        public float health = 70f;

        public AAHealthProfile(UnitProfile other)
            : base(other)
        {
            Initialize();
        }

        /// <summary>
        /// Only health is taken from Details. Map and Difficulty come from the base copy and drive
        /// FindAAHealthProfile.
        /// </summary>
        public override void Initialize()
        {
            health = Details["health"];
        }
    }

    [Serializable]
    public class MissileTurretProfile : UnitProfile
    {
        public string MissilePrefabName;
        public float MissileReloadInterval = 2f;
        public float LaunchCooldown = 4f;
        public float LaunchTrackingPeriod = 3f;
        public float MinimumTrackingAltitude = 8f;
        public float DefaultTrackingRange = 800f;

        public MissileTurretProfile(UnitProfile other)
            : base(other)
        {
            Initialize();
        }

        /// <summary>
        /// Reads the missile prefab name from StringDetails and five numeric keys from Details.
        /// Every one of them must be present.
        /// </summary>
        public override void Initialize()
        {
            MissilePrefabName = StringDetails["t_missilePrefab"];
            MissileReloadInterval = Details["reload"];
            LaunchCooldown = Details["cooldown"];
            LaunchTrackingPeriod = Details["tracking time"];
            MinimumTrackingAltitude = Details["tracking alt"];
            DefaultTrackingRange = Details["tracking range"];
        }
    }

    /// <summary>
    /// Per-map settings set in the inspector. Awake indexes these by mapname, and the static GetMap
    /// helpers read single fields with fallback defaults.
    /// </summary>
    [Serializable]
    [SkipRename]
    public class MapConditions
    {
        public string mapname;
        public List<int> generations;
        public int order = 1;
        public List<string> gameModes;
        public PVPMode mainPvPMode;
        public bool availablePVP = true;
        public int maxPlayersPVP = 16;
        public bool nightMap;
        public bool experimentalMap = true;
        public string specialSquadronNameForTeam1 = "";
        public string specialSquadronNameForTeam2 = "";
        public string soundtrackTheme = "Nguyen";
        public List<string> sandboxMissions;
        public List<SoldierVariants> soldierVariants;
        public Sprite picture;
        public Sprite tacticalMap;

        /// <summary>
        /// Returns 0 when there are no variants, when no entry matches the type, or when the team
        /// is neither TeamA nor TeamB. Example: an entry {type 2, forTeam1 1, forTeam2 3} with type
        /// 2 and TeamB returns 3.
        /// </summary>
        public int GetSoldierVariantFor(int type, EnhancedNationTeam team)
        {
            if (soldierVariants == null || soldierVariants.Count == 0)
            {
                return 0;
            }

            // Find returns the first entry with this type, so later duplicates of the same type
            // are never used.
            var variant = soldierVariants.Find(sv => sv.type == type);
            if (variant == null)
            {
                return 0;
            }

            if (team == EnhancedNationTeam.TeamA)
            {
                return variant.forTeam1;
            }

            if (team == EnhancedNationTeam.TeamB)
            {
                return variant.forTeam2;
            }

            return 0;
        }

        public bool HasPlayablePVP()
        {
            return availablePVP;
        }
    }

    [Serializable]
    public class PVPMode
    {
        public string modeName;
        public int maxPerSide;
        public List<int> allowedSideAmount;
    }

    [Serializable]
    public class SoldierVariants
    {
        public int type;
        public int forTeam1;
        public int forTeam2;
    }

    [Serializable]
    public class HistoricCampaign
    {
        public string codename;
        public string mapname;
        public string modename;
        public int team = 1;
        public int generation = 1;
        public Sprite backgroundTint;
        public Sprite logoPic;
        public Sprite descriptionPic;
        public List<string> allowedHelicopters;
        public List<HistoricMission> missions;
    }

    [Serializable]
    public class HistoricMission
    {
        public int num;
        public int chatterNum;
        public Sprite tacticalMap;
        public List<string> helicopterCodes;
        public bool active = true;
        public int timerMinutes = 10;
    }


    /// <summary>
    /// Exposes the live static dictionary rather than a copy, so changes made by callers affect
    /// every later lookup.
    /// </summary>
    public static Dictionary<string, MapConditions> Maps => maps;


    /// <summary>
    /// Goes through Instance, so this throws a NullReferenceException until some GameData has run
    /// Awake.
    /// </summary>
    public static List<HistoricCampaign> Historics => Instance._historics;

    /// <summary>
    /// Set in Awake. If more than one GameData exists, the last one to wake up wins.
    /// </summary>
    public static GameData Instance;
    public static AwardsManager Awards;

    /// <summary>
    /// Rebuilds all seven typed lists from scratch. Each list is created if null or cleared
    /// otherwise, so profiles from an earlier call do not survive. Every record passes through
    /// UnitProfile.Process, and the typed constructor may throw on a missing Details key, which
    /// aborts the rest of the loop partway through.
    /// </summary>
    public void UpdateProfiles(List<UnitProfile> profiles)
    {
        if (armorProfiles == null)
        {
            armorProfiles = new List<ArmorUnitProfile>();
        }
        else
        {
            armorProfiles.Clear();
        }

        if (movingTurretProfiles == null)
        {
            movingTurretProfiles = new List<MovingTurretProfile>();
        }
        else
        {
            movingTurretProfiles.Clear();
        }

        if (rpgProfiles == null)
        {
            rpgProfiles = new List<RPGProfile>();
        }
        else
        {
            rpgProfiles.Clear();
        }

        if (gunTurretProfiles == null)
        {
            gunTurretProfiles = new List<GunTurretProfile>();
        }
        else
        {
            gunTurretProfiles.Clear();
        }

        if (hmgProfiles == null)
        {
            hmgProfiles = new List<HMGProfile>();
        }
        else
        {
            hmgProfiles.Clear();
        }

        if (aaHealthProfiles == null)
        {
            aaHealthProfiles = new List<AAHealthProfile>();
        }
        else
        {
            aaHealthProfiles.Clear();
        }

        if (missileTurretProfiles == null)
        {
            missileTurretProfiles = new List<MissileTurretProfile>();
        }
        else
        {
            missileTurretProfiles.Clear();
        }


        // A null result from Process fails every "is" test below, so records with an unknown Type
        // are skipped without any error.
        foreach (var profile in profiles)
        {
            var processedProfile = UnitProfile.Process(profile);
            if (processedProfile is ArmorUnitProfile)
            {
                armorProfiles.Add((ArmorUnitProfile) processedProfile);
            }
            else
            {
                if (processedProfile is MovingTurretProfile)
                {
                    movingTurretProfiles.Add((MovingTurretProfile) processedProfile);
                }
                else
                {
                    if (processedProfile is RPGProfile)
                    {
                        rpgProfiles.Add((RPGProfile) processedProfile);
                    }
                    else
                    {
                        // This check must come before the GunTurretProfile check, because an
                        // HMGProfile is also a GunTurretProfile and would otherwise be added to
                        // gunTurretProfiles.
                        if (processedProfile is HMGProfile)
                        {
                            hmgProfiles.Add((HMGProfile) processedProfile);
                        }
                        else
                        {
                            if (processedProfile is GunTurretProfile)
                            {
                                gunTurretProfiles.Add((GunTurretProfile) processedProfile);
                            }
                            else
                            {
                                if (processedProfile is AAHealthProfile)
                                {
                                    aaHealthProfiles.Add((AAHealthProfile) processedProfile);
                                }
                                else
                                {
                                    if (processedProfile is MissileTurretProfile)
                                    {
                                        missileTurretProfiles.Add((MissileTurretProfile) processedProfile);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Unity calls Awake once when the component loads, and that is before any Start method, so the
    /// static tables are ready early in the scene.
    /// </summary>
    [Skip]
    private void Awake()
    {
        Instance = this;

        // Picks a fresh offset for this run. Both price tables are built with the same value, so
        // the subtraction in the Price methods stays consistent as long as no other Awake runs.
        justTemporary = UnityEngine.Random.Range(1, 7);

        // Adding a duplicate "model.modification" key throws ArgumentException and stops Awake.
        // The soldier prices and maps after it would then never be filled.
        prices.Clear();
        foreach (var tp in priceArray)
        {
            prices.Add(tp.model + "." + tp.modification, tp.price + justTemporary);
        }

        // Only logs. Execution continues with the shorter array, and PriceSoldier then returns 17
        // for any type past its end.
        if (soldierPriceArray.Length < 4)
        {
            Debug.LogError("Set up soldier prices in GameData!");
        }

        soldierPrice = new int[soldierPriceArray.Length];
        for (int i = 0, len = soldierPriceArray.Length; i < len; ++i)
        {
            soldierPrice[i] = soldierPriceArray[i] + justTemporary;
        }

        maps.Clear();
        var sortedMaps = mapArray.ToList(); 
        // Ascending by order. List.Sort is not stable, so maps that share an order value may end
        // up in any relative order.
        sortedMaps.Sort((x, y) => x.order.CompareTo(y.order));
        for (int i = 0; i < sortedMaps.Count; i++)
        {
            MapConditions map = sortedMaps[i];
            // A duplicate mapname throws ArgumentException here, and every map after it in the
            // sorted list is left out.
            maps.Add(map.mapname, map);
        }
        
    }

    /// <summary>
    /// Must be called before GetAward, GetAwardInfo or the promotion queries, all of which read
    /// Awards without a null check. Calling it again replaces the previous manager.
    /// </summary>
    public static void ProvideRawAwardsData([NotNull] string content)
    {
        if (content == null)
        {
            throw new ArgumentNullException("content");
        }

        Debug.Log("Raw awards data provided.");
        Awards = new AwardsManager(content);
    }

    /// <summary>
    /// The GetMap helpers below all return the map's own field when the name is known, and a fixed
    /// default otherwise. A null name throws, because Dictionary.ContainsKey rejects null keys.
    /// </summary>
    public static MapConditions GetMapConditions(string mapname)
    {
        return maps.ContainsKey(mapname) ? maps[mapname] : null;
    }

    public static List<string> GetMapGameModes(string mapname)
    {
        // Returns the map's own list when the name is known and a fresh empty list otherwise, so a
        // caller cannot tell an unknown map from one with no modes.
        return maps.ContainsKey(mapname) ? maps[mapname].gameModes : new List<string>();
    }

    public static List<string> GetMapSandboxMissions(string mapname)
    {
        return maps.ContainsKey(mapname) ? maps[mapname].sandboxMissions : new List<string>();
    }

    public static PVPMode GetMapPvPMode(string mapname)
    {
        return maps.ContainsKey(mapname) ? maps[mapname].mainPvPMode : null;
    }

    public static List<int> GetMapGenerations(string mapname)
    {
        return maps.ContainsKey(mapname) ? maps[mapname].generations : new List<int>();
    }

    public static bool GetMapNightValue(string mapname)
    {
        if (maps.ContainsKey(mapname))
        {
            Debug.Log("GetMapNightValue for " + mapname + " = " + maps[mapname].nightMap);
            return maps[mapname].nightMap;
        }

        return false;
    }

    public static int GetMapMaxPlayers(string mapname)
    {
        // Falls back to 16 for unknown maps, the same value as the field's initializer.
        return maps.ContainsKey(mapname) ? maps[mapname].maxPlayersPVP : 16;
    }

    public static string GetMapSoundtrackTheme(string mapname)
    {
        // Unknown maps get the same default theme string that the soundtrackTheme field starts
        // with.
        return (maps.ContainsKey(mapname)) ? (maps[mapname].soundtrackTheme) : ("Nguyen");
    }

    public static Sprite GetMapPicture(in string mapName)
    {
        return maps.ContainsKey(mapName) ? maps[mapName].picture : null;
    }

    /// <summary>
    /// False for unknown maps, even though the field itself defaults to true.
    /// </summary>
    public static bool IsMapExperimental(in string mapName)
    {
        return (maps.ContainsKey(mapName)) && maps[mapName].experimentalMap;
    }

    /// <summary>
    /// Picks the tactical map in priority order. An active historic mission with settings wins
    /// first, then the currently loaded map if it is known, and otherwise the aerodrome sprite on
    /// Instance.
    /// </summary>
    public static Sprite GetTacticalMapPicture()
    {
        var loadedMapName = PhotonLauncher.Instance.LoadedMapName;
        // Both conditions are required. A historic mission master with no HistoricSettings falls
        // through to the map lookup.
        if (HistoricMissionMaster.Instance != null && PlayerData.HistoricSettings != null)
        {
            return PlayerData.HistoricSettings.mission.tacticalMap;
        }

        if (!string.IsNullOrEmpty(loadedMapName) && maps.ContainsKey(loadedMapName))
        {
            return maps[loadedMapName].tacticalMap;
        }

        return Instance.aerodromeTacticalMap;
    }

    public static Sprite GetTacticalMapPicture(string mapname)
    {
        // Checks for null and empty before the lookup, because ContainsKey throws on a null key.
        // Both cases fall back to the aerodrome sprite.
        return (mapname != null && mapname != "" && maps.ContainsKey(mapname))
            ? maps[mapname].tacticalMap
            : Instance.aerodromeTacticalMap;
    }

    public static string GetLocalizedMapName(string mapname)
    {
        // Builds the key "Lobby.Map.<mapname>", so an unknown map gives whatever Localization.Get
        // returns for a missing key.
        return Localization.Get("Lobby.Map." + mapname);
    }

    public static string GetHelicopterName([NotNull] SquadData.HelicopterData helicopterData)
    {
        if (helicopterData == null)
        {
            throw new ArgumentNullException("helicopterData");
        }
        
        return GetHelicopterName(helicopterData.Model, helicopterData.Armament);
    }
    
    [NotNull]
    public static string GetHelicopterName(string model, int armament = 0)
    {
        // Tries "Helicopter.Name.<model>.<armament>" first and falls back to
        // "Helicopter.Name.<model>". Example: model "A" with armament 2 tries
        // "Helicopter.Name.A.2". With armament 0 both keys are the same.
        return LocalizationHelper.AdjustInvalidCharacter(Localization.GetWithFallback("Helicopter.Name." + model +
               (armament == 0 ? "" : "." + armament),
            "Helicopter.Name." + model));
    }

    /// <summary>
    /// Returns the same primary key that GetHelicopterName looks up, without resolving it.
    /// </summary>
    public static string GetHelicopterNameCode(string model, int armament = 0)
    {
        return armament == 0
            ? "Helicopter.Name." + model
            : "Helicopter.Name." + model + "." + armament;
    }

    /// <summary>
    /// Uses the same two-step key fallback as GetHelicopterName, with the
    /// "Helicopter.LongDescription" prefix.
    /// </summary>
    public static string GetHelicopterHistory(string model, int armament = 0)
    {
        return Localization.GetWithFallback("Helicopter.LongDescription." + model +
               (armament == 0 ? "" : "." + armament),
            "Helicopter.LongDescription." + model);
    }

    /// <summary>
    /// Camo 0 always maps to one shared default text. Any other value is looked up per model as
    /// "Helicopter.Camo.&lt;model&gt;.&lt;camo&gt;".
    /// </summary>
    public static string GetCamoDescription(string model, int camo = 0)
    {
        return camo == 0
            ? Localization.Get("Helicopter.Camo.Default")
            : Localization.Get("Helicopter.Camo." + model + "." + camo);
    }

    public static string GetHelicopterDoorGunnerDescription(string model, int variant)
    {
        // Variant 0 means no door gunners, so the result is an empty string.
        // GetHelicopterDescription only calls this for variants above 0.
        if (variant == 0)
            return "";

        StringBuilder sb = new StringBuilder();

        // Picks the controller whose doorGunnerVariant matches. If none matches, the method
        // returns an empty string.
        DoorGunnerController doorGunnerController =
            GetHelicopterInfo(model).GetDoorGunnerOptionsList().Find(dgc => dgc.doorGunnerVariant == variant);
        if (doorGunnerController != null)
        {
            // With several positions the text is grouped by gun prefab. Each prefab is listed
            // once, with the count of all positions that use it.
            if (doorGunnerController.gunners.Length > 1)
            {
                List<DoorGunnerController.DoorGunnerPosition> doorGunners =
                    new List<DoorGunnerController.DoorGunnerPosition>(
                        doorGunnerController.gunners);

                List<DoorGunnerController.DoorGunnerPosition> listedGunners =
                    new List<DoorGunnerController.DoorGunnerPosition>();

                sb.Append(Localization.Get("Armament.DoorGunners") + " ");
                foreach (DoorGunnerController.DoorGunnerPosition dgp in doorGunners)
                {
                    // Skips prefabs already listed, and also positions with an empty shortName or
                    // zero caliber, so such positions never get a line of their own.
                    if (listedGunners.Exists((DoorGunnerController.DoorGunnerPosition g) => g.gunPrefab == dgp.gunPrefab) ||
                        dgp.shortName == "" || dgp.caliber == 0)
                        continue;

                    if (listedGunners.Count > 0)
                        sb.Append(", ");

                    // Counts every position that shares this prefab, including ones whose own
                    // shortName or caliber would have been skipped. Example: prefabs P, P and Q
                    // give the entries "2 of P" and "1 of Q".
                    int amount = doorGunners.FindAll((DoorGunnerController.DoorGunnerPosition g) =>
                        g.gunPrefab == dgp.gunPrefab).Count;

                    sb.Append(Localization.Get("Armament.DoorGunnerPattern")
                        .Replace("!ArmAmount!", "" + amount)
                        .Replace("!ArmCaliber!", "" + dgp.caliber)
                        .Replace("!ArmName!", Localization.Get("Armament." + dgp.shortName)));
                    // Recording the position here lets the Exists check above suppress later
                    // positions with the same prefab. It also triggers the comma before the next
                    // entry.
                    listedGunners.Add(dgp);
                }
            }
            else
            {
                // Single-gunner branch. It uses the singular label and a fixed amount of 1, taken
                // from the first position.
                sb.Append(Localization.Get("Armament.DoorGunner") + " ");
                sb.Append(Localization.Get("Armament.DoorGunnerPattern")
                    .Replace("!ArmAmount!", "" + 1)
                    .Replace("!ArmCaliber!", "" + doorGunnerController.gunners[0].caliber)
                    .Replace("!ArmName!", Localization.Get("Armament." + doorGunnerController.gunners[0].shortName)));
            }
        }

        return sb.ToString();
    }

    public static string GetHelicopterArmament([NotNull] string model, int armament)
    {
        if (model == null)
        {
            throw new ArgumentNullException("model");
        }
        
        StringBuilder sb = new StringBuilder();

        // GetHelicopterInfo gives null when the loader has no prefab for the model or the prefab
        // lacks EnhancedHelicopterInfo. The method then logs and returns the literal N\A text.
        EnhancedHelicopterInfo helicopterInfo = GetHelicopterInfo(model);
        if (helicopterInfo == null)
        {
            Debug.LogError("Unable to get heli armament. Failed to get helicopter info of model '" + model + "'.");
            return "N\\A";
        }

        // Controllers are identified by id: 1 gun, 2 rockets, 3 gun pod, 4 ATGM, 5 heat seeker, 6
        // mortar aim. Each cast below throws InvalidCastException if a controller with that id is
        // of another type.
        List<ArmamentController> armamentControllers = helicopterInfo.GetArmamentControllerList(in armament);

        // Each lookup below uses Find with a fixed id, so the result does not depend on this
        // order. Sorting does reorder the list returned by GetArmamentControllerList.
        armamentControllers.Sort((a1, a2) => a1.id.CompareTo(a2.id));

        GunController gunController =
            (GunController) armamentControllers.Find(a => a.id == 1);
        if (gunController != null)
        {
            // Calibers above 15 are labelled as a gun and the rest as a machine gun. Example: 12.7
            // gives MG, 23 gives Gun, and exactly 15 gives MG.
            string gunType = gunController.caliber > 15
                ? Localization.Get("Armament.Gun")
                : Localization.Get("Armament.MG");

            sb.AppendLine(Localization.Get("Armament.GunPattern")
                .Replace("!ArmType!", gunType)
                .Replace("!ArmAmount!", "" + gunController.slots.Length)
                .Replace("!ArmCaliber!", "" + gunController.caliber)
                .Replace("!ArmName!", Localization.Get("Armament." + gunController.shortName)));
        }

        // Rockets, ATGMs and heat seekers report their count through MaxAmount(), while gun and
        // gun pod counts are the number of slots.
        RocketController rocketController = (RocketController) armamentControllers.Find(a => a.id == 2);
        if (rocketController != null)
        {
            sb.AppendLine(Localization.Get("Armament.RocketPattern")
                .Replace("!ArmType!", Localization.Get("Armament.Rockets"))
                .Replace("!ArmAmount!", "" + rocketController.MaxAmount())
                .Replace("!ArmCaliber!", "" + rocketController.caliber)
                .Replace("!ArmName!", Localization.Get("Armament." + rocketController.shortName)));
        }

        GunController gunPodController = (GunController) armamentControllers.Find(a => a.id == 3);
        if (gunPodController != null)
        {
            sb.AppendLine(Localization.Get("Armament.GunpodPattern")
                .Replace("!ArmType!", Localization.Get("Armament.Gunpod"))
                .Replace("!ArmAmount!", "" + gunPodController.slots.Length)
                .Replace("!ArmCaliber!", "" + gunPodController.caliber)
                .Replace("!ArmName!", Localization.Get("Armament." + gunPodController.shortName)));
        }

        ATGMController atgmController = (ATGMController) armamentControllers.Find(a => a.id == 4);
        if (atgmController != null)
        {
            sb.AppendLine(Localization.Get("Armament.ATGMPattern")
                .Replace("!ArmType!", Localization.Get("Armament.ATGM"))
                .Replace("!ArmAmount!", "" + atgmController.MaxAmount())
                .Replace("!ArmCaliber!", "" + atgmController.caliber)
                .Replace("!ArmName!", Localization.Get("Armament." + atgmController.shortName)));
        }

        HeatSeekerController heatSeekerController = (HeatSeekerController) armamentControllers.Find(a => a.id == 5);
        if (heatSeekerController != null)
        {
            sb.AppendLine(Localization.Get("Armament.MissilePattern")
                .Replace("!ArmType!", Localization.Get("Armament.Air-to-Air"))
                .Replace("!ArmAmount!", "" + heatSeekerController.MaxAmount())
                .Replace("!ArmCaliber!", "" + heatSeekerController.caliber)
                .Replace("!ArmName!", Localization.Get("Armament." + heatSeekerController.shortName)));
        }

        MortarAimController mortarAimController =
            (MortarAimController) armamentControllers.Find(a => a.id == 6);
        // Mortar aim adds a fixed label with no numbers.
        if (mortarAimController != null)
        {
            sb.AppendLine(Localization.Get("Armament.ArtilleryObserver"));
        }

        return sb.ToString();
    }

    /// <summary>
    /// Same armament pieces as GetHelicopterArmament, in id order, but joined with ", " on one
    /// line, followed by door gunners and flares. The gunners argument is passed to
    /// GetHelicopterDoorGunnerDescription as the variant number.
    /// </summary>
    [NotNull]
    public static string GetHelicopterDescription([NotNull] string model, int armament, int gunners, bool flares)
    {
        if (model == null)
        {
            throw new ArgumentNullException("model");
        }
        
        StringBuilder sb = new StringBuilder();

        EnhancedHelicopterInfo helicopterInfo = GetHelicopterInfo(model);
        if (helicopterInfo == null)
        {
            Debug.LogError("Unable to get heli description. Failed to get helicopter info of model '" + model + "'.");
            return "N\\A";
        }
        
        List<ArmamentController> armamentControllers = helicopterInfo.GetArmamentControllerList(in armament);

        armamentControllers.Sort((a1, a2) => a1.id.CompareTo(a2.id));

        // GUNS
        GunController gunController = (GunController) armamentControllers.Find(a => a.id == 1);
        if (gunController != null)
        {
            string gunType = gunController.caliber > 15
                ? Localization.Get("Armament.Gun")
                : Localization.Get("Armament.MG");

            sb.Append(Localization.Get("Armament.GunPattern")
                .Replace("!ArmType!", gunType)
                .Replace("!ArmAmount!", "" + gunController.slots.Length)
                .Replace("!ArmCaliber!", "" + gunController.caliber)
                .Replace("!ArmName!", Localization.Get("Armament." + gunController.shortName)));
        }

        // ROCKETS
        RocketController rocketController = (RocketController) armamentControllers.Find(a => a.id == 2);
        if (rocketController != null)
        {
            // Only the gun can precede rockets, so testing gunController here gives the same
            // separator as testing sb.Length.
            if (gunController != null)
                sb.Append(", ");

            sb.Append(Localization.Get("Armament.RocketPattern")
                .Replace("!ArmType!", Localization.Get("Armament.Rockets"))
                .Replace("!ArmAmount!", "" + rocketController.MaxAmount())
                .Replace("!ArmCaliber!", "" + rocketController.caliber)
                .Replace("!ArmName!", Localization.Get("Armament." + rocketController.shortName)));
        }

        // GUN-PODS
        GunController gunPodController = (GunController) armamentControllers.Find(a => a.id == 3);
        if (gunPodController != null)
        {
            // Later sections test sb.Length, so a comma is added only when some earlier text
            // exists.
            if (sb.Length > 0)
                sb.Append(", ");

            sb.Append(Localization.Get("Armament.GunpodPattern")
                .Replace("!ArmType!", Localization.Get("Armament.Gunpod"))
                .Replace("!ArmAmount!", "" + gunPodController.slots.Length)
                .Replace("!ArmCaliber!", "" + gunPodController.caliber)
                .Replace("!ArmName!", Localization.Get("Armament." + gunPodController.shortName)));
        }

        // ATGM
        ATGMController atgmController = (ATGMController) armamentControllers.Find(a => a.id == 4);
        if (atgmController != null)
        {
            if (sb.Length > 0)
                sb.Append(", ");

            sb.Append(Localization.Get("Armament.ATGMPattern")
                .Replace("!ArmType!", Localization.Get("Armament.ATGM"))
                .Replace("!ArmAmount!", "" + atgmController.MaxAmount())
                .Replace("!ArmCaliber!", "" + atgmController.caliber)
                .Replace("!ArmName!", Localization.Get("Armament." + atgmController.shortName)));
        }

        // Heat seeker
        HeatSeekerController heatSeekerController = (HeatSeekerController) armamentControllers.Find(a => a.id == 5);
        if (heatSeekerController != null)
        {
            if (sb.Length > 0)
                sb.Append(", ");

            sb.Append(Localization.Get("Armament.MissilePattern")
                .Replace("!ArmType!", Localization.Get("Armament.Air-to-Air"))
                .Replace("!ArmAmount!", "" + heatSeekerController.MaxAmount())
                .Replace("!ArmCaliber!", "" + heatSeekerController.caliber)
                .Replace("!ArmName!", Localization.Get("Armament." + heatSeekerController.shortName)));
        }

        // Mortar Aim
        MortarAimController mortarAimController = (MortarAimController) armamentControllers.Find(a => a.id == 6);
        if (mortarAimController != null)
        {
            if (sb.Length > 0)
                sb.Append(", ");

            sb.Append(Localization.Get("Armament.ArtilleryObserver"));
        }

        // If the door gunner variant matches no controller, that call returns empty, and the
        // result can end with a trailing ", ".
        if (gunners > 0)
        {
            if (sb.Length > 0)
                sb.Append(", ");

            sb.Append(GetHelicopterDoorGunnerDescription(model, gunners));
        }

        if (flares)
        {
            if (sb.Length > 0)
                sb.Append(", ");

            sb.Append(Localization.Get("Armament.Flares"));
        }

        return sb.ToString();
    }

    public static int PriceFlares(int gen)
    {
        // Generations above 2 pay 15, all others including the default 0 pay 20.
        return gen > 2 ? 15 : 20;
    }

    public static int PriceDoorGunners(string model, int armament, int doorGunnerVariant)
    {
        // Variants 0 and 1 are free. Each step above 1 adds 6.
        if (doorGunnerVariant <= 1)
            return 0;

        // Example: variant 3 gives 6 × 2 = 12.
        return 6 * (doorGunnerVariant - 1);
    }

    public static int PriceHelicopter(string model, int armament = 1, int generation = 0, bool flares = false,
        int doorGunnerVariant = 0)
    {
        // Example: model "X", armament 2, configured price 100, offset 4 (stored as 104),
        // generation 3 with flares and variant 3. That gives 15 + 12 + 104 − 4 = 127.
        int flaresPrice = flares ? PriceFlares(generation) : 0;
        int doorGunnersPrice = PriceDoorGunners(model, armament, doorGunnerVariant);

        var key = model + "." + armament;
        // Models missing from the table fall back to 10 + armament plus extras, and no offset is
        // involved in that branch. Example: armament 2 with no extras gives 12.
        return prices.ContainsKey(key) ? (flaresPrice + doorGunnersPrice + prices[key] - justTemporary) : (flaresPrice + doorGunnersPrice + 10 + armament);
    }

    public static int PriceSoldier(int type)
    {
        // Types at or past the end of the table log an error and return a fixed 17.
        if (type >= soldierPrice.Length)
        {
            Debug.LogError("GameData.PriceSoldier() Unknown soldier type: " + type);
            return 17;
        }

        // Removes the offset added in Awake, so the result equals the inspector value in
        // soldierPriceArray.
        return soldierPrice[type] - justTemporary;
    }
    
    [CanBeNull]
    public static EnhancedHelicopterInfo GetHelicopterInfo([NotNull] string helicopterModel)
    {
        if (helicopterModel == null)
        {
            throw new ArgumentNullException("helicopterModel");
        }
        
        GameObject helicopterPrefab =
            JEMSingletonBehaviour<HelicopterLoader>.Instance.GetHelicopterPrefab(helicopterModel);

        return helicopterPrefab == null ? null : helicopterPrefab.GetComponent<EnhancedHelicopterInfo>();
    }

    /// <summary>
    /// Prefabs without EnhancedHelicopterInfo are always left out. When withHidden is false, infos
    /// marked Hidden are left out too.
    /// </summary>
    public static List<EnhancedHelicopterInfo> GetAllHelicopterInfo(bool withHidden = true)
    {
        List<EnhancedHelicopterInfo> helicopterInfos = new List<EnhancedHelicopterInfo>();

        foreach (GameObject helicopterPrefab in HelicopterLoader.HelicopterCollection.Helicopters)
        {
            EnhancedHelicopterInfo helicopterInfo = helicopterPrefab.GetComponent<EnhancedHelicopterInfo>();
            if (helicopterInfo != null)
            {
                if (withHidden)
                {
                    helicopterInfos.Add(helicopterInfo);
                }
                else if (!helicopterInfo.Hidden)
                {
                    helicopterInfos.Add(helicopterInfo);
                }
            }
        }

        return helicopterInfos;
    }

    /// <summary>
    /// Awards stays null until ProvideRawAwardsData has run, and this method and the award helpers
    /// below do not check for that.
    /// </summary>
    public static AwardCriteria GetAward(int awardId)
    {
        return Awards.GetAward(awardId);
    }

    public static string GetCombatEventPhrase(int eventId)
    {
        return Localization.Get("Combat.Event." + eventId);
    }

    public static AwardsManager GetAwardInfo()
    {
        return Awards;
    }
    
    public static List<int> GetPromotionAwards()
    {
        List<int> promotionAwards = new List<int>();
        
        // Returns the AwardId of every award flagged Promotion, or an empty list when there are
        // none.
        if (Awards.AwardsInfo.Awards.Exists(aw => aw.Promotion))
        {
            promotionAwards.AddRange(Awards.AwardsInfo.Awards.FindAll(aw => aw.Promotion).ConvertAll(a => a.AwardId));
        }

        return promotionAwards;
    }

    public static Dictionary<int, AwardCriteria> GetPromotionAwardsWithCriteria()
    {
        Dictionary<int, AwardCriteria> awards = new Dictionary<int, AwardCriteria>();

        // Keyed by AwardId. Two promotion awards sharing an id make Add throw ArgumentException.
        foreach (var award in Awards.AwardsInfo.Awards.FindAll(aw => aw.Promotion))
        {
            awards.Add(award.AwardId, award);
        }

        return awards;
    }

    /// <summary>
    /// Picks the armor profile for a prefab name on the loaded map at the current difficulty. Name
    /// must contain prefabName as an exact element, Map must contain the map, and Difficulty must
    /// not exceed the current one. Among the matches, the highest Difficulty wins.
    /// </summary>
    public static ArmorUnitProfile FindArmorProfile(string prefabName)
    {
        if (Instance == null || Instance.armorProfiles == null || Instance.armorProfiles.Count == 0)
        {
            return null;
        }

        // Only this finder swaps a null or empty map name for "training". The other finders match
        // the raw name.
        var map = PhotonLauncher.Instance.LoadedMapName;
        if (map == null || map == "")
        {
            map = "training";
        }

        // Difficulty stays 0 outside missions and historic campaigns, so only profiles with
        // Difficulty 0 or below qualify there.
        int difficulty = 0;
        if (PlayerData.IsMission)
        {
            var sandboxSettings = PlayerData.SandboxSettings;
            // Mission mode without settings returns null rather than guessing a difficulty.
            if (sandboxSettings == null)
            {
                return null;
            }

            difficulty = sandboxSettings.Difficulty;
        }
        else if (PlayerData.IsHistoric)
        {
            var historicSettings = PlayerData.HistoricSettings;
            if (historicSettings == null)
            {
                return null;
            }

            difficulty = historicSettings.Difficulty;
        }


        // Example: matching profiles with Difficulty 0, 2 and 3 at current difficulty 2 leave 0
        // and 2, and the sort below returns the one with 2.
        List<ArmorUnitProfile> list = Instance.armorProfiles.FindAll(profile =>
            profile.Name.Contains(prefabName) &&
            profile.Map.Contains(map) &&
            !(profile.Difficulty > difficulty));

        if (list.Count == 0)
        {
            return null;
        }

        // With a single match the sort is skipped.
        if (list.Count == 1)
        {
            return list[0];
        }

        // Sorts in descending Difficulty. Sort is not stable, so among profiles that tie on the
        // highest Difficulty, which one is returned is not defined.
        list.Sort((p1, p2) => p2.Difficulty.CompareTo(p1.Difficulty));

        return list[0];
    }

    /// <summary>
    /// Matches when one of a profile's names is a prefix of startWith. Example: a name "turret"
    /// matches "turret_03". Selection then follows the same map and difficulty rule as
    /// FindArmorProfile.
    /// </summary>
    [CanBeNull]
    public static MovingTurretProfile FindMovingTurretProfileFor(string startWith)
    {
        if (Instance == null || Instance.movingTurretProfiles == null ||
            Instance.movingTurretProfiles.Count == 0)
        {
            return null;
        }

        var map = PhotonLauncher.Instance.LoadedMapName;

        // Unlike FindArmorProfile, this reads the mode's settings without a null check first.
        int difficulty = 0;
        if (PlayerData.IsMission)
        {
            difficulty = PlayerData.SandboxSettings.Difficulty;
        }
        else if (PlayerData.IsHistoric)
        {
            difficulty = PlayerData.HistoricSettings.Difficulty;
        }

        List<MovingTurretProfile> list = Instance.movingTurretProfiles.FindAll(profile =>
            profile.Name.Exists(nam => startWith.StartsWith(nam)) &&
            profile.Map.Contains(map) &&
            !(profile.Difficulty > difficulty));

        if (list.Count == 0)
        {
            return null;
        }

        if (list.Count == 1)
        {
            return list[0];
        }

        list.Sort((p1, p2) => p2.Difficulty.CompareTo(p1.Difficulty));

        return list[0];
    }

    /// <summary>
    /// Filters only on isMob, map and difficulty, with no name. The mob flag separates bot RPG
    /// profiles from the others.
    /// </summary>
    public static RPGProfile FindRPGProfile(bool isMob = false)
    {
        if (Instance == null || Instance.rpgProfiles == null || Instance.rpgProfiles.Count == 0)
        {
            return null;
        }

        var map = PhotonLauncher.Instance.LoadedMapName;

        int difficulty = 0;
        if (PlayerData.IsMission)
        {
            difficulty = PlayerData.SandboxSettings.Difficulty;
        }
        else if (PlayerData.IsHistoric)
        {
            difficulty = PlayerData.HistoricSettings.Difficulty;
        }

        var list = Instance.rpgProfiles.FindAll(profile =>
            profile.isMob == isMob &&
            profile.Map.Contains(map) &&
            !(profile.Difficulty > difficulty)
        );

        if (list.Count == 0)
        {
            return null;
        }

        if (list.Count == 1)
        {
            return list[0];
        }

        list.Sort((p1, p2) => p2.Difficulty.CompareTo(p1.Difficulty));

        return list[0];
    }

    /// <summary>
    /// Filters only on map and difficulty. Like FindArmorProfile it returns null when the active
    /// mode has no settings.
    /// </summary>
    public static AAHealthProfile FindAAHealthProfile()
    {
        if (Instance == null || Instance.aaHealthProfiles == null ||
            Instance.aaHealthProfiles.Count == 0)
        {
            return null;
        }

        var map = PhotonLauncher.Instance.LoadedMapName;

        int difficulty = 0;
        if (PlayerData.IsMission)
        {
            var sandboxSettings = PlayerData.SandboxSettings;
            if (sandboxSettings == null)
            {
                return null;
            }

            difficulty = sandboxSettings.Difficulty;
        }
        else if (PlayerData.IsHistoric)
        {
            var historicSettings = PlayerData.HistoricSettings;
            if (historicSettings == null)
            {
                return null;
            }

            difficulty = historicSettings.Difficulty;
        }

        var list = Instance.aaHealthProfiles.FindAll(profile =>
            profile.Map.Contains(map) &&
            !(profile.Difficulty > difficulty));

        if (list.Count == 0)
        {
            return null;
        }

        if (list.Count == 1)
        {
            return list[0];
        }

        list.Sort((p1, p2) => p2.Difficulty.CompareTo(p1.Difficulty));

        return list[0];
    }

    /// <summary>
    /// Same selection as FindAAHealthProfile, applied to gunTurretProfiles, which never contains
    /// HMG profiles.
    /// </summary>
    public static GunTurretProfile FindGunTurretProfile()
    {
        if (Instance == null || Instance.gunTurretProfiles == null ||
            Instance.gunTurretProfiles.Count == 0)
        {
            return null;
        }

        var map = PhotonLauncher.Instance.LoadedMapName;

        int difficulty = 0;
        if (PlayerData.IsMission)
        {
            var sandboxSettings = PlayerData.SandboxSettings;
            if (sandboxSettings == null)
            {
                return null;
            }

            difficulty = sandboxSettings.Difficulty;
        }
        else if (PlayerData.IsHistoric)
        {
            var historicSettings = PlayerData.HistoricSettings;
            if (historicSettings == null)
            {
                return null;
            }

            difficulty = historicSettings.Difficulty;
        }

        var list = Instance.gunTurretProfiles.FindAll(profile =>
            profile.Map.Contains(map) &&
            !(profile.Difficulty > difficulty));

        if (list.Count == 0)
        {
            return null;
        }

        if (list.Count == 1)
        {
            return list[0];
        }

        list.Sort((p1, p2) => p2.Difficulty.CompareTo(p1.Difficulty));

        return list[0];
    }

    /// <summary>
    /// Same selection over hmgProfiles, without the null checks on mode settings.
    /// </summary>
    public static HMGProfile FindHMGProfile()
    {
        if (Instance == null || Instance.hmgProfiles == null || Instance.hmgProfiles.Count == 0)
        {
            return null;
        }

        var map = PhotonLauncher.Instance.LoadedMapName;

        int difficulty = 0;
        if (PlayerData.IsMission)
        {
            difficulty = PlayerData.SandboxSettings.Difficulty;
        }
        else if (PlayerData.IsHistoric)
        {
            difficulty = PlayerData.HistoricSettings.Difficulty;
        }

        var list = Instance.hmgProfiles.FindAll(profile =>
            profile.Map.Contains(map) &&
            !(profile.Difficulty > difficulty)
        );

        if (list.Count == 0)
        {
            return null;
        }

        if (list.Count == 1)
        {
            return list[0];
        }

        list.Sort((p1, p2) => p2.Difficulty.CompareTo(p1.Difficulty));

        return list[0];
    }

    /// <summary>
    /// Requires missileProfileName as an exact element of Name. Unlike the other finders, a profile
    /// with an empty Map list is allowed on any map.
    /// </summary>
    public static MissileTurretProfile FindMissileTurretProfile(string missileProfileName)
    {
        if (Instance == null || Instance.missileTurretProfiles == null ||
            Instance.missileTurretProfiles.Count == 0)
        {
            return null;
        }

        var map = PhotonLauncher.Instance.LoadedMapName;

        int difficulty = 0;
        if (PlayerData.IsMission)
        {
            difficulty = PlayerData.SandboxSettings.Difficulty;
        }
        else if (PlayerData.IsHistoric)
        {
            difficulty = PlayerData.HistoricSettings.Difficulty;
        }

        var list = Instance.missileTurretProfiles.FindAll(profile =>
        {
            if (profile.Name.Contains(missileProfileName))
            {
                // Profile.Difficulty <= difficulty is the same test the other finders write as
                // !(Difficulty > difficulty).
                if ((profile.Map.Count == 0 || profile.Map.Contains(map)) && profile.Difficulty <= difficulty)
                {
                    return true;
                }
            }

            return false;
        });

        if (list.Count == 0)
        {
            return null;
        }

        if (list.Count == 1)
        {
            return list[0];
        }

        list.Sort((p1, p2) => p2.Difficulty.CompareTo(p1.Difficulty));
        // Logs only when several candidates were found. The single-match path returns above
        // without logging.
        Debug.LogFormat("returning profile with difficulty {0} out of {1} candidates", list[0].Difficulty, list.Count);

        return list[0];
    }

    /// <summary>
    /// Holds 31 entries, the same count as GunCalibers, so each index here also has an entry there.
    /// </summary>
    public static string[] GunShortNames = new string[]
    {
        "АК", "ПКТ", "M60", "M60 Спарка", "Browning M1919", "M240",
        "M24", "НС-23", "НСВ", "Корд", "А-12.7", "ЯкБ-12.7",
        "ГШ-2-30", "ГШ-2-23", "2А42", "FN MAG", "M134", "Гранатомет",
        "АГС-17А", "GIAT M621", "Browning .50", "FN M3P", "M230", "M197 Electric",
        "GAU-19A", "ГШГ-7.62", "ГУВ-8700", "УПК-23-250", "M195 Vulcan", "PX-10A",
        "QJZ-89"
    };
    public static float[] GunCalibers = new float[]
    {
        7.62f, 7.62f, 7.62f, 7.62f, 7.62f, 7.62f,
        20f, 23f, 12.7f, 12.7f, 12.7f, 12.7f,
        30f, 23f, 30f, 7.62f, 7.62f, 40f,
        30f, 20f, 12.7f, 12.7f, 30f, 20f,
        12.7f, 7.62f, 12.7f, 23f, 20f, 23f,
        12.7f
    };

  
    /// <summary>
    /// Holds 11 entries, the same count as RocketCalibers.
    /// </summary>
    public static string[] RocketShortNames = new string[]
    {
        "С-5", "С-8", "С-13", "ТРС-132", "Type-57", "Type-90",
        "NAKA", "M-8", "FFAR", "Hydra", "Zuni"
    };
    public static float[] RocketCalibers = new float[]
    {
        57f, 80f, 130f, 132f, 57f, 90f, 38f, 127f, 70f, 70f, 127f
    };
    
    /// <summary>
    /// Holds 16 entries, the same count as MissileCalibers.
    /// </summary>
    public static string[] MissileShortNames = new string[]
    {
        "Атака", "Фаланга", "Кокон", "SS-11", "TOW", "HOT",
        "TOW-2", "Hellfire", "KD-9", "Малютка", "Вихрь", "Р-60 Молния",
        "Игла", "AIM-9 Sidewinder", "Stinger", "TY-90"
    };

    public static float[] MissileCalibers = new float[]
    {
        130f, 142f, 130f, 164f, 152f, 150f,
        152f, 178f, 170f, 125f, 130f, 120f,
        72f, 127f, 70.1f, 90f
    };

}
