/*
 * Keeps the hangar preview's model, armament, door gunner variant, flares and camo in public
 * fields and reloads the HangarHUD model whenever they change. The model comes either from squad
 * data, copying its choices, or from helicopter info with default choices. SetHangarPaint changes
 * only the camo, and ClearHangarModel zeroes everything and unloads the model.
 */
using System;
using CombatHelicopters.Client;
using CombatHelicopters.HUD;
using JEM.Unity.Common;
using CombatHelicopters.WorldCommon.Managers;
using JetBrains.Annotations;
using UnityEngine;

namespace CombatHelicopters.Enhanced.GUI.Lobby
{
    public sealed class EnhancedGUIEditorViewModel : JEMSingletonBehaviour<EnhancedGUIEditorViewModel>
    {
        public string viewingModel;
        public int viewingModification;
        public int viewingDoorGunnerVariant;
        public bool viewingFlares;
        /// <summary>
        /// Read by the modifications editor to restore the paint after a camo preview.
        /// </summary>
        public int viewingCamo;

        protected override void OnAwake()
        {
        }

        public void SetHangarModel(
            [NotNull] SquadData.HelicopterData data)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));

            viewingModel = data.Model;
            viewingModification = data.Armament;
            viewingDoorGunnerVariant = data.DoorGunnerVariant;
            viewingFlares = data.Flares;
            viewingCamo = data.CamoNum;

            RedrawHangarModel();
        }

        public void SetHangarModel(
            [NotNull] EnhancedHelicopterInfo info)
        {
            if (info == null)
                throw new ArgumentNullException(nameof(info));

            viewingModel = info.name;
            viewingModification = 1;
            // Defaults for a helicopter outside the squad: armament 1, and gunner variant 1 when
            // the helicopter has any door gunner options, otherwise 0.
            viewingDoorGunnerVariant = info.GetAmountOfDoorGunnerOptions() > 0 ? 1 : 0;
            // Flares are on only if the first listed generation is above 2 and ProgressManager
            // reports flares open; for example, Generations [3] with flares open gives true, and
            // [2] gives false.
            viewingFlares = info.Generations[0] > 2 && JEMSingletonBehaviour<ProgressManager>.GetInstance().IsFlareOpen(info.name);
            viewingCamo = GameSettings.GetPreferedCamo(info.name);

            RedrawHangarModel();
        }

        public void SetHangarPaint(in int camoNum)
        {
            viewingCamo = camoNum;

            RedrawHangarModel();
        }

        public void ClearHangarModel()
        {
            viewingModel = null;
            viewingModification = 0;
            viewingDoorGunnerVariant = 0;
            viewingFlares = false;
            viewingCamo = 0;

            HangarHUD.Ref.UnloadModel();
        }

        /// <summary>
        /// With no model set, it logs an error and skips the reload, so SetHangarPaint before any
        /// SetHangarModel only stores the camo.
        /// </summary>
        void RedrawHangarModel()
        {
            if (string.IsNullOrEmpty(viewingModel))
            {
                Debug.LogError("No viewing model provided.");
                return;
            }

            HangarHUD.Ref.LoadModel(viewingModel, viewingModification, viewingDoorGunnerVariant, viewingFlares, viewingCamo);
        }
    }
}
