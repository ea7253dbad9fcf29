/*
 * Drives the helicopter options screen, whose four tabs (weapons, soldiers, defense, camo) each
 * have a toggle, a fade panel and a horizontal scroller. ProvideHelicopterInfo stores the data,
 * resolves its info object and calls RefreshPanels, which runs the Show method of each toggle that
 * is on. Each Show method activates its own panel, hides the other three and fills entry items.
 * Unless silent, it then gives their RectTransforms to the scroller, with a callback that forwards
 * a selection to the chosen entry. Weapons, defense and camo entries are cloned from template
 * prefabs and rebuilt only when HelicopterInfo changes.
 */
namespace CombatHelicopters.Enhanced.GUI
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Audio;

    using Common;

    using GUI.Lobby;

    using HUD;

    using JetBrains.Annotations;

    using JEM.Unity.Common;
    using JEM.Unity.Extension;
    using JEM.Unity.UI.Animation;

    using Lobby;

    using static global::SquadData;

    using ServerCommon.DataClasses;

    using TMPro;

    using UnityEngine;
    using UnityEngine.UI;

    using CombatHelicopters.Common;
    using WorldCommon.Managers;

    public sealed class GUIInfoProviderHelicopterOptions : MonoBehaviour
    {
        [Space]
        public Toggle optionToggleWeapons;
        public Toggle optionToggleSoldiers;
        public Toggle optionToggleDefense;
        public Toggle optionToggleCamo;

        public GUIHorizontalContent horizontalContentWeapons;
        public GUIHorizontalContent horizontalContentSoldiers;
        public GUIHorizontalContent horizontalContentDefense;
        public GUIHorizontalContent horizontalContentCamo;

        [Space]
        public UIFadeAnimation weaponsPanel;
        public GameObject weaponsPrefab;
        public RectTransform weaponsContent;

        [Space]
        public UIFadeAnimation soldiersPanel;
        public TextMeshProUGUI soldersMaxText;
        public GUIInfoProviderHelicopterOptionsMod[] troopsList;
        public GameObject soldiersContentRoot;
        public GameObject noSoldiersInfoRoot;

        [Space]
        public UIFadeAnimation defensePanel;
        public GameObject defenseFlarePrefab;
        public GameObject defenseGunnerPrefab;
        public RectTransform defenseContent;
        public GameObject defenseContentRoot;
        public GameObject noDefenseInfoRoot;

        [Space]
        public UIFadeAnimation camoPanel;
        public GameObject camoPrefab;
        public RectTransform camoContent;

        /// <summary>
        /// Set only by ProvideHelicopterInfo; every Show method logs an error and does nothing
        /// while HelicopterInfo is still null.
        /// </summary>
        public HelicopterData HelicopterData { get; private set; }
        public EnhancedHelicopterInfo HelicopterInfo { get; private set; }

        /// <summary>
        /// Entries cloned from the prefabs and owned by this component; each list is destroyed and
        /// cleared before its tab is rebuilt, and the scroller callbacks index into these lists by
        /// position.
        /// </summary>
        private readonly List<GUIInfoProviderHelicopterOptionsMod> _spawnedArmaments = new List<GUIInfoProviderHelicopterOptionsMod>();
        private readonly List<GUIInfoProviderHelicopterOptionsMod> _spawnedDefense = new List<GUIInfoProviderHelicopterOptionsMod>();
        private readonly List<GUIInfoProviderHelicopterOptionsMod> _spawnedCamo = new List<GUIInfoProviderHelicopterOptionsMod>();

        private HelicopterData _currentHelicopterData;
        /// <summary>
        /// The info object each tab's entries were last built for. When it still equals
        /// HelicopterInfo (compared with !=), the matching Show method updates the existing entries
        /// instead of destroying and cloning them again.
        /// </summary>
        private EnhancedHelicopterInfo _lastHelicopterWeapons;
        private EnhancedHelicopterInfo _lastHelicopterDefense;
        private EnhancedHelicopterInfo _lastHelicopterCamo;

        private void Awake()
        {
            this.weaponsPanel.SetActive(false, true);
            this.soldiersPanel.SetActive(false, true);
            this.defensePanel.SetActive(false, true);
            this.camoPanel.SetActive(false, true);

            // The prefabs are templates that live in the scene, so they are switched off here and
            // each clone is switched back on after it is instantiated.
            this.weaponsPrefab.SetActive(false);
            this.defenseFlarePrefab.SetActive(false);
            this.defenseGunnerPrefab.SetActive(false);
            this.camoPrefab.SetActive(false);

            this.defenseContentRoot.SetActive(false);
            this.noDefenseInfoRoot.SetActive(false);

            // All toggles start off, so the first RefreshPanels finds none on and turns the
            // weapons toggle on.
            this.optionToggleWeapons.isOn = false;
            this.optionToggleSoldiers.isOn = false;
            this.optionToggleDefense.isOn = false;
            this.optionToggleCamo.isOn = false;

            EnhancedGUIEditor.GetConstructor().GetCurrentHelicopter();

            // Each listener reacts only when its toggle turns on and always shows non-silently;
            // switching a toggle off does nothing here, because showing another tab already hides
            // the other panels.
            this.optionToggleWeapons.onValueChanged.AddListener(
                value =>
                    {
                        if (value)
                        {
                            this.ShowWeapons(false);
                        }
                    });

            this.optionToggleSoldiers.onValueChanged.AddListener(
                value =>
                    {
                        if (value)
                        {
                            this.ShowSoldiers(false);
                        }
                    });

            this.optionToggleDefense.onValueChanged.AddListener(
                value =>
                    {
                        if (value)
                        {
                            this.ShowDefense(false);
                        }
                    });

            this.optionToggleCamo.onValueChanged.AddListener(
                value =>
                    {
                        if (value)
                        {
                            this.ShowCamo(false);
                        }
                    });
        }

        /// <summary>
        /// Throws ArgumentNullException for null data and NullReferenceException when the data
        /// yields no info object. HelicopterData is assigned before the info check, so it stays
        /// replaced even when that check throws.
        /// </summary>
        public void ProvideHelicopterInfo([NotNull]HelicopterData helicopterData)
        {
            if (helicopterData == null)
            {
                throw new ArgumentNullException("helicopterData");
            }

            HelicopterData = helicopterData;
            this.HelicopterInfo = helicopterData.GetHelicopterInfo();

            if (this.HelicopterInfo == null)
            {
                throw new NullReferenceException("HelicopterInfo");
            }

            RefreshPanels(false);
        }

        /// <summary>
        /// When several toggles are on, their Show methods run in order weapons, soldiers, defense,
        /// camo, and each one hides the other panels, so the last panel shown stays active.
        /// </summary>
        public void RefreshPanels(bool silent = false)
        {
            if (this.optionToggleWeapons.isOn)
            {
                ShowWeapons(silent);
            }

            if (this.optionToggleSoldiers.isOn)
            {
                ShowSoldiers(silent);
            }

            if (this.optionToggleDefense.isOn)
            {
                ShowDefense(silent);
            }

            if (this.optionToggleCamo.isOn)
            {
                ShowCamo(silent);
            }

            // With no toggle on, setting isOn raises onValueChanged, so the Awake listener calls
            // ShowWeapons(false); this ignores the silent argument.
            if (!this.optionToggleWeapons.isOn &&
                !this.optionToggleSoldiers.isOn &&
                !this.optionToggleDefense.isOn &&
                !this.optionToggleCamo.isOn)
            {
                this.optionToggleWeapons.isOn = true;
            }
        }

        public void ShowWeapons(bool silent)
        {
            if (this.HelicopterInfo == null)
            {
                Debug.LogError("HelicopterInfo is missing.", this);
                return;
            }

            this.weaponsPanel.SetActive(true, false);
            this.soldiersPanel.SetActive(false, false);
            this.defensePanel.SetActive(false, false);
            this.camoPanel.SetActive(false, false);

            // The old callback indexes _spawnedArmaments, which may be rebuilt below; it is
            // cleared first and a new one is set only on the non-silent path.
            this.horizontalContentWeapons.ClearEvents();

            var constructor = EnhancedGUIEditor.GetConstructor();
            var helicopter = constructor.GetCurrentHelicopter();
            if (this._lastHelicopterWeapons != this.HelicopterInfo)
            {
                // The entries were built for a different info object: destroy them all and clone
                // one entry per armament option.
                for (var index = 0; index < this._spawnedArmaments.Count; index++)
                {
                    Destroy(this._spawnedArmaments[index].gameObject);
                }
                this._spawnedArmaments.Clear();

                for (var index = 0; index < this.HelicopterInfo.ArmamentAmount; index++)
                {
                    var instantiatedObject = Instantiate(this.weaponsPrefab, this.weaponsContent);
                    instantiatedObject.transform.ResetLocalPosition();
                    instantiatedObject.SetActive(true);

                    var currentProvider = instantiatedObject.GetComponent<GUIInfoProviderHelicopterOptionsMod>();
                    // Armament numbers are 1-based while list positions are 0-based, so the entry
                    // at index 0 is armament 1.
                    currentProvider.SetArmament(helicopter, index + 1);
                    this._spawnedArmaments.Add(currentProvider);
                }
            }
            else
            {
                // Reuse path: assumes the list still holds ArmamentAmount entries, which holds
                // while the info object is unchanged.
                for (var i = 0; i < this.HelicopterInfo.ArmamentAmount; i++)
                {
                    this._spawnedArmaments[i].SetArmament(helicopter, i + 1);
                }
            }

            this._lastHelicopterWeapons = this.HelicopterInfo;

            // Silent refreshes update the entries but leave the scroller's collection, callback
            // and selection untouched.
            if (silent)
            {
                return;
            }

            var optionsTransforms = (from h in this._spawnedArmaments
                select h.GetComponent<RectTransform>()).ToList();

            // The helicopter's current armament is converted back to a position, e.g. Armament 2
            // selects index 1.
            this.horizontalContentWeapons.SetCollection(optionsTransforms, helicopter.Armament - 1);
            this.horizontalContentWeapons.SetEvent(
                rectTransform =>
                    {
                        this._spawnedArmaments[this.horizontalContentWeapons.Position].OnOptionSelected();
                    });
            this.horizontalContentWeapons.Select(helicopter.Armament - 1);
        }

        public void ShowSoldiers(bool silent)
        {
            if (this.HelicopterInfo == null)
            {
                Debug.LogError("HelicopterInfo is missing.", this);
                return;
            }

            this.weaponsPanel.SetActive(false, false);
            this.soldiersPanel.SetActive(true, false);
            this.defensePanel.SetActive(false, false);
            this.camoPanel.SetActive(false, false);

            // A helicopter that carries no infantry shows the empty-info root instead of the
            // soldier list and stops here.
            var squadSoldiersExistence = (this.HelicopterInfo.InfantryMaxAmount != 0);
            this.soldiersContentRoot.SetActive(squadSoldiersExistence);
            this.noSoldiersInfoRoot.SetActive(!squadSoldiersExistence);

            if (!squadSoldiersExistence)
            {
                // On this path only the regular-soldier entry at index 0 is hidden; the other
                // entries keep their earlier state.
                this.soldersMaxText.text = "0";
                this.troopsList[0].SetActive(false);

                return;
            }

            this.soldersMaxText.text = this.HelicopterInfo.InfantryMaxAmount.ToString();
            var constructor = EnhancedGUIEditor.GetConstructor();
            var constructorAvailable = (constructor != null);

            const int SOLDIER_INDEX_REGULAR = 0;
            // Index 0 is the regular-soldier entry, indexes 1 to 3 are special types whose type
            // number equals the index, and any further entry is hidden. With no constructor, every
            // entry is hidden and skipped.
            for (var i = 0; i < this.troopsList.Length; i++)
            {
                var provider = this.troopsList[i];
                provider.SetActive(constructorAvailable);

                if (!constructorAvailable)
                {
                    continue;
                }

                switch (i)
                {
                    case SOLDIER_INDEX_REGULAR:
                        {
                            provider.amountText.text = constructor.GetCurrentRegularSoldiersAmount().ToString();
                            break;
                        }

                    case 1:
                    case 2:
                    case 3:
                        {
                            // Copied into a variable declared inside the loop so each button
                            // listener captures its own type; capturing i would share the single
                            // loop variable, whose final value is troopsList.Length.
                            var soldierType = i;

                            var amount = constructor.GetCurrentSpecialSoldiersAmount(soldierType);
                            var addAmount = HelicopterLoader.GetInstance().GetWarriorsInPrefabAmount(soldierType);
                            provider.amountText.text = amount.ToString();
                            // The shown price covers a whole added group, e.g. a unit price of 50
                            // with 4 soldiers per prefab shows 200.
                            provider.pricePrimaryText.text = ((GameData.PriceSoldier(soldierType)) * addAmount).ToString();

                            if (constructor.IsAnotherSoldierAffordable(soldierType, addAmount))
                            {
                                provider.addButton.SetActive(true);

                                // Listeners are removed before one is added because this method
                                // runs on every refresh; without this, one click would add or
                                // remove the group several times.
                                provider.addButton.onClick.RemoveAllListeners();
                                provider.addButton.onClick.AddListener(
                                    () => EnhancedGUIEditorModifications.GetInstance().WhenSoldierAdd(soldierType, addAmount));

                                var tempButton = provider.addButton.GetComponent<EnhancedAudioButton>();
                                if (tempButton != null)
                                {
                                    tempButton.Init();
                                }
                            }
                            else
                            {
                                provider.addButton.SetActive(false);
                            }

                            // Remove is offered only while at least one soldier of this type is
                            // present, and it removes the same group size that add adds.
                            if (amount > 0)
                            {
                                provider.removeButton.SetActive(true);

                                provider.removeButton.onClick.RemoveAllListeners();
                                provider.removeButton.onClick.AddListener(
                                    () => EnhancedGUIEditorModifications.GetInstance().WhenSoldierRemove(soldierType, addAmount));

                                var tempButton = provider.removeButton.GetComponent<EnhancedAudioButton>();
                                if (tempButton != null)
                                {
                                    tempButton.Init();
                                }
                            }
                            else
                            {
                                provider.removeButton.SetActive(false);
                            }

                            break;
                        }

                    default:
                        {
                            provider.SetActive(false);

                            break;
                        }
                }
            }

            if (silent)
            {
                return;
            }

            // The regular-soldier entry is left out of the scroller, so scroller position p maps
            // to troopsList[p + 1]; the callback below adds that 1 back, e.g. position 0 selects
            // the entry at index 1.
            var optionsTransforms = (from t
                    in this.troopsList.Where((t, index) => index != SOLDIER_INDEX_REGULAR)
                    select t.GetComponent<RectTransform>()).ToList();

            this.horizontalContentSoldiers.SetCollection(optionsTransforms);
            this.horizontalContentSoldiers.SetEvent(
                rectTransform =>
                    {
                        this.troopsList[this.horizontalContentSoldiers.Position + 1].OnOptionSelected();
                    });
            // Soldiers have no stored selection, so no index is passed here.
            this.horizontalContentSoldiers.SelectAny();
        }

        public void ShowDefense(bool silent)
        {
            if (this.HelicopterInfo == null)
            {
                Debug.LogError("HelicopterInfo is missing.", this);
                return;
            }

            this.weaponsPanel.SetActive(false, false);
            this.soldiersPanel.SetActive(false, false);
            this.defensePanel.SetActive(true, false);
            this.camoPanel.SetActive(false, false);

            this.horizontalContentDefense.ClearEvents();

            // Rebuild order is fixed: the flare entry first, when the info offers flares, then one
            // gunner entry per door-gunner option. The reuse branch below depends on that order.
            if (this._lastHelicopterDefense != this.HelicopterInfo)
            {
                for (var index = 0; index < this._spawnedDefense.Count; index++)
                {
                    Destroy(this._spawnedDefense[index].gameObject);
                }
                this._spawnedDefense.Clear();

                if (this.HelicopterInfo.HasFlaresOption())
                {
                    var instaForFlare = Instantiate(this.defenseFlarePrefab, this.defenseContent);
                    instaForFlare.transform.ResetLocalPosition();
                    instaForFlare.SetActive(true);

                    var provider = instaForFlare.GetComponent<GUIInfoProviderHelicopterOptionsMod>();
                    provider.SetFlare(this.HelicopterData);
                    this._spawnedDefense.Add(provider);
                }

                var amount = this.HelicopterInfo.GetAmountOfDoorGunnerOptions();
                if (amount > 0)
                {
                    for (var index = 0; index < amount; index++)
                    {
                        // Door-gunner options are numbered from 1, e.g. with 2 options the entries
                        // get indexes 1 and 2.
                        var doorGunnerIndex = index + 1;

                        var instaForDoorGunners = Instantiate(this.defenseGunnerPrefab, this.defenseContent);
                        instaForDoorGunners.transform.ResetLocalPosition();
                        instaForDoorGunners.SetActive(true);

                        var provider = instaForDoorGunners.GetComponent<GUIInfoProviderHelicopterOptionsMod>();
                        provider.SetDoorGunners(this.HelicopterData, doorGunnerIndex);
                        this._spawnedDefense.Add(provider);
                    }
                }
            }
            else
            {
                var usedFlares = this.HelicopterInfo.HasFlaresOption();
                if (usedFlares)
                {
                    this._spawnedDefense[0].SetFlare(this.HelicopterData);
                }

                var amount = this.HelicopterInfo.GetAmountOfDoorGunnerOptions();
                if (amount > 0)
                {
                    for (var index = 0; index < amount; index++)
                    {
                        var doorGunnerIndex = index + 1;
                        // The flare entry, when present, sits at slot 0, so gunners are shifted by
                        // one. For example, with flares and 2 gunner options the list is [flare,
                        // gunner 1, gunner 2], and gunner index 0 maps to slot 1.
                        this._spawnedDefense[index + (usedFlares ? 1 : 0)].SetDoorGunners(this.HelicopterData, doorGunnerIndex);
                    }
                }
            }

            this._lastHelicopterDefense = this.HelicopterInfo;

            // A helicopter with neither flares nor door gunners gets no entries and shows the
            // empty-info root instead of the content.
            var noStats = (this._spawnedDefense.Count == 0);
            this.defenseContentRoot.SetActive(!noStats);
            this.noDefenseInfoRoot.SetActive(noStats);

            if (silent)
            {
                return;
            }

            var optionsTransforms = (from h in this._spawnedDefense
                select h.GetComponent<RectTransform>()).ToList();

            this.horizontalContentDefense.SetCollection(optionsTransforms);
            this.horizontalContentDefense.SetEvent(
                rectTransform =>
                    {
                        this._spawnedDefense[this.horizontalContentDefense.Position].OnOptionSelected();
                    });
            // Defense has no stored selection either: the scroller keeps its entry in view without choosing it.
            this.horizontalContentDefense.SelectAny();
        }

        public void ShowCamo(bool silent)
        {
            if (this.HelicopterInfo == null)
            {
                Debug.LogError("HelicopterInfo is missing.", this);
                return;
            }

            this.weaponsPanel.SetActive(false, false);
            this.soldiersPanel.SetActive(false, false);
            this.defensePanel.SetActive(false, false);
            this.camoPanel.SetActive(true, false);

            // Cleared before the entries it indexes may be destroyed; a new callback is set only
            // when not silent.
            this.horizontalContentCamo.ClearEvents();

            var constructor = EnhancedGUIEditor.GetConstructor();
            var helicopter = constructor.GetCurrentHelicopter();
            if (this._lastHelicopterCamo != this.HelicopterInfo)
            {
                for (var index = 0; index < this._spawnedCamo.Count; index++)
                {
                    Destroy(this._spawnedCamo[index].gameObject);
                }
                this._spawnedCamo.Clear();

                // Returning here leaves _lastHelicopterCamo unchanged, so the next call takes the
                // rebuild path again.
                if (constructor == null)
                {
                    Debug.Log("No squad constructor.", this);
                    return;
                }

                var progressManager = ProgressManager.GetInstance();
                var paintSchemes = progressManager.GetListOfPaintSchemes(this.HelicopterInfo.name);

                // There is one entry more than there are paint schemes. The first entry gets zero
                // for scheme id, paint id and cost, and entry n takes scheme n - 1, e.g. 3 schemes
                // give 4 entries and entry 2 uses scheme 1.
                for (var index = 0; index < paintSchemes.Count + 1; index++)
                {
                    var prevSchemeId = 0;
                    var prevSchemeItemId = 0;
                    var prevSchemeItemCost = 0;
                    if (index > 0)
                    {
                        prevSchemeId = paintSchemes[index - 1].Id;
                        prevSchemeItemId = paintSchemes[index - 1].PaintId;
                        prevSchemeItemCost = paintSchemes[index - 1].Cost;
                    }

                    var instantiatedObject = Instantiate(this.camoPrefab, this.camoContent);
                    instantiatedObject.transform.ResetLocalPosition();
                    instantiatedObject.SetActive(true);

                    var currentProvider = instantiatedObject.GetComponent<GUIInfoProviderHelicopterOptionsMod>();
                    currentProvider.SetCamo(
                        helicopter,
                        prevSchemeId,
                        prevSchemeItemId,
                        prevSchemeItemCost);
                    this._spawnedCamo.Add(currentProvider);
                }
            }

            if (constructor == null)
            {
                Debug.Log("No squad constructor.", this);

                return;
            }

            // This pass updates every entry from a freshly read scheme list on both paths. On the
            // reuse path it requires the scheme list to have the same length as when the entries
            // were built, because it indexes _spawnedCamo directly.
            var pm = ProgressManager.GetInstance();
            var cps = pm.GetListOfPaintSchemes(this.HelicopterInfo.name);

            for (var index = 0; index < cps.Count + 1; index++)
            {
                var prevSchemeId = 0;
                var prevSchemeItemId = 0;
                var prevSchemeItemCost = 0;
                if (index > 0)
                {
                    prevSchemeId = cps[index - 1].Id;
                    prevSchemeItemId = cps[index - 1].PaintId;
                    prevSchemeItemCost = cps[index - 1].Cost;
                }

                this._spawnedCamo[index].SetCamo(
                    helicopter,
                    prevSchemeId,
                    prevSchemeItemId,
                    prevSchemeItemCost);
            }

            // Recorded only after both passes complete, so an early return above does not mark the
            // entries as built for this info.
            this._lastHelicopterCamo = this.HelicopterInfo;

            if (silent)
            {
                return;
            }

            var optionsTransforms = (from h in this._spawnedCamo
                select h.GetComponent<RectTransform>()).ToList();

            var isSelectionFound = false;

            var selectedIndex = 0;
            // Looks for the entry whose paint id equals the helicopter's current camo number;
            // entries without the provider component are skipped.
            for (var index = 0; index < optionsTransforms.Count; index++)
            {
                var provider = optionsTransforms[index].GetComponent<GUIInfoProviderHelicopterOptionsMod>();

                if (provider == null)
                {
                    continue;
                }

                if (helicopter.CamoNum != provider.PaintId)
                {
                    continue;
                }

                selectedIndex = index;
                isSelectionFound = true;
                break;
            }

            // With no match, selectedIndex keeps its initial value, so the scroller selects the
            // first entry and a warning is logged.
            if (!isSelectionFound)
            {
                Debug.LogWarningFormat(
                    "Specified camo is not found (PaintID - {0}), setting to default camo instead",
                    helicopter.CamoNum);
            }

            // The same index is used to position the collection and to select it, so the scroller
            // opens on the current camo.
            this.horizontalContentCamo.SetCollection(optionsTransforms, selectedIndex);
            this.horizontalContentCamo.SetEvent(
                rectTransform =>
                    {
                        this._spawnedCamo[this.horizontalContentCamo.Position].OnOptionSelected();
                    });

            this.horizontalContentCamo.Select(selectedIndex);
        }
    }
}
