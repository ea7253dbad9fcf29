/*
 * Holds game configuration on a Unity scene object and serves it through static lookups: unit
 * behaviour profiles, map settings, historic campaigns, helicopter and soldier prices, awards and
 * localized helicopter text. Awake must run first. It sets the static Instance and fills the
 * static price, soldier-price, map and awards stores from inspector arrays and a JSON file.
 * UpdateProfiles turns generic profiles into typed ones whose constructors read values from
 * string-keyed dictionaries, and the Find methods then pick the highest-difficulty profile that
 * fits the loaded map and current difficulty. Description builders read armament controllers from
 * helicopter prefabs and fill localized patterns.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Beebyte.Obfuscator;
using System.IO;
using ServerCommon;
using ServerCommon.DataClasses;
using ServerCommon.Places;

/// <summary>
/// Contains different useful prefabs as they are connected in Unity3D.
/// Also keep statick members, that help to translate ingame identificators into human-readable names.
/// </summary>
public class GameData : MonoBehaviour
{
    /// <summary>
    /// Fallback sprite returned by both GetTacticalMapPicture overloads when no map-specific or
    /// historic tactical map applies.
    /// </summary>
    public Sprite aerodromeTacticalMap;
    /// <summary>
    /// Typed profile lists, one per unit kind; UpdateProfiles refills them and the static Find
    /// methods search them through Instance.
    /// </summary>
    public List<ArmorUnitProfile> armorProfiles;
    public List<MovingTurretProfile> movingTurretProfiles;
    public List<RPGProfile> rpgProfiles;
    public List<GunTurretProfile> gunTurretProfiles;
    public List<HMGProfile> hmgProfiles;
    public List<AAHealthProfile> aaHealthProfiles;
    public List<MissileTurretProfile> missileTurretProfiles;

    /// <summary>
    /// Rebuilds every typed list from scratch, so profiles from an earlier call do not survive.
    /// Each incoming profile is converted by UnitProfile.Process. A profile whose Type matches no
    /// known constant comes back null, fails every type test below and is dropped silently. A
    /// missing key in a profile's Details or StringDetails throws from its constructor and ends the
    /// loop, leaving the lists partly filled.
    /// </summary>
    public void UpdateProfiles(List<UnitProfile> profiles)
    {
        // Null lists are created and existing ones cleared, so list objects that already exist
        // stay in place rather than being replaced.
        if (armorProfiles == null) armorProfiles = new List<ArmorUnitProfile>();
        else armorProfiles.Clear();
        if (movingTurretProfiles == null) movingTurretProfiles = new List<MovingTurretProfile>();
        else movingTurretProfiles.Clear();
        if (rpgProfiles == null) rpgProfiles = new List<RPGProfile>();
        else rpgProfiles.Clear();
        if (gunTurretProfiles == null) gunTurretProfiles = new List<GunTurretProfile>();
        else gunTurretProfiles.Clear();
        if (hmgProfiles == null) hmgProfiles = new List<HMGProfile>();
        else hmgProfiles.Clear();
        if (aaHealthProfiles == null) aaHealthProfiles = new List<AAHealthProfile>();
        else aaHealthProfiles.Clear();
        if (missileTurretProfiles == null) missileTurretProfiles = new List<MissileTurretProfile>();
        else missileTurretProfiles.Clear();

        foreach (var up in profiles)
        {
            var newProf = UnitProfile.Process(up);
            // HMGProfile derives from GunTurretProfile, so the HMG test must stay ahead of the gun
            // turret test; if they were swapped, every HMG profile would land in
            // gunTurretProfiles.
            if (newProf is ArmorUnitProfile) armorProfiles.Add((ArmorUnitProfile)newProf);
            else if (newProf is MovingTurretProfile) movingTurretProfiles.Add((MovingTurretProfile)newProf);
            else if (newProf is RPGProfile) rpgProfiles.Add((RPGProfile)newProf);
            else if (newProf is HMGProfile) hmgProfiles.Add((HMGProfile)newProf);
            else if (newProf is GunTurretProfile) gunTurretProfiles.Add((GunTurretProfile)newProf);
            else if (newProf is AAHealthProfile) aaHealthProfiles.Add((AAHealthProfile)newProf);
            else if (newProf is MissileTurretProfile) missileTurretProfiles.Add((MissileTurretProfile)newProf);
        }
    }


    /// <summary>
    /// Generic profile as received. Type picks the subclass, and Name and Map list the names and
    /// maps it is matched against. Difficulty is the highest difficulty it must not exceed to be
    /// chosen. Details and StringDetails carry the raw values that subclasses read in Initialize.
    /// </summary>
    [Serializable]
    public class UnitProfile
    {
        /// <summary>
        /// Accepted values of Type; Process maps each to one subclass, with RPG and RPG_BOT both
        /// producing RPGProfile.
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
        public Dictionary<string, float> Details = new Dictionary<string, float>();
        public Dictionary<string, string> StringDetails = new Dictionary<string, string>();

        public UnitProfile() { }
        /// <summary>
        /// Copies references, not contents: the new profile shares its Name, Map, Details and
        /// StringDetails collections with the original, so a change made through one is seen
        /// through the other.
        /// </summary>
        public UnitProfile(UnitProfile other)
        {
            this.Type = other.Type;
            this.Name = other.Name;
            this.Map = other.Map;
            this.Difficulty = other.Difficulty;
            this.Details = other.Details;
            this.StringDetails = other.StringDetails;
        }

        /// <summary>
        /// The base version reads nothing. Subclasses override it to pull typed fields out of
        /// Details and StringDetails, and each subclass constructor calls it right after the base
        /// copy.
        /// </summary>
        public virtual void Initialize()
        {

        }

        /// <summary>
        /// Maps Type to a subclass by exact, case-sensitive string comparison and returns null for
        /// any other value, including a null Type. Example: Type "rpg_bot" gives an RPGProfile
        /// whose isMob is true.
        /// </summary>
        public static UnitProfile Process(UnitProfile original)
        {
            if (original.Type == ARMOR) 
            {
                ArmorUnitProfile newProf = new ArmorUnitProfile(original);
                return newProf;
            }
            else if (original.Type == MOVING_TURRET) 
            {
                MovingTurretProfile newProf = new MovingTurretProfile(original);
                return newProf;
            }
            else if (original.Type == RPG || original.Type == RPG_BOT) 
            {
                RPGProfile newProf = new RPGProfile(original);
                return newProf;
            }
            else if (original.Type == GUN_TURRET)
            {
                GunTurretProfile newProf = new GunTurretProfile(original);
                return newProf;
            }
            else if (original.Type == AA_HEALTH)
            {
                AAHealthProfile newProf = new AAHealthProfile(original);
                return newProf;
            }
            else if (original.Type == HMG)
            {
                HMGProfile newProf = new HMGProfile(original);
                return newProf;
            }
            else if (original.Type == MISSILE_TURRET)
            {
                MissileTurretProfile newProf = new MissileTurretProfile(original);
                return newProf;
            }

            return null;
        }
    }

    /// <summary>
    /// Health plus four armour values, one per facing, each built from a "full" and a "none" entry
    /// in Details.
    /// </summary>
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
            this.Initialize();
        }

        /// <summary>
        /// Reads nine Details keys: "health" and a "full"/"none" pair for front, side, back and
        /// top. Any missing key throws KeyNotFoundException out of the constructor.
        /// </summary>
        public override void Initialize()
        {
            this.health = this.Details["health"];
            this.armorFront = new ArmorValue()
                {
                    full = this.Details["front full"],
                    none = this.Details["front none"]
                };
            this.armorSide = new ArmorValue()
                {
                    full = this.Details["side full"],
                    none = this.Details["side none"]
                };
            this.armorBack = new ArmorValue()
                {
                    full = this.Details["back full"],
                    none = this.Details["back none"]
                };
            this.armorTop = new ArmorValue()
                {
                    full = this.Details["top full"],
                    none = this.Details["top none"]
                };
        }
    }

    /// <summary>
    /// The field initializers hold only until Initialize runs, which overwrites every numeric field
    /// from Details; a missing key throws rather than falling back to these defaults.
    /// </summary>
    [Serializable]
    public class MovingTurretProfile : UnitProfile
    {
        public string GunPrefabName;
        public bool shootHelos;
        public bool shootGround;

        public float shootPeriod = 1.0f;
        public float waitPeriod = 1.0f;
        public float heloRange = 500.0f;
        public float groundRange = 500.0f;
        public float timeToMaxAccuracy = 40.0f;

        public MovingTurretProfile(UnitProfile other)
            : base(other)
        {
            Initialize();
        }

        public override void Initialize()
        {
            this.GunPrefabName = this.StringDetails["t_gunPrefabName"];
            this.shootPeriod = this.Details["shootPeriod"];
            this.waitPeriod = this.Details["waitPeriod"];
            // Flags are stored as floats in Details, and only exactly 1.0 turns shooting on, so 0,
            // 2 or 0.5 all leave it off.
            this.shootHelos = this.Details["helo"] == 1.0f;
            this.heloRange = this.Details["helo range"];
            this.shootGround = this.Details["ground"] == 1.0f;
            this.groundRange = this.Details["ground range"];
            this.timeToMaxAccuracy = this.Details["time to max acc"];
        }
    }

    /// <summary>
    /// Miss chances come from Details. isMob marks profiles whose Type was RPG_BOT rather than RPG,
    /// and FindRPGProfile uses it to keep the two apart.
    /// </summary>
    [Serializable]
    public class RPGProfile : UnitProfile
    {
        public bool isMob;
        public float airMissChance = 50.0f;
        public float groundMissChange = 20.0f;

        public RPGProfile(UnitProfile other)
            : base(other)
        {
            this.Initialize();
        }

        public override void Initialize()
        {
            this.airMissChance = this.Details["air miss"];
            this.groundMissChange = this.Details["ground miss"];
            this.isMob = this.Type == UnitProfile.RPG_BOT;
        }
    }

    /// <summary>
    /// Gun turret timing and range values, all overwritten from Details by Initialize; missing keys
    /// throw.
    /// </summary>
    [Serializable]
    public class GunTurretProfile : UnitProfile
    {
        public float aimingTime = 1.0f;
        public float shootPeriod = 1.0f;
        public float waitPeriod = 1.0f;
        public float heloRange = 500.0f;
        public float timeToMaxAccuracy = 40.0f;

        public GunTurretProfile(UnitProfile other)
            : base(other)
        {
            Initialize();
        }

        public override void Initialize()
        {
            this.heloRange = this.Details["helo range"];
            this.aimingTime = this.Details["aimingTime"];
            this.shootPeriod = this.Details["shootPeriod"];
            this.waitPeriod = this.Details["waitPeriod"];
            this.timeToMaxAccuracy = this.Details["time to max acc"];
        }
    }

    /// <summary>
    /// Reuses GunTurretProfile's Initialize for the turret values and then reads "health" from
    /// Details, so an HMG profile needs all the gun turret keys plus "health".
    /// </summary>
    [Serializable]
    public class HMGProfile : GunTurretProfile
    {
        public float health = 20.0f;
        public HMGProfile(UnitProfile other)
            : base(other)
        {
            Initialize();
            this.health = this.Details["health"];
        }
    }

    /// <summary>
    /// Only "health" is read; the 70 initializer is replaced as soon as the constructor runs.
    /// </summary>
    [Serializable]
    public class AAHealthProfile : UnitProfile
    {
        public float health = 70.0f;

        public AAHealthProfile(UnitProfile other)
            : base(other)
        {
            Initialize();
        }

        public override void Initialize()
        {
            this.health = this.Details["health"];
        }
    }

    /// <summary>
    /// Missile prefab name comes from StringDetails and five timing and range values from Details;
    /// a missing key throws from the constructor.
    /// </summary>
    [Serializable]
    public class MissileTurretProfile : UnitProfile
    {
        public string MissilePrefabName;

        public float MissileReloadInterval = 2.0f;
        public float LaunchCooldown = 4.0f;
        public float LaunchTrackingPeriod = 3.0f;
        public float MinimumTrackingAltitude = 8.0f;
        public float DefaultTrackingRange = 800.0f;

        public MissileTurretProfile(UnitProfile other)
            : base(other)
        {
            Initialize();
        }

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

    // Prices

    [Serializable]
    public class HelicopterModificationPrice
    {
        /// <summary>
        /// One inspector entry of priceArray. Awake keys it as model + "." + modification, the same
        /// form PriceHelicopter builds from model and armament.
        /// </summary>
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
    /// Helicopter price table filled in Awake. Keys have the form "model.modification", and stored
    /// values include the justTemporary offset, which readers subtract again.
    /// </summary>
    private static Dictionary<string, int> prices = new Dictionary<string,int>();

    // Maps

    [Serializable]
    [SkipRename]
    public class MapConditions
    {
        public string mapname;
        public List<int> generations;
        public List<string> gameModes;
        public PVPMode mainPvPMode;
        public bool nightMap;
        public List<string> sandboxMissions;
        public List<SoldierVariants> soldierVariants;
        public bool availablePVP = true;
        public Sprite picture;
        public Sprite tacticalMap;
        public int maxPlayersPVP = 16;
        public string specialSquadronNameForTeam1 = string.Empty;
        public string specialSquadronNameForTeam2 = string.Empty;
        public string soundtrackTheme = "Nguyen";

        public MapConditions() { }

        /// <summary>
        /// Returns the value for team 1 or 2 from the first entry whose type matches. Returns 0
        /// when the list is null or empty, when no entry has that type, or for any other team
        /// number such as 0 or 3.
        /// </summary>
        public int GetSoldierVariantFor(int type, int team)
        {
            if (soldierVariants == null || soldierVariants.Count == 0) return 0;
            var variants = soldierVariants.Find(sv => sv.type == type);
            if (variants == null) return 0;
            if (team == 1) return variants.forTeam1;
            if (team == 2) return variants.forTeam2;
            return 0;
        }

        /// <summary>
        /// Reports only the availablePVP flag; maxPlayersPVP and mainPvPMode are not consulted.
        /// </summary>
        public bool HasPlayablePVP()
        {
            return availablePVP;
        }

    }

    /// <summary>
    /// PVP mode description stored per map as mainPvPMode; GetMapPvPMode returns it by map name.
    /// </summary>
    [Serializable]
    public class PVPMode
    {
        public string modeName;
        public int maxPerSide;
        public List<int> allowedSideAmount;

        public PVPMode() { }
    }

    [Serializable]
    public class SoldierVariants
    {
        public int type;
        public int forTeam1;
        public int forTeam2;

        public SoldierVariants() { }
    }

    /// <summary>
    /// Historic campaign set up in the inspector list _historics and read through the static
    /// Historics property.
    /// </summary>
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

        public HistoricCampaign() { }
    }

    [Serializable]
    public class HistoricMission
    {
        public int num;
        public Sprite tacticalMap;
        public List<string> helicopterCodes; // internal codes back to front, from left to right
        public bool active = true;
        public int timerMinutes = 10;

        public HistoricMission() { }
    }


    /// <summary>
    /// Filled in Awake from mapArray. Every GetMap helper looks names up here and returns a default
    /// when the name is missing.
    /// </summary>
    private static Dictionary<string, MapConditions> maps = new Dictionary<string, MapConditions>();
    public static Dictionary<string, MapConditions> Maps { get { return maps; } }

    public List<HistoricCampaign> _historics;

    /// <summary>
    /// Reads through Instance, so it throws NullReferenceException before Awake has set Instance.
    /// </summary>
    public static List<HistoricCampaign> Historics { get { return Instance._historics; } }

    // Things

    private static int justTemporary = 3;

    /// <summary>
    /// Inspector arrays are copied into the static stores in Awake, so edits to them after Awake do
    /// not reach prices, soldierPrice or maps.
    /// </summary>
    public HelicopterModificationPrice[] priceArray;
    public int[] soldierPriceArray;
    public MapConditions[] mapArray;

    /// <summary>
    /// Set in Awake to the most recently awakened GameData; static helpers that use Instance depend
    /// on that having happened.
    /// </summary>
    public static GameData Instance;

    [Skip]
    private void Awake()
    {
        Instance = this;

        // Picks an integer offset from 1 to 6, since the upper bound of Random.Range with ints is
        // exclusive. The offset is added to every stored price here and subtracted in
        // PriceHelicopter and PriceSoldier, so callers get the configured value. Example: a
        // configured 30 with offset 4 is stored as 34 and returned as 30.
        justTemporary = UnityEngine.Random.Range(1, 7);

        // The static stores outlive this object, so they are cleared before refilling; without
        // this, a second Awake would call Dictionary.Add on an existing key and throw. Duplicate
        // model and modification pairs inside priceArray still throw ArgumentException.
        prices.Clear();
        foreach (var hmp in priceArray)
            prices.Add(hmp.model + "." + hmp.modification, hmp.price + justTemporary);

        // Fewer than four prices is only logged. The array is still copied at whatever length it
        // has, and PriceSoldier falls back for types beyond it.
        if (soldierPriceArray.Length < 4) Debug.LogError("Set up soldier prices in GameData!");
        soldierPrice = new int[soldierPriceArray.Length];
        for (int i = 0, j = soldierPriceArray.Length; i < j; i++)
            soldierPrice[i] = soldierPriceArray[i] + justTemporary;

        // Follows the same clearing rule as prices; two entries in mapArray with the same mapname
        // throw ArgumentException.
        maps.Clear();
        foreach (var m in mapArray)
            maps.Add(m.mapname, m);

        // Reads awards.json synchronously from Application.dataPath. A missing file throws here,
        // so Awards keeps whatever it held before, which is null on the first run.
        Awards = new AwardsManager(File.ReadAllText(Application.dataPath + "/awards.json"));

    }

    /// <summary>
    /// Returns the configured map, or null for an unknown name; a null name throws from
    /// ContainsKey.
    /// </summary>
    public static MapConditions GetMapConditions(string mapname)
    {
        if (maps.ContainsKey(mapname))
            return maps[mapname];

        return null;
    }

    /// <summary>
    /// Unknown maps give a new empty list rather than null. A known map returns its own stored
    /// list, so changes made by the caller alter the stored conditions.
    /// </summary>
    public static List<string> GetMapGameModes(string mapname)
    {
        if (maps.ContainsKey(mapname))
            return maps[mapname].gameModes;
        return new List<string>();
    }

    public static PVPMode GetMapPvPMode(string mapname)
    {
        if (maps.ContainsKey(mapname)) return maps[mapname].mainPvPMode;
        return null;
    }

    public static List<int> GetMapGenerations(string mapname)
    {
        if (maps.ContainsKey(mapname))
            return maps[mapname].generations;
        return new List<int>();
    }

    /// <summary>
    /// Logs every lookup of a known map; unknown maps count as day maps.
    /// </summary>
    public static bool GetMapNightValue(string mapname)
    {
        if (maps.ContainsKey(mapname))
        {
            Debug.Log("GetMapNightValue for " + mapname + " = " + maps[mapname].nightMap);
            return maps[mapname].nightMap;
        }

        return false;
    }

    /// <summary>
    /// The defaults for unknown maps match the MapConditions field initializers: 16 players and the
    /// same soundtrack theme.
    /// </summary>
    public static int GetMapMaxPlayers(string mapname)
    {
        if (maps.ContainsKey(mapname)) return maps[mapname].maxPlayersPVP;
        return 16;
    }

    public static string GetMapSoundtrackTheme(string mapname)
    {
        if (maps.ContainsKey(mapname)) return maps[mapname].soundtrackTheme;
        return "Nguyen";
    }

    public static Sprite GetMapPicture(string mapname)
    {
        if (maps.ContainsKey(mapname))
            return maps[mapname].picture;

        return null;
    }

    /// <summary>
    /// Order of preference: the current historic mission's tactical map whenever a
    /// HistoricMissionMaster exists and historic settings are set, then the loaded map's own
    /// tactical map, then the aerodrome map. The historic branch ignores the loaded map name
    /// entirely.
    /// </summary>
    public static Sprite GetTacticalMapPicture()
    {
        string mapname = PhotonLauncher.Ref.LoadedMapName;

        if (HistoricMissionMaster.Instance != null && PlayerData.HistoricSettings != null)
            return PlayerData.HistoricSettings.mission.tacticalMap;

        if (mapname != null && mapname != string.Empty && maps.ContainsKey(mapname))
            return maps[mapname].tacticalMap;

        return Instance.aerodromeTacticalMap;
    }

    /// <summary>
    /// Same lookup as the overload above for a given map name, but without the historic mission
    /// check; null or empty names go straight to the aerodrome map.
    /// </summary>
    public static Sprite GetTacticalMapPicture(string mapname)
    {
        if (mapname != null && mapname != string.Empty && maps.ContainsKey(mapname))
            return maps[mapname].tacticalMap;

        return Instance.aerodromeTacticalMap;
    }



    /// <summary>
    /// Builds the key "Lobby.Map." + mapname for Localization.Get.
    /// </summary>
    public static string GetLocalizedMapName(string mapname)
    {
        return Localization.Get("Lobby.Map." + mapname);
    }

    // Helicopter names and descriptions
    public static string GetHelicopterName(SquadData.HelicopterData helo)
    {
        return GetHelicopterName(helo.Model, helo.Armament);
    }

    /// <summary>
    /// Passes Localization.GetWithFallback the armament-specific key first and the plain model key
    /// as the fallback. Example: model "X" with armament 2 passes "Helicopter.Name.X.2" and
    /// "Helicopter.Name.X"; armament 0 passes the plain key twice.
    /// </summary>
    public static string GetHelicopterName(string model, int armament = 0)
    {
        return Localization.GetWithFallback("Helicopter.Name." + model + (armament != 0 ? "." + armament : string.Empty), "Helicopter.Name." + model);
    }

    /// <summary>
    /// Returns the key that GetHelicopterName tries first, without localizing it.
    /// </summary>
    public static string GetHelicopterNameCode(string model, int armament = 0)
    {
        if (armament == 0)
            return "Helicopter.Name." + model;
        return "Helicopter.Name." + model + "." + armament;
    }

    /// <summary>
    /// Uses the same key scheme as GetHelicopterName under the "Helicopter.LongDescription."
    /// prefix.
    /// </summary>
    public static string GetHelicopterHistory(string model, int armament = 0)
    {
        return Localization.GetWithFallback("Helicopter.LongDescription." + model + (armament != 0 ? "." + armament : string.Empty), "Helicopter.LongDescription." + model);
    }

    /// <summary>
    /// Camo 0 always uses the shared default text, whatever the model; other values use a per-model
    /// key.
    /// </summary>
    public static string GetCamoDescription(string model, int camo = 0)
    {
        if (camo == 0)
            return Localization.Get("Helicopter.Camo.Default");

        return Localization.Get("Helicopter.Camo." + model + "." + camo);
    }


    /// <summary>
    /// Builds text for one door gunner loadout, picked from the model's options by
    /// doorGunnerVariant. Returns an empty string when the variant is 0 or no option matches.
    /// </summary>
    public static string GetHelicopterDoorGunnerDescription(string model, int variant)
    {
        if (variant == 0)
            return string.Empty;

        System.Text.StringBuilder DGdesc = new System.Text.StringBuilder();

        var loadInfo = GetHelicopterInfo(model);
        var DGLoadout = loadInfo.GetDoorGunnerOptionsList().Find(dgc => dgc.doorGunnerVariant == variant);
        if (DGLoadout != null)
        {
            // With several gunners, identical guns are grouped by gunPrefab and written once with
            // their count. Example: gunners with prefabs A, A and B give the DoorGunnerPattern for
            // 2 of A, then ", " and the pattern for 1 of B. Entries with an empty shortName or
            // zero caliber are left out, and because they never join counted, a skipped first
            // entry causes no leading comma.
            if (DGLoadout.gunners.Length > 1)
            {
                List<DoorGunnerController.DoorGunnerPosition> DGloadoutGunners =
                    new List<DoorGunnerController.DoorGunnerPosition>(DGLoadout.gunners);
                List<DoorGunnerController.DoorGunnerPosition> counted = new List<DoorGunnerController.DoorGunnerPosition>();

                DGdesc.Append(Localization.Get("Armament.DoorGunners") + " ");
                foreach (var dgp in DGloadoutGunners)
                {
                    if (counted.Exists(g => g.gunPrefab == dgp.gunPrefab)) continue;
                    if (dgp.shortName == string.Empty || dgp.caliber == 0f) continue;

                    if (counted.Count > 0)
                        DGdesc.Append(", ");

                    // Counts across the whole loadout, including any entries with the same prefab
                    // that the shortName and caliber check would skip.
                    var amount = DGloadoutGunners.FindAll(g => g.gunPrefab == dgp.gunPrefab).Count;
                    DGdesc.Append(Localization.Get("Armament.DoorGunnerPattern").Replace("!ArmAmount!", string.Empty + amount).Replace("!ArmCaliber!", string.Empty + dgp.caliber).Replace("!ArmName!", Localization.Get("Armament." + dgp.shortName)));
                    counted.Add(dgp);
                }
            }
            else
            {
                // With a single gunner, uses the singular heading key and amount 1, without the
                // shortName and caliber check used in the grouped branch.
                DGdesc.Append(Localization.Get("Armament.DoorGunner") + " ");
                DGdesc.Append(Localization.Get("Armament.DoorGunnerPattern").Replace("!ArmAmount!", string.Empty + 1).Replace("!ArmCaliber!", string.Empty + DGLoadout.gunners[0].caliber).Replace("!ArmName!", Localization.Get("Armament." + DGLoadout.gunners[0].shortName)));
            }

        }

        return DGdesc.ToString();
    }

    /// <summary>
    /// Writes one line per armament kind, always in the order gun, rockets, gunpod, ATGM,
    /// air-to-air missiles, artillery observer, because each kind is looked up by its ArmamentID in
    /// that sequence. Returns "N\A" and logs an error when the model has no HelicopterInfo.
    /// </summary>
    public static string GetHelicopterArmament(string model, int armament)
    {
        System.Text.StringBuilder desc = new System.Text.StringBuilder();

        var loadInfo = GetHelicopterInfo(model);
        if (loadInfo == null)
        {
            Debug.LogError("Unable to get heli armament. Failed to get helicopter info of model '" + model + "'.");
            return "N\\A";
        }
        var loadout = loadInfo.GetArmamentControllerList(armament);
        loadout.Sort((a1, a2) => a1.id.CompareTo(a2.id));

        var gun = (GunController) loadout.Find(a => a.id == (int) ArmamentController.ArmamentID.Gun);
        if (gun != null)
        {
            // Calibers above 15 are labelled as guns and smaller ones as machine guns, so 23 gives
            // Armament.Gun and 12.7 gives Armament.MG. Each pattern's !ArmType!, !ArmAmount!,
            // !ArmCaliber! and !ArmName! placeholders are replaced in turn.
            string armType = gun.caliber > 15 ? Localization.Get("Armament.Gun") : Localization.Get("Armament.MG");
            // For guns and gunpods the amount is the number of slots; rockets, ATGMs and missiles
            // use MaxAmount().
            desc.AppendLine(Localization.Get("Armament.GunPattern").Replace("!ArmType!", armType).Replace("!ArmAmount!", string.Empty + gun.slots.Length).Replace("!ArmCaliber!", string.Empty + gun.caliber).Replace("!ArmName!", Localization.Get("Armament." + gun.shortName)));
        }

        var rocket = (RocketController) loadout.Find(a => a.id == (int) ArmamentController.ArmamentID.Rocket);
        if (rocket != null)
        {
            desc.AppendLine(Localization.Get("Armament.RocketPattern").Replace("!ArmType!", Localization.Get("Armament.Rockets")).Replace("!ArmAmount!", string.Empty + rocket.MaxAmount()).Replace("!ArmCaliber!", string.Empty + rocket.caliber).Replace("!ArmName!", Localization.Get("Armament." + rocket.shortName)));
        }

        var gunpod = (GunController) loadout.Find(a => a.id == (int) ArmamentController.ArmamentID.Gunpod);
        if (gunpod != null)
        {
            desc.AppendLine(Localization.Get("Armament.GunpodPattern").Replace("!ArmType!", Localization.Get("Armament.Gunpod")).Replace("!ArmAmount!", string.Empty + gunpod.slots.Length).Replace("!ArmCaliber!", string.Empty + gunpod.caliber).Replace("!ArmName!", Localization.Get("Armament." + gunpod.shortName)));
        }

        var atgm = (ATGMController) loadout.Find(a => a.id == (int) ArmamentController.ArmamentID.ATGM);
        if (atgm != null)
        {
            desc.AppendLine(Localization.Get("Armament.ATGMPattern").Replace("!ArmType!", Localization.Get("Armament.ATGM")).Replace("!ArmAmount!", string.Empty + atgm.MaxAmount()).Replace("!ArmCaliber!", string.Empty + atgm.caliber).Replace("!ArmName!", Localization.Get("Armament." + atgm.shortName)));
        }

        var missile = (HeatSeekerController) loadout.Find(a => a.id == (int) ArmamentController.ArmamentID.Missile);
        if (missile != null)
        {
            desc.AppendLine(Localization.Get("Armament.MissilePattern").Replace("!ArmType!", Localization.Get("Armament.Air-to-Air")).Replace("!ArmAmount!", string.Empty + missile.MaxAmount()).Replace("!ArmCaliber!", string.Empty + missile.caliber).Replace("!ArmName!", Localization.Get("Armament." + missile.shortName)));
        }

        var arty = (MortarAimController) loadout.Find(a => a.id == (int) ArmamentController.ArmamentID.ArtilleryObserver);
        if (arty != null)
        {
            desc.AppendLine(Localization.Get("Armament.ArtilleryObserver"));
        }

        return desc.ToString();
    }

    /// <summary>
    /// Does the same lookups as GetHelicopterArmament but joins them into one comma-separated line.
    /// Door gunners follow when gunners is above 0, and flares follow when requested. gunners is
    /// passed on as the door gunner variant, not as a head count.
    /// </summary>
    public static string GetHelicopterDesctription(string model, int armament, int gunners, bool flares)
    {
        System.Text.StringBuilder desc = new System.Text.StringBuilder();

        var loadInfo = GetHelicopterInfo(model);
        var loadout = loadInfo.GetArmamentControllerList(armament);
        loadout.Sort((a1, a2) => a1.id.CompareTo(a2.id));

        var gun = (GunController) loadout.Find(a => a.id == (int) ArmamentController.ArmamentID.Gun);
        if (gun != null)
        {
            string armType = gun.caliber > 15 ? Localization.Get("Armament.Gun") : Localization.Get("Armament.MG");
            desc.Append(Localization.Get("Armament.GunPattern").Replace("!ArmType!", armType).Replace("!ArmAmount!", string.Empty + gun.slots.Length).Replace("!ArmCaliber!", string.Empty + gun.caliber).Replace("!ArmName!", Localization.Get("Armament." + gun.shortName)));
        }

        var rocket = (RocketController) loadout.Find(a => a.id == (int) ArmamentController.ArmamentID.Rocket);
        if (rocket != null)
        {
            if (gun != null) desc.Append(", ");
            desc.Append(Localization.Get("Armament.RocketPattern").Replace("!ArmType!", Localization.Get("Armament.Rockets")).Replace("!ArmAmount!", string.Empty + rocket.MaxAmount()).Replace("!ArmCaliber!", string.Empty + rocket.caliber).Replace("!ArmName!", Localization.Get("Armament." + rocket.shortName)));
        }

        var gunpod = (GunController) loadout.Find(a => a.id == (int) ArmamentController.ArmamentID.Gunpod);
        if (gunpod != null)
        {
            if (desc.Length > 0) desc.Append(", ");
            desc.Append(Localization.Get("Armament.GunpodPattern").Replace("!ArmType!", Localization.Get("Armament.Gunpod")).Replace("!ArmAmount!", string.Empty + gunpod.slots.Length).Replace("!ArmCaliber!", string.Empty + gunpod.caliber).Replace("!ArmName!", Localization.Get("Armament." + gunpod.shortName)));
        }

        var atgm = (ATGMController) loadout.Find(a => a.id == (int) ArmamentController.ArmamentID.ATGM);
        if (atgm != null)
        {
            if (desc.Length > 0) desc.Append(", ");
            desc.Append(Localization.Get("Armament.ATGMPattern").Replace("!ArmType!", Localization.Get("Armament.ATGM")).Replace("!ArmAmount!", string.Empty + atgm.MaxAmount()).Replace("!ArmCaliber!", string.Empty + atgm.caliber).Replace("!ArmName!", Localization.Get("Armament." + atgm.shortName)));
        }

        var missile = (HeatSeekerController) loadout.Find(a => a.id == (int) ArmamentController.ArmamentID.Missile);
        if (missile != null)
        {
            if (desc.Length > 0) desc.Append(", ");
            desc.Append(Localization.Get("Armament.MissilePattern").Replace("!ArmType!", Localization.Get("Armament.Air-to-Air")).Replace("!ArmAmount!", string.Empty + missile.MaxAmount()).Replace("!ArmCaliber!", string.Empty + missile.caliber).Replace("!ArmName!", Localization.Get("Armament." + missile.shortName)));
        }

        var arty = (MortarAimController) loadout.Find(a => a.id == (int) ArmamentController.ArmamentID.ArtilleryObserver);
        if (arty != null)
        {
            if (desc.Length > 0) desc.Append(", ");
            desc.Append(Localization.Get("Armament.ArtilleryObserver"));
        }

        if (gunners > 0)
        {
            if(desc.Length > 0) desc.Append(", ");
            desc.Append(GetHelicopterDoorGunnerDescription(model, gunners));
        }

        if (flares)
        {
            if (desc.Length > 0) desc.Append(", ");
            desc.Append(Localization.Get("Armament.Flares"));
        }

        return desc.ToString();
    }

    // Prices

    public static int PriceFlares(int gen)
    {
        // Generations above 2 pay 15 for flares and lower ones pay 20. PriceHelicopter passes its
        // generation argument, which defaults to 0.
        return gen > 2 ? 15 : 20;    
    }

    public static int PriceDoorGunners(string model, int armament, int doorGunnerVariant)
    {
        // Variants 0 and 1 cost nothing, and each step above 1 adds 6, so variant 3 costs 12.
        // model and armament do not affect the result.
        return doorGunnerVariant > 1 ? 6 * (doorGunnerVariant - 1) : 0;
    }

    /// <summary>
    /// Adds the flare and door gunner surcharges to a base price. The base is the configured price
    /// for model.armament with the justTemporary offset removed, or 10 + armament when no entry
    /// exists. Example: no entry, armament 2, flares at generation 1 and door gunner variant 2 give
    /// 20 + 6 + 10 + 2 = 38.
    /// </summary>
    public static int PriceHelicopter(string model, int armament, int generation = 0, bool flares = false, int doorGunnerVariant = 0)
    {
        int modifier1 = flares ? PriceFlares(generation) : 0;
        int modifier2 = PriceDoorGunners(model, armament, doorGunnerVariant);

        string key = model + "." + armament;
        if (prices.ContainsKey(key))
            return modifier1 + modifier2 + prices[key] - justTemporary;

        return modifier1 + modifier2 + 10 + armament;
    }

    /// <summary>
    /// Soldier prices indexed by soldier type and stored with the justTemporary offset. Filled in
    /// Awake, so PriceSoldier throws NullReferenceException before Awake runs.
    /// </summary>
    private static int[] soldierPrice;

    /// <summary>
    /// Types within the array return the configured price with the offset removed; larger types log
    /// an error and fall back.
    /// </summary>
    public static int PriceSoldier(int type)
    {
        if (type < soldierPrice.Length)
            return soldierPrice[type] - justTemporary;

        Debug.LogError("GameData.PriceSoldier() Unknown soldier type: " + type);
        return 17; // returns rifleman price in absence of right value
    }

    // HelicopterInfo helpers
    public static HelicopterInfo GetHelicopterInfo(string model)
    {
        // Null when the loader has no prefab for the model; GetComponent also yields null when the
        // prefab has no HelicopterInfo.
        GameObject heloPrefab = HelicopterLoader.Ref.GetHelicopterPrefab(model);
        if (heloPrefab == null) return null;
        return heloPrefab.GetComponent<HelicopterInfo>();
    }

    /// <summary>
    /// Prefabs without a HelicopterInfo are skipped, and with withHidden false, infos marked hidden
    /// are skipped too. The order follows HelicopterLoader.Ref.helimodels.
    /// </summary>
    public static List<HelicopterInfo> GetAllHelicopterInfo(bool withHidden = true)
    {
        var result = new List<HelicopterInfo>();
        foreach (var heloPrefab in HelicopterLoader.Ref.helimodels)
        {
            var heloInfo = heloPrefab.GetComponent<HelicopterInfo>();

            if (heloInfo != null)
            {
                if(withHidden)
                    result.Add(heloInfo);
                else
                    if (!heloInfo.hidden)
                        result.Add(heloInfo);                
            }
        }

        return result;
    }


    #region AWARDS

    /// <summary>
    /// Returns the type of criteria for specific awardId
    /// </summary>
    /// <param name="awardId">Award ID</param>
    /// <returns>Null if award data was not found. Criteria model otherwise</returns>
    public static AwardCriteria GetAward(int awardId)
    {
        // Forwards to the AwardsManager loaded in Awake, and throws NullReferenceException if it
        // was never loaded.
        return Awards.GetAward(awardId);
    }

    /// <summary>
    /// Returns the localized phrase under "Combat.Event." plus the numeric id.
    /// </summary>
    public static string GetCombatEventPhrase(int eventId)
    {
        return Localization.Get("Combat.Event." + eventId);
    }

    // Processing awards 4 later use
    private static AwardsManager Awards;

    public static AwardsManager GetAwardInfo()
    {
        return Awards;
    }

    /// <summary>
    /// Returns the IDs of all awards flagged Promotion in list order, or an empty list when none
    /// are flagged.
    /// </summary>
    public static List<int> GetPromotionAwards()
    {
        List<int> promoAwards = new List<int>();
        if (Awards.AwardsInfo.Awards.Exists(aw => aw.Promotion))
            promoAwards.AddRange(Awards.AwardsInfo.Awards.FindAll(aw => aw.Promotion == true).ConvertAll(a => a.AwardId));
        return promoAwards;
    }

    /// <summary>
    /// Maps each promotion award's id to its own criteria object; two promotion awards with the
    /// same AwardId make Dictionary.Add throw.
    /// </summary>
    public static Dictionary<int, AwardCriteria> GetPromotionAwardsWithCriteria()
    {
        var promoAwards = new Dictionary<int, AwardCriteria>();
        Awards.AwardsInfo.Awards.FindAll(aw => aw.Promotion == true).ForEach(pr => promoAwards.Add(pr.AwardId, pr));
        return promoAwards;
    }
    #endregion

    /// <summary>
    /// Picks the armor profile for a prefab on the loaded map. Candidates must list prefabName
    /// exactly in Name, list the map in Map, and have a Difficulty no higher than the current one;
    /// the highest remaining Difficulty wins. Example: candidates at 0, 1 and 3 with current
    /// difficulty 2 keep 0 and 1 and return the one at 1.
    /// </summary>
    public static ArmorUnitProfile FindArmorProfile(string prefabName)
    {
        if (Instance == null || Instance.armorProfiles == null || Instance.armorProfiles.Count == 0) return null;
        string map = PhotonLauncher.Ref.LoadedMapName;
        // With no loaded map, the lookup uses "training", so profiles meant for that case must
        // list that name in Map.
        if (map == null || map == string.Empty) map = "training";
        // Difficulty stays 0 outside sandbox missions and historic campaigns, so only profiles
        // with Difficulty 0 or below qualify there. Null mission settings return null instead of
        // assuming a difficulty.
        int difficulty = 0;
        if (PlayerData.IsMission)
        {
            if (PlayerData.SandboxSettings == null) return null;
            difficulty = PlayerData.SandboxSettings.Difficulty;
        }
        else if (PlayerData.IsHistoric)
        {
            if (PlayerData.HistoricSettings == null) return null;
            difficulty = PlayerData.HistoricSettings.Difficulty;
        }

        var findAll = Instance.armorProfiles.FindAll(profile => profile.Name.Contains(prefabName) && profile.Map.Contains(map) && !(profile.Difficulty > difficulty));
        if (findAll.Count == 0) return null;
        if (findAll.Count == 1) return findAll[0];
        // Sorts highest Difficulty first. List.Sort is not stable, so when several profiles tie at
        // the top difficulty, which one is returned is not fixed.
        findAll.Sort((p1, p2) => p2.Difficulty.CompareTo(p1.Difficulty));
        return findAll[0];
    }

    /// <summary>
    /// Uses the same selection rule as FindArmorProfile, but a profile matches when startWith
    /// begins with any of its names, so a name "tank" matches "tank_2". The loaded map name is used
    /// as it is, without the "training" default.
    /// </summary>
    public static MovingTurretProfile FindMovingTurretProfileFor(string startWith)
    {
        if (Instance == null || Instance.movingTurretProfiles == null || Instance.movingTurretProfiles.Count == 0) return null;
        string map = PhotonLauncher.Ref.LoadedMapName;
        int difficulty = 0;
        if (PlayerData.IsMission)
        {
            difficulty = PlayerData.SandboxSettings.Difficulty;
        }
        else if (PlayerData.IsHistoric)
        {
            difficulty = PlayerData.HistoricSettings.Difficulty;
        }

        var findAll = Instance.movingTurretProfiles.FindAll(profile => profile.Name.Exists(nam => startWith.StartsWith(nam)) && profile.Map.Contains(map) && !(profile.Difficulty > difficulty));
        if (findAll.Count == 0) return null;
        if (findAll.Count == 1) return findAll[0];
        findAll.Sort((p1, p2) => p2.Difficulty.CompareTo(p1.Difficulty));
        return findAll[0];
    }

    /// <summary>
    /// Selects by isMob instead of name, so bot RPG profiles (Type RPG_BOT) and plain RPG profiles
    /// never mix; the map and difficulty rules follow FindArmorProfile.
    /// </summary>
    public static RPGProfile FindRPGProfile(bool isMob = false)
    {
        if (Instance == null || Instance.rpgProfiles == null || Instance.rpgProfiles.Count == 0) return null;
        string map = PhotonLauncher.Ref.LoadedMapName;
        int difficulty = 0;
        if (PlayerData.IsMission)
        {
            difficulty = PlayerData.SandboxSettings.Difficulty;
        }
        else if (PlayerData.IsHistoric)
        {
            difficulty = PlayerData.HistoricSettings.Difficulty;
        }

        var findAll = Instance.rpgProfiles.FindAll(profile => profile.isMob == isMob && profile.Map.Contains(map) && !(profile.Difficulty > difficulty));
        if (findAll.Count == 0) return null;
        if (findAll.Count == 1) return findAll[0];
        findAll.Sort((p1, p2) => p2.Difficulty.CompareTo(p1.Difficulty));
        return findAll[0];
    }

    /// <summary>
    /// Has no name filter: any profile that lists the loaded map and is allowed at the current
    /// difficulty qualifies, highest Difficulty first.
    /// </summary>
    public static AAHealthProfile FindAAHealthProfile()
    {
        if (Instance == null || Instance.aaHealthProfiles == null || Instance.aaHealthProfiles.Count == 0) return null;
        string map = PhotonLauncher.Ref.LoadedMapName;
        int difficulty = 0;
        if (PlayerData.IsMission)
        {
            if (PlayerData.SandboxSettings == null) return null;
            difficulty = PlayerData.SandboxSettings.Difficulty;
        }
        else if (PlayerData.IsHistoric)
        {
            if (PlayerData.HistoricSettings == null) return null;
            difficulty = PlayerData.HistoricSettings.Difficulty;
        }

        var findAll = Instance.aaHealthProfiles.FindAll(profile => profile.Map.Contains(map) && !(profile.Difficulty > difficulty));
        if (findAll.Count == 0) return null;
        if (findAll.Count == 1) return findAll[0];
        findAll.Sort((p1, p2) => p2.Difficulty.CompareTo(p1.Difficulty));
        return findAll[0];
    }

    /// <summary>
    /// Uses the same map and difficulty rule as FindAAHealthProfile over gun turret profiles only;
    /// HMG profiles sit in their own list and are never returned here.
    /// </summary>
    public static GunTurretProfile FindGunTurretProfile()
    {
        if (Instance == null || Instance.gunTurretProfiles == null || Instance.gunTurretProfiles.Count == 0) return null;
        string map = PhotonLauncher.Ref.LoadedMapName;
        int difficulty = 0;
        if (PlayerData.IsMission)
        {
            if (PlayerData.SandboxSettings == null) return null;
            difficulty = PlayerData.SandboxSettings.Difficulty;
        }
        else if (PlayerData.IsHistoric)
        {
            if (PlayerData.HistoricSettings == null) return null;
            difficulty = PlayerData.HistoricSettings.Difficulty;
        }

        var findAll = Instance.gunTurretProfiles.FindAll(profile => profile.Map.Contains(map) && !(profile.Difficulty > difficulty));
        if (findAll.Count == 0) return null;
        if (findAll.Count == 1) return findAll[0];
        findAll.Sort((p1, p2) => p2.Difficulty.CompareTo(p1.Difficulty));
        return findAll[0];
    }

    /// <summary>
    /// Selects among HMG profiles by map and difficulty only, like FindGunTurretProfile.
    /// </summary>
    public static HMGProfile FindHMGProfile()
    {
        if (Instance == null || Instance.hmgProfiles == null || Instance.hmgProfiles.Count == 0) return null;
        string map = PhotonLauncher.Ref.LoadedMapName;
        int difficulty = 0;
        if (PlayerData.IsMission)
        {
            difficulty = PlayerData.SandboxSettings.Difficulty;
        }
        else if (PlayerData.IsHistoric)
        {
            difficulty = PlayerData.HistoricSettings.Difficulty;
        }

        var findAll = Instance.hmgProfiles.FindAll(profile => profile.Map.Contains(map) && !(profile.Difficulty > difficulty));
        if (findAll.Count == 0) return null;
        if (findAll.Count == 1) return findAll[0];
        findAll.Sort((p1, p2) => p2.Difficulty.CompareTo(p1.Difficulty));
        return findAll[0];
    }

    /// <summary>
    /// Matches missileProfileName exactly against Name. A profile with an empty Map list applies on
    /// every map; otherwise the loaded map must be listed. With more than one candidate, the chosen
    /// difficulty and the candidate count are logged.
    /// </summary>
    public static MissileTurretProfile FindMissileTurretProfile(string missileProfileName)
    {
        if (Instance == null || Instance.missileTurretProfiles == null || Instance.missileTurretProfiles.Count == 0) return null;
        string map = PhotonLauncher.Ref.LoadedMapName;
        int difficulty = 0;
        if (PlayerData.IsMission)
        {
            difficulty = PlayerData.SandboxSettings.Difficulty;
        }
        else if (PlayerData.IsHistoric)
        {
            difficulty = PlayerData.HistoricSettings.Difficulty;
        }

        var findAll = Instance.missileTurretProfiles.FindAll(profile => profile.Name.Contains(missileProfileName) && (profile.Map.Count == 0 || profile.Map.Contains(map)) && !(profile.Difficulty > difficulty));
        if (findAll.Count == 0) return null;
        if (findAll.Count == 1) return findAll[0];
        findAll.Sort((p1, p2) => p2.Difficulty.CompareTo(p1.Difficulty));

        UnityEngine.Debug.LogFormat("returning proffile with difficulty {0} out of {1} candidates",findAll[0].Difficulty, findAll.Count);

        return findAll[0];
    }

    /// <summary>
    /// Parallel to GunCalibers: entry i of one belongs with entry i of the other. Both arrays hold
    /// 31 entries, so an insertion must go at the same index in both.
    /// </summary>
    public static string[] GunShortNames = new string[]
        {
            "АК", "ПКТ", "M60", "M60 Спарка", "Browning M1919", "M240", "M24", "НС-23", "НСВ", 
            "Корд", "А-12.7", "ЯкБ-12.7", "ГШ-2-30", "ГШ-2-23", "2А42", "FN MAG", "M134", "Гранатомет", "АГС-17А", 
            "GIAT M621", "Browning .50", "FN M3P", "M230", "M197 Electric", "GAU-19A", "ГШГ-7.62", "ГУВ-8700", "УПК-23-250", "M195 Vulcan", "PX-10A", "QJZ-89"
        };
    public static float[] GunCalibers = new float[]
         {
             7.62f, 7.62f, 7.62f, 7.62f, 7.62f, 7.62f, 20f, 23f, 12.7f, 12.7f, 12.7f, 12.7f, 30f, 23f, 30f, 7.62f, 7.62f, 40f, 30f,
             20f, 12.7f, 12.7f, 30f, 20f, 12.7f, 7.62f, 12.7f, 23f, 20f, 23f, 12.7f
         };

    /// <summary>
    /// Paired with RocketCalibers by index, with 11 entries each.
    /// </summary>
    public static string[] RocketShortNames = new string[]
         {
             "С-5", "С-8", "С-13", "ТРС-132", "Type-57", "Type-90", "NAKA", "M-8", "FFAR", "Hydra", "Zuni"
         };
    public static float[] RocketCalibers = new float[]
         {
             57f, 80f, 130f, 132f, 57f, 90f, 38f, 127f, 70f, 70f, 127f
         };

    /// <summary>
    /// Paired with MissileCalibers by index, with 16 entries each.
    /// </summary>
    public static string[] MissileShortNames = new string[]
         {
             "Атака", "Фаланга", "Кокон", "SS-11", "TOW", "HOT", "TOW-2", "Hellfire", "KD-9", "Малютка", "Вихрь", "Р-60 Молния", "Игла", "AIM-9 Sidewinder", "Stinger", "TY-90"
         };
    public static float[] MissileCalibers = new float[]
         {
             130f, 142f, 130f, 164f, 152f, 150f, 152f, 178f, 170f, 125f, 130f, 120f, 72f, 127f, 70.1f, 90f
         };
}
