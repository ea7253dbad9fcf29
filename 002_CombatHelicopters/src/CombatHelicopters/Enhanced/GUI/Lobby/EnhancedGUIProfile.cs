/*
 * Drives the lobby profile screen, which shows the player's name, rank, win and battle counts,
 * medals and strips, and lets the player pick a helmet model, paint and sticker for each of two
 * sides, "RU" and "US". Opening the "profile" navigation item loads both sides' helmet data from
 * settings, switches to "RU" and fills the selectors. Switching side, and leaving the screen,
 * writes the selector state back into that side's data and saves it. The selectors' indices point
 * into the _modelIDs, _paintIDs and _stickersIDs lists, which are rebuilt from the player's
 * inventory, so rebuilding those lists and setting the selections must happen in matching order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CombatHelicopters.Enhanced.Common;
using CombatHelicopters.WorldCommon.Managers;
using CombatHelicopters.Enhanced.Aerodrome;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using CombatHelicopters.Client;
using CombatHelicopters.Enhanced.Common.UI;
using CombatHelicopters.Enhanced.Data;

using CombatHelicopters.Enhanced.Platform;
using JEM.Unity.Extension;
using JetBrains.Annotations;
using ServerCommon.DataClasses;
using AwardsManager = CombatHelicopters.WorldCommon.Managers.AwardsManager;

using JEM.Unity.UI.Animation;
using CombatHelicopters.HUD;
using CombatHelicopters.WorldCommon.UI.Hats;

namespace CombatHelicopters.Enhanced.GUI.Lobby
{
    public sealed class EnhancedGUIProfile : SystemSingleton<EnhancedGUIProfile>
    {
        public UIFadeAnimation offlineModeInfo;
        public UIFadeAnimation rootContentPanel;

        [Space]
        public TextMeshProUGUI nicknameText;
        public TextMeshProUGUI rankLabel;
        public AwardView rankView;
        public TextMeshProUGUI winsLabel;
        public TextMeshProUGUI battlesLabel;

        [Space]
        public Button ussrToggle;
        public Button usaToggle;
        public GameObject ussrBackground;
        public GameObject usaBackground;
        public Button nationNext;
        public Button nationPrevious;

        [Space]
        public HelmetView helmetView;
        public EnhancedUITextSelection helmetModel;
        public EnhancedUISpriteSelection helmetPaints;
        public EnhancedUISpriteSelection helmetStickers;

        public Texture defaultTexute;

        [Space]
        public GameObject      medalPrefab;
        public RectTransform   medalContent;
        public GUIHorizontalContent medalHorizontalHelper;

        [Space]
        public GameObject      stripPrefab;
        public RectTransform   stripContent;
        public GUIHorizontalContent stripHorizontalHelper;

        /// <summary>
        /// Instances spawned by BuildMedals and BuildStrips, kept so that the next rebuild can
        /// destroy them before spawning new ones.
        /// </summary>
        private readonly List<EnhancedGUIProfileAward> _spawnedMedals = new List<EnhancedGUIProfileAward>();
        private readonly List<EnhancedGUIProfileAwardGroup> _spawnedStrips = new List<EnhancedGUIProfileAwardGroup>();

        /// <summary>
        /// These lists run in parallel with the helmetModel, helmetPaints and helmetStickers option
        /// lists: option i of a selector is entry i of its list.
        /// </summary>
        private readonly     List<HatModelItem>   _modelIDs   = new List<HatModelItem>();
        private readonly     List<HatPaintItem>   _paintIDs   = new List<HatPaintItem>();
        private readonly     List<HatStickerItem> _stickersIDs = new List<HatStickerItem>();

        /// <summary>
        /// Saved helmet choice for each side, written to settings under "ussr_helmet" and
        /// "usa_helmet". The paints field is indexed by model index, so each model keeps its own
        /// paint choice.
        /// </summary>
        public HelmetData ussrData = new HelmetData();
        public HelmetData usaData = new HelmetData();

        /// <summary>
        /// _isActive is true only while the profile item is the selected one, so leaving the screen
        /// saves helmet data once and only after it was shown.
        /// </summary>
        private bool _isReadjusting;
        private bool _isActive;

        private List<Texture> paints;

        #region Unity Methods

        /// <summary>
        /// The active side is stored in game settings and not in a field, so it persists and is
        /// shared with other readers of LastHelmetSide.
        /// </summary>
        private static string CurrentSideName
        {
            get
            {
                return Client.GameSettings.LastHelmetSide;
            }
            set
            {
                Client.GameSettings.HelmetSideChanged(value);
            }
        }

        private static PlayersHat CurrentHat
        {
            get
            {
                // The side name is turned into an index into the hat array, so CurrentHat always
                // follows CurrentSideName.
                int side = Sides.StringToInt(CurrentSideName);
                return HatsManager.GetInstance().ThisHats[side];
            }
        }

        protected override void OnAwake()
        {
            base.OnAwake();

            // The two nation arrows both call OnSideToggle, because with two sides stepping
            // forward or back gives the same result.
            ussrToggle.onClick.AddListener(() =>
            {
                OnUssrSideSelected();
            });
            usaToggle.onClick.AddListener(() =>
            {
                OnUsaSideSelected();
            });
            nationNext.onClick.AddListener(() =>
            {
                OnSideToggle();
            });
            nationPrevious.onClick.AddListener(() =>
            {
                OnSideToggle();
            });
            // A paint or sticker change only refreshes the preview. A model change also rebuilds
            // the paint list, because the paints on offer depend on the model.
            helmetModel.OnSelectionChanged += (i, s) =>
            {
                OnHelmetModelChanged();
            };

            helmetPaints.OnSelectionChanged += (i, s) =>
            {
                BuildHelmetPreview();
            };

            helmetStickers.OnSelectionChanged += (i, s) =>
            {
                BuildHelmetPreview();
            };
            EnhancedGUILobby.GetInstance().rootNavigation.OnItemSelected += OnRootNavigationChanged;
            EnhancedMaster.OnMasterStatusChanged += OnMasterStatusChanged;
            // The content panel starts visible. AdjustOfflineMode later swaps it for the offline
            // notice once the master status is known.
            offlineModeInfo.SetActive(false, enablePanel: true);
            rootContentPanel.SetActive(true, enablePanel: true);
            // The prefabs act as hidden templates. Each spawned copy is switched on by hand in
            // BuildMedals and BuildStrips.
            medalPrefab.SetActive(false);
            stripPrefab.SetActive(false);
        }

        protected override IEnumerator OnPrepareAfterPhoton()
        {
            // Registered in this later preparation phase rather than in OnAwake.
            // OnSingletonDestroyed removes it again.
            AwardsManager.GetInstance().PlayersAwardsUpdated.AddListener(OnPlayersAwardsUpdated);
            yield return null;
        }

        protected override void OnSingletonDestroyed()
        {
            base.OnSingletonDestroyed();
            EnhancedMaster.OnMasterStatusChanged -= OnMasterStatusChanged;
            // During teardown the other singletons may already be gone, so each is null-checked
            // before unsubscribing. Awards are saved only if the manager still exists.
            if(EnhancedGUILobby.Instance != null)
                EnhancedGUILobby.Instance.rootNavigation.OnItemSelected -= OnRootNavigationChanged;
            if (AwardsManager.Instance != null)
            {
                AwardsManager.Instance.PlayersAwardsUpdated.RemoveListener(OnPlayersAwardsUpdated);
                AwardsManager.Instance.Save();
            }
        }

        #endregion

        private void OnRootNavigationChanged(EnhancedUINavigationItem item)
        {
            // Opening the screen: player info and awards are rebuilt, both sides' helmets are
            // reloaded from settings and the side is reset to "RU". UpdateSideSettings(false)
            // keeps the selectors, which still hold stale values, from overwriting the freshly
            // loaded data.
            if (item.Name == "profile")
            {
                EnhancedGUILobby.GetInstance().ShowMainBackground();
                EnhancedGUILobby.GetInstance().ResetMainBackgroundSprite();
                EnhancedGUIExpandBySocial.GetInstance().Expand(true, 0.5f);
                EnhancedAerodromeCamera.GetInstance().SwitchToDefault(true);
                BuildAll();

                LoadHelmets();
                CurrentSideName = "RU";
                UpdateSideSettings(false);

                _isActive = true;
            }
            else
            {
                // Leaving the screen after it was shown: the side on display takes the current
                // selector values and is saved. The other side was already saved when the player
                // switched away from it.
                if (_isActive)
                {
                    if (CurrentSideName.Equals("RU"))
                    {
                        UpdateData(ussrData);
                        SaveHelmet("ussr_helmet", ussrData);
                    }
                    else
                    {
                        UpdateData(usaData);
                        SaveHelmet("usa_helmet", usaData);
                    }
                }
                _isActive = false;
            }
        }

        private void LoadHelmets()
        {
            Debug.Log("Loading ussr_helmet JSON: " + EnhancedSettings.SettingsWorker.GetString("ussr_helmet"));
            Debug.Log("Loading usa_helmet JSON: " + EnhancedSettings.SettingsWorker.GetString("usa_helmet"));
            // Each side is read from its own settings key. A null parse result is replaced by a
            // fresh HelmetData, so later code can read model and paints without a null check.
            ussrData = JsonUtility.FromJson<HelmetData>(EnhancedSettings.SettingsWorker.GetString("ussr_helmet"));
            usaData = JsonUtility.FromJson<HelmetData>(EnhancedSettings.SettingsWorker.GetString("usa_helmet"));
            if (ussrData == null)
            {
                Debug.LogWarning("Loading ussr_helmet JSON failed, setting helmet data to NULL");
                ussrData = new HelmetData();
            }
            if (usaData == null)
            {
                Debug.LogWarning("Loading usa_helmet JSON failed, setting helmet data to NULL");
                usaData = new HelmetData();
            }
        }
        /// <summary>
        /// Pushes saved data into the selectors without raising selection events. The paint index
        /// is looked up for the saved model, so the paint follows the model.
        /// </summary>
        private void UpdateSelection(HelmetData data)
        {
            helmetModel.SetSelection(data.model, false);
            helmetPaints.SetSelection(data.paints[data.model], false);
            helmetStickers.SetSelection(data.sticker, false);
        }
        /// <summary>
        /// The reverse of UpdateSelection. Model must be written first, because the paint is stored
        /// under the new model index.
        /// </summary>
        private void UpdateData(HelmetData data)
        {
            data.model = helmetModel.Selection;
            data.paints[data.model] = helmetPaints.Selection;
            data.sticker = helmetStickers.Selection;
        }
        private void SaveHelmet(string key, HelmetData data)
        {
            // Each save writes the JSON string and flushes the settings store straight away.
            string json = JsonUtility.ToJson(data);
            Debug.Log("Saving JSON " + key + ": " + json);
            EnhancedSettings.SettingsWorker.SetString(key, json);
            EnhancedSettings.SettingsWorker.Save();
        }
        public void SelectModel(string modelID)
        {

        }
        protected override IEnumerator OnReinitializeFirstPhase()
        {
            AdjustOfflineMode();
            yield return null;
        }

        private void OnMasterStatusChanged(EnhancedMasterStatus status)
        {
            // The IsStarting state is skipped, so the panels change only once the status has
            // settled.
            if (status == EnhancedMasterStatus.IsStarting)
                return;

            AdjustOfflineMode();
        }

        private void AdjustOfflineMode()
        {
            // In offline mode the notice replaces the profile content. Otherwise the content is
            // shown and the notice hidden.
            bool offlineMode = EnhancedMaster.MasterStatus == EnhancedMasterStatus.IsOffline;
            offlineModeInfo.SetActive(offlineMode, false);
            rootContentPanel.SetActive(!offlineMode, false);
        }

        private void OnPlayersAwardsUpdated(int actorID)
        {
            // Only actor ID -1 rebuilds the player info, medals and strips. Any other ID is
            // ignored.
            if(actorID == -1)
                BuildAll();
        }

        private void OnSideToggle()
        {
            // CurrentSideName is changed before UpdateSideSettings runs, which then treats the
            // other side as the one to save.
            CurrentSideName = CurrentSideName.Equals("RU") ? "US" : "RU";
            UpdateSideSettings();
        }

        private void OnUsaSideSelected()
        {
            // Pressing the button of the side already shown does nothing, so that side's data is
            // not saved and rebuilt again.
            if (CurrentSideName.Equals("US")) return;

            CurrentSideName = "US";
            UpdateSideSettings();
        }

        private void OnUssrSideSelected()
        {
            if (CurrentSideName.Equals("RU")) return;

            CurrentSideName = "RU";
            UpdateSideSettings();
        }

        /// <summary>
        /// By the time this runs CurrentSideName is already the new side, while the selectors still
        /// show the previous side. Example: going from "US" to "RU" stores the selectors into
        /// usaData and saves "usa_helmet", then shows the "RU" background. The save must come
        /// before the rebuild below, because the rebuild replaces the selector options.
        /// </summary>
        private void UpdateSideSettings(bool savePreviousData = true)
        {
            if (CurrentSideName.Equals("RU"))
            {
                if (savePreviousData)
                {
                    UpdateData(usaData);
                    SaveHelmet("usa_helmet", usaData);
                }

                usaBackground.SetActive(false);
                ussrBackground.SetActive(true);
            }
            else
            {
                if (savePreviousData)
                {
                    UpdateData(ussrData);
                    SaveHelmet("ussr_helmet", ussrData);
                }
                usaBackground.SetActive(true);
                ussrBackground.SetActive(false);
            }
            BuildHelmetModel();
            HelmetData shownData = CurrentSideName.Equals("RU") ? ussrData : usaData;
            // A saved model index that is out of range, for example 3 when only two models are
            // listed, falls back to 0. The clamped value is kept in the data.
            if (shownData.model >= _modelIDs.Count)
                shownData.model = 0;
            helmetModel.SetSelection(shownData.model, false);
            // This requires helmetModel.Selection to be within _modelIDs. An index saved while
            // more models were owned falls back to the default model at index 0.
            CurrentHat.Model = _modelIDs[helmetModel.Selection];
            // CurrentHat.Model is set above before BuildHelmetPaints runs, because the paint list
            // is built for the hat's current model.
            BuildHelmetPaints();
            BuildHelmetStickers();

            // The selections are set again after every option list has been rebuilt. Setting the
            // paint earlier would index the previous model's paint list.
            UpdateSelection(CurrentSideName.Equals("RU") ? ussrData : usaData);
            BuildHelmetPreview();
        }
        private void OnPaintChanged()
        {
            
        }
        private void OnHelmetModelChanged()
        {
            // The hat must have the new model before BuildHelmetPaints, which builds its list from
            // CurrentHat.Model.
            CurrentHat.Model = _modelIDs[helmetModel.Selection];

            HelmetData data = CurrentSideName.Equals("RU") ? ussrData : usaData;
            // data.model still holds the old model here, so the current paint is stored for the
            // model being left. Example: model 0 with paint 2, switching to model 1, sets
            // paints[0] = 2. Then data.model becomes 1 and the selector restores paints[1].
            data.paints[data.model] = helmetPaints.Selection;

            BuildHelmetPaints();
            data.model = helmetModel.Selection;
            helmetPaints.SetSelection(data.paints[data.model], false);
            BuildHelmetPreview();
        }

        private void BuildHelmetPreview()
        {
            // Does nothing while _isReadjusting is set.
            if (_isReadjusting) return;

            if (CurrentHat != null)
            {
                // Each part is applied only when its selector index falls inside the matching
                // list. Otherwise the hat keeps its previous model, paint or sticker, for example
                // when no sticker is owned and _stickersIDs is empty.
                if (_modelIDs.Count > helmetModel.Selection)
                    CurrentHat.Model = _modelIDs[helmetModel.Selection];

                if (_paintIDs.Count > helmetPaints.Selection)
                    CurrentHat.Paint = _paintIDs[helmetPaints.Selection];

                if (_stickersIDs.Count > helmetStickers.Selection)
                    CurrentHat.Sticker = _stickersIDs[helmetStickers.Selection];
            }

            if (helmetView != null)
                helmetView.SetHat(CurrentHat);
        }

        /// <summary>
        /// Walks every item mapping and collects the paint texture of each entry whose model prefab
        /// name equals helmetModelID. The result is empty when nothing matches, and a paint mapped
        /// more than once appears more than once.
        /// </summary>
        public List<Texture> GetPaints(string helmetModelID)
        {
            List<Texture> textures = new List<Texture>();
            SteamItemToHelmet.SteamItem[] items = HatsManager.GetInstance().SteamItemToHelmet.Items.Array;
            Debug.LogFormat("{0}: Getting paints for helmet - {1} ...", name, helmetModelID);
            for (int i = 0; i < items.Length; i++)
            {
                SteamItemToHelmet.SteamItem item = items[i];
                if (item.Model.Prefab.name.Equals(helmetModelID))
                {
                    textures.Add(item.Paint.Texture);
                }
            }
            Debug.LogFormat("{0}: Found {1} paints for helmet {2}", name, textures.Count, helmetModelID);
            return textures;
        }
        /// <summary>
        /// Uses the same scan as GetPaints but returns preview sprites, so the two lists match
        /// entry for entry.
        /// </summary>
        public List<Sprite> GetPaintPreviews(string helmetModelID)
        {
            List<Sprite> previews = new List<Sprite>();
            SteamItemToHelmet.SteamItem[] items = HatsManager.GetInstance().SteamItemToHelmet.Items.Array;
            Debug.LogFormat("{0}: Getting paints for helmet - {1} ...", name, helmetModelID);
            for (int i = 0; i < items.Length; i++)
            {
                SteamItemToHelmet.SteamItem item = items[i];
                if (item.Model.Prefab.name.Equals(helmetModelID))
                {
                    previews.Add(item.Paint.Preview);
                }
            }
            Debug.LogFormat("{0}: Found {1} paints for helmet {2}", name, previews.Count, helmetModelID);
            return previews;
        }
        /// <summary>
        /// Index 0 is always the side's default model. After it come the models of owned inventory
        /// items that the side's options allow, in inventory order and without duplicates. If the
        /// side has no entry in the options, only the default is offered.
        /// </summary>
        private void BuildHelmetModel()
        {
            HelmetsCustomizationOptions helmetsCustomizationOptions = HatsManager.GetInstance().Options;
            _modelIDs.Clear();
            _modelIDs.Add(HatsManager.GetInstance().GetDefaultModel(Sides.StringToInt(CurrentSideName)));

            HelmetsCustomizationOptions.Side side;
            if (helmetsCustomizationOptions.Sides.Dictionary.TryGetValue(CurrentSideName, out side))
            {
                Dictionary<string, SteamItemToHelmet.SteamItem> dictionary = HatsManager.GetInstance().SteamItemToHelmet.Items.Dictionary;
                List<InventoryManager.Item> items = InventoryManager.GetInstance().Items;
                int i = 0;
                int num = items.Count;
                while (i < num)
                {
                    InventoryManager.Item item = items[i];
                    SteamItemToHelmet.SteamItem steamItem;
                    if (dictionary.TryGetValue(item.TypeID, out steamItem) && side.Models.Contains(steamItem.Model) && !_modelIDs.Contains(steamItem.Model))
                    {
                        _modelIDs.Add(steamItem.Model);
                    }
                    i++;
                }
            }
            List<string> names = new List<string>();
            for (int j = 0; j < _modelIDs.Count; j++)
            {
                HatModelItem hatModelItem = _modelIDs[j];
                // Option labels are localized under "Lobby.Helmets.Models." plus the model asset
                // name. The order of the names matches _modelIDs.
                names.Add(HUD.Localization.Get("Lobby.Helmets.Models." + hatModelItem.name));
            }
            helmetModel.SetOptions(names.ToArray(), false);
        }
        private void BuildHelmetPaints()
        {
            HelmetsCustomizationOptions helmetsCustomizationOptions = HatsManager.GetInstance().Options;
            HatModelItem model = CurrentHat.Model;
            _paintIDs.Clear();
            // The default paint is offered only with the default model. For any other model, index
            // 0 is the first owned paint for that model.
            if (CurrentHat.Model == HatsManager.GetInstance().GetDefaultModel(Sides.StringToInt(CurrentSideName)))
            {
                _paintIDs.Add(HatsManager.GetInstance().GetDefaultPaint(Sides.StringToInt(CurrentSideName)));
            }
            HelmetsCustomizationOptions.Side side;
            if (helmetsCustomizationOptions.Sides.Dictionary.TryGetValue(CurrentSideName, out side))
            {
                Dictionary<string, SteamItemToHelmet.SteamItem> dictionary = HatsManager.GetInstance().SteamItemToHelmet.Items.Dictionary;
                foreach (InventoryManager.Item item in InventoryManager.GetInstance().Items)
                {
                    SteamItemToHelmet.SteamItem steamItem;
                    // An owned item adds its paint only when it maps to the current model.
                    // Duplicates are skipped, so the list order is the order in which each paint
                    // is first found in the inventory.
                    if (dictionary.TryGetValue(item.TypeID, out steamItem) && model == steamItem.Model && !_paintIDs.Contains(steamItem.Paint))
                    {
                        _paintIDs.Add(steamItem.Paint);
                    }
                }
            }
            List<Sprite> textures = new List<Sprite>();
            for (int i = 0; i < _paintIDs.Count; i++)
            {
                HatPaintItem hatPaintItem = _paintIDs[i];
                // A paint without a preview sprite gets a full-texture sprite built at runtime,
                // and a warning is logged.
                Sprite sprite = hatPaintItem.Preview != null ? hatPaintItem.Preview : ToSprite(hatPaintItem.Texture);
                textures.Add(sprite);
                if (hatPaintItem.Preview == null)
                {
                    Debug.LogWarningFormat("Helmet preview for {0} is null!", (object)hatPaintItem.name);
                }
            }
            helmetPaints.SetOptions(textures.ToArray(), false);
        }

        private void BuildHelmetStickers()
        {
            HelmetsCustomizationOptions helmetsCustomizationOptions = HatsManager.GetInstance().Options;
            _stickersIDs.Clear();
            List<Sprite> textures = new List<Sprite>();
            HelmetsCustomizationOptions.Side side;
            // If the options have no entry for the side, the sticker list stays empty.
            if (helmetsCustomizationOptions.Sides.Dictionary.TryGetValue(CurrentSideName, out side))
            {
                BuildHelmetStickers(textures, side);
            }
            // With no sticker owned there is nothing to offer; the selector keeps no option.
            if (textures.Count > 0)
                helmetStickers.SetOptions(textures.ToArray(), false);
        }
        /// <summary>
        /// The outer loop follows the side's sticker order and the inner loop the inventory. A
        /// sticker is added once for each inventory item that maps to it, so two such items give
        /// two entries. Sprites are built afterwards in the same order, keeping list and options
        /// aligned.
        /// </summary>
        private void BuildHelmetStickers(List<Sprite> list, HelmetsCustomizationOptions.Side side)
        {
            Dictionary<string, SteamItemToSticker.SteamItem> dictionary = HatsManager.GetInstance().SteamItemToSticker.Items.Dictionary;
            for (int i = 0; i < side.Stickers.Length; i++)
            {
                HatStickerItem hatStickerItem = side.Stickers[i];
                foreach (InventoryManager.Item item in InventoryManager.GetInstance().Items)
                {
                    SteamItemToSticker.SteamItem steamItem;
                    if (dictionary.TryGetValue(item.TypeID, out steamItem) && hatStickerItem == steamItem.Sticker)
                    {
                        _stickersIDs.Add(hatStickerItem);
                    }
                }
            }
            for (int j = 0; j < _stickersIDs.Count; j++)
            {
                Sprite item2 = ToSprite(_stickersIDs[j].Texture);
                list.Add(item2);
            }
        }

        private void BuildAll()
        {
            // The three parts run independently. Player info is left as it was when no profile
            // exists for the user.
            BuildPlayerInfo();
            BuildMedals();
            BuildStrips();
        }
        private void BuildPlayerInfo()
        {
            nicknameText.text = EnhancedPlatform.GetController().GetUserName();

            GameUserProfile profile = PlayersProfilesManager.GetInstance().GetUserProfileFor(EnhancedPlatform.GetController().GetUserID());
            if(profile != null)
            {
                int rank = profile.Rank;
                Awards rankData = AwardsManager.GetInstance().Ranks;

                AwardData awardData;

                // A rank missing from the rank table gives an empty label, but the rank view still
                // receives the raw rank ID.
                rankLabel.text = rankData.Data.TryGetValue(rank, out awardData)
                                    ? HUD.Localization.Get("Lobby.Profile.Rank." + awardData.LocalizationID)
                                    : string.Empty;

                rankView.AwardID = rank;

                winsLabel.text = profile.GamesWon.ToString();
                battlesLabel.text = profile.GamesPlayed.ToString();
            }
        }
        private void BuildMedals()
        {
            // Destroy removes the old instances, and the list is cleared so they are not destroyed
            // a second time on the next rebuild.
            for (int i = 0; i < _spawnedMedals.Count; i++)
                Destroy(_spawnedMedals[i].gameObject);
            _spawnedMedals.Clear();

            Dictionary<int, int> playerAwards = AwardsManager.GetInstance().CurrentPlayerAllAwards;
            List<KeyValuePair<int, AwardData>> list = AwardsManager.GetInstance().Medals.Data.ToList();
            // false compares lower than true, so medals the player does not have sort before owned
            // ones. List.Sort is not stable, so the order within each group is not guaranteed to
            // follow the table.
            list.Sort((KeyValuePair<int, AwardData> pair1, KeyValuePair<int, AwardData> pair2) =>
            {
                bool hasPair1 = playerAwards.ContainsKey(pair1.Key);
                bool hasPair2 = playerAwards.ContainsKey(pair2.Key);
                return hasPair1.CompareTo(hasPair2);
            });

            List<RectTransform> helperCollection = new List<RectTransform>();

            foreach (var pair in list)
            {
                GameObject instance = Instantiate(medalPrefab, medalContent);
                instance.transform.ResetLocalPosition();
                instance.SetActive(true);

                helperCollection.Add(instance.GetComponent<RectTransform>());

                EnhancedGUIProfileAward controller = instance.GetComponent<EnhancedGUIProfileAward>();
                // Every medal is shown, and the flag tells the view whether the player has earned
                // it.
                controller.SetMedalData(pair.Value, playerAwards.ContainsKey(pair.Key));

                _spawnedMedals.Add(controller);
            }
            medalHorizontalHelper.SetCollection(helperCollection);
        }

        private void BuildStrips()
        {
            for (int i = 0; i < _spawnedStrips.Count; i++)
                Destroy(_spawnedStrips[i].gameObject);
            _spawnedStrips.Clear();

            Dictionary<int, int> playerAwards = AwardsManager.GetInstance().CurrentPlayerAllAwards;
            List<KeyValuePair<int, AwardData>> list = AwardsManager.GetInstance().Strips.Data.ToList();

            // Strips use the same ordering as medals: unowned strips first, owned strips after.
            list.Sort((KeyValuePair<int, AwardData> pair1, KeyValuePair<int, AwardData> pair2) =>
            {
                bool hasPair1 = playerAwards.ContainsKey(pair1.Key);
                bool hasPair2 = playerAwards.ContainsKey(pair2.Key);
                return hasPair1.CompareTo(hasPair2);
            });

            List<List<AwardData>> combinedStrips = new List<List<AwardData>>();
            List<AwardData> group = new List<AwardData>();

            foreach (var pair in list)
            {
                // Strips whose ID is 99 are left out of the grouping.
                if (pair.Value.ID == 99)
                    continue;

                group.Add(pair.Value);
                // Strips are packed two per spawned group. Example: five eligible strips give
                // [a,b], [c,d] and [e]. The last group is added after the loop when it holds an
                // odd one out.
                if (group.Count >= 2)
                {
                    combinedStrips.Add(group);
                    group = new List<AwardData>();
                }
            }

            if (group.Count != 0)
                combinedStrips.Add(group);

            List<RectTransform> helperCollection = new List<RectTransform>();

            foreach (var groupItem in combinedStrips)
            {
                GameObject instance = Instantiate(stripPrefab, stripContent);
                instance.transform.ResetLocalPosition();
                instance.SetActive(true);

                helperCollection.Add(instance.GetComponent<RectTransform>());

                EnhancedGUIProfileAwardGroup controller = instance.GetComponent<EnhancedGUIProfileAwardGroup>();
                controller.ProvideAwards(groupItem);

                _spawnedStrips.Add(controller);
            }
            // The layout helper receives the spawned rects in the same order as the groups.
            stripHorizontalHelper.SetCollection(helperCollection);
        }

        /// <summary>
        /// Builds a sprite covering the whole texture with its pivot at the centre. A null texture
        /// throws ArgumentNullException instead of reaching Sprite.Create.
        /// </summary>
        private static Sprite ToSprite([NotNull] Texture2D texture)
        {
            if (texture == null) throw new ArgumentNullException("texture");
            return Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        }
    }
}
