using System;
using System.Linq;
using System.Reflection;
using CombatHelicopters.Common;
using CombatHelicopters.Enhanced;
using CombatHelicopters.Enhanced.Common.UI;
using CombatHelicopters.Enhanced.GUI.Lobby;
using CombatHelicopters.HUD;
using CombatHelicopters.HUD.Game;
using CombatHelicopters.HUD.Game.WeaponIndicators;
using CombatHelicopters.HUD.Game.TabMenu;
using CombatHelicopters.HUD.Game.WeaponsHUD;
using CombatHelicopters.Maps;
using CombatHelicopters.Photon;
using UnityEngine;

namespace CombatHelicopters.Player
{
    /// <summary>
    /// The in-battle objects: PhotonLauncher's combat prefabs (match logic, aim axis, building damage table, HUD) and
    /// the kept systems a battle reads (target icons, radio chatter, battlefield notifications), HelicopterLoader's
    /// dust, smoke and troop prefabs, and the ground units of a map scene.
    /// </summary>
    public static partial class BootScenes
    {
        static partial void AddCombatParts(EnhancedPreparing core, EnhancedLobby lobby, GameObject screens)
        {
            // All of it is the core's: a lobby reloaded around the kept core has it already.
            if (KeptCore) return;
            var launcher = core.photonRoot.GetComponent<PhotonLauncher>();

            var match = Prefab("MatchLogic");
            var logic = match.AddComponent<MatchLogic>();
            var scanner = Node("SkyScanner", match.transform).AddComponent<SkyScanner>();
            // Seen from farther by a heavier class (light, medium, heavy), in metres.
            scanner.soldiersVisibilityDistances = new[] { 600f, 800f, 1000f };
            scanner.helicoptersVisibilityDistances = new[] { 3000f, 3500f, 4000f };
            scanner.antiaircraftsVisibilityDistances = new[] { 1500f, 2000f, 2500f };
            scanner.vehiclesVisibilityDistances = new[] { 1500f, 2000f, 2500f };
            scanner.landingsVisibilityDistances = new[] { 2000f, 2500f, 3000f };
            scanner.cargoVisibilityDistance = 1500f;
            scanner.landingZoneVisibilityDistance = 5000f;
            scanner.helipadVisibilityDistance = 5000f;
            scanner.friendlySoldierDistanceBonus = 500f;
            scanner.aaDistanceByClass = new[] { 1500f, 2000f, 2500f };
            scanner.vehicleDistanceByClass = new[] { 1500f, 2000f, 2500f };
            scanner.soldierDistanceByClass = new[] { 600f, 800f, 1000f };
            scanner.mortarDistanceByClass = new[] { 1000f, 1200f, 1500f };
            scanner.specialViewVisibilityByClass = new[] { 3000f, 3500f, 4000f };
            SetPrivate(logic, "SkyScannerInstance", _ => scanner);
            SetPrivate(logic, "DynamicTurretsManagerInstance", _ => Node("DynamicTurrets", match.transform).AddComponent<DynamicTurretsManager>());
            SetPrivate(logic, "MortarsControllerInstance", _ => Node("Mortars", match.transform).AddComponent<MortarsController>());
            SetPrivate(logic, "SpectatorManagerInstance", _ => Node("Spectator", match.transform).AddComponent<SpectatorManager>());
            SetPrivate(logic, "DeployTrooperPointerPrefab", _ => Prefab("DeployTrooperPointer"));
            foreach (var part in match.GetComponentsInChildren<MonoBehaviour>(true)) Fill(part, 1, match);
            // The damage and caliber of each weapon's rounds, by the name of the object that fires them.
            Node("WeaponDamage", match.transform).AddComponent<WeaponDamage>().data = new[]
            {
                new WeaponDamage.WeaponDamageData { name = "MG_12.7", damage = 1f, caliber = 12.7f },
                new WeaponDamage.WeaponDamageData { name = "S-5", damage = 30f, caliber = 57f }
            };
            launcher.matchLogicPrefab = match;

            launcher.aimAxisPrefab = Prefab("AimAxis");

            var damage = Prefab("WeaponBuildingDamage").AddComponent<WeaponBuildingDamage>();
            damage.weapons = new[]
            {
                new WeaponBuildingDamage.WeaponNameAndDamage { name = "MG_12.7", damage = 1 },
                new WeaponBuildingDamage.WeaponNameAndDamage { name = "S-5", damage = 10 }
            };
            launcher.weaponBuildingDamagePrefab = damage.gameObject;

            launcher.hudPrefab = BuildHud();
            // The missile sight's filters, which each combat camera holds.
            launcher.atgmPostProcessDayPrefab = SightFilter("ATGMPostProcessDay");
            launcher.atgmPostProcessNightPrefab = SightFilter("ATGMPostProcessNight");

            var systems = Node("CombatSystems", core.transform);
            Fill(Node("TargetHUD", systems.transform).AddComponent<TargetHUD>(), 2, systems);
            Fill(Node("RadioChatter", systems.transform).AddComponent<RadioChatterSystem>(), 2, systems);
            Node("BattlefieldNotifications", systems.transform).AddComponent<BattlefieldNotificationCenter>();

            // The missile sight's camera behaviours, in a plain and a grayscale set (none copied: blank art).
            var effects = Node("PostEffects", systems.transform).AddComponent<CombatHelicopters.Cameras.HelicopterPostEffects>();
            SetPrivate(effects, "BasicATGM", t => Components(t, "basic"));
            SetPrivate(effects, "GrayscaleATGM", t => Components(t, "grayscale"));
            SetPrivate(effects, "ATGMBehaviours", t => new[] { "basic", "grayscale" }.Select(tag =>
            {
                var list = (CombatHelicopters.Cameras.HelicopterPostEffects.BehavioursList)Serialized(typeof(CombatHelicopters.Cameras.HelicopterPostEffects.BehavioursList), 0);
                list.Tag = tag;
                return list;
            }).ToList());

            var loader = core.GetComponentsInChildren<HelicopterLoader>(true).First();
            loader.dustAndSplash = Prefab("DustAndSplash");
            // The ground SAMs' missile.
            var missile = Prefab("Strela");
            var missileBody = missile.AddComponent<Rigidbody>();
            missileBody.useGravity = false;
            missile.AddComponent<SphereCollider>().radius = 0.5f;
            var sam = missile.AddComponent<SAMBehaviour>();
            sam.body = Node("Body", missile.transform);
            sam.shuriken = new ParticleSystem[0];
            sam.explosionPrefab = Prefab("MissileExplosion");
            sam.waterExplosionPrefab = Prefab("MissileWaterSplash");
            loader.samArray = new UnityEngine.Object[] { missile };
            // The signal smokes a mission drops at a rescue and at a landing place.
            loader.rescueSignalSmoke = Prefab("RescueSignalSmoke");
            loader.rescueSignalSmoke.AddComponent<SignalSmokeEntity>();
            loader.landingSignalSmoke = Prefab("LandingSignalSmoke");
            loader.landingSignalSmoke.AddComponent<SignalSmokeEntity>();
            // The soldiers a mission or a helicopter puts down, one prefab a warrior type (regular, MANPADS, RPG, mortar, rifleman, heavy MG).
            SetPrivate(loader, "TroopPrefabs", t =>
            {
                var troops = Blanks(t.GetElementType(), 6);
                for (int i = 0; i < troops.Length; i++)
                {
                    var data = troops.GetValue(i);
                    data.GetType().GetField("Prefab").SetValue(data, Warrior("Warrior" + i));
                    data.GetType().GetField("Variants").SetValue(data, new System.Collections.Generic.List<WarriorController>());
                }
                return troops;
            });
        }

        /// <summary>A map's ground, or the aerodrome's: the solid layer the helicopters stand on, its top at the object's height.</summary>
        private static void SolidGround(GameObject ground)
        {
            ground.layer = 8;
            var box = ground.AddComponent<BoxCollider>();
            box.size = new Vector3(4000f, 2f, 4000f);
            box.center = new Vector3(0f, -1f, 0f);
        }

        static partial void AddMapCombatParts(GameObject map)
        {
            // The ground the helicopters land on and their rounds strike, and the camera's aim, which steers them.
            SolidGround(map.transform.Find("Ground").gameObject);
            map.GetComponentsInChildren<Camera>(true).First().gameObject.AddComponent<CameraAim>();
            // The minimap's picture (blank).
            map.AddComponent<MinimapInfo>().minimapTex = new Texture2D(256, 256);
            // A bunker ahead of each base, a target that guns and rockets damage.
            foreach (var z in new[] { -550f, 550f })
            {
                var bunker = Node("Bunker", map.transform);
                bunker.SetActive(false);
                bunker.transform.position = new Vector3(0f, 0f, z);
                var wall = bunker.AddComponent<BoxCollider>();
                wall.size = new Vector3(80f, 60f, 10f);
                wall.center = new Vector3(0f, 30f, 0f);
                var target = bunker.AddComponent<DamagableObject>();
                var ruin = Node("BunkerRuin", map.transform);
                ruin.transform.position = bunker.transform.position;
                SetPrivate(target, "DeadObject", _ => ruin);
                bunker.SetActive(true);
            }
        }

        /// <summary>The HUD prefab: IngameHUD and the sub-HUDs it reads, blank art; row and meter templates as prefabs.</summary>
        private static GameObject BuildHud()
        {
            var hud = Prefab("HUD");
            var ingame = hud.AddComponent<IngameHUD>();
            ingame.CanvasTransform = hud.AddComponent<RectTransform>();
            var meters = Prefab("Meters");
            meters.AddComponent<RectTransform>();
            Fill(meters.AddComponent<MetersHUD>(), 2, meters);
            SetPrivate(ingame, "MetersPrefab", _ => meters.GetComponent<MetersHUD>());
            Fill(ingame, 3, hud);
            // The battle's UI events (the lobby's event system leaves with the lobby).
            Node("EventSystem", hud.transform).AddComponent<UnityEngine.EventSystems.EventSystem>();
            var audio = Node("Audio", hud.transform);
            audio.AddComponent<AudioSource>();
            Fill(audio.AddComponent<AudioInHUD>(), 1, hud);
            // The aim and its marks, one a weapon slot (0 to 7); a mark holds its "Friendly" text.
            var aim = hud.GetComponentsInChildren<AimHUD>(true).First();
            SetPrivate(aim, "AimArray", _ => Enumerable.Range(0, 8).Select(i => Node("Aim" + i, aim.transform)).ToArray());
            SetPrivate(aim, "MarksArray", _ => Enumerable.Range(0, 8).Select(i =>
            {
                var mark = Node("Mark" + i, aim.transform);
                Node("Friendly", mark.transform);
                return mark;
            }).ToArray());
            var players = hud.GetComponentsInChildren<PlayerListHUD>(true).First();
            PrefabField<PlayerTabLine>(players, "FriendScorePrefab");
            PrefabField<PlayerTabLine>(players, "EnemyScorePrefab");
            // The helicopter chooser: the squad's rows in the tab menu, each with its take button.
            var tabMenu = (GameObject)typeof(IngameHUD).GetField("TabMenuObject", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(ingame);
            var squadMenu = (GameObject)typeof(IngameHUD).GetField("SquadMenuObject", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(ingame);
            squadMenu.transform.SetParent(tabMenu.transform, false);
            var squad = squadMenu.AddComponent<SquadHUD>();
            squad.squadList = Node("List", squadMenu.transform).transform;
            squad.heliPrefab = SquadRow();
            SetPrivate(squad, "HelicopterDetailsRoot", _ => Node("Details", squadMenu.transform));
            PrefabField<CombatHelicopters.GUI.Squad.HelicopterDetailsScript>(squad, "HelicopterDetailsPrefab");
            // The helicopters' marks on the minimap and the tactical map.
            var map = hud.GetComponentsInChildren<CombatHelicopters.HUD.Game.Minimap.MapHUD>(true).First();
            var marks = map.gameObject.AddComponent<CombatHelicopters.HUD.Game.Minimap.MapHUDHelicopters>();
            var icon = Prefab("HelicopterIcon");
            icon.AddComponent<RectTransform>();
            icon.AddComponent<UnityEngine.UI.Image>();
            SetPrivate(marks, "IconPrefab", _ => icon);
            SetPrivate(marks, "IconsParent", _ => Node("Icons", map.transform).AddComponent<RectTransform>());
            var bigIcon = Prefab("HelicopterBigIcon");
            bigIcon.AddComponent<RectTransform>();
            var image = Node("Image", bigIcon.transform);
            image.AddComponent<RectTransform>();
            image.AddComponent<UnityEngine.UI.Image>();
            Node("Name", bigIcon.transform).AddComponent<TMPro.TextMeshProUGUI>();
            Node("OwnCross", bigIcon.transform);
            SetPrivate(marks, "BigIconPrefab", _ => bigIcon);
            SetPrivate(marks, "BigIconsParent", _ => Node("BigIcons", map.transform).AddComponent<RectTransform>());
            // The pings on the map: the landing zones' icons (small and big map) that a zone ping lights, and the mark a
            // spot or callout leaves, its animation (blank, 3 s) alike for each ping type.
            var pings = map.gameObject.AddComponent<CombatHelicopters.HUD.Game.Minimap.MapHUDPings>();
            var zones = map.GetComponent<CombatHelicopters.HUD.Game.Minimap.MapHUDZones>();
            foreach (var field in new[] { "ZonePrefab", "BigZonePrefab" })
            {
                PrefabField<CombatHelicopters.HUD.Game.Minimap.MapZoneHUD>(zones, field).gameObject.AddComponent<AudioSource>();
                SetPrivate(zones, field.Replace("Prefab", "sParent"), _ => Node(field, map.transform).AddComponent<RectTransform>());
            }
            var ping = PrefabField<CombatHelicopters.HUD.Game.Minimap.MapPingHUD>(pings, "MapPingHUD");
            SetPrivate(ping, "PingTypes", t => Enum.GetValues(typeof(PingData.Type)).Cast<object>().Aggregate((System.Collections.IList)Activator.CreateInstance(t), (list, type) =>
            {
                var entry = Serialized(t.GetGenericArguments()[0], 0);
                entry.GetType().GetField("Type").SetValue(entry, type);
                var data = entry.GetType().GetField("Data").GetValue(entry);
                data.GetType().GetField("Clip").SetValue(data, new AnimationClip { name = "Ping", length = 3f });
                list.Add(entry);
                return list;
            }));
            SetPrivate(pings, "PingsRoot", _ => Node("Pings", map.transform).AddComponent<RectTransform>());
            // The spectator's controls: the spectate toggle holding its label, the previous/next buttons and the screen's click area.
            var spectator = hud.GetComponentsInChildren<SpectatorHUD>(true).First();
            var spectate = Button("SpectateButton", spectator.transform);
            Private<EnhancedUILocalizedText>(spectator, "SpectateButtonText").transform.SetParent(spectate.transform, false);
            spectate.onClick.AddListener(spectator.SpectateButtonPressed);
            var switches = Private<GameObject>(spectator, "SwitchHelicopterButtonsRoot").transform;
            Button("Previous", switches).onClick.AddListener(spectator.PreviousHeliButtonPressed);
            Button("Next", switches).onClick.AddListener(spectator.NextHeliButtonPressed);
            PointerArea(Private<GameObject>(spectator, "ScreenButton")).PointerClick.AddListener(spectator.ScreenClicked);
            // A task row: its title and timer, and its text.
            var tasks = hud.GetComponentsInChildren<TaskHUD>(true).First();
            var taskRow = Prefab("Task");
            taskRow.AddComponent<RectTransform>();
            var taskBar = Node("Task", taskRow.transform);
            var title = Node("Title", taskBar.transform);
            title.AddComponent<TMPro.TextMeshProUGUI>();
            title.AddComponent<EnhancedUILocalizedText>();
            Node("Time", Node("TimePanel", taskBar.transform).transform).AddComponent<TMPro.TextMeshProUGUI>();
            Node("Text", taskRow.transform).AddComponent<TMPro.TextMeshProUGUI>();
            tasks.taskPrefab = taskRow;
            tasks.taskRoot.parent.gameObject.AddComponent<RectTransform>();
            SetPrivate(hud.GetComponentsInChildren<HealthHUD>(true).First(), "StagesColors", _ => new[] { Color.white, Color.yellow, Color.red });
            PrefabField<FragObjectHUD>(hud.GetComponentsInChildren<FragsHUD>(true).First(), "FragPrefab").gameObject.AddComponent<CanvasGroup>();
            var weapons = hud.GetComponentsInChildren<CombatHelicopters.HUD.Game.WeaponIndicators.WeaponsHUD>(true).First();
            PrefabField<WeaponIndicator>(weapons, "IndicatorPrefab");
            PrefabField<TroopIndicator>(weapons, "TroopIndicatorPrefab");
            PrefabField<AirRefillableIndicator>(weapons, "AirRefillableIndicator");
            PrefabField<DoorGunnerIndicator>(weapons, "DoorGunnerIndicatorPrefab");
            PrefabField<RadioSpotterIndicator>(weapons, "RadioSpotterIndicatorPrefab");
            // One indicator setting a weapon slot (0 to 7) and a trooper type.
            SetPrivate(weapons, "Parameters", t => Serialized(t, 8));
            // A localized label writes into the text beside it.
            foreach (var label in hud.GetComponentsInChildren<EnhancedUILocalizedText>(true))
                if (label.GetComponent<TMPro.TMP_Text>() == null) label.gameObject.AddComponent<TMPro.TextMeshProUGUI>();
            return hud;
        }

        /// <summary>An inspector value of a [Serializable] class: its object fields blank values, its arrays <paramref name="count"/> blanks.</summary>
        private static object Serialized(Type type, int count)
        {
            var value = Activator.CreateInstance(type, true);
            foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (f.FieldType.IsArray) f.SetValue(value, Blanks(f.FieldType.GetElementType(), count));
                else if (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>))
                    f.SetValue(value, Activator.CreateInstance(f.FieldType));
                else if (f.FieldType.IsClass && f.FieldType != typeof(string) && !typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType))
                    f.SetValue(value, Activator.CreateInstance(f.FieldType, true));
            return value;
        }

        private static object Components(Type type, string tag)
        {
            var components = Activator.CreateInstance(type, true);
            type.GetField("BehavioursTag").SetValue(components, tag);
            return components;
        }

        /// <summary>Sets an inspector field to a prefab holding <typeparamref name="T"/> (filled with blanks), as a row or icon template.</summary>
        private static T PrefabField<T>(Component owner, string field) where T : Component
        {
            var prefab = Prefab(field);
            prefab.AddComponent<RectTransform>();
            var component = prefab.AddComponent<T>();
            Fill(component, 2, prefab);
            foreach (var label in prefab.GetComponentsInChildren<EnhancedUILocalizedText>(true))
                if (label.GetComponent<TMPro.TMP_Text>() == null) label.gameObject.AddComponent<TMPro.TextMeshProUGUI>();
            SetPrivate(owner, field, t => t == typeof(GameObject) ? prefab : (object)component);
            return component;
        }

        /// <summary>The object's pointer events (enter, click, exit), as a scene's area that answers the pointer.</summary>
        private static PointerEvents PointerArea(GameObject area)
        {
            var pointer = area.AddComponent<PointerEvents>();
            pointer.PointerEnter = new PointerDataEvent();
            pointer.PointerClick = new PointerDataEvent();
            pointer.PointerExit = new PointerDataEvent();
            return pointer;
        }

        /// <summary>A row of the chooser: name, take button with class marks and armament slots, and the repair, combat and ready states.</summary>
        private static GameObject SquadRow()
        {
            var row = Prefab("SquadHelicopter");
            PointerArea(row);
            var bar = Node("Base", row.transform);
            Node("Name", bar.transform).AddComponent<UnityEngine.UI.Text>();
            var button = Node("Button", bar.transform);
            button.AddComponent<UnityEngine.UI.Button>();
            var icon = Node("Icon", button.transform);
            icon.AddComponent<UnityEngine.UI.Image>();
            icon.AddComponent<CombatHelicopters.GUI.Small.ChangeHelicopterIcon>();
            foreach (var mark in new[] { "Recon", "Attack", "Transport" }) Node(mark, button.transform);
            var slots = Node("Modification", button.transform);
            for (int i = 1; i <= 4; i++)
            {
                var slot = Node(i.ToString(), slots.transform);
                Node("Enabled", slot.transform);
                Node("Disabled", slot.transform);
            }
            Node("Vremya", Node("Remont", Node("Repair", row.transform).transform).transform).AddComponent<UnityEngine.UI.Text>();
            Node("Combat", row.transform);
            Node("Ready", row.transform);
            return row;
        }

        private static WarriorController Warrior(string name)
        {
            var prefab = Prefab(name);
            prefab.layer = 14;
            prefab.AddComponent<CharacterController>();
            var model = Node("Model", prefab.transform);
            model.AddComponent<Animator>();
            var warrior = prefab.AddComponent<WarriorController>();
            SetPrivate(warrior, "ModelSubtypes", _ => new[] { model });
            warrior.sovietEquipment = new Transform[0];
            warrior.americanEquipment = new Transform[0];
            warrior.renderers = new Renderer[0];
            Fill(warrior, 1, prefab);
            return warrior;
        }

        private static GameObject SightFilter(string name)
        {
            var filter = Prefab(name);
            filter.AddComponent<UnityEngine.Rendering.PostProcessing.PostProcessVolume>();
            filter.AddComponent<CombatHelicopters.Enhanced.Common.ATGMPostProcessHelper>();
            return filter;
        }

        /// <summary>An object kept out of the scenes, that Instantiate copies (a prefab of the project).</summary>
        private static GameObject Prefab(string name) => EngineLoop.MakePrefab(new GameObject(name));
    }
}
