/*
 * Handles the squad editor's choices of soldiers, armament, flares, door gunner and camouflage for
 * the helicopter held by the editor's constructor. Each When handler fetches the constructor and
 * throws if it or its current helicopter info is missing. It then either opens a popup for a
 * locked item, or, when the editor is active and the constructor is trying a helicopter, reports a
 * change to save, applies the choice and redraws the editor. A popup keeps its pending purchase in
 * the private fields. Its buttons then send a BuyProgressItem request or ask to open a store page,
 * restore the camo previewed in the hangar, and clear the state through ResetPopup.
 */
using System;
using CombatHelicopters.Client; using CombatHelicopters.Common; using CombatHelicopters.HUD;
using JEM.Unity.Common; using JEM.Unity.UI.Animation; using CombatHelicopters.WorldCommon.Managers;
using CombatHelicopters.Photon;
using JetBrains.Annotations;
using TMPro; using UnityEngine; using UnityEngine.UI;

namespace CombatHelicopters.Enhanced.GUI.Lobby
{
    /// <summary>
    /// Enhanced editor used for modifying squads.
    /// </summary>
    public sealed class EnhancedGUIEditorModifications : JEMSingletonBehaviour<EnhancedGUIEditorModifications>
    {
        // Research popup.
        public UIFadeAnimation researchPanel;
        public TextMeshProUGUI researchHeaderText;

        [Space]
        public GameObject researchPricePanel;
        public TextMeshProUGUI researchPriceText;

        [Space]
        public GameObject researchQuestionPanel;
        public TextMeshProUGUI researchQuestionText;

        [Space]
        public Button researchContinueButton;
        public Button researchCancelButton;

        // Pricey popup.
        [Space]
        public UIFadeAnimation priceyPanel;
        public TextMeshProUGUI priceyHeaderText;
        public TextMeshProUGUI priceyPanelText;
        public Button priceyContinueButton;

        /// <summary>
        /// _lastResearchId is what OnResearchContinue buys; ResetPopup sets it to 0, which that
        /// handler treats as nothing pending.
        /// </summary>
        string _lastResearchModel;
        int _lastResearchIndex;
        int _lastResearchId;

        /// <summary>
        /// Each Show method sets exactly one of these after resetting, and that flag chooses the
        /// branch taken by OnResearchContinue and OnPriceyContinue.
        /// </summary>
        bool _isArmament;
        bool _isFlare;
        bool _isDoorGunner;
        bool _isCamoResearch;
        bool _isCamoBuy;
        bool _isCamoPricey;

        /// <summary>
        /// Hangar camo that was on screen before a camo preview, put back when a camo popup closes;
        /// 0 means there is nothing to restore.
        /// </summary>
        int _previousCamo;

        /// <summary>
        /// Both popups start hidden, and each popup button is wired once here.
        /// </summary>
        protected override void OnAwake()
        {
            // Research panels.
            researchPanel.SetActive(false, true);
            priceyPanel.SetActive(false, true);

            // Set on button click methods in popup panel.
            researchContinueButton.onClick.AddListener(OnResearchContinue);
            researchCancelButton.onClick.AddListener(OnResearchCancel);
            priceyContinueButton.onClick.AddListener(OnPriceyContinue);
        }

        /// <summary>
        /// Clears every pending field and hides both popups and their sub-panels, so each Show
        /// method starts blank and enables only the sub-panel it needs.
        /// </summary>
        void ResetPopup()
        {
            _lastResearchModel = null;
            _lastResearchIndex = 0;
            _lastResearchId = 0;
            _isArmament = false;
            _isFlare = false;
            _isDoorGunner = false;
            _isCamoResearch = false;
            _isCamoBuy = false;
            _isCamoPricey = false;
            _previousCamo = 0;

            researchPanel.SetActive(false, false);
            priceyPanel.SetActive(false, false);
            researchPricePanel.SetActive(false);
            researchQuestionPanel.SetActive(false);
        }

        /// <summary>
        /// Records the model, slot and ProgressManager id for the chosen armament slot. It then
        /// shows the price panel, with the slot number in the header and the slot's price.
        /// </summary>
        void ShowArmamentResearchPopup([NotNull] in string model, int modificationIndex)
        {
            if (model == null)
                throw new ArgumentNullException(nameof(model));

            // Reset popup.
            ResetPopup();

            _lastResearchModel = model;
            _lastResearchIndex = modificationIndex;
            _lastResearchId = JEMSingletonBehaviour<ProgressManager>.GetInstance().GetModificationID(model, modificationIndex);
            _isArmament = true;

            // Show the modification panel.
            researchPricePanel.SetActive(true);

            researchHeaderText.text = Localization.GetFormat("HelicoptersTree.Popup.Confirmation.Modification", modificationIndex);
            researchPriceText.text = JEMSingletonBehaviour<ProgressManager>.GetInstance().GetModificationPrice(model, modificationIndex).ToString();

            // Activate panel.
            researchPanel.SetActive(true);
        }

        /// <summary>
        /// Flares have no index, and the price is looked up by the flare id rather than by model.
        /// </summary>
        void ShowFlareResearchPopup([NotNull] in string model)
        {
            if (model == null)
                throw new ArgumentNullException(nameof(model));

            // Reset popup.
            ResetPopup();

            _lastResearchModel = model;
            _lastResearchId = JEMSingletonBehaviour<ProgressManager>.GetInstance().GetFlareID(model);
            _isFlare = true;

            // Show the modification panel.
            researchPricePanel.SetActive(true);

            researchHeaderText.text = Localization.Get("HelicoptersTree.Popup.Confirmation.Flares");
            researchPriceText.text = JEMSingletonBehaviour<ProgressManager>.GetInstance().GetFlarePrice(_lastResearchId).ToString();

            // Activate panel.
            researchPanel.SetActive(true);
        }

        /// <summary>
        /// The gunner index is not stored; only the id from GetDoorgunnerID is needed for the
        /// purchase, while the price is looked up by model and index.
        /// </summary>
        void ShowGunnerResearchPopup([NotNull] in string model, int gunnerIndex)
        {
            if (model == null)
                throw new ArgumentNullException(nameof(model));

            // Reset popup.
            ResetPopup();

            _lastResearchModel = model;
            _lastResearchId = JEMSingletonBehaviour<ProgressManager>.GetInstance().GetDoorgunnerID(model, gunnerIndex);
            _isDoorGunner = true;

            // Show the modification panel.
            researchPricePanel.SetActive(true);

            researchHeaderText.text = Localization.GetFormat("HelicoptersTree.Popup.Confirmation.Doorgunner", gunnerIndex);
            researchPriceText.text = JEMSingletonBehaviour<ProgressManager>.GetInstance().GetDoorgunnerPrice(_lastResearchModel, gunnerIndex).ToString();

            // Activate panel.
            researchPanel.SetActive(true);
        }

        /// <summary>
        /// The given camo id is stored directly as the purchase id and also selects the paint
        /// price; the header names the helicopter.
        /// </summary>
        void ShowCamoResearchPopup([NotNull] in string model, in int camoId)
        {
            if (model == null)
                throw new ArgumentNullException(nameof(model));

            // Reset popup.
            ResetPopup();

            _lastResearchModel = model;
            _lastResearchId = camoId;
            _isCamoResearch = true;

            // Show the modification panel.
            researchPricePanel.SetActive(true);

            researchHeaderText.text = Localization.GetFormat("Hangar.Popup.Camouflage.Text", GameData.GetHelicopterName(model, 0));
            researchPriceText.text = JEMSingletonBehaviour<ProgressManager>.GetInstance().GetPaintPrice(camoId).ToString();

            // Activate panel.
            researchPanel.SetActive(true);
        }

        /// <summary>
        /// Shows the question panel instead of the price panel; continuing leads to the store page
        /// of the DLC for this camo id rather than to an in-game purchase.
        /// </summary>
        void ShowCamoBuyPopup([NotNull] in string model, in int camoId)
        {
            if (model == null)
                throw new ArgumentNullException(nameof(model));

            // Reset popup.
            ResetPopup();

            _lastResearchModel = model;
            _lastResearchId = camoId;
            _isCamoBuy = true;

            // Show the modification panel.
            researchQuestionPanel.SetActive(true);

            researchHeaderText.text = Localization.Get("Hangar.Popup.FollowToDLC.Title");
            researchQuestionText.text = Localization.Get("Lobby.Squad.CamouflageDLCQuestion");

            // Activate panel.
            researchPanel.SetActive(true);
        }

        /// <summary>
        /// Uses the separate pricey panel, which has only a continue button, so this flow ends in a
        /// notice rather than a purchase.
        /// </summary>
        void ShowPriceyCamoPopup([NotNull] in string model, in int camoId)
        {
            if (model == null)
                throw new ArgumentNullException(nameof(model));

            // Reset popup.
            ResetPopup();

            _lastResearchModel = model;
            _lastResearchId = camoId;
            _isCamoPricey = true;

            // Show the pricey panel.
            priceyHeaderText.text = Localization.Get("Hangar.Popup.CamoNotEnough.Title");
            priceyPanelText.text = Localization.Get("Hangar.Popup.CamoNotEnough.Text");

            // Activate panel.
            priceyPanel.SetActive(true);
        }

        /// <summary>
        /// Rebuilding the squadron is optional because most callers pass whether the current
        /// helicopter comes from the squad. Squadron info, helicopter selection and the edit option
        /// panels are refreshed every time.
        /// </summary>
        static void RedrawEditor(bool rebuildSquadron = true)
        {
            // Provide everything to rebuild.
            var enhancedGui = JEMSingletonBehaviour<EnhancedGUIEditor>.GetInstance();

            if (rebuildSquadron)
                enhancedGui.RebuildSquadron();

            enhancedGui.RefreshSquadronInfo();
            enhancedGui.RefreshHelicopterSelection();
            enhancedGui.squadronEditHelicopterOptions.RefreshPanels();
        }

        /// <summary>
        /// The change is applied only while the editor is active and the constructor is trying a
        /// helicopter; otherwise nothing happens after the null checks. The change is reported for
        /// saving before it is applied, and the squadron is always rebuilt.
        /// </summary>
        public void WhenSoldierAdd(in int type, in int amount)
        {
            // Get squad constructor info.
            var constructor = EnhancedGUIEditor.GetConstructor();

            if (constructor == null)
                throw new NullReferenceException("squadConstructor");

            if (constructor.GetCurrentHelicopterInfo() == null)
                throw new NullReferenceException("info");

            // Process data if we're not in squad editing mode.
            if (JEMSingletonBehaviour<EnhancedGUIEditor>.GetInstance().IsActive && constructor.IsTryingHelicopter())
            {
                JEMSingletonBehaviour<EnhancedGUIEditor>.GetInstance().ReportChangeToSave();
                constructor.LetsAddAnotherSoldier(type, amount);

                RedrawEditor();
            }
        }

        /// <summary>
        /// Same conditions and full redraw as WhenSoldierAdd, but calls LetsRemoveSoldier.
        /// </summary>
        public void WhenSoldierRemove(in int type, in int amount)
        {
            // Get squad constructor info.
            var constructor = EnhancedGUIEditor.GetConstructor();

            if (constructor == null)
                throw new NullReferenceException("squadConstructor");

            if (constructor.GetCurrentHelicopterInfo() == null)
                throw new NullReferenceException("info");

            // Process data if we're not in squad editing mode.
            if (JEMSingletonBehaviour<EnhancedGUIEditor>.GetInstance().IsActive && constructor.IsTryingHelicopter())
            {
                JEMSingletonBehaviour<EnhancedGUIEditor>.GetInstance().ReportChangeToSave();
                constructor.LetsRemoveSoldier(type, amount);

                RedrawEditor();
            }
        }

        /// <summary>
        /// In online play, a slot that ProgressManager does not report as open shows the research
        /// popup instead of being applied. Offline, or once the slot is open, the choice is applied
        /// only if the constructor reports it affordable, given whether the helicopter is already
        /// in the squad. An unaffordable choice returns silently.
        /// </summary>
        public void WhenArmamentSelected(in int modificationIndex)
        {
            // Get squad constructor info.
            var constructor = EnhancedGUIEditor.GetConstructor();

            if (constructor == null)
                throw new NullReferenceException("squadConstructor");

            var helicopterInfo = constructor.GetCurrentHelicopterInfo();

            if (helicopterInfo == null)
                throw new NullReferenceException("info");

            var helicopterModel = helicopterInfo.name;

            if (!JEMSingletonBehaviour<PhotonLauncher>.GetInstance().IsOfflinePlay &&
                !JEMSingletonBehaviour<ProgressManager>.GetInstance().IsModificationOpen(helicopterModel, modificationIndex))
            {
                // Show confirmation popup.
                ShowArmamentResearchPopup(in helicopterModel, modificationIndex);
            }
            else
            {
                // Check if helicopter is in squad, and if the new armament can be bought.
                var isHelicopterInSquad = constructor != null && constructor.IsHelicopterInSquad(helicopterInfo.name);

                if (constructor != null && !constructor.IsModificationAffordable(modificationIndex, isHelicopterInSquad))
                    return;

                // Process data if we're not in squad editing mode.
                if (JEMSingletonBehaviour<EnhancedGUIEditor>.GetInstance().IsActive && constructor.IsTryingHelicopter())
                {
                    JEMSingletonBehaviour<EnhancedGUIEditor>.GetInstance().ReportChangeToSave();
                    constructor.LetsTryModification(modificationIndex);

                    RedrawEditor(constructor.IsCurrentHelicopterFromSquad());
                }
            }
        }

        /// <summary>
        /// Only turning flares on can require research; turning them off, playing offline, or
        /// having flares already open goes straight to applying the state.
        /// </summary>
        public void WhenFlareSelected(in bool enableFlare)
        {
            // Get squad constructor info.
            var constructor = EnhancedGUIEditor.GetConstructor();

            if (constructor == null)
                throw new NullReferenceException("squadConstructor");

            var helicopterInfo = constructor.GetCurrentHelicopterInfo();

            if (helicopterInfo == null)
                throw new NullReferenceException("info");

            var helicopterModel = helicopterInfo.name;

            // Check if flares have been enabled, check if helicopter has been bought.
            if (enableFlare && !JEMSingletonBehaviour<PhotonLauncher>.GetInstance().IsOfflinePlay && !JEMSingletonBehaviour<ProgressManager>.GetInstance().IsFlareOpen(helicopterModel))
            {
                // Show confirmation popup.
                ShowFlareResearchPopup(in helicopterModel);
            }
            else
            {
                // Process data if we're not in squad editing mode.
                if (JEMSingletonBehaviour<EnhancedGUIEditor>.GetInstance().IsActive && constructor.IsTryingHelicopter())
                {
                    JEMSingletonBehaviour<EnhancedGUIEditor>.GetInstance().ReportChangeToSave();
                    constructor.LetsTryFlareState(enableFlare);

                    RedrawEditor(constructor.IsCurrentHelicopterFromSquad());
                }
            }
        }

        /// <summary>
        /// Same flow as armament selection, but there is no affordability check before the gunner
        /// variant is applied.
        /// </summary>
        public void WhenDoorGunnerSelected(int gunnerVariant)
        {
            // Get squad constructor info.
            var constructor = EnhancedGUIEditor.GetConstructor();

            if (constructor == null)
                throw new NullReferenceException("squadConstructor");

            var helicopterInfo = constructor.GetCurrentHelicopterInfo();

            if (helicopterInfo == null)
                throw new NullReferenceException("info");

            var helicopterModel = helicopterInfo.name;

            if (!JEMSingletonBehaviour<PhotonLauncher>.GetInstance().IsOfflinePlay &&
                !JEMSingletonBehaviour<ProgressManager>.GetInstance().IsDoorGunnerOpen(helicopterModel, gunnerVariant))
            {
                // Show confirmation popup.
                ShowGunnerResearchPopup(in helicopterModel, gunnerVariant);
            }
            else
            {
                // Process data if we're not in squad editing mode.
                if (JEMSingletonBehaviour<EnhancedGUIEditor>.GetInstance().IsActive && constructor.IsTryingHelicopter())
                {
                    JEMSingletonBehaviour<EnhancedGUIEditor>.GetInstance().ReportChangeToSave();
                    constructor.LetsTryDoorGunnerVariant(gunnerVariant);

                    RedrawEditor(constructor.IsCurrentHelicopterFromSquad());
                }
            }
        }

        /// <summary>
        /// eventId chooses the flow: 0 applies the paint; 1 previews it and asks to research
        /// itemId; 2 previews it and asks about the DLC for itemId; 3 previews it and shows the
        /// pricey notice. Other values throw ArgumentOutOfRangeException.
        /// </summary>
        public void WhenCamoSelected(in int eventId, in int paintId, in int itemId)
        {
            // Get squad constructor info.
            var constructor = EnhancedGUIEditor.GetConstructor();

            if (constructor == null)
                throw new NullReferenceException("squadConstructor");

            var helicopterInfo = constructor.GetCurrentHelicopterInfo();

            if (helicopterInfo == null)
                throw new NullReferenceException("info");

            var helicopterModel = helicopterInfo.name;
            int previousCamo;

            switch (eventId)
            {
                // The preferred camo is saved even when the constructor is not trying a
                // helicopter, so GetPreferedCamo returns it the next time this model is shown in
                // the hangar.
                case 0:
                    // Process data if we're not in squad editing mode.
                    if (JEMSingletonBehaviour<EnhancedGUIEditor>.GetInstance().IsActive && constructor.IsTryingHelicopter())
                    {
                        JEMSingletonBehaviour<EnhancedGUIEditor>.GetInstance().ReportChangeToSave();
                        constructor.LetsTryCamoVariant(paintId);

                        RedrawEditor(constructor.IsCurrentHelicopterFromSquad());
                    }

                    // Save the needed camo preference.
                    GameSettings.SavePreferedCamo(helicopterModel, paintId);

                    break;

                case 1:
                    // The current hangar camo is read before SetHangarPaint overwrites it. It is
                    // stored in _previousCamo only after the popup is shown, because the Show
                    // method's ResetPopup would otherwise set it back to 0. Cases 2 and 3 follow
                    // the same order.
                    previousCamo = JEMSingletonBehaviour<EnhancedGUIEditorViewModel>.GetInstance().viewingCamo;

                    JEMSingletonBehaviour<EnhancedGUIEditorViewModel>.GetInstance().SetHangarPaint(paintId);

                    ShowCamoResearchPopup(in helicopterModel, itemId);
                    _previousCamo = previousCamo;
                    break;

                case 2:
                    previousCamo = JEMSingletonBehaviour<EnhancedGUIEditorViewModel>.GetInstance().viewingCamo;

                    JEMSingletonBehaviour<EnhancedGUIEditorViewModel>.GetInstance().SetHangarPaint(paintId);

                    ShowCamoBuyPopup(in helicopterModel, itemId);
                    _previousCamo = previousCamo;
                    break;

                case 3:
                    previousCamo = JEMSingletonBehaviour<EnhancedGUIEditorViewModel>.GetInstance().viewingCamo;

                    JEMSingletonBehaviour<EnhancedGUIEditorViewModel>.GetInstance().SetHangarPaint(paintId);

                    ShowPriceyCamoPopup(in helicopterModel, paintId);
                    _previousCamo = previousCamo;
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(eventId), eventId, null);
            }
        }

        /// <summary>
        /// Does nothing when no purchase is pending. Armament, flare, door gunner and camo research
        /// all send BuyProgressItem with the stored id. Camo research and the DLC question also put
        /// back the previewed hangar camo, and every path past the first check ends in ResetPopup.
        /// </summary>
        void OnResearchContinue()
        {
            if (_lastResearchId == 0)
                return;

            if (_isArmament)
            {
                PhotonStarter.Ref.BuyProgressItem(_lastResearchId);
            }
            else if (_isFlare)
            {
                PhotonStarter.Ref.BuyProgressItem(_lastResearchId);
            }
            else if (_isDoorGunner)
            {
                PhotonStarter.Ref.BuyProgressItem(_lastResearchId);
            }
            else if (_isCamoResearch)
            {
                PhotonStarter.Ref.BuyProgressItem(_lastResearchId);

                // If previous camo was taken, revert back to its state when confirming.
                if (_previousCamo != 0)
                    JEMSingletonBehaviour<EnhancedGUIEditorViewModel>.GetInstance().SetHangarPaint(_previousCamo);
            }
            else if (_isCamoBuy)
            {
                // The store address is built from the DLC id that ProgressManager gives for the
                // stored paint, and the player is asked before it opens.
                EnhancedGUIOpenExternalURL.TryToAskToOpenURL($"http://store.steampowered.com/app/{JEMSingletonBehaviour<ProgressManager>.GetInstance().GetPaintDLC(_lastResearchId)}");

                if (_previousCamo != 0)
                    JEMSingletonBehaviour<EnhancedGUIEditorViewModel>.GetInstance().SetHangarPaint(_previousCamo);
            }

            ResetPopup();
        }

        /// <summary>
        /// Cancelling never buys anything. The camo revert only acts after a camo popup, since the
        /// other popups leave _previousCamo at 0.
        /// </summary>
        void OnResearchCancel()
        {
            // Hide confirm research.
            researchPanel.SetActive(false, false);

            // If previous camo was taken, revert back to its state when cancelling.
            if (_previousCamo != 0)
                JEMSingletonBehaviour<EnhancedGUIEditorViewModel>.GetInstance().SetHangarPaint(_previousCamo);

            ResetPopup();
        }

        /// <summary>
        /// Closes the notice and restores the pre-preview camo. ResetPopup is not called here, so
        /// the pending fields remain until the next Show method resets them.
        /// </summary>
        void OnPriceyContinue()
        {
            priceyPanel.SetActive(false, false);

            // If previous camo was taken, revert back to its state when cancelling.
            if (_isCamoPricey)
            {
                if (_previousCamo != 0)
                    JEMSingletonBehaviour<EnhancedGUIEditorViewModel>.GetInstance().SetHangarPaint(_previousCamo);
            }
        }
    }
}
