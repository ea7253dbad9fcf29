/*
 * Builds the hangar scene. It shows one helicopter, a squadron or a training-flight helicopter.
 * LoadModel remembers the single model's name, modification, door-gunner variant, flares and camo,
 * and rebuilds only what changed. A new name reloads the model; new armament settings re-enable
 * parts and repaint; a new camo only repaints. CleanUpTrainingFlight and UnloadModel clear the
 * stored name, so the next LoadModel reloads the model. The load and squadron-unload methods do
 * nothing when no HangarDescriptor instance exists. Ref exposes the most recently awakened
 * instance.
 */
using System.Collections.Generic;
using CombatHelicopters.Behaviours.HeliPartsBehaviours;
using CombatHelicopters.Common;
using CombatHelicopters.Enhanced.Aerodrome;
using CombatHelicopters.GUI;
using JEM.Unity.Common;
using UnityEngine;

namespace CombatHelicopters.HUD
{
    public class HangarHUD : MonoBehaviour
    {
        /// <summary>
        /// HelicopterLoader on this same object, used to spawn hangar models. Training flights and
        /// painting go through the loader singleton instead.
        /// </summary>
        private HelicopterLoader Loader;
        private string CurrentModelName;
        private int CurrentModelModification = -1;

        private EnhancedHelicopterInfo CurrentModel;

        /// <summary>
        /// The shown single model. The fields below record the settings it currently displays.
        /// </summary>
        private EnhancedHelicopterInfo previousSingleModel;
        private string previousSingleModelName;
        private int previousSingleModification;

        private int previousSingleGunners;
        private bool previousSingleFlares;
        private int previousSingleCamo;

        /// <summary>
        /// Squadron objects, destroyed and cleared before a new squadron or a single model is
        /// shown.
        /// </summary>
        private List<GameObject> previousSquadron = new List<GameObject>();

        private GameObject trainingHelicopter;

        /// <summary>
        /// Sign of the first main rotor's spin, set by the most recent PrepareModel call, squadron
        /// models included. It stays 1 until then.
        /// </summary>
        private float SingleModelRotationDir = 1;

        private void Awake()
        {
            // Each Awake overwrites Ref, so the last instance to wake is the one exposed.
            Ref = this;
            Loader = GetComponent<HelicopterLoader>();
        }

        public string GetPreviousSingleModelName()
        {
            return previousSingleModelName;
        }

        public void LoadModel(string model, int modification, int doorGunnerVariant = 0, bool flares = false,
            int camo = 0)
        {
            if (JEMSingletonBehaviour<HangarDescriptor>.Instance == null)
                return;
            
            // A different name is the only case that creates a new object, loaded with every
            // setting at once.
            if (previousSingleModelName != model)
            {
                if (previousSingleModel != null)
                    DestroyImmediate(previousSingleModel.gameObject);

                previousSingleModelName = model;
                previousSingleModel = Loader
                    .LoadHangarHelicopter(previousSingleModelName, GetSinglePosition(), modification, doorGunnerVariant, flares, camo)
                    .GetComponent<EnhancedHelicopterInfo>();

                PrepareModel(previousSingleModel.transform);

                // The camera's maximum zoom follows the model's landing radius.
                JEMSingletonBehaviour<EnhancedAerodromeCamera>.Instance.SetZoomMax(
                    previousSingleModel.GetComponent<EnhancedNewFlightPerf>().RadiusLanding);

                previousSingleModification = modification;
                previousSingleGunners = doorGunnerVariant;
                previousSingleFlares = flares;
                previousSingleCamo = camo;
            }

            // Showing a single model always removes any squadron.
            if (previousSquadron.Count > 0)
            {
                for (int i = previousSquadron.Count - 1; i >= 0; i--)
                    DestroyImmediate(previousSquadron[i]);

                previousSquadron.Clear();
            }

            // USSR turns on the Soviet group and turns off the US group. Any other nation does the
            // reverse.
            bool isSoviet = previousSingleModel.Nation == EnhancedNation.USSR;
            SetSovietGroup(isSoviet);
            SetUSGroup(!isSoviet);
            
            // After a new load these values were just recorded, so this runs only when the same
            // model changes armament, gunners or flares.
            if (previousSingleModification != modification
                  || previousSingleGunners != doorGunnerVariant
                  || previousSingleFlares != flares)
            {
                previousSingleModification = modification;
                previousSingleGunners = doorGunnerVariant;
                previousSingleFlares = flares;

                EnableArmament(previousSingleModel.transform, previousSingleModification, previousSingleFlares,
                    previousSingleGunners);

                // Camo is recorded before painting, so the camo check below does not paint a
                // second time.
                previousSingleCamo = camo;
                PaintHelicopter(previousSingleModel, previousSingleModelName, camo);
            }

            if (previousSingleCamo != camo)
            {
                PaintHelicopter(previousSingleModel, previousSingleModelName, camo);
                previousSingleCamo = camo;
            }

            QualitySettingReplacer.ReplaceHeliMaterials(previousSingleModel,
                QualitySettingReplacer.QUALITY_PRESET.QUALITY_PRESET_WIN);
        }

        public bool HasModel()
        {
            return previousSingleModel != null;
        }

        /// <summary>
        /// Clearing the name forces the next LoadModel to reload. The destroyed object then
        /// compares equal to null, so HasModel returns false.
        /// </summary>
        public void UnloadModel()
        {
            if (previousSingleModel != null)
            {
                DestroyImmediate(previousSingleModel.gameObject);

                previousSingleModelName = "";
                previousSingleModification = 0;
                previousSingleGunners = 0;
                previousSingleFlares = false;
                previousSingleCamo = 0;
            }
        }

        public void LoadTrainingHelicopter(bool fromBase, string model, int armament, int gunners, bool flares,
            int camo)
        {
            SquadData.HelicopterData helicopter = new SquadData.HelicopterData(model, armament, gunners, flares, camo);
            LoadTrainingHelicopter(fromBase, helicopter);
        }

        /// <summary>
        /// Removes the shown model but records its settings, so CleanUpTrainingFlight can restore
        /// it. The helicopter spawns at the single position when fromBase is true, otherwise at the
        /// shooting position. The squadron is left as it is.
        /// </summary>
        public void LoadTrainingHelicopter(bool fromBase, SquadData.HelicopterData helicopter)
        {
            if (JEMSingletonBehaviour<HangarDescriptor>.Instance == null)
                return;

            if (previousSingleModel != null)
                DestroyImmediate(previousSingleModel.gameObject);

            JEMSingletonBehaviour<HangarDescriptor>.Instance.PrepareTrainingFlight();

            previousSingleModelName = helicopter.Model;
            previousSingleModification = helicopter.Armament;
            previousSingleGunners = helicopter.DoorGunnerVariant;
            previousSingleFlares = helicopter.Flares;
            previousSingleCamo = helicopter.CamoNum;

            Transform pos = GetSinglePosition();
            if (!fromBase)
                pos = GetShootingPosition();

            trainingHelicopter = JEMSingletonBehaviour<HelicopterLoader>.Instance
                .LoadTrainingFlightHelicopter(pos, helicopter).gameObject;
        }

        public void CleanUpTrainingFlight()
        {
            if (trainingHelicopter != null)
                DestroyImmediate(trainingHelicopter);

            string lastModel = previousSingleModelName;
            int lastModification = previousSingleModification;

            // An empty name makes LoadModel take its reload path. Door gunners, flares and camo
            // come back at the call's defaults of 0, false and 0.
            previousSingleModelName = "";

            LoadModel(lastModel, previousSingleModification);
        }

        public void LoadSquadron(SquadData squadron)
        {
            if (JEMSingletonBehaviour<HangarDescriptor>.Instance == null)
                return;
            
            if (previousSquadron.Count > 0)
            {
                for (int i = previousSquadron.Count - 1; i >= 0; i--)
                    DestroyImmediate(previousSquadron[i]);

                previousSquadron.Clear();
            }

            // Squadron slots start at 1. GetSquadronPosition sends the fourth and later
            // helicopters to the third slot.
            int iHelo = 1;
            foreach (SquadData.HelicopterData helicopter in squadron.Helicopters)
            {
                Transform squadronPosition = GetSquadronPosition(iHelo);
                iHelo++;

                // Spawned with armament only. Flares, gunners and camo are applied by the calls
                // below.
                EnhancedHelicopterInfo info = Loader
                    .LoadHangarHelicopter(helicopter.Model, squadronPosition, helicopter.Armament)
                    .GetComponent<EnhancedHelicopterInfo>();
                
                PrepareModel(info.transform);

                EnableArmament(info.transform, helicopter.Armament, helicopter.Flares, helicopter.DoorGunnerVariant);
                PaintHelicopter(info, helicopter.Model, helicopter.CamoNum);

                previousSquadron.Add(info.gameObject);
            }

            // Nation 0 means Soviet here, unlike LoadModel, which checks the enum.
            bool isSoviet = squadron.Nation == 0;
            SetSovietGroup(isSoviet);
            SetUSGroup(!isSoviet);
        }

        public void UnloadSquadron()
        {
            if (JEMSingletonBehaviour<HangarDescriptor>.Instance == null)
                return;
            
            if (previousSquadron.Count > 0)
            {
                for (int i = previousSquadron.Count - 1; i >= 0; i--)
                    DestroyImmediate(previousSquadron[i]);

                previousSquadron.Clear();
            }
        }
        
        /// <summary>
        /// 1 maps to index 0, 2 to index 1, and any other value, such as 0, 3 or 5, to index 2.
        /// SquadPosition needs at least three entries.
        /// </summary>
        public Transform GetSquadronPosition(int k)
        {
            if (k == 1)
                return JEMSingletonBehaviour<HangarDescriptor>.Instance.SquadPosition[0];
            
            if (k == 2)
                return JEMSingletonBehaviour<HangarDescriptor>.Instance.SquadPosition[1];
            
            return JEMSingletonBehaviour<HangarDescriptor>.Instance.SquadPosition[2];
        }

        public Transform GetSinglePosition()
        {
            return JEMSingletonBehaviour<HangarDescriptor>.Instance.SinglePosition;
        }

        public Transform GetShootingPosition()
        {
            return JEMSingletonBehaviour<HangarDescriptor>.Instance.ShootingPosition;
        }

        /// <summary>
        /// Toggles only the objects whose state differs from the requested one.
        /// </summary>
        public void SetSovietGroup(bool val)
        {
            foreach (GameObject Object in JEMSingletonBehaviour<HangarDescriptor>.Instance.EnableWhenSoviet)
                if (Object.activeSelf != val)
                    Object.SetActive(val);
        }

        public void SetUSGroup(bool val)
        {
            foreach (GameObject Object in JEMSingletonBehaviour<HangarDescriptor>.Instance.EnableWhenUS)
                if (Object.activeSelf != val)
                    Object.SetActive(val);
        }

        /// <summary>
        /// Turns on objects marked for the hangar and swaps spinning rotors for stopped ones. The
        /// stopped rotors are paired with spinning ones by index; mismatched counts are logged.
        /// Each stopped rotor turns slowly in the direction of its partner. For example, direction
        /// -1 with speed 300 gives -1. Without a partner it uses 1, or Vector3.right for tail
        /// rotors.
        /// </summary>
        private void PrepareModel(in Transform tr)
        {
            foreach (EnhancedEnableOnlyInHangar script in tr.gameObject.GetComponentsInChildren<EnhancedEnableOnlyInHangar>(true))
            {
                if (script.Yes) script.gameObject.SetActive(true);
            }

            {
                RotorScript[] rotors = tr.gameObject.GetComponentsInChildren<RotorScript>(true);
                StopRotorScript[] stops = tr.gameObject.GetComponentsInChildren<StopRotorScript>(true);

                if (rotors.Length != stops.Length)
                    Debug.LogError($"RotorScript count({rotors.Length}) != StopRotorScript count({stops.Length})",
                        tr);

                foreach (RotorScript rotor in rotors)
                    rotor.gameObject.SetActive(false);

                for (int i = 0; i < stops.Length; i++)
                {
                    StopRotorScript stop = stops[i];
                    stop.gameObject.SetActive(true);

                    float direction = i < rotors.Length ? Mathf.Sign(rotors[i].direction * rotors[i].rotorSpeed) : 1;
                    
                    if (i == 0) SingleModelRotationDir = direction;

                    stop.StartSlowRotation(direction);
                }

                TailRotorScript[] tailRotors = tr.gameObject.GetComponentsInChildren<TailRotorScript>(true);
                StopTailRotorScript[] tailStops = tr.gameObject.GetComponentsInChildren<StopTailRotorScript>(true);

                if(tailRotors.Length != tailStops.Length)
                    Debug.LogError($"TailRotorScript count({tailRotors.Length}) != StopTailRotorScript count({tailStops.Length})",
                        tr);

                foreach (TailRotorScript tailRotor in tailRotors)
                    tailRotor.gameObject.SetActive(false);

                for (int i = 0; i < tailStops.Length; i++)
                {
                    StopTailRotorScript tailStop = tailStops[i];
                    tailStop.gameObject.SetActive(true);

                    Vector3 rotationVetor = i < tailRotors.Length ? tailRotors[i].GetRotationVetor() : Vector3.right;

                    tailStop.StartSlowRotation(rotationVetor);
                }
            }
        }

        public float GetSingleModelRotorRotationDir()
        {
            return SingleModelRotationDir;
        }

        /// <summary>
        /// Walks the whole hierarchy, root included. Groups stay active only for the matching id,
        /// door gunners only for the matching variant, and DropIRCM objects follow flares. If an
        /// object has several of these components, the later check decides. Deactivated objects are
        /// still walked, so nested parts are set too.
        /// </summary>
        private void EnableArmament(Transform tr, int armamentId, bool flares = false, int doorGunners = 0)
        {
            if (tr.GetComponent<ArmamentGroup>() != null)
                tr.gameObject.SetActive(tr.GetComponent<ArmamentGroup>().id == armamentId);

            if (tr.GetComponent<DoorGunnerController>() != null)
                tr.gameObject.SetActive(tr.GetComponent<DoorGunnerController>().doorGunnerVariant == doorGunners);

            if (tr.GetComponent<DropIRCM>() != null)
                tr.gameObject.SetActive(flares);

            foreach (Transform child in tr)
                EnableArmament(child, armamentId, flares, doorGunners);
        }

        /// <summary>
        /// Paints through the loader singleton, then reapplies the quality materials that painting
        /// may replace.
        /// </summary>
        private void PaintHelicopter(EnhancedHelicopterInfo helo, string name, int camoNum)
        {
            JEMSingletonBehaviour<HelicopterLoader>.Instance
                .PaintHelicopter(helo.transform, helo, name, camoNum);
            
            QualitySettingReplacer.ReplaceHeliMaterials(helo,
                QualitySettingReplacer.QUALITY_PRESET.QUALITY_PRESET_WIN);
        }

        public static HangarHUD Ref { get; private set; }
    }
}
