/*
 * Drives the helmet customization screen. Two side toggles pick which side's hat is edited, and
 * four cell lists offer models, paints, stickers and flags, built from the helmet options and from
 * the player's inventory items mapped through HatsManager. Each list refresh hides its cached
 * cells, then re-shows or spawns one cell per available item through SetCell, then recycles
 * whatever stayed hidden. Toggle callbacks write the choice into the current side's PlayersHat and
 * redraw the HelmetView preview; a model change also rebuilds the paints, because paints depend on
 * the model. Inventory add and delete events rebuild everything, and hats are saved on disable or
 * quit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class HelmetsCustomizerUI : MonoBehaviour
{
    /// <summary>
    /// Reads and writes go through GameSettings, so the selected side is kept there and not on this
    /// component.
    /// </summary>
    public string CurrentSideName
    {
        get { return GameSettings.LastHelmetSide; }
        set { GameSettings.HelmetSideChanged(value); }
    }

    private HelmetView HelmetView
    {
        // Looked up again on every access, so it can return null; callers must check for that.
        get { return GetComponentInChildren<HelmetView>(); }
    }

    private PlayersHat CurrentHat
    {
        // Re-evaluated on each access: the side name becomes an index into HatsManager.ThisHats.
        // After a side switch, every existing callback therefore edits the newly selected side's
        // hat.
        get
        {
            int sideId = Sides.StringToInt(CurrentSideName);
            return Singleton<HatsManager>.Instance.ThisHats[sideId];
        }
    }

    // Side's Toggles
    [Header("Side's Toggles")]
    [SerializeField]
    private Toggle RUToggle;

    [SerializeField]
    private Toggle USAToggle;

    // Models
    [Header("Paints")]
    [SerializeField]
    private GameObject ModelCell;

    [SerializeField]
    private Transform ModelsRoot;

    [SerializeField]
    private GameObject ModelsEmptyLabel;

    /// <summary>
    /// Cells are keyed by the item they show and persist across refreshes. A cell is recycled only
    /// when a refresh no longer re-shows it. The paint, sticker and flag dictionaries below follow
    /// the same rule.
    /// </summary>
    private Dictionary<HatModelItem, ToggleWithImage> ModelCells = new Dictionary<HatModelItem, ToggleWithImage>();

    // Paints
    [Header("Paints")]
    [SerializeField]
    private GameObject PaintCell;

    [SerializeField]
    private Transform PaintsRoot;

    [SerializeField]
    private GameObject PaintsEmptyLabel;

    private Dictionary<HatPaintItem, ToggleWithImage> PaintCells = new Dictionary<HatPaintItem, ToggleWithImage>();

    // Stickers
    [Header("Stickers")]
    [SerializeField]
    private GameObject StickerCell;

    [SerializeField]
    private Transform StickersRoot;

    [SerializeField]
    private GameObject StickersEmptyLabel;

    private Dictionary<HatStickerItem, ToggleWithImage> StickerCells = new Dictionary<HatStickerItem, ToggleWithImage>();

    // Flags
    [Header("Flags")]
    [SerializeField]
    private GameObject FlagCell;

    [SerializeField]
    private Transform FlagsRoot;

    [SerializeField]
    private GameObject FlagsEmptyLabel;

    /// <summary>
    /// Flags use HatStickerItem keys like stickers, but their own dictionary keeps the two lists
    /// from sharing cells.
    /// </summary>
    private Dictionary<HatStickerItem, ToggleWithImage> FlagCells = new Dictionary<HatStickerItem, ToggleWithImage>();

    // Other
    private bool WasSavedOnExit;

    public void RefreshPreview()
    {
        var helmetView = HelmetView;
        if (null != helmetView)
        {
            helmetView.SetHat(CurrentHat);
        }
    }

    /// <summary>
    /// Lists the side's default model first. After it comes each model the player owns through
    /// inventory that this side's options allow, each model only once.
    /// </summary>
    public void RefreshModels()
    {
        var hatsOptions = Singleton<HatsManager>.Instance.Options;

        // clear
        foreach (var kvp in ModelCells)
        {
            // Mark phase: every cell is hidden here. SetCell re-shows the cells still wanted, and
            // the sweep at the end recycles the rest.
            kvp.Value.gameObject.SetActiveWithTest(false);
        }

        //
        var newModels = new List<HatModelItem>();

        // default model
        newModels.Add(Singleton<HatsManager>.Instance.GetDefaultModel(Sides.StringToInt(CurrentSideName)));

        // from Steam inventory
        HelmetsCustomizationOptions.Side sideDesc;
        // When the side has no entry in the options, only the default model is offered.
        if (hatsOptions.Sides.Dictionary.TryGetValue(CurrentSideName, out sideDesc))
        {
            var steamItems = Singleton<HatsManager>.Instance.SteamItemToHelmet.Items.Dictionary;
            foreach (InventoryManager.Item item in Singleton<InventoryManager>.Instance.Items)
            {
                SteamItemToHelmet.SteamItem hatItem;
                // An item counts only if its type ID maps to a helmet whose model is in this
                // side's model list. The Contains check stops two items of the same model from
                // producing two cells.
                if (steamItems.TryGetValue(item.TypeID, out hatItem) && sideDesc.Models.Contains(hatItem.Model))
                {
                    if (false == newModels.Contains(hatItem.Model))
                    {
                        newModels.Add(hatItem.Model);
                    }
                }
            }
        }

        //
        foreach (var modelID in newModels)
        {
            bool isOn = CurrentHat.Model == modelID;
            UnityAction<bool> callback = delegate(bool value)
                                              {
                                                  if (value)
                                                  {
                                                      // Assigning Toggle.isOn from code fires
                                                      // onValueChanged, so SetCell can invoke this with
                                                      // true during a refresh. The inequality guard stops
                                                      // that from rewriting the hat and re-running
                                                      // RefreshPaints when the model is already current.
                                                      if (CurrentHat.Model != modelID)
                                                      {
                                                          CurrentHat.Model = modelID;
                                                          RefreshPreview();
                                                          // Paints are filtered by model, so the paint list
                                                          // has to be rebuilt after the model changes.
                                                          RefreshPaints();
                                                      }
                                                  }
                                              };
            // SetCell attaches the callback only when it creates the cell. A reused cell keeps the
            // callback from its first refresh, which targets the same modelID because cells are
            // keyed by it.
            var button = SetCell(modelID.Preview, ModelCells, modelID, ModelCell, ModelsRoot, isOn, callback);

            var labelControl = button.GetComponentInChildren<Text>();
            // Example: a model asset named M is labelled with the localization key
            // Lobby.Helmets.Models.M.
            labelControl.text = Localization.Get(string.Format("Lobby.Helmets.Models.{0}", modelID.name));
        }

        //
        foreach (var removed in ModelCells.Where(element => !element.Value.gameObject.activeSelf).ToArray())
        {
            // The ToArray above snapshots the hidden cells first, because removing entries from
            // ModelCells while enumerating it would throw.
            removed.Value.gameObject.Recycle();
            ModelCells.Remove(removed.Key);
        }

        ModelsEmptyLabel.SetActiveWithTest(0 == ModelCells.Count);
    }

    /// <summary>
    /// Paints depend on the hat's current model. The side's default paint is offered only while the
    /// default model is selected. Added to it is each paint from owned items whose helmet model
    /// equals the current one.
    /// </summary>
    public void RefreshPaints()
    {
        var hatsOptions = Singleton<HatsManager>.Instance.Options;

        // clear
        foreach (var kvp in PaintCells)
        {
            kvp.Value.gameObject.SetActiveWithTest(false);
        }

        //
        var curModel = CurrentHat.Model;

        //
        var newPaints = new List<HatPaintItem>();

        // default paint
        if (CurrentHat.Model == Singleton<HatsManager>.Instance.GetDefaultModel(Sides.StringToInt(CurrentSideName)))
        {
            newPaints.Add(Singleton<HatsManager>.Instance.GetDefaultPaint(Sides.StringToInt(CurrentSideName)));
        }

        // from Steam inventory
        HelmetsCustomizationOptions.Side sideDesc;
        if (hatsOptions.Sides.Dictionary.TryGetValue(CurrentSideName, out sideDesc))
        {
            var steamItems = Singleton<HatsManager>.Instance.SteamItemToHelmet.Items.Dictionary;
            foreach (InventoryManager.Item item in Singleton<InventoryManager>.Instance.Items)
            {
                SteamItemToHelmet.SteamItem hatItem;
                if (steamItems.TryGetValue(item.TypeID, out hatItem) && (curModel == hatItem.Model))
                {
                    if (false == newPaints.Contains(hatItem.Paint))
                    {
                        newPaints.Add(hatItem.Paint);
                    }
                }
            }
        }

        //
        bool any = !newPaints.Contains(CurrentHat.Paint);
        // any is true when the hat's paint is not in the list, for example after switching to a
        // model with other paints. In that case the first paint's cell is forced on, and because
        // assigning isOn fires the toggle's callback when it flips, that paint becomes the hat's
        // paint. any is cleared after the first paint, so only one cell is forced.
        foreach (var paintID in newPaints)
        {
            // detect the icon
            Sprite icon;
            if (null != paintID.Preview)
            {
                icon = paintID.Preview;
            }
            else
            {
                // Without a preview sprite, the paint's texture is turned into a sprite instead,
                // and the warning names the item.
                Debug.LogWarningFormat("HelmetsCustomizerUI.RefreshPaints WARNING no preview sprite for texture ID='{0}' name='{1}'", paintID.name, paintID.Texture.name);

                icon = ToSprite(paintID.Texture);
            }

            //
            bool isOn = CurrentHat.Paint == paintID || any;

            //
            if (any)
            {
                any = false;
            }

            //
            UnityAction<bool> callback = delegate(bool value)
                                              {
                                                  if (value)
                                                  {
                                                      // Assigning a paint does not change which paints are
                                                      // available, so only the preview is redrawn.
                                                      CurrentHat.Paint = paintID;
                                                      RefreshPreview();
                                                  }
                                              };
            SetCell(icon, PaintCells, paintID, PaintCell, PaintsRoot, isOn, callback);
        }

        //
        foreach (var removed in PaintCells.Where(element => !element.Value.gameObject.activeSelf).ToArray())
        {
            removed.Value.gameObject.Recycle();
            PaintCells.Remove(removed.Key);
        }

        PaintsEmptyLabel.SetActiveWithTest(0 == PaintCells.Count);
    }

    /// <summary>
    /// The current side's stickers are listed first, then those of every other side in Sides.Array
    /// order, all in the one StickerCells list. The second loop skips the options entry matching
    /// the current side, so its stickers are not listed twice.
    /// </summary>
    public void RefreshStickers()
    {
        var hatsOptions = Singleton<HatsManager>.Instance.Options;

        // clear
        foreach (var kvp in StickerCells)
        {
            kvp.Value.gameObject.SetActiveWithTest(false);
        }

        // current side
        HelmetsCustomizationOptions.Side sideDesc;
        if (hatsOptions.Sides.Dictionary.TryGetValue(CurrentSideName, out sideDesc))
        {
            RefreshStickers(sideDesc);
        }

        // other side
        foreach (var otherSideDesc in hatsOptions.Sides.Array)
        {
            if (otherSideDesc.ID != CurrentSideName)
            {
                RefreshStickers(otherSideDesc);
            }
        }

        //
        foreach (var removed in StickerCells.Where(element => !element.Value.gameObject.activeSelf).ToArray())
        {
            removed.Value.gameObject.Recycle();
            StickerCells.Remove(removed.Key);
        }

        StickersEmptyLabel.SetActiveWithTest(0 == StickerCells.Count);
    }

    /// <summary>
    /// Flags come straight from the options list and not from the inventory, so every configured
    /// flag gets a cell.
    /// </summary>
    public void RefreshFlags()
    {
        var hatsOptions = Singleton<HatsManager>.Instance.Options;

        // clear
        foreach (var kvp in FlagCells)
        {
            kvp.Value.gameObject.SetActiveWithTest(false);
        }

        var newStickers = hatsOptions.Flags;
        foreach (var stickerID in newStickers)
        {
            // detect the icon
            var icon = ToSprite(stickerID.Texture);

            //
            bool isOn = (CurrentHat.Flag == stickerID);

            //
            UnityAction<bool> callback = delegate(bool value)
                                              {
                                                  // Turning a cell on selects its flag, and turning
                                                  // off the cell of the flag in use sets the hat's
                                                  // flag to null. When a refresh sets isOn false on
                                                  // the other cells, neither branch runs, because
                                                  // their flag is not the current one.
                                                  if (value)
                                                  {
                                                      CurrentHat.Flag = stickerID;
                                                      RefreshPreview();
                                                  }
                                                  else if (CurrentHat.Flag == stickerID)
                                                  {
                                                      CurrentHat.Flag = null;
                                                      RefreshPreview();
                                                  }
                                              };
            SetCell(icon, FlagCells, stickerID, FlagCell, FlagsRoot, isOn, callback);
        }

        //
        foreach (var removed in FlagCells.Where(element => !element.Value.gameObject.activeSelf).ToArray())
        {
            removed.Value.gameObject.Recycle();
            FlagCells.Remove(removed.Key);
        }

        FlagsEmptyLabel.SetActiveWithTest(0 == FlagCells.Count);
    }

    /// <summary>
    /// Rebuilds the preview and all four lists for the current side. It is used on side switch, on
    /// init and on any inventory change.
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
    /// Collects the stickers of this side that some owned inventory item maps to; the caller does
    /// the sweep. A sticker held through several items is added once per item, but SetCell then
    /// finds the existing cell and only re-applies its state, so no second cell appears.
    /// </summary>
    private void RefreshStickers(HelmetsCustomizationOptions.Side side)
    {
        var newStickers = new List<HatStickerItem>();

        // from Steam inventory
        var steamItems = Singleton<HatsManager>.Instance.SteamItemToSticker.Items.Dictionary;
        foreach (var stickerID in side.Stickers)
        {
            foreach (InventoryManager.Item item in Singleton<InventoryManager>.Instance.Items)
            {
                SteamItemToSticker.SteamItem hatItem;
                if (steamItems.TryGetValue(item.TypeID, out hatItem) && (stickerID == hatItem.Sticker))
                {
                    newStickers.Add(stickerID);
                }
            }
        }

        //
        foreach (var stickerID in newStickers)
        {
            // detect the icon
            var icon = ToSprite(stickerID.Texture);

            //
            bool isOn = (CurrentHat.Sticker == stickerID);
            UnityAction<bool> callback = delegate(bool value)
                                              {
                                                  // Same select and clear rule as flags: only the cell
                                                  // of the sticker in use clears the sticker when
                                                  // switched off.
                                                  if (value)
                                                  {
                                                      CurrentHat.Sticker = stickerID;
                                                      RefreshPreview();
                                                  }
                                                  else if (CurrentHat.Sticker == stickerID)
                                                  {
                                                      CurrentHat.Sticker = null;
                                                      RefreshPreview();
                                                  }
                                              };
            SetCell(icon, StickerCells, stickerID, StickerCell, StickersRoot, isOn, callback);
        }
    }

    /// <summary>
    /// Reuses the cell cached under id, or spawns one from prefab under parent. Sprite and callback
    /// are set only on creation, so a cached cell keeps its first sprite. It then applies isOn and
    /// re-shows the cell so the caller's sweep keeps it. Finally it moves the cell last, which
    /// makes the on-screen order follow the order of the calls.
    /// </summary>
    private GameObject SetCell<T>(Sprite sprite, Dictionary<T, ToggleWithImage> container, T id, GameObject prefab, Transform parent, bool isOn, UnityAction<bool> callback)
    {
        //
        ToggleWithImage button;
        if (!container.TryGetValue(id, out button))
        {
            var newObject = prefab.Spawn(parent);
            button = newObject.GetComponent<ToggleWithImage>();
            button.Sprite = sprite;

            container.Add(id, button);

            // The listener is added before isOn is assigned below, so that first assignment can
            // already invoke it.
            button.Toggle.onValueChanged.AddListener(callback);
        }

        // state
        button.Toggle.isOn = isOn;

        // enable
        button.gameObject.SetActiveWithTest(true);
        button.transform.SetAsLastSibling();

        return button.gameObject;
    }

    private void Init()
    {
        // Any side name other than RU selects the US toggle. Once Start has added the side
        // listeners, these assignments can fire them, which sets the side and refreshes before the
        // Refresh below.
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

        //
        Refresh();
    }

    private Sprite ToSprite(Texture2D texture)
    {
        // A new sprite covering the whole texture with a centered pivot is created on every call,
        // including on each refresh.
        return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
    }

    private void OnItemWasAdded(InventoryManager.Item item)
    {
        // An inventory change can add or remove helmets, paints or stickers, so the whole screen
        // is rebuilt.
        Refresh();
    }

    private void OnItemWasDeleted(InventoryManager.Item item)
    {
        Refresh();
    }

    private void Start()
    {
        // Unity runs OnEnable before Start, so the first Init runs before these listeners exist.
        // Init then runs again at the end of Start with them attached.
        RUToggle.onValueChanged.AddListener(delegate(bool value)
        {
            if (value)
            {
                CurrentSideName = "RU";
                Refresh();
            }
        });

        USAToggle.onValueChanged.AddListener(delegate(bool value)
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
        // Requests a fresh inventory and subscribes before Init, so items that arrive later
        // trigger Refresh through the handlers.
        Singleton<SteamInventoryManager>.Instance.RefreshInventory();
        Singleton<InventoryManager>.Instance.ItemWasAdded.AddListener(OnItemWasAdded);
        Singleton<InventoryManager>.Instance.ItemWasDeleted.AddListener(OnItemWasDeleted);

        //
        Init();
    }

    private void OnDisable()
    {
        // On quit, Unity calls OnApplicationQuit before disabling objects, so this flag stops the
        // hats from being saved twice.
        if (false == WasSavedOnExit)
        {
            Singleton<HatsManager>.Instance.Save();
        }
        Singleton<InventoryManager>.Instance.ItemWasAdded.RemoveListener(OnItemWasAdded);
        Singleton<InventoryManager>.Instance.ItemWasDeleted.RemoveListener(OnItemWasDeleted);
    }

    private void OnApplicationQuit()
    {
        Singleton<HatsManager>.Instance.Save();
        WasSavedOnExit = true;
    }
}
