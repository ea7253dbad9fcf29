/*
 * Shows one squadron in a squad list: name, generation, points, nation theming, a warning when
 * prototypes are not allowed, and a row of child helicopter entries. SetSquadron stores the
 * squadron and four optional callbacks, updates the labels, resets selection and then calls
 * RebuildHelicopters, which replaces the child entries and hands each one the stored helicopter
 * callback. The select, edit and delete buttons are wired once in Awake to private handlers that
 * read the stored callbacks at click time, so later SetSquadron calls change behaviour without
 * touching listeners. SetSimpleSquadron fills the helicopter row from plain names with passive
 * icons instead.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using CombatHelicopters.HUD;
using static GameData;
using JetBrains.Annotations;
using JEM.Unity.UI.Animation;
using JEM.Unity.Extension;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CombatHelicopters.Enhanced.GUI
{
    /// <summary>
    /// GUI helper script for a squadron in the squad list.
    /// </summary>
    public sealed class GUIInfoProviderSquadron : MonoBehaviour
    {
        #region Properties

        /// <summary>
        /// Current squadron data.
        /// </summary>
        public SquadData SquadronData { get; private set; }

        /// <summary>
        /// Gets if this squad is selected.
        /// </summary>
        public bool IsSelected { get; private set; }

        #endregion

        #region UI - Common

        [Header("Common")]
        
        public TextMeshProUGUI nameText;
        public TextMeshProUGUI generationText;
        public TextMeshProUGUI pointsText;

        #endregion

        #region UI - State
        
        [Header("State")]
        
        public UIFadeAnimation selectionMask;
        public UIFadeAnimation noSelectionMask;
        public UIFadeAnimation disallowedBecauseOfPrototype;

        #endregion

        #region UI - Nation

        [Header("Nation")]
        
        public Image[] nationThemeSoviet;
        public Image[] nationThemeUSA;
        [Space]
        public Image[] nationColoredImages;

        public Color nationColorSoviet;
        public Color nationColorUSA;

        #endregion

        #region UI - Helicopters

        [Header("Helicopters")]
        public GameObject helicopterInstancePrefab;
        public RectTransform helicopterInstanceContent;
        #endregion

        #region UI - Events

        [Header("Events")]

        public Button selectButton;
        public Button editButton;
        public Button deleteButton;

        #endregion
        
        #region UI - Settings

        /// <summary>
        /// When true the points label shows current points against the generation's maximum; when
        /// false it shows only the current value.
        /// </summary>
        public bool pointsTextMinMax = true;
        public GenerationDisplayType generationTextWithPrefix = GenerationDisplayType.ShortPrefix;

        #endregion

        #region Events
        
        /// <summary>
        /// Set by SetSquadron and read by the button handlers; until then each is null, so a click
        /// does nothing.
        /// </summary>
        [CanBeNull] private Action _squadronSelectionEvent = null;
        [CanBeNull] private Action _squadronEditEvent = null;
        [CanBeNull] private Action _squadronDeleteEvent = null;
        /// <summary>
        /// Handed to every entry built by RebuildHelicopters; SetSimpleSquadron does not use it.
        /// </summary>
        [CanBeNull] private Action<SquadData.HelicopterData> _helicopterSelectionEvent = null;
        #endregion

        #region Programming

        /// <summary>
        /// Tracks the child entries this row created, so each rebuild or clear can destroy them
        /// before new ones are made.
        /// </summary>
        [NotNull] private readonly List<GUIInfoProviderSquadronHelicopter> _helicopterInstance =
            new List<GUIInfoProviderSquadronHelicopter>();

        #endregion

        #region Functions - Unity

        private void Awake()
        {
            // The prefab acts as a hidden template; each clone is activated explicitly after
            // instantiation.
            if (helicopterInstancePrefab != null)
                helicopterInstancePrefab.SetActive(false);

            if (disallowedBecauseOfPrototype != null)
                disallowedBecauseOfPrototype.SetActive(false, true);

            // Listeners are added only here, once per object, and forward to whatever callbacks
            // are stored at click time.
            if (selectButton != null)
                selectButton.onClick.AddListener(OnSelected);

            if (editButton != null)
                editButton.onClick.AddListener(OnEdit);

            if (deleteButton != null)
                deleteButton.onClick.AddListener(OnDelete);
        }

        #endregion

        #region Functions - Setters

        /// <summary>
        /// Set the squadron of this helper script.
        /// </summary>
        public void SetSquadron([NotNull] in SquadData squadronData, [CanBeNull] Action onSquadronSelected,
            [CanBeNull] Action onSquadronEdit = null, [CanBeNull] Action onSquadronDelete = null, bool allowPrototypes = true,
            [CanBeNull] Action<SquadData.HelicopterData> onHelicopterSelected = null)
        {
            SquadronData = squadronData ?? throw new ArgumentNullException(nameof(squadronData));
            _squadronSelectionEvent = onSquadronSelected;
            _helicopterSelectionEvent = onHelicopterSelected;
            _squadronEditEvent = onSquadronEdit;
            _squadronDeleteEvent = onSquadronDelete;

            bool containsPrototypes = false;
            // Stops at the first helicopter whose info marks it as a prototype; entries whose info
            // cannot be resolved are skipped and never count.
            foreach (var helicopter in squadronData.Helicopters)
            {
                var helicopterInfo = helicopter.GetHelicopterInfo();
                if (helicopterInfo == null || helicopterInfo.Prototype == false)
                    continue;

                containsPrototypes = true;
                break;
            }

            // Set disallowed feedback.
            if (disallowedBecauseOfPrototype != null)
            {
                // The warning shows only when a prototype is present and prototypes are not
                // allowed; with allowPrototypes at its default of true it stays hidden.
                if (containsPrototypes && !allowPrototypes)
                    disallowedBecauseOfPrototype.SetActive(true, false);
                else
                    disallowedBecauseOfPrototype.SetActive(false, false);
            }

            if (nameText != null)
                nameText.text = squadronData.Name;

            if (generationText != null)
                generationText.text = GUIHelper.GetGenerationDisplayName(squadronData.Generation, generationTextWithPrefix);
            
            if (pointsText != null)
            {
                float squadPoints = squadronData.GetPriceWithSoldiers();

                if (pointsTextMinMax)
                {
                    // The maximum depends on the squadron's generation; the format gets current
                    // points as argument 0 and the maximum as argument 1.
                    float maxPointsForGen = SquadConstructor.MaxPointsForGen(squadronData.generation);
                    pointsText.text = string.Format(Localization.Get("Lobby.Constructor.SquadPanel.SquadPointsFull"), squadPoints, maxPointsForGen);
                }
                else
                {
                    // The invariant culture keeps the output locale-independent, e.g. 1250.5
                    // points always render as "1250.5".
                    pointsText.text = squadPoints.ToString(CultureInfo.InvariantCulture);
                }
            }
            
            // Nation is an int compared with the enum values; a nation matching neither USSR nor
            // USA disables both themed image sets.
            foreach (var image in nationThemeSoviet)
                image.enabled = squadronData.Nation == (int)CombatHelicopters.Common.EnhancedNation.USSR;

            foreach (var image in nationThemeUSA)
                image.enabled = squadronData.Nation == (int)CombatHelicopters.Common.EnhancedNation.USA;
            
            // Tinting has only two outcomes: USSR gets the Soviet color and any other nation,
            // including an unknown one, gets the USA color.
            foreach(var image in nationColoredImages)
                image.color = squadronData.Nation == (int)CombatHelicopters.Common.EnhancedNation.USSR ? nationColorSoviet : nationColorUSA;
            // Selection is reset before the entries are rebuilt, so a reused row starts
            // unselected.
            SetSelection(false);
            
            // Rebuild helicopters list.
            RebuildHelicopters(in squadronData);
        }

        /// <summary>
        /// Rebuilds the helicopters list.
        /// </summary>
        public void RebuildHelicopters([NotNull] in SquadData squadronData)
        {
            // Can also be called on its own to refresh the entries; it then uses whichever
            // helicopter callback the last SetSquadron stored.
            if(squadronData == null)
                throw new ArgumentNullException(nameof(squadronData));

            // Clear existing helicopters.
            for (int i = 0; i < _helicopterInstance.Count; i++)
                UnityEngine.Object.Destroy(_helicopterInstance[i].gameObject);
            // Unity destroys objects at the end of the frame, so old entries may linger briefly;
            // clearing the list at once stops them being tracked or selected.
            _helicopterInstance.Clear();

            // Create helicopter instances
            for (var i = 0; i < squadronData.Helicopters.Count; i++)
            {
                var helicopterData = squadronData.Helicopters[i];
                // Clones are parented under the content rect with their local position reset, so
                // placement comes from the container, not the prefab's saved position.
                var instance = UnityEngine.Object.Instantiate(helicopterInstancePrefab, helicopterInstanceContent);
                instance.transform.ResetLocalPosition();
                instance.SetActive(true);
            
                // The prefab must carry a GUIInfoProviderSquadronHelicopter; SetHelicopter throws
                // when a helicopter's info cannot be resolved, stopping the rebuild partway.
                var instanceController = instance.GetComponent<GUIInfoProviderSquadronHelicopter>();
                instanceController.SetHelicopter(squadronData, helicopterData, _helicopterSelectionEvent);
                
                _helicopterInstance.Add(instanceController);
            }
        }

        /// <summary>
        /// Destroys data of a simple squadron.
        /// </summary>
        public void DestroySimpleSquadron()
        {
            // Clears only the selection and helicopter entries; squadron data, labels and
            // callbacks keep their values.
            SetSelection(false);
            // Clear helicopters.
            for (int i = 0; i < _helicopterInstance.Count; i++)
                UnityEngine.Object.Destroy(_helicopterInstance[i].gameObject);
            _helicopterInstance.Clear();
        }

        /// <summary>
        /// Sets the squadron of this helper script as a simple squadron, containing only a list of helicopters /
        /// helicopter names.
        /// </summary>
        public void SetSimpleSquadron([NotNull] in List<string> helicopters)
        {
            if (helicopters == null) throw new ArgumentNullException(nameof(helicopters));

            // SquadronData, labels and callbacks stay as they were; only the selection and the
            // helicopter row change.
            SetSelection(false);
            
            // Clear helicopters.
            for (int i = 0; i < _helicopterInstance.Count; i++)
                UnityEngine.Object.Destroy(_helicopterInstance[i].gameObject);
            _helicopterInstance.Clear();
            
            // Create helicopter instances.
            for (var i = 0; i < helicopters.Count; i++)
            {
                var helicopterEntry = helicopters[i];
                var instance = UnityEngine.Object.Instantiate(helicopterInstancePrefab, helicopterInstanceContent);
                instance.transform.ResetLocalPosition();
                instance.SetActive(true);
            
                var instanceController = instance.GetComponent<GUIInfoProviderSquadronHelicopter>();
                // Simple entries set only the passive icon. Their HelicopterInfo stays unset, so
                // TrySelectHelicopter never selects them.
                instanceController.SetHelicopterSimple(in helicopterEntry);
                
                _helicopterInstance.Add(instanceController);
            }
        }

        /// <summary>
        /// Set the selection state of this helper script.
        /// </summary>
        public void SetSelection(in bool selectionState)
        {
            IsSelected = selectionState;

            if (selectionMask != null)
                selectionMask.SetActive(selectionState, false);
            if (noSelectionMask != null)
                noSelectionMask.SetActive(!selectionState, false);

        }

        /// <summary>
        /// Attempts to select the helicopter with the given name.
        /// Returns true if a helicopter was selected, false otherwise.
        /// </summary>
        public bool TrySelectHelicopter(in string helicopterName)
        {
            bool anySelected = false;
            for (int i = 0; i < _helicopterInstance.Count; i++)
            {
                var instance = _helicopterInstance[i];
                // Every entry is updated, so non-matching entries get deselected; if several
                // entries share the name, all of them end up selected.
                bool instanceSelected = instance.HelicopterInfo != null && instance.HelicopterInfo.name == helicopterName;
                instance.SetSelection(instanceSelected);
                if (instance.IsSelected)
                    anySelected = true;
            }

            // False when the name matches nothing or the list is empty, in which case every entry
            // is left unselected.
            return anySelected;
        }

        #endregion

        #region Functions
        
        private void OnSelected()
        {
            _squadronSelectionEvent?.Invoke();
        }

        private void OnEdit()
        {
            _squadronEditEvent?.Invoke();
        }

        private void OnDelete()
        {
            _squadronDeleteEvent?.Invoke();
        }
        #endregion
    }
}
