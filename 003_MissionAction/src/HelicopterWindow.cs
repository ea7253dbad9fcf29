/*
 * Shows one helicopter's details and purchase options, and routes every purchase through a single
 * shared confirmation popup. OpenWithHelicopter reads progress from the ProgressManager singleton
 * and stats from the HelicopterInfo found on the loader's models. It then fills the portrait, stat
 * sliders, armament cells, flare cell and door-gunner cells, setting each cell to purchased,
 * available or blocked. Clicking an available cell stores what is being bought, fills the popup
 * and points its Callback at the matching confirmation handler; the Yes and No buttons wired in
 * Start invoke that Callback with true or false. A confirmed choice goes to
 * PhotonStarter.BuyProgressItem, and the static Refresh redraws the open window from current
 * progress.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HelicopterWindow : MonoBehaviour
{
    [SerializeField]
    GameObject Root;
    [SerializeField]
    Image HelicopterImage;
    [SerializeField]
    Text HelicopterNameLabel;
    [SerializeField]
    Text HelicopterDescriptionLabel;
    [SerializeField]
    Text InfantryAmountLabel;

    [SerializeField]
    //0 - HP, 1 - Speed, 2 - Agility, 3 - Climb
    Slider[] SpecificationsSlider;

    [SerializeField]
    ModificationCell[] ModificationsCells;
    [SerializeField]
    ModificationCell FlareCell;
    [SerializeField]
    ModificationCell[] DoorGunnerCells;

    [SerializeField]
    GameObject FullWindowCurtain;
    [SerializeField]
    Popup PopupConfirmation;

    [SerializeField]
    Sprite[] HelicoptersSprites;
    [SerializeField]
    Sprite HelicopterEmptySprite;

    /// <summary>
    /// Set in Start so the static Refresh can reach the window without a reference; until Start has
    /// run it is null and Refresh does nothing.
    /// </summary>
    static HelicopterWindow Instance;

    /// <summary>
    /// -1 means no helicopter has been opened yet, and the click handlers refuse to act in that
    /// state; otherwise it is the ID last passed to OpenWithHelicopter, reused by RefreshInfo and
    /// the confirmation handlers.
    /// </summary>
    int CurrentHelicopterID = -1;
    /// <summary>
    /// Zero-based armament cell index chosen in OnModificationClick; OnModificationConfirmation
    /// adds 1 when asking for the item ID and then resets it to -1.
    /// </summary>
    int CurrentModificationIndex = -1;
    /// <summary>
    /// Holds the item ID returned by GetFlareID at click time; it and LatestGunnerIndex, filled
    /// from GetDoorgunnerID, are passed straight to BuyProgressItem on confirmation.
    /// </summary>
    int LatestFlareIndex = -1;
    int LatestGunnerIndex = -1;

    /// <summary>
    /// Keyed by lowercased sprite name so lookup by helicopter name ignores case; filled once in
    /// Start.
    /// </summary>
    Dictionary<string, Sprite> HelicoptersSpritesByName = new Dictionary<string, Sprite>();

    /// <summary>
    /// Widgets of one purchasable cell, switched between three exclusive looks. Purchased shows
    /// only the researched overlay and hides the price, available shows the available layers with
    /// the price, and blocked shows the not-enough overlay with the price. Only the available state
    /// leaves the button interactable.
    /// </summary>
    [System.Serializable]
    public class ModificationCell
    {
        public GameObject Root;
        public Text Name;

        public Text DescriptionLabel;

        public GameObject PriceRoot;
        public Text PriceLabel;

        public GameObject AvailableBack;
        public GameObject AvailableFront;
        public GameObject ResearchedFront;
        public GameObject NotEnoughFront;

        public Button Button;

        public void SetPurchased()
        {
            AvailableFront.SetActiveWithTest(false);
            AvailableBack.SetActiveWithTest(false);
            ResearchedFront.SetActiveWithTest(true);
            NotEnoughFront.SetActiveWithTest(false);
            PriceRoot.SetActiveWithTest(false);

            Button.interactable = false;
        }

        public void SetAvailable()
        {
            AvailableFront.SetActiveWithTest(true);
            AvailableBack.SetActiveWithTest(true);
            ResearchedFront.SetActiveWithTest(false);
            NotEnoughFront.SetActiveWithTest(false);
            PriceRoot.SetActiveWithTest(true);

            Button.interactable = true;
        }

        public void SetBlocked()
        {
            AvailableFront.SetActiveWithTest(false);
            AvailableBack.SetActiveWithTest(false);
            ResearchedFront.SetActiveWithTest(false);
            NotEnoughFront.SetActiveWithTest(true);
            PriceRoot.SetActiveWithTest(true);

            Button.interactable = false;
        }
    }

    /// <summary>
    /// One popup serves every purchase type; whichever handler was last added to Callback receives
    /// the Yes (true) or No (false) answer.
    /// </summary>
    [System.Serializable]
    public class Popup
    {
        public GameObject Root;
        public Text HeaderLabel;
        public Text PriceLabel;
        public Button ButtonYes;
        public Button ButtonNo;
        public UnityEventExtensions.Bool Callback = new UnityEventExtensions.Bool();
    }

    /// <summary>
    /// Does nothing when no window has started; otherwise RefreshInfo redraws it only while it is
    /// active in the hierarchy, so a hidden window is not reopened.
    /// </summary>
    public static void Refresh()
    {
        if (Instance != null)
        {
            Instance.RefreshInfo();
        }
    }

    /// <summary>
    /// Re-runs OpenWithHelicopter with the stored ID so every cell reflects current progress;
    /// skipped while inactive because OpenWithHelicopter would also activate the window.
    /// </summary>
    public void RefreshInfo()
    {
        if (gameObject.activeInHierarchy)
        {
            OpenWithHelicopter(CurrentHelicopterID);
        }
    }

    /// <summary>
    /// Populates every section and then activates the window, so the same call both opens and
    /// redraws it.
    /// </summary>
    public void OpenWithHelicopter(int helicopterID)
    {
        CurrentHelicopterID = helicopterID;

        string helicopterName = Singleton<ProgressManager>.Instance.GetHelicopterName(helicopterID);
        Debug.LogFormat("HelicopterWindow.OpenWithHelicopter({0})", helicopterName);

        // The popup doubles as the helicopter purchase offer: it opens at once, without the
        // curtain, only when the helicopter is not owned but CanBuyHelicopter allows it.
        if (IsPurchased(helicopterID))
        {
            PopupConfirmation.Root.SetActiveWithTest(false);
        }
        else if (CanBuyHelicopter(helicopterID))
        {
            PopupConfirmation.Root.SetActiveWithTest(true);

            // Clearing first keeps exactly one handler on the shared Callback, so Yes cannot also
            // fire a modification or gunner handler left from an earlier click.
            PopupConfirmation.Callback.RemoveAllListeners();
            PopupConfirmation.Callback.AddListener(OnHelicopterPurchasingConfirmation);

            int price = GetHelicopterPrice(helicopterID);
            PopupConfirmation.PriceLabel.text = price.ToString();
            PopupConfirmation.HeaderLabel.text = string.Format(Localization.Get("HelicoptersTree.Popup.Confirmation.Helicopter"), Localization.Get(string.Format("Helicopter.Name.{0}", helicopterName)));
        }
        else
        {
            PopupConfirmation.Root.SetActiveWithTest(false);
        }


        Sprite helicopterSprite;
        // Sprite names are matched lowercased, mirroring the keys built in Start; a missing sprite
        // falls back to HelicopterEmptySprite.
        if (!HelicoptersSpritesByName.TryGetValue(helicopterName.ToLower(), out helicopterSprite))
        {
            helicopterSprite = HelicopterEmptySprite;
        }
        HelicopterImage.sprite = helicopterSprite;
        HelicopterNameLabel.text = Localization.Get(string.Format("Helicopter.Name.{0}", helicopterName), "# " + helicopterName);
        HelicopterDescriptionLabel.text = Localization.Get(string.Format("Helicopter.LongDescription.{0}", helicopterName));

        HelicopterInfo helicopterInfo = GetInfo(helicopterName);
        // Without info, the sliders and all option cells keep whatever the previous helicopter
        // left in them.
        if (null == helicopterInfo)
        {
            Debug.LogErrorFormat("HelicopterWindow.OpenWithHelicopter({0}) ERROR: info for helicopter not found", helicopterName);
        }
        else
        {
            SpecificationsSlider[0].value = helicopterInfo.armor;
            SpecificationsSlider[1].value = helicopterInfo.speed;
            SpecificationsSlider[2].value = helicopterInfo.agility;
            SpecificationsSlider[3].value = helicopterInfo.climb;

            // A positive capacity is formatted into the count text; zero or less shows the "none"
            // text.
            InfantryAmountLabel.text = helicopterInfo.infantryMaxAmount > 0 ?
                                        string.Format(Localization.Get("Hangar.AirborneCount"), helicopterInfo.infantryMaxAmount) :
                                        Localization.Get("Hangar.AirborneNone");

            // Cells are zero-based but armament numbers start at 1, hence i + 1 for names,
            // descriptions and ProgressManager checks, while GetModificationPrice adds the 1
            // itself. armamentAmount must not exceed ModificationsCells.Length. These buttons keep
            // the listeners attached in Start; SetPurchased and SetBlocked disable them instead.
            for (int i = 0, count = helicopterInfo.armamentAmount; i < count; ++i)
            {
                ModificationsCells[i].Root.SetActiveWithTest(true);
                ModificationsCells[i].Name.text = GameData.GetHelicopterName(helicopterName, i+1);
                ModificationsCells[i].DescriptionLabel.text = GameData.GetHelicopterArmament(helicopterName, i + 1);

                int price = GetModificationPrice(helicopterID, i);
                ModificationsCells[i].PriceLabel.text = price.ToString();

                if (Singleton<ProgressManager>.Instance.IsModificationOpen(helicopterID, i+1))
                {
                    ModificationsCells[i].SetPurchased();
                }
                else if (Singleton<ProgressManager>.Instance.CanBuyModification(helicopterID, i + 1))
                {
                    ModificationsCells[i].SetAvailable();
                }
                else
                {
                    ModificationsCells[i].SetBlocked();
                }
            }

            // Hides leftover cells; for example, armamentAmount 2 with four cells shows cells 0
            // and 1 (armaments 1 and 2) and hides cells 2 and 3.
            for (int i = helicopterInfo.armamentAmount, count = ModificationsCells.Length; i < count; ++i)
            {
                ModificationsCells[i].Root.SetActiveWithTest(false);
            }

            if (helicopterInfo.HasFlaresOption())
            {
                FlareCell.Root.SetActiveWithTest(true);

                int price = GetFlarePrice(helicopterID);
                FlareCell.PriceLabel.text = price.ToString();

                Button button = FlareCell.Button;
                // Listeners are rebuilt on each open and a click handler is added only in the
                // available state, so a purchased or blocked flare cell has none.
                button.onClick.RemoveAllListeners();

                if (Singleton<ProgressManager>.Instance.IsFlareOpen(helicopterID))
                {
                    FlareCell.SetPurchased();
                }
                else if (Singleton<ProgressManager>.Instance.CanBuyFlares(helicopterID))
                {
                    FlareCell.SetAvailable();

                    button.onClick.AddListener(() =>
                    {
                        OnFlaresClick();
                    });
                }
                else
                {
                    FlareCell.SetBlocked();
                }
            }
            else
            {
                FlareCell.Root.SetActiveWithTest(false);
            }

            int totalGunnerOptions = helicopterInfo.GetAmountOfDoorGunnerOptions();
            // Door-gunner options are numbered from 1, and cell i - 1 shows option i. gunnerIndex
            // is a per-iteration copy because the lambda would otherwise capture the shared loop
            // variable and see its final value. GetAmountOfDoorGunnerOptions must not exceed
            // DoorGunnerCells.Length.
            for (int i = 1, count = totalGunnerOptions; i <= count; ++i)
            {
                int gunnerIndex = i;
                ModificationCell cell = DoorGunnerCells[i - 1];

                cell.Root.SetActiveWithTest(true);
                cell.DescriptionLabel.text = GameData.GetHelicopterDoorGunnerDescription(helicopterName, gunnerIndex);

                int price = GetDoorgunnerPrice(helicopterID, gunnerIndex);
                cell.PriceLabel.text = price.ToString();

                Button button = cell.Button;
                button.onClick.RemoveAllListeners();

                if (Singleton<ProgressManager>.Instance.IsDoorGunnerOpen(helicopterID, gunnerIndex))
                {
                    cell.SetPurchased();
                }
                else if (Singleton<ProgressManager>.Instance.CanBuyDoorGunner(helicopterID, gunnerIndex))
                {
                    cell.SetAvailable();

                    button.onClick.AddListener(() =>
                    {
                        OnGunnerClick(gunnerIndex);
                    });
                }
                else
                {
                    cell.SetBlocked();
                }
            }

            // For example, two options fill cells 0 and 1, so this loop starts at index 2 and
            // hides the rest.
            for (int i = totalGunnerOptions, count = DoorGunnerCells.Length; i < count; ++i)
            {
                DoorGunnerCells[i].Root.SetActiveWithTest(false);
            }
        }

        // Any curtain left from an earlier click is cleared whenever the window is drawn.
        FullWindowCurtain.SetActive(false);

        gameObject.SetActive(true);
    }

    bool IsPurchased(int helicopterID)
    {
        return Singleton<ProgressManager>.Instance.IsHelicopterOpen(helicopterID);
    }

    bool CanBuyHelicopter(int helicopterID)
    {
        return Singleton<ProgressManager>.Instance.CanBuyHelicopter(helicopterID);
    }

    int GetHelicopterPrice(int helicopterID)
    {
        return Singleton<ProgressManager>.Instance.GetHelicopterPrice(helicopterID);
    }

    /// <summary>
    /// Takes the zero-based cell index and converts it to the one-based number ProgressManager
    /// uses; cell 0 asks for modification 1.
    /// </summary>
    int GetModificationPrice(int helicopterID, int modificationID)
    {
        return Singleton<ProgressManager>.Instance.GetModificationPrice(helicopterID, modificationID+1);
    }

    /// <summary>
    /// gunner is already one-based here and passes through unchanged.
    /// </summary>
    int GetDoorgunnerPrice(int helicopterID, int gunner)
    {
        return Singleton<ProgressManager>.Instance.GetDoorgunnerPrice(helicopterID, gunner);
    }

    int GetFlarePrice(int helicopterID)
    {
        return Singleton<ProgressManager>.Instance.GetFlarePriceByHelicopter(helicopterID);
    }

    /// <summary>
    /// Despite the parameter name, this matches by GameObject name against
    /// HelicopterLoader.Ref.helimodels and returns the HelicopterInfo of the first match; it
    /// returns null when the loader is missing or no model matches.
    /// </summary>
    HelicopterInfo GetInfo(string helicopterID)
    {
        if (null == HelicopterLoader.Ref)
        {
            Debug.LogError("HelicopterWindow.GetInfo ERROR: HelicopterLoader.Ref is null");
        }
        else
        {
            foreach (GameObject obj in HelicopterLoader.Ref.helimodels)
            {
                if (obj.name == helicopterID)
                {
                    return obj.GetComponent<HelicopterInfo>();
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Each confirmation handler buys only on true, and in both cases closes the popup and the
    /// curtain.
    /// </summary>
    void OnModificationConfirmation(bool isConfirm)
    {
        Debug.LogFormat("HelicopterWindow.OnModificationConfirmation({0})", isConfirm);

        if (isConfirm)
        {
            // The stored zero-based index is made one-based before being turned into the item ID
            // to buy.
            int modificationID = Singleton<ProgressManager>.Instance.GetModificationID(CurrentHelicopterID, CurrentModificationIndex + 1);
            PhotonStarter.Ref.BuyProgressItem(modificationID);
        }

        CurrentModificationIndex = -1;
        PopupConfirmation.Root.SetActiveWithTest(false);
        FullWindowCurtain.SetActiveWithTest(false);
    }

    void OnFlareConfirmation(bool isConfirm)
    {
        Debug.LogFormat("HelicopterWindow.OnFlareConfirmation({0})", isConfirm);

        if (isConfirm)
        {
            PhotonStarter.Ref.BuyProgressItem(LatestFlareIndex);
        }

        PopupConfirmation.Root.SetActiveWithTest(false);
        FullWindowCurtain.SetActiveWithTest(false);
    }

    void OnDoorgunnerConfirmation(bool isConfirm)
    {
        Debug.LogFormat("HelicopterWindow.OnDoorgunnerConfirmation({0})", isConfirm);

        if (isConfirm)
        {
            PhotonStarter.Ref.BuyProgressItem(LatestGunnerIndex);
        }

        PopupConfirmation.Root.SetActiveWithTest(false);
        FullWindowCurtain.SetActiveWithTest(false);
    }

    void OnHelicopterPurchasingConfirmation(bool isConfirm)
    {
        Debug.LogFormat("HelicopterWindow.OnHelicopterPurchasingConfirmation({0})", isConfirm);

        if (isConfirm)
        {
            // The helicopter ID itself is passed as the item to buy.
            PhotonStarter.Ref.BuyProgressItem(CurrentHelicopterID);
        }

        PopupConfirmation.Root.SetActiveWithTest(false);
        FullWindowCurtain.SetActiveWithTest(false);
    }

    /// <summary>
    /// Wired in Start to each armament cell, with index being the zero-based cell index; indexes
    /// outside 0 to armamentAmount - 1 for the current helicopter are rejected before the popup
    /// opens.
    /// </summary>
    void OnModificationClick(int index)
    {
        if (CurrentHelicopterID == -1)
        {
            Debug.LogErrorFormat("HelicopterWindow.OnModificationClick({0}) CurrentHelicopterID is empty or null", index);
            return;
        }
        string heliID = Singleton<ProgressManager>.Instance.GetHelicopterName(CurrentHelicopterID);
        HelicopterInfo info = GetInfo(heliID);

        if (null == info)
        {
            Debug.LogErrorFormat("HelicopterWindow.OnModificationClick({0}) ERROR: info for helicopter id='{1}' not found", index, heliID);
        }
        else if (index < 0 || info.armamentAmount <= index)
        {
            Debug.LogErrorFormat("HelicopterWindow.OnModificationClick({0}) ERROR: index is wrong armamentAmount={1}", index, info.armamentAmount);
        }
        else
        {
            CurrentModificationIndex = index;
            int price = GetModificationPrice(CurrentHelicopterID, index);
            PopupConfirmation.PriceLabel.text = price.ToString();
            // The header shows the one-based armament number, so index 0 shows 1.
            PopupConfirmation.HeaderLabel.text = string.Format(Localization.Get("HelicoptersTree.Popup.Confirmation.Modification"), index + 1);

            PopupConfirmation.Root.SetActiveWithTest(true);

            PopupConfirmation.Callback.RemoveAllListeners();
            PopupConfirmation.Callback.AddListener(OnModificationConfirmation);

            // The curtain appears with the popup and is cleared by the confirmation handler.
            FullWindowCurtain.SetActiveWithTest(true);
        }
    }

    void OnFlaresClick()
    {
        if (CurrentHelicopterID == -1)
        {
            Debug.LogErrorFormat("HelicopterWindow.OnFlaresClick() CurrentHelicopterID is empty or null");
            return;
        }

        string heliID = Singleton<ProgressManager>.Instance.GetHelicopterName(CurrentHelicopterID);
        HelicopterInfo info = GetInfo(heliID);

        if (null == info)
        {
            Debug.LogErrorFormat("HelicopterWindow.OnFlaresClick() ERROR: info for helicopter id='{0}' not found", heliID);
        }
        else
        {
            // A result of -1 is treated as the helicopter having no flare option, and the popup is
            // then not opened.
            LatestFlareIndex = Singleton<ProgressManager>.Instance.GetFlareID(heliID);
            if (LatestFlareIndex == -1)
            {
                Debug.LogErrorFormat("HelicopterWindow.OnFlaresClick() ERROR: helo {0} flare option not found", heliID);
            }
            else
            {
                int price = GetFlarePrice(CurrentHelicopterID);
                PopupConfirmation.PriceLabel.text = price.ToString();
                PopupConfirmation.HeaderLabel.text = string.Format(Localization.Get("HelicoptersTree.Popup.Confirmation.Flares"));

                PopupConfirmation.Root.SetActiveWithTest(true);

                PopupConfirmation.Callback.RemoveAllListeners();
                PopupConfirmation.Callback.AddListener(OnFlareConfirmation);

                FullWindowCurtain.SetActiveWithTest(true);
            }
        }
    }

    void OnGunnerClick(int index)
    {
        if (CurrentHelicopterID == -1)
        {
            Debug.LogErrorFormat("HelicopterWindow.OnGunnerClick() CurrentHelicopterID is empty or null");
            return;
        }

        string heliID = Singleton<ProgressManager>.Instance.GetHelicopterName(CurrentHelicopterID);
        HelicopterInfo info = GetInfo(heliID);

        if (null == info)
        {
            Debug.LogErrorFormat("HelicopterWindow.OnGunnerClick() ERROR: info for helicopter id='{0}' not found", heliID);
        }
        else
        {
            // index is the one-based gunner option; a result of -1 is treated as not found.
            LatestGunnerIndex = Singleton<ProgressManager>.Instance.GetDoorgunnerID(heliID, index);
            if (LatestGunnerIndex == -1)
            {
                Debug.LogErrorFormat("HelicopterWindow.OnGunnerClick({0}) ERROR: helo {1} specified gunner option not found", index, heliID);
            }
            else
            {
                int price = GetDoorgunnerPrice(CurrentHelicopterID, index);
                PopupConfirmation.PriceLabel.text = price.ToString();
                PopupConfirmation.HeaderLabel.text = string.Format(Localization.Get("HelicoptersTree.Popup.Confirmation.Doorgunner"), index);

                PopupConfirmation.Root.SetActiveWithTest(true);

                PopupConfirmation.Callback.RemoveAllListeners();
                PopupConfirmation.Callback.AddListener(OnDoorgunnerConfirmation);

                FullWindowCurtain.SetActiveWithTest(true);
            }
        }
    }

    /// <summary>
    /// Publishes Instance, hides the window until OpenWithHelicopter activates it, builds the
    /// sprite lookup and wires the buttons whose listeners never change.
    /// </summary>
    void Start()
    {
        Instance = this;

        gameObject.SetActive(false);

        for (int i = 0, count = HelicoptersSprites.Length; i < count; ++i)
        {
            Sprite sprite = HelicoptersSprites[i];
            // Dictionary.Add throws if two sprites share a name ignoring case.
            HelicoptersSpritesByName.Add(sprite.name.ToLower(), sprite);
        }

        for (int i = 0, count = ModificationsCells.Length; i < count; ++i)
        {
            // Copied so each lambda keeps its own cell index instead of the shared loop variable.
            int index = i;

            Button button = ModificationsCells[i].Button;
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() =>
            {
                OnModificationClick(index);
            });
        }

        // Yes and No only forward to Callback, so the current purchase handler decides what each
        // answer does.
        PopupConfirmation.ButtonYes.onClick.RemoveAllListeners();
        PopupConfirmation.ButtonYes.onClick.AddListener(() =>
        {
            PopupConfirmation.Callback.Invoke(true);
        });
        PopupConfirmation.ButtonNo.onClick.RemoveAllListeners();
        PopupConfirmation.ButtonNo.onClick.AddListener(() =>
        {
            PopupConfirmation.Callback.Invoke(false);
        });
    }

    /// <summary>
    /// Removes the listeners added in Start, plus whatever handler is left on Callback.
    /// </summary>
    void OnDestroy()
    {
        for (int i = 0, count = ModificationsCells.Length; i < count; ++i)
        {
            ModificationsCells[i].Button.onClick.RemoveAllListeners();
        }

        PopupConfirmation.ButtonYes.onClick.RemoveAllListeners();
        PopupConfirmation.ButtonNo.onClick.RemoveAllListeners();
        PopupConfirmation.Callback.RemoveAllListeners();
    }
}
