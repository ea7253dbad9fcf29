/*
 * Holds a helicopter's settings, set in the inspector, and answers questions about each armament
 * variant. It looks for ArmamentGroup components under the object's first child. A group's own
 * value is used where it sets one; otherwise the helicopter default applies. The group map, the
 * flare check and the door-gunner count are each built on first use and then cached. The Armor,
 * Speed, Agility and Climb ratings come from the EnhancedNewFlightPerf component on the same
 * object. In the editor only, Update paints OverrideTexture onto the model once.
 */
using System.Collections.Generic;
using CombatHelicopters.Common;
using JEM.Unity.Common;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;

namespace CombatHelicopters.HUD
{
    // ReSharper disable InconsistentNaming

    // ReSharper disable once ClassNeverInstantiated.Global
    public sealed class EnhancedHelicopterInfo : MonoBehaviour
    {
        [FormerlySerializedAs("hidden")] public bool Hidden;
        [FormerlySerializedAs("nation")] public EnhancedNation Nation;
        [FormerlySerializedAs("manufacturer")] public EnhancedHelicopterManufacturer Manufacturer;
        [FormerlySerializedAs("year")] public float Year = 1948;

        public bool Prototype;

        /// <summary>
        /// Default for GetGenerationList, used when the group is missing or its own list is null or
        /// empty.
        /// </summary>
        [Tooltip("Default list of generations helicopter can be used on.")]
        [FormerlySerializedAs("generations")]
        public List<int> Generations;

        [Space]
        [Tooltip("Default combat class of the helicopter.")]
        [FormerlySerializedAs("combatClass")]
        public EnhancedHelicopterCombatClass CombatClass;

        /// <summary>
        /// Default for GetRespawnTime, used when the group is missing or its respawnTime is -1.
        /// </summary>
        [Space(10)]
        [Tooltip("Default respawn time of the helicopter.")]
        [FormerlySerializedAs("respawnTime")]
        public int RespawnTime = 90;

        /// <summary>
        /// Default for GetRepairTime, used when the group is missing or its repairTime is -1.
        /// </summary>
        [Tooltip("Default repair time of the helicopter.")]
        [FormerlySerializedAs("repairTime")]
        public int RepairTime = 45;

        /// <summary>
        /// In the editor, the name of this renderer's material selects which renderers the override
        /// texture repaints.
        /// </summary>
        [FormerlySerializedAs("bodyRenderer")] public Renderer BodyRenderer;
        [FormerlySerializedAs("baseTexture")] public Texture BaseTexture;

        [FormerlySerializedAs("iconActive")] public Sprite IconActive;
        [FormerlySerializedAs("iconPassive")] public Sprite IconPassive;

        [Space]
        [FormerlySerializedAs("armamentAmount")]
        public int ArmamentAmount = 2;

        [FormerlySerializedAs("infantryMaxAmount")]
        public int InfantryMaxAmount = 0;

        [Header("Angles of view")]
        [Header("Standard angle of view")]
        public float SimpleFOV = 60f;

        [Space(5)]
        [Header("Angle of view in the cockpit (standard)")]
        public float CockpitFovFar = 35f;

        [Header("Angle of view in the cockpit (zoom)")]
        public float CockpitFovClose = 20f;

        [Space(5)]
        [Header("Angle of view in ATGM mode, standard")]
        public float SpecialFovFar = 20f;

        [Header("Angle of view in ATGM mode, zoom")]
        public float SpecialFovClose = 5f;

        [Header("The force of the tremor of the sight in ATGM mode at maximum speed")]
        [FormerlySerializedAs("specialVibrationOnMaxSpeed")]
        public float SpecialVibrationOnMaxSpeed = .5f;

        [Header("Is optical zoom allowed in the cockpit")]
        public bool IsCockpitZoomAllowed;

        [Header("Thermal imaging effect for the ATGM sight?")]
        [FormerlySerializedAs("specialInfrared")]
        public bool SpecialInfrared;

        /// <summary>
        /// Editor-only. Update applies this texture once and then clears the field, so the repaint
        /// does not run every frame.
        /// </summary>
        [Space]
        [SerializeField]
        [FormerlySerializedAs("overrideTexture")]
        private Texture OverrideTexture;

        #region Internal Implementation

        /// <summary>
        /// Maps group id to group, filled from the direct children of the first child. An empty map
        /// means "not built yet". Dictionary.Add throws on a duplicate id.
        /// </summary>
        private readonly Dictionary<int, ArmamentGroup> _armamentGroups = new Dictionary<int, ArmamentGroup>();

        /// <summary>
        /// Tells whether _flareOptions holds a computed answer, so the search in HasFlaresOption
        /// runs only once.
        /// </summary>
        private bool _flareOptionsChecked;
        private bool _flareOptions;

        /// <summary>
        /// -1 means "not counted yet". Any other result, including 0, stays cached.
        /// </summary>
        private int _doorGunnerOptions = -1;

        private EnhancedNewFlightPerf _flightPerformance;

        private void Start()
        {
            // Builds the map here unless an earlier lookup has already built it.
            if (_armamentGroups.Count == 0)
                InitializeArmamentGroups();
        }

        private void Update()
        {
            if (!Application.isEditor)
                return;

            // ReSharper disable once InvertIf
            if (OverrideTexture != null &&
                JEMSingletonBehaviour<HelicopterLoader>.Instance != null)
            {
                JEMSingletonBehaviour<HelicopterLoader>.Instance
                    .PaintRenderersRecursive(transform, BodyRenderer.material.name, OverrideTexture);

                // Cleared after one paint, so the paint is not repeated on later frames.
                OverrideTexture = null;
            }
        }

        /// <summary>
        /// Truncates health to an int and returns it as a float. For example, a health of 1250.7
        /// gives 1250.
        /// </summary>
        public float Armor
        {
            get
            {
                TryInitializeFlightPerformance();

                return (int) _flightPerformance.health;
            }
        }

        /// <summary>
        /// Adds a constant 20 to the top forward speed. For example, a forwardSpeedMax of 60 gives
        /// 80.
        /// </summary>
        public float Speed
        {
            get
            {
                TryInitializeFlightPerformance();

                return 20f + _flightPerformance.forwardSpeedMax;
            }
        }

        /// <summary>
        /// Averages the two yaw speeds, clamps the average to 0..80 and scales it to 0..100. For
        /// example, yaw speeds of 50 and 30 average to 40, which gives 50.
        /// </summary>
        public float Agility
        {
            get
            {
                TryInitializeFlightPerformance();

                return 100f * Mathf.Clamp((_flightPerformance.yawSpeedFull + _flightPerformance.yawSpeedMin) / 2f,
                    0, 80) / 80f;
            }
        }

        /// <summary>
        /// Clamps the top upward speed to 0..12 and scales it to 0..100. For example, 9 gives 75
        /// and 15 gives 100.
        /// </summary>
        public float Climb
        {
            get
            {
                TryInitializeFlightPerformance();

                return 100f * Mathf.Clamp(_flightPerformance.upwardSpeedMax, 0, 12) / 12f;
            }
        }

        public bool IsHidden()
        {
            return Hidden;
        }

        /// <summary>
        /// Reads only the direct children of the first child, so groups nested deeper are not
        /// found. Transform.GetChild throws if the object has no children.
        /// </summary>
        private void InitializeArmamentGroups()
        {
            TryInitializeFlightPerformance();

            _armamentGroups.Clear();

            foreach (Transform child in transform.GetChild(0))
            {
                ArmamentGroup group = child.GetComponent<ArmamentGroup>();
                if (group != null)
                    _armamentGroups.Add(group.id, group);
            }
        }

        private void TryInitializeFlightPerformance()
        {
            if (_flightPerformance == null)
                _flightPerformance = GetComponent<EnhancedNewFlightPerf>();
        }

        #endregion

        #region Armament

        /// <summary>
        /// Returns null when no group has this id.
        /// </summary>
        [CanBeNull]
        public ArmamentGroup GetArmamentGroup(in int armamentGroup)
        {
            return GetArmamentGroup(armamentGroup, out ArmamentGroup group) ? group : null;
        }

        /// <summary>
        /// Builds the group map lazily. With no groups at all, the map is rebuilt on every call
        /// because it stays empty.
        /// </summary>
        public bool GetArmamentGroup(in int armamentGroup, out ArmamentGroup group)
        {
            group = null;

            if (_armamentGroups.Count == 0)
                InitializeArmamentGroups();

            if (_armamentGroups.ContainsKey(armamentGroup))
            {
                group = _armamentGroups[armamentGroup];
                return true;
            }

            return false;
        }

        /// <summary>
        /// A group health of -1 means "inherit", and then the flight-performance health is used,
        /// truncated to an int.
        /// </summary>
        public int GetHealth(int armamentGroup)
        {
            return GetArmamentGroup(armamentGroup, out ArmamentGroup group) && group.health != -1
                ? group.health
                : (int) _flightPerformance.health;
        }

        public int GetRespawnTime(in int armamentGroup)
        {
            return GetArmamentGroup(armamentGroup, out ArmamentGroup group) && group.respawnTime != -1
                ? group.respawnTime
                : RespawnTime;
        }

        public int GetRepairTime(in int armamentGroup)
        {
            return GetArmamentGroup(armamentGroup, out ArmamentGroup group) && group.repairTime != -1
                ? group.repairTime
                : RepairTime;
        }

        /// <summary>
        /// Returns the stored list itself, either the group's or the default, not a copy.
        /// </summary>
        [NotNull]
        public List<int> GetGenerationList(in int armamentGroup)
        {
            return GetArmamentGroup(armamentGroup, out ArmamentGroup group) && group.generations != null &&
                   group.generations.Count > 0
                ? group.generations
                : Generations;
        }

        /// <summary>
        /// A group combat class of None means "inherit the helicopter default".
        /// </summary>
        public EnhancedHelicopterCombatClass GetCombatClass(in int armamentGroup)
        {
            return GetArmamentGroup(armamentGroup, out ArmamentGroup group) && group.combatClass != EnhancedHelicopterCombatClass.None
                ? group.combatClass
                : CombatClass;
        }

        /// <summary>
        /// Skips first-level children that carry a group with a different id. Matching groups and
        /// children without a group are scanned recursively. A first-level child is scanned whether
        /// it is active or not.
        /// </summary>
        [NotNull]
        public List<ArmamentController> GetArmamentControllerList(in int armament)
        {
            List<ArmamentController> list = new List<ArmamentController>();
            // ReSharper disable once UsageOfDefaultStructEquality

            foreach (Transform child in transform.GetChild(0))
            {
                ArmamentGroup group = child.GetComponent<ArmamentGroup>();

                // ReSharper disable once InvertIf
                if (group != null)
                {
                    if (group.id != armament)
                        continue;

                    ParseChildrenAndAddToList(child, list, true);
                }
                else ParseChildrenAndAddToList(child, list, true);
            }

            return list;
        }

        /// <summary>
        /// Only flares outside any group, or inside group 0, count. The result is computed once and
        /// then cached.
        /// </summary>
        public bool HasFlaresOption()
        {
            if (!_flareOptionsChecked)
            {
                _flareOptions = ParseChildrenAboutDropIRCM(transform.GetChild(0), 0);
                _flareOptionsChecked = true;
            }

            return _flareOptions;
        }

        /// <summary>
        /// Returns the highest doorGunnerVariant found under the first child.
        /// </summary>
        public int GetAmountOfDoorGunnerOptions()
        {
            // ReSharper disable once ConvertIfStatementToNullCoalescingAssignment
            if (_doorGunnerOptions == -1)
                _doorGunnerOptions = ParseChildrenAboutDoorGunners(transform.GetChild(0), 0);

            return _doorGunnerOptions;
        }

        /// <summary>
        /// Collects door gunners from every branch, whatever their active state or armament group.
        /// </summary>
        [NotNull]
        public List<DoorGunnerController> GetDoorGunnerOptionsList()
        {
            List<DoorGunnerController> list = new List<DoorGunnerController>();
            // ReSharper disable once UsageOfDefaultStructEquality
            ParseChildrenAndAddToList(transform.GetChild(0), list);

            return list;
        }

        /// <summary>
        /// Adds the parent's own controller first. Inactive children are skipped along with
        /// everything beneath them. The search does not descend below a child that has a
        /// controller, and it descends into other children only when recursive is true.
        /// </summary>
        private static void ParseChildrenAndAddToList(in Transform parent, in ICollection<ArmamentController> list,
            in bool recursive = false)
        {
            ArmamentController controller = parent.GetComponent<ArmamentController>();
            if (controller != null)
                list.Add(controller);

            foreach (Transform child in parent)
            {
                if (!child.gameObject.activeSelf)
                    continue;

                controller = child.GetComponent<ArmamentController>();
                // ReSharper disable once ConvertIfStatementToConditionalTernaryExpression
                if (controller != null)
                    list.Add(controller);
                else if (recursive)
                    ParseChildrenAndAddToList(child, list, true);
            }
        }

        /// <summary>
        /// Stops at the first controller on each branch, so controllers nested under another
        /// controller are not collected.
        /// </summary>
        private static void ParseChildrenAndAddToList(in Transform parent, in ICollection<DoorGunnerController> list)
        {
            DoorGunnerController controller = parent.GetComponent<DoorGunnerController>();
            if (controller != null)
            {
                list.Add(controller);
                return;
            }

            foreach (Transform child in parent)
                ParseChildrenAndAddToList(child, list);
        }

        /// <summary>
        /// A group with a different id prunes its whole branch. The search returns true at the
        /// first DropIRCM it finds and stops scanning siblings.
        /// </summary>
        private static bool ParseChildrenAboutDropIRCM(in Transform root, in int allowedArmament)
        {
            ArmamentGroup group = root.GetComponent<ArmamentGroup>();

            // ReSharper disable once MergeIntoPattern
            if (group != null && group.id != allowedArmament)
                return false;

            // ReSharper disable once ConvertIfStatementToReturnStatement
            if (root.GetComponent<DropIRCM>() != null)
                return true;

            bool isResourceParsed = false;

            foreach (Transform child in root)
            {
                isResourceParsed = ParseChildrenAboutDropIRCM(child, allowedArmament);
                if (isResourceParsed)
                    break;
            }

            return isResourceParsed;
        }

        /// <summary>
        /// A controller ends the search on its branch. Otherwise the result is the highest value
        /// among the children, for example 3 for children with variants 1 and 3. With no
        /// controllers, or only negative variants, the result is knownMaxVariant, which is 0 from
        /// the only caller.
        /// </summary>
        private static int ParseChildrenAboutDoorGunners(in Transform root, in int knownMaxVariant)
        {
            DoorGunnerController controller = root.GetComponent<DoorGunnerController>();

            // ReSharper disable once ConvertIfStatementToReturnStatement
            if (controller != null)
                return Mathf.Max(controller.doorGunnerVariant, knownMaxVariant);

            int maxVariant = 0;

            foreach (Transform child in root)
            {
                int childVariant = ParseChildrenAboutDoorGunners(child, knownMaxVariant);

                if (childVariant > maxVariant)
                    maxVariant = childVariant;
            }

            return Mathf.Max(maxVariant, knownMaxVariant);
        }

        #endregion
    }
}
