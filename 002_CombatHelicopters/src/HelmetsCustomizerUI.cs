/*
 * Builds the helmet customisation screen: rows of toggle cells for models, paints, stickers and
 * flags. The rows are filled from the player's inventory through HatsManager's lookup tables and
 * the options for the selected side. Each choice is written into the side's PlayersHat held by
 * HatsManager and shown on the child HelmetView. Cells are cached per item: every list refresh
 * hides all its cells, re-shows or creates the needed ones through SetCell, then recycles the ones
 * still hidden. Side toggles and inventory add/delete events rebuild everything through Refresh,
 * and disabling the screen saves the hats unless they were already saved at quit.
 */
using CombatHelicopters.Common;
using CombatHelicopters.Client;
using CombatHelicopters.HeliborneCommon.Utils;
using CombatHelicopters.HUD;
using CombatHelicopters.Photon;
using CombatHelicopters.WorldCommon.Managers;
using CombatHelicopters.WorldCommon.UI.Hats;
using JEM.Unity.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HelmetsCustomizerUI : MonoBehaviour
{

    [Header("Side's Toggles")]
    [SerializeField] private Toggle RUToggle;
    [SerializeField] private Toggle USAToggle;

    [Header("Paints")]
    [SerializeField] private GameObject ModelCell;
    [SerializeField] private Transform ModelsRoot;
    [SerializeField] private GameObject ModelsEmptyLabel;

    [Header("Paints")]
    [SerializeField] private GameObject PaintCell;
    [SerializeField] private Transform PaintsRoot;
    [SerializeField] private GameObject PaintsEmptyLabel;

    [Header("Stickers")]
    [SerializeField] private GameObject StickerCell;
    [SerializeField] private Transform StickersRoot;
    [SerializeField] private GameObject StickersEmptyLabel;

    [Header("Flags")]
    [SerializeField] private GameObject FlagCell;
    [SerializeField] private Transform FlagsRoot;
    [SerializeField] private GameObject FlagsEmptyLabel;

    /// <summary>
    /// The caches survive between refreshes, so an item keeps its cell and the listener attached
    /// when that cell was created.
    /// </summary>
    private readonly Dictionary<HatModelItem, ToggleWithImage> _modelCells = new Dictionary<HatModelItem, ToggleWithImage>();
    private readonly Dictionary<HatPaintItem, ToggleWithImage> _paintCells = new Dictionary<HatPaintItem, ToggleWithImage>();
    private readonly Dictionary<HatStickerItem, ToggleWithImage> _flagCells = new Dictionary<HatStickerItem, ToggleWithImage>();
    private readonly Dictionary<HatStickerItem, ToggleWithImage> _stickerCells = new Dictionary<HatStickerItem, ToggleWithImage>();

    /// <summary>
    /// Backed by GameSettings, so the side chosen here is the same side CurrentProfileUI reads.
    /// </summary>
    public string CurrentSideName
    {
        get
        {
            return GameSettings.LastHelmetSide;
        }
        set
        {
            GameSettings.HelmetSideChanged(value);
        }
    }
    private bool _wasSavedOnExit;

    /// <summary>
    /// Looked up on every access; null when no child HelmetView exists.
    /// </summary>
    private HelmetView HelmetView
    {
        get
        {
            return GetComponentInChildren<HelmetView>();
        }
    }

    /// <summary>
    /// Indexed by the side id from Sides.StringToInt. The cell callbacks assign to this object
    /// directly, so their choices land in the hat that HatsManager stores.
    /// </summary>
    private PlayersHat CurrentHat
    {
        get
        {
            var sideID = Sides.StringToInt(CurrentSideName);
            return HatsManager.Instance.ThisHats[sideID];
        }
    }

    public void RefreshPreview()
    {
        HelmetView view = HelmetView;
        if (view != null)
        {
            view.SetHat(CurrentHat);
        }
    }

    /// <summary>
    /// The side's default model always comes first. Owned items follow when the options list their
    /// model for the current side. Example: default M0 plus owned items for M1 and M0 gives cells
    /// M0 and M1, because the Contains check drops the repeat.
    /// </summary>
    public void RefreshModels()
    {
        HelmetsCustomizationOptions opt = HatsManager.Instance.Options;

        foreach (ToggleWithImage modelCell in _modelCells.Values)
        {
            modelCell.gameObject.SetActive(false);
        }

        List<HatModelItem> modelsIDs = new List<HatModelItem>();
        modelsIDs.Add(HatsManager.Instance.GetDefaultModel(Sides.StringToInt(CurrentSideName)));

        // side
        if (opt.Sides.Dictionary.TryGetValue(CurrentSideName, out HelmetsCustomizationOptions.Side side))
        {
            Dictionary<string, SteamItemToHelmet.SteamItem> allModels = HatsManager.Instance.SteamItemToHelmet.Items.Dictionary;

            foreach (InventoryManager.Item inventoryItem in InventoryManager.Instance.Items)
            {
                if (allModels.TryGetValue(inventoryItem.TypeID, out SteamItemToHelmet.SteamItem item))
                {
                    if (side.Models.Contains(item.Model) && !modelsIDs.Contains(item.Model))
                    {
                        modelsIDs.Add(item.Model);
                    }
                }
            }
        }

        foreach (HatModelItem modelID in modelsIDs)
        {
            Sprite sprite = modelID.Preview;
            bool isOn = CurrentHat.Model == modelID;
            // Acts only when a toggle turns on with a different model. Paints are rebuilt because
            // the paint list depends on the model.
            UnityEngine.Events.UnityAction<bool> setCallback = (value) =>
            {
                if (value)
                {
                    if (CurrentHat.Model != modelID)
                    {
                        CurrentHat.Model = modelID;
                        RefreshPreview();
                        RefreshPaints();
                    }
                }
            };

            GameObject cellInstance = SetCell(sprite: sprite, _modelCells, modelID, prefab: ModelCell, parent: ModelsRoot, isOn, setCallback);

            // The localisation key is built from the model asset's name.
            string name = CombatHelicopters.HUD.Localization.Get($"Lobby.Helmets.Models.{modelID.name}");
            TMP_Text label = cellInstance.GetComponentInChildren<TextMeshProUGUI>();
            label.text = name;
        }

        // Удаляем старые элементы
        foreach (KeyValuePair<HatModelItem, ToggleWithImage> element in _modelCells.Where(element => !element.Value.gameObject.activeSelf).ToArray())
        {
            element.Value.gameObject.Recycle();
            _modelCells.Remove(element.Key);
        }

        ModelsEmptyLabel.SetActive(_modelCells.Count == 0);
    }

    /// <summary>
    /// The default paint is offered only while the side's default model is selected. Owned paints
    /// are added when their item's model matches the current model, and only if the options have an
    /// entry for the current side.
    /// </summary>
    public void RefreshPaints()
    {
        HelmetsCustomizationOptions opt = HatsManager.Instance.Options;

        HatModelItem modelID = CurrentHat.Model;

        foreach (ToggleWithImage paintCell in _paintCells.Values)
        {
            paintCell.gameObject.SetActive(false);
        }

        List<HatPaintItem> paintsIDs = new List<HatPaintItem>();

        // default
        if (CurrentHat.Model == HatsManager.Instance.GetDefaultModel(Sides.StringToInt(CurrentSideName)))
        {
            paintsIDs.Add(HatsManager.Instance.GetDefaultPaint(Sides.StringToInt(CurrentSideName)));
        }

        // side
        if (opt.Sides.Dictionary.TryGetValue(CurrentSideName, out HelmetsCustomizationOptions.Side side))
        {
            Dictionary<string, SteamItemToHelmet.SteamItem> allPaints = HatsManager.Instance.SteamItemToHelmet.Items.Dictionary;

            foreach (InventoryManager.Item inventoryItem in InventoryManager.Instance.Items)
            {
                if (allPaints.TryGetValue(inventoryItem.TypeID, out SteamItemToHelmet.SteamItem item))
                {
                    if (modelID == item.Model && !paintsIDs.Contains(item.Paint))
                    {
                        paintsIDs.Add(item.Paint);
                    }
                }
            }
        }

        // True when the current paint is not among the offered paints; the first cell is then
        // shown as on, and the flag is cleared after one pass. Example: offers A and B with
        // current paint C turn A's cell on; if that changes the toggle, its callback writes A into
        // CurrentHat.Paint.
        bool currentPaintWasFound = !paintsIDs.Contains(CurrentHat.Paint);

        foreach (HatPaintItem paintID in paintsIDs)
        {


            Sprite sprite;

            if (paintID.Preview != null)
            {
                sprite = paintID.Preview;
            }
            else
            {
                Debug.LogWarningFormat("HelmetsCustomizerUI.RefreshPaints WARNING no preview sprite for texture ID='{0}' name='{1}'", paintID.name, paintID.Texture.name);
                // Without a preview sprite, a sprite is built from the full paint texture instead.
                sprite = ToSprite(paintID.Texture);
            }
            

            bool isOn = CurrentHat.Paint == paintID || currentPaintWasFound;
            currentPaintWasFound = false;

            UnityEngine.Events.UnityAction<bool> setCallback = (value) =>
            {
                if (value)
                {
                    CurrentHat.Paint = paintID;
                    RefreshPreview();
                }
            };

            SetCell(sprite: sprite, _paintCells, paintID, prefab: PaintCell, parent: PaintsRoot, isOn, setCallback);
        }

        // Удаляем старые элементы
        foreach (KeyValuePair<HatPaintItem, ToggleWithImage> element in _paintCells.Where(element => !element.Value.gameObject.activeSelf).ToArray())
        {
            element.Value.gameObject.Recycle();
            _paintCells.Remove(element.Key);
        }

        PaintsEmptyLabel.SetActive(_paintCells.Count == 0);
    }

    /// <summary>
    /// Owned stickers of the current side come first, then those of every other side in options
    /// order. SetAsLastSibling in SetCell makes the on-screen order follow these calls.
    /// </summary>
    public void RefreshStickers()
    {
        HelmetsCustomizationOptions opt = HatsManager.Instance.Options;

        foreach (ToggleWithImage stickerCell in _stickerCells.Values)
        {
            stickerCell.gameObject.SetActive(false);
        }

        // side
        if (opt.Sides.Dictionary.TryGetValue(CurrentSideName, out HelmetsCustomizationOptions.Side side))
        {
            RefreshStickers(side);
        }

        // All stickers
        foreach (HelmetsCustomizationOptions.Side sideItem in opt.Sides.Array)
        {
            if (sideItem.ID != CurrentSideName)
            {
                RefreshStickers(sideItem);
            }
        }

        // Удаляем старые элементы
        foreach (KeyValuePair<HatStickerItem, ToggleWithImage> element in _stickerCells.Where(element => !element.Value.gameObject.activeSelf).ToArray())
        {
            element.Value.gameObject.Recycle();
            _stickerCells.Remove(element.Key);
        }

        StickersEmptyLabel.SetActive(_stickerCells.Count == 0);
    }

    public void RefreshFlags()
    {
        HelmetsCustomizationOptions opt = HatsManager.Instance.Options;

        foreach (ToggleWithImage flagCell in _flagCells.Values)
        {
            flagCell.gameObject.SetActive(false);
        }

        // Every flag in the options is listed, with no inventory check.
        foreach (HatStickerItem flag in opt.Flags)
        {
            Sprite sprite = ToSprite(flag.Texture);
            bool isOn = CurrentHat.Flag == flag;

            UnityEngine.Events.UnityAction<bool> setCallback = (value) =>
            {
                if (value)
                {
                    CurrentHat.Flag = flag;
                    RefreshPreview();
                }
                else
                {
                    // Turning off the selected flag clears it, so having no flag is a valid state.
                    // Turning off any other flag leaves the choice alone.
                    if (CurrentHat.Flag == flag)
                    {
                        CurrentHat.Flag = null;
                        RefreshPreview();
                    }
                }
            };

            SetCell(sprite: sprite, _flagCells, flag, prefab: FlagCell, parent: FlagsRoot, isOn, setCallback);
        }

        // Удаляем старые элементы
        foreach (KeyValuePair<HatStickerItem, ToggleWithImage> element in _flagCells.Where(element => !element.Value.gameObject.activeSelf).ToArray())
        {
            element.Value.gameObject.Recycle();
            _flagCells.Remove(element.Key);
        }

        FlagsEmptyLabel.SetActive(_flagCells.Count == 0);
    }

    /// <summary>
    /// The preview goes first, so the model is shown before the lists are built. Models come before
    /// paints because the paint list reads CurrentHat.Model.
    /// </summary>
    public void Refresh()
    {
        RefreshPreview();
        RefreshModels();
        RefreshPaints();
        RefreshStickers();
        RefreshFlags();
    }

    /// <summary>
    /// Adds the side's sticker once for each owned inventory item that maps to it. Repeats only
    /// cause extra SetCell calls, which find the cached cell.
    /// </summary>
    private void RefreshStickers(HelmetsCustomizationOptions.Side side)
    {
        List<HatStickerItem> stickerIDs = new List<HatStickerItem>();
        Dictionary<string, SteamItemToSticker.SteamItem> allStickers = HatsManager.Instance.SteamItemToSticker.Items.Dictionary;

        // Searching stickers in the side
        foreach (HatStickerItem sticker in side.Stickers)
        {
            foreach (InventoryManager.Item inventoryItem in InventoryManager.Instance.Items)
            {
                if (allStickers.TryGetValue(inventoryItem.TypeID, out SteamItemToSticker.SteamItem paint))
                {
                    if (sticker == paint.Sticker)
                    {
                        stickerIDs.Add(sticker);
                    }
                }
            }
        }

        HelmetsCustomizationOptions opt = HatsManager.Instance.Options;
        foreach (HatStickerItem stickerID in stickerIDs)
        {
            Sprite sprite = ToSprite(stickerID.Texture);
            bool isOn = CurrentHat.Sticker == stickerID;
            UnityEngine.Events.UnityAction<bool> setCallback = (value) =>
            {
                if (value)
                {
                    CurrentHat.Sticker = stickerID;
                    RefreshPreview();
                }
                else
                {
                    // As with flags, unticking the chosen sticker leaves the hat with no sticker.
                    if (CurrentHat.Sticker == stickerID)
                    {
                        CurrentHat.Sticker = null;
                        RefreshPreview();
                    }
                }
            };

            SetCell(sprite: sprite, _stickerCells, stickerID, prefab: StickerCell, parent: StickersRoot, isOn, setCallback);
        }
    }

    /// <summary>
    /// The sprite and listener are set only when the cell is first created. Later calls only set
    /// isOn, activate the cell and move it to the end. Setting isOn fires the listener when the
    /// value changes, so a refresh can write a selection back into CurrentHat.
    /// </summary>
    private GameObject SetCell<T>(Sprite sprite, Dictionary<T, ToggleWithImage> container, T id, GameObject prefab, Transform parent, bool isOn, UnityEngine.Events.UnityAction<bool> callback)
    {
        // Создаём элемент, при необходимости
        if (!container.TryGetValue(id, out ToggleWithImage toggle))
        {
            toggle = prefab.Spawn(in parent).GetComponent<ToggleWithImage>();
            toggle.Sprite = sprite;

            container.Add(id, toggle);
            toggle.Toggle.onValueChanged.AddListener(callback);
        }

        // Обновляем значения
        toggle.Toggle.isOn = isOn;

        GameObject cellInstance = toggle.gameObject;

        cellInstance.SetActive(true);
        cellInstance.transform.SetAsLastSibling();

        return cellInstance;
    }

    /// <summary>
    /// Sets the side toggles from the stored side. A toggle switched on fires its listener, which
    /// also runs Refresh, so Refresh may run twice here.
    /// </summary>
    private void Init()
    {
        if (CurrentSideName == "RU")
        {
            RUToggle.isOn = true;
            USAToggle.isOn = false;
        }
        else
        {
            RUToggle.isOn = false;
            USAToggle.isOn = true;
        }

        Refresh();
    }

    private Sprite ToSprite(Texture2D texture)
    {
        // Uses the whole texture with a centred pivot and creates a new Sprite on every call.
        return Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
    }

    #region Events
    private void OnItemWasAdded(InventoryManager.Item item)
    {
        Refresh();
    }

    private void OnItemWasDeleted(InventoryManager.Item item)
    {
        Refresh();
    }
    #endregion

    private void Start()
    {
        RUToggle.onValueChanged.AddListener((value) =>
        {
            if (value)
            {
                CurrentSideName = "RU";
                Refresh();
            }
        });
        USAToggle.onValueChanged.AddListener((value) =>
        {
            if (value)
            {
                CurrentSideName = "US";
                Refresh();
            }
        });
        Init();
    }

    private void OnEnable()
    {
        // The inventory refresh is requested before subscribing. Init then builds the lists from
        // what the inventory holds now, and later add/delete events trigger Refresh.
        SteamInventoryManager.Instance.RefreshInventory();
        InventoryManager.Instance.ItemWasAdded.AddListener(OnItemWasAdded);
        InventoryManager.Instance.ItemWasDeleted.AddListener(OnItemWasDeleted);

        // Unity calls OnEnable before Start, so on first activation Init runs here and again from
        // Start.
        Init();
    }

    private void OnDisable()
    {
        // Skips the save when OnApplicationQuit has already saved.
        if (!_wasSavedOnExit)
        {
            HatsManager.Instance.Save();
        }

        // Unsubscribes only while the manager instance still exists.
        if (InventoryManager.Instance != null)
        {
            InventoryManager.Instance.ItemWasAdded.RemoveListener(OnItemWasAdded);
            InventoryManager.Instance.ItemWasDeleted.RemoveListener(OnItemWasDeleted);
        }
    }

    private void OnApplicationQuit()
    {
        // Sets the flag so the OnDisable that follows quitting doesn't save a second time.
        HatsManager.Instance.Save();
        _wasSavedOnExit = true;
    }
}
