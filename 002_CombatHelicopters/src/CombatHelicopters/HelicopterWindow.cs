/*
 * Shows one helicopter's hangar card and sells the helicopter and its upgrades through one shared
 * confirmation popup. OpenWithHelicopter fills the card from progress data and from the helicopter
 * prefab's EnhancedHelicopterInfo, then shows the window: the image, localized texts, four
 * specification sliders, and the modification, flare and door-gunner cells. Clicking a buyable
 * item stores which item was picked and writes the popup's price and header. It also swaps the
 * popup Callback listener, so the Yes/No buttons wired in Start reach the matching confirmation
 * handler. A confirmed handler passes the stored id to BuyProgressItem, and every handler then
 * hides the popup and the curtain.
 */
using System.Collections.Generic;
using CombatHelicopters.Client;
using CombatHelicopters.Common;
using CombatHelicopters.Enhanced.GUI.Lobby;
using CombatHelicopters.Photon;
using CombatHelicopters.WorldCommon.Managers;
using JetBrains.Annotations;
using JEM.Unity.Common;
using JEM.Unity.UI;
using ServerCommon.DataClasses;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using EnhancedHelicopterInfo = CombatHelicopters.HUD.EnhancedHelicopterInfo;

namespace CombatHelicopters
{
    /// <summary>
    /// Start has to run before the popup buttons or the sprite lookup work, because it wires the
    /// buttons and fills _helicoptersSpritesByName.
    /// </summary>
    public sealed class HelicopterWindow : MonoBehaviour
    {
        #region Fields

        [SerializeField]
        private GameObject Root;

        [Space] [SerializeField] private Image HelicopterImage;
        [SerializeField] private TextMeshProUGUI HelicopterNameLabel;
        [SerializeField] private TextMeshProUGUI HelicopterDescriptionLabel;
        [SerializeField] private TextMeshProUGUI InfantryAmountLabel;
        /// <summary>
        /// OpenWithHelicopter indexes this array up to ArmamentAmount - 1, so it needs at least
        /// that many cells for any helicopter shown. Cell i stands for modification number i + 1.
        /// </summary>
        [SerializeField] private EnhancedGUIModificationCell[] ModificationsCells;

        [SerializeField] private EnhancedGUIModificationCell FlareCell;

        /// <summary>
        /// Cell i - 1 shows door-gunner option i, so the array needs at least as many cells as a
        /// helicopter has options.
        /// </summary>
        [SerializeField] private EnhancedGUIModificationCell[] DoorGunnerCells;

        [Space]
        [SerializeField]
        private Slider[] SpecificationsSlider;

        /// <summary>
        /// Shown while a purchase opened from a cell click waits for an answer. Each confirmation
        /// handler hides it, and OpenWithHelicopter also hides it.
        /// </summary>
        [SerializeField] private GameObject FullWindowCurtain;

        /// <summary>
        /// All four purchase kinds share this popup. Only the handler most recently added to its
        /// Callback receives the Yes/No answer.
        /// </summary>
        [SerializeField] private Popup PopupConfirmation;

        [Space] [SerializeField] private Sprite[] HelicoptersSprites;
        /// <summary>
        /// Used when no sprite in HelicoptersSprites has the helicopter's name, compared without
        /// case.
        /// </summary>
        [SerializeField] private Sprite HelicopterEmptySprite;

        /// <summary>
        /// Holds -1 until a helicopter has been opened, and every click handler refuses to act
        /// while it is -1. When the helicopter itself is bought, this id is passed directly to
        /// BuyProgressItem.
        /// </summary>
        private int _currentHelicopterID = -1;
        /// <summary>
        /// Zero-based index of the modification waiting for confirmation, or -1. It is reset after
        /// every answer.
        /// </summary>
        private int _currentModificationIndex = -1;
        /// <summary>
        /// Progress item id from GetFlareID, kept so OnFlareConfirmation knows what to buy. It is
        /// not reset after an answer.
        /// </summary>
        private int _latestFlareIndex = -1;
        /// <summary>
        /// Progress item id from GetDoorgunnerID, kept for OnDoorgunnerConfirmation. It is not
        /// reset after an answer.
        /// </summary>
        private int _latestGunnerIndex = -1;

        /// <summary>
        /// Set in Start so the static Refresh can reach the window without holding a reference.
        /// </summary>
        private static HelicopterWindow _instance;
        /// <summary>
        /// Keys are lowercased sprite names, so two sprites whose names differ only in case make
        /// Dictionary.Add throw in Start.
        /// </summary>
        private readonly Dictionary<string, Sprite> _helicoptersSpritesByName = new Dictionary<string, Sprite>();

        #endregion


        #region Methods

        /// <summary>
        /// Does nothing until Start has run on a window. Through RefreshInfo, it also does nothing
        /// while the window is inactive.
        /// </summary>
        public static void Refresh()
        {
            if (_instance != null)
            {
                _instance.RefreshInfo();
            }
        }

        /// <summary>
        /// Redraws with the last opened id, so prices and cell states follow the latest progress.
        /// It is skipped while this object or any parent is inactive.
        /// </summary>
        public void RefreshInfo()
        {
            if (gameObject.activeInHierarchy)
            {
                OpenWithHelicopter(_currentHelicopterID);
            }
        }

        /// <summary>
        /// Builds the card in a fixed order: helicopter purchase popup, image and texts, then (only
        /// if info is found) sliders, infantry text, modification, flare and door-gunner cells, and
        /// finally hides the curtain and shows the window.
        /// </summary>
        public void OpenWithHelicopter(int helicopterID)
        {
            _currentHelicopterID = helicopterID;
            string helicopterName = ProgressManager.GetInstance().GetHelicopterName(helicopterID);
            Debug.LogFormat("HelicopterWindow.OpenWithHelicopter({0})", helicopterName);

            // The helicopter's own purchase popup opens at once only when the helicopter is not
            // owned but can be bought. Otherwise it is hidden.
            if (IsPurchased(in helicopterID))
            {
                PopupConfirmation.Root.SetActive(false);
            }
            else if (CanBuyHelicopter(in helicopterID))
            {
                PopupConfirmation.Root.SetActive(true);
                // Clearing first leaves exactly one handler on Callback. Otherwise a handler left
                // over from an earlier modification, flare or gunner click would also run on Yes.
                PopupConfirmation.Callback.RemoveAllListeners();
                PopupConfirmation.Callback.AddListener(OnHelicopterPurchasingConfirmation);
                int price = GetHelicopterPrice(in helicopterID);
                PopupConfirmation.PriceLabel.text = price.ToString();
                PopupConfirmation.HeaderLabel.text = string.Format(HUD.Localization.Get("HelicoptersTree.Popup.Confirmation.Helicopter"),
                    HUD.Localization.Get(string.Format("Helicopter.Name.{0}", helicopterName)));
            }
            else
            {
                PopupConfirmation.Root.SetActive(false);
            }

            // The name is lowercased to match the keys built in Start, so a helicopter named
            // "Mi24" finds a sprite named "MI24" or "mi24".
            if (!_helicoptersSpritesByName.TryGetValue(helicopterName.ToLower(), out Sprite helicopterSprite))
            {
                helicopterSprite = HelicopterEmptySprite;
            }

            HelicopterImage.sprite = helicopterSprite;
            HelicopterNameLabel.text = HUD.Localization.Get(string.Format("Helicopter.Name.{0}", helicopterName), string.Concat("# ", helicopterName));
            HelicopterDescriptionLabel.text = HUD.Localization.Get(string.Format("Helicopter.LongDescription.{0}", helicopterName));
            // Unlike the sprite lookup, GetInfo compares the prefab name exactly, including case.
            EnhancedHelicopterInfo info = GetInfo(in helicopterName);

            // With no info, the window still opens with the new image and texts. The sliders and
            // cells keep whatever the previously shown helicopter left in them.
            if (info == null)
            {
                Debug.LogErrorFormat("HelicopterWindow.OpenWithHelicopter({0}) ERROR: info for helicopter not found", helicopterName);
                FullWindowCurtain.SetActive(false);
                gameObject.SetActive(true);
                return;
            }

            SpecificationsSlider[0].value = info.Armor;
            SpecificationsSlider[1].value = info.Speed;
            SpecificationsSlider[2].value = info.Agility;
            SpecificationsSlider[3].value = info.Climb;
            // An infantry amount of zero or less shows the "none" text. Any larger amount is
            // formatted into the count text.
            InfantryAmountLabel.text = info.InfantryMaxAmount > 0 ? string.Format(HUD.Localization.Get("Hangar.AirborneCount"), info.InfantryMaxAmount) : HUD.Localization.Get("Hangar.AirborneNone");

            int armamentAmount = info.ArmamentAmount;

            // GameData and ProgressManager number modifications from 1, so cell i queries
            // modification i + 1. GetModificationPrice receives i itself because it adds the 1 on
            // its own. For example, i = 0 asks for the name, state and price of modification 1.
            for (var i = 0; i < armamentAmount; i++)
            {
                ModificationsCells[i].root.SetActive(true);
                ModificationsCells[i].nameLabel.text = GameData.GetHelicopterName(helicopterName, i + 1);
                ModificationsCells[i].descriptionLabel.text = GameData.GetHelicopterArmament(helicopterName, i + 1);
                int price = GetModificationPrice(in helicopterID, in i);
                ModificationsCells[i].priceLabel.text = price.ToString();

                // Owned beats buyable, which beats blocked. These cells keep the
                // OnModificationClick listener from Start in every state.
                if (ProgressManager.GetInstance().IsModificationOpen(helicopterID, i + 1))
                {
                    ModificationsCells[i].SetPurchased();
                }
                else if (ProgressManager.GetInstance().CanBuyModification(helicopterID, i + 1))
                {
                    ModificationsCells[i].SetAvailable();
                }
                else
                {
                    ModificationsCells[i].SetBlocked();
                }
            }

            // Hides the cells past the armament count. With 3 armaments and 5 cells, cells 3 and 4
            // are hidden.
            for (int i = armamentAmount, count = ModificationsCells.Length; i < count; i++)
            {
                ModificationsCells[i].root.SetActive(false);
            }

            if (info.HasFlaresOption())
            {
                FlareCell.root.SetActive(true);

                int price = GetFlarePrice(in helicopterID);
                FlareCell.priceLabel.text = price.ToString();

                Button cellButton = FlareCell.button;
                // Listeners are cleared on every open so reopening does not stack handlers. One is
                // added back only when flares can be bought, so owned or blocked flare cells do
                // nothing on click.
                cellButton.onClick.RemoveAllListeners();

                if (ProgressManager.GetInstance().IsFlareOpen(helicopterID))
                {
                    FlareCell.SetPurchased();
                }
                else if (ProgressManager.GetInstance().CanBuyFlares(helicopterID))
                {
                    FlareCell.SetAvailable();
                    cellButton.onClick.AddListener(() => { OnFlaresClick(); });
                }
                else
                {
                    FlareCell.SetBlocked();
                }
            }
            else
            {
                FlareCell.root.SetActive(false);
            }

            int doorgunnerOptionsAmount = info.GetAmountOfDoorGunnerOptions();

            // Options are numbered from 1, so option i uses cell i - 1. gunnerIndex copies the
            // loop variable so each click lambda keeps its own option number instead of sharing
            // the for-loop variable.
            for (int i = 1, count = doorgunnerOptionsAmount; i <= count; i++)
            {
                int gunnerIndex = i;
                EnhancedGUIModificationCell gunnerCell = DoorGunnerCells[i - 1];
                gunnerCell.root.SetActive(true);
                gunnerCell.descriptionLabel.text = GameData.GetHelicopterDoorGunnerDescription(helicopterName, gunnerIndex);
                int price = GetDoorgunnerPrice(in helicopterID, in gunnerIndex);
                gunnerCell.priceLabel.text = price.ToString();

                Button cellButton = gunnerCell.button;
                cellButton.onClick.RemoveAllListeners();

                if (ProgressManager.GetInstance().IsDoorGunnerOpen(helicopterID, gunnerIndex))
                {
                    gunnerCell.SetPurchased();
                }
                else if (ProgressManager.GetInstance().CanBuyDoorGunner(helicopterID, gunnerIndex))
                {
                    gunnerCell.SetAvailable();
                    cellButton.onClick.AddListener(() => { OnGunnerClick(gunnerIndex); });
                }
                else
                {
                    gunnerCell.SetBlocked();
                }
            }

            // The option count doubles as the first unused zero-based cell. For example, 2 options
            // fill cells 0 and 1, so hiding starts at cell 2.
            for (int i = doorgunnerOptionsAmount, count = DoorGunnerCells.Length; i < count; i++)
            {
                DoorGunnerCells[i].root.SetActive(false);
            }

            FullWindowCurtain.SetActive(false);
            // Start deactivates the window, so this line is what first makes it visible.
            gameObject.SetActive(true);
        }

        private bool IsPurchased(in int helicopterID)
        {
            return ProgressManager.GetInstance().IsHelicopterOpen(helicopterID);
        }

        private bool CanBuyHelicopter(in int helicopterID)
        {
            return ProgressManager.GetInstance().CanBuyHelicopter(helicopterID);
        }

        private int GetHelicopterPrice(in int helicopterID)
        {
            return ProgressManager.GetInstance().GetHelicopterPrice(helicopterID);
        }

        /// <summary>
        /// Takes a zero-based index and asks ProgressManager with a 1-based number: index 0 gets
        /// the price of modification 1.
        /// </summary>
        private int GetModificationPrice(in int helicopterID, in int modificationID)
        {
            return ProgressManager.GetInstance().GetModificationPrice(helicopterID, modificationID + 1);
        }

        private int GetDoorgunnerPrice(in int helicopterID, in int gunner)
        {
            // The gunner number is already 1-based and is passed on unchanged.
            return ProgressManager.GetInstance().GetDoorgunnerPrice(helicopterID, gunner);
        }

        private int GetFlarePrice(in int helicopterID)
        {
            return ProgressManager.GetInstance().GetFlarePriceByHelicopter(helicopterID);
        }

        /// <summary>
        /// Searches the loaded helicopter prefabs one by one for a GameObject whose name equals the
        /// argument, and returns its EnhancedHelicopterInfo. It returns null when the loader is
        /// missing or no prefab matches.
        /// </summary>
        [CanBeNull]
        private EnhancedHelicopterInfo GetInfo(in string helicopterID)
        {
            if (HelicopterLoader.Instance == null)
            {
                Debug.LogError("HelicopterWindow.GetInfo ERROR: HelicopterLoader.Ref is null");
                return null;
            }

            for (var i = 0; i < HelicopterLoader.HelicopterCollection.Helicopters.Length; i++)
            {
                GameObject helicopter = HelicopterLoader.HelicopterCollection.Helicopters[i];

                if (helicopter.name == helicopterID)
                {
                    return helicopter.GetComponent<EnhancedHelicopterInfo>();
                }
            }

            return null;
        }

        /// <summary>
        /// Turns the stored zero-based index back into the 1-based number that ProgressManager uses
        /// to look up the progress item id.
        /// </summary>
        private void OnModificationConfirmation(bool isConfirm)
        {
            Debug.LogFormat("HelicopterWindow.OnModificationConfirmation({0})", isConfirm);

            if (isConfirm)
            {
                int modificationID = ProgressManager.GetInstance().GetModificationID(_currentHelicopterID, _currentModificationIndex + 1);
                PhotonStarter.Ref.BuyProgressItem(modificationID);
            }

            // Runs on both Yes and No, so a later answer can never reuse an old modification
            // index.
            _currentModificationIndex = -1;
            PopupConfirmation.Root.SetActive(false);
            FullWindowCurtain.SetActive(false);
        }

        /// <summary>
        /// Buys the progress item id that OnFlaresClick stored.
        /// </summary>
        private void OnFlareConfirmation(bool isConfirm)
        {
            Debug.LogFormat("HelicopterWindow.OnFlareConfirmation({0})", isConfirm);

            if (isConfirm)
            {
                PhotonStarter.Ref.BuyProgressItem(_latestFlareIndex);
            }

            PopupConfirmation.Root.SetActive(false);
            FullWindowCurtain.SetActive(false);
        }

        /// <summary>
        /// Buys the progress item id that OnGunnerClick stored.
        /// </summary>
        private void OnDoorgunnerConfirmation(bool isConfirm)
        {
            Debug.LogFormat("HelicopterWindow.OnDoorgunnerConfirmation({0})", isConfirm);

            if (isConfirm)
            {
                PhotonStarter.Ref.BuyProgressItem(_latestGunnerIndex);
            }

            PopupConfirmation.Root.SetActive(false);
            FullWindowCurtain.SetActive(false);
        }

        /// <summary>
        /// The helicopter id itself is the progress item id sent for purchase.
        /// </summary>
        private void OnHelicopterPurchasingConfirmation(bool isConfirm)
        {
            Debug.LogFormat("HelicopterWindow.OnHelicopterPurchasingConfirmation({0})", isConfirm);

            if (isConfirm)
            {
                PhotonStarter.Ref.BuyProgressItem(_currentHelicopterID);
            }

            PopupConfirmation.Root.SetActive(false);
            FullWindowCurtain.SetActive(false);
        }

        /// <summary>
        /// Rejects the click when no helicopter is open, when info is missing, or when the index is
        /// outside 0..ArmamentAmount-1. With 3 armaments, index 3 is refused. The header shows the
        /// 1-based number.
        /// </summary>
        private void OnModificationClick(int index)
        {
            if (_currentHelicopterID == -1)
            {
                Debug.LogErrorFormat("HelicopterWindow.OnModificationClick({0}) CurrentHelicopterID is empty or null", index);
                return;
            }

            string helicopterName = ProgressManager.GetInstance().GetHelicopterName(_currentHelicopterID);
            EnhancedHelicopterInfo info = GetInfo(in helicopterName);

            if (info == null)
            {
                Debug.LogErrorFormat("HelicopterWindow.OnModificationClick({0}) ERROR: info for helicopter id='{1}' not found", index, helicopterName);
                return;
            }

            if (index < 0 || info.ArmamentAmount <= index)
            {
                Debug.LogErrorFormat("HelicopterWindow.OnModificationClick({0}) ERROR: index is wrong armamentAmount={1}", index, info.ArmamentAmount);
                return;
            }

            _currentModificationIndex = index;
            int price = GetModificationPrice(in _currentHelicopterID, in index);
            PopupConfirmation.PriceLabel.text = price.ToString();
            PopupConfirmation.HeaderLabel.text = string.Format(HUD.Localization.Get("HelicoptersTree.Popup.Confirmation.Modification"), index + 1);
            PopupConfirmation.Root.SetActive(true);
            PopupConfirmation.Callback.RemoveAllListeners();
            // Replacing the listener routes the shared Yes/No buttons to
            // OnModificationConfirmation.
            PopupConfirmation.Callback.AddListener(OnModificationConfirmation);
            FullWindowCurtain.SetActive(true);
        }

        private void OnFlaresClick()
        {
            if (_currentHelicopterID == -1)
            {
                Debug.LogErrorFormat("HelicopterWindow.OnFlaresClick() CurrentHelicopterID is empty or null");
                return;
            }

            string helicopterName = ProgressManager.Instance.GetHelicopterName(_currentHelicopterID);
            EnhancedHelicopterInfo info = GetInfo(in helicopterName);

            if (info == null)
            {
                Debug.LogErrorFormat("HelicopterWindow.OnFlaresClick() ERROR: info for helicopter id='{0}' not found", helicopterName);
                return;
            }

            // GetFlareID gives -1 when the helicopter has no flare option, and then no popup
            // opens.
            _latestFlareIndex = ProgressManager.Instance.GetFlareID(helicopterName);

            if (_latestFlareIndex == -1)
            {
                Debug.LogErrorFormat("HelicopterWindow.OnFlaresClick() ERROR: helo {0} flare option not found", helicopterName);
                return;
            }

            int price = GetFlarePrice(in _currentHelicopterID);
            PopupConfirmation.PriceLabel.text = price.ToString();
            PopupConfirmation.HeaderLabel.text = string.Format(HUD.Localization.Get("HelicoptersTree.Popup.Confirmation.Flares"));
            PopupConfirmation.Root.SetActive(true);
            PopupConfirmation.Callback.RemoveAllListeners();
            PopupConfirmation.Callback.AddListener(OnFlareConfirmation);
            FullWindowCurtain.SetActive(true);
        }

        /// <summary>
        /// index is the 1-based option number captured in OpenWithHelicopter. It is used unchanged
        /// for the id lookup, the price and the header.
        /// </summary>
        private void OnGunnerClick(int index)
        {
            if (_currentHelicopterID == -1)
            {
                Debug.LogErrorFormat("HelicopterWindow.OnGunnerClick() CurrentHelicopterID is empty or null");
                return;
            }

            string helicopterName = ProgressManager.GetInstance().GetHelicopterName(_currentHelicopterID);
            EnhancedHelicopterInfo info = GetInfo(in helicopterName);

            if (info == null)
            {
                Debug.LogErrorFormat("HelicopterWindow.OnGunnerClick() ERROR: info for helicopter id='{0}' not found", helicopterName);
                return;
            }

            _latestGunnerIndex = ProgressManager.GetInstance().GetDoorgunnerID(helicopterName, index);

            if (_latestGunnerIndex == -1)
            {
                Debug.LogErrorFormat("HelicopterWindow.OnGunnerClick({0}) ERROR: helo {1} specified gunner option not found", index, helicopterName);
                return;
            }

            int price = GetDoorgunnerPrice(in _currentHelicopterID, in index);
            PopupConfirmation.PriceLabel.text = price.ToString();
            PopupConfirmation.HeaderLabel.text = string.Format(HUD.Localization.Get("HelicoptersTree.Popup.Confirmation.Doorgunner"), index);
            PopupConfirmation.Root.SetActive(true);
            PopupConfirmation.Callback.RemoveAllListeners();
            PopupConfirmation.Callback.AddListener(OnDoorgunnerConfirmation);
            FullWindowCurtain.SetActive(true);
        }

        /// <summary>
        /// Hides the window as soon as it starts, so it stays closed until OpenWithHelicopter is
        /// called.
        /// </summary>
        private void Start()
        {
            _instance = this;
            gameObject.SetActive(false);

            for (int i = 0, count = HelicoptersSprites.Length; i < count; i++)
            {
                Sprite sprite = HelicoptersSprites[i];
                _helicoptersSpritesByName.Add(sprite.name.ToLower(), sprite);
            }

            // Modification buttons are wired only here, each with its own index copy.
            // OpenWithHelicopter never rewires them.
            for (int i = 0, count = ModificationsCells.Length; i < count; i++)
            {
                int index = i;
                Button cellButton = ModificationsCells[i].button;
                cellButton.onClick.RemoveAllListeners();
                cellButton.onClick.AddListener(() => { OnModificationClick(index); });
            }

            PopupConfirmation.ButtonYes.onClick.RemoveAllListeners();
            // Yes and No only forward true or false to Callback. The handler that runs is
            // whichever one was added to Callback last.
            PopupConfirmation.ButtonYes.onClick.AddListener(() => { PopupConfirmation.Callback.Invoke(true); });

            PopupConfirmation.ButtonNo.onClick.RemoveAllListeners();
            PopupConfirmation.ButtonNo.onClick.AddListener(() => { PopupConfirmation.Callback.Invoke(false); });
        }

        private void OnDestroy()
        {
            for (int i = 0, count = ModificationsCells.Length; i < count; i++)
            {
                ModificationsCells[i].button.onClick.RemoveAllListeners();
            }

            PopupConfirmation.ButtonYes.onClick.RemoveAllListeners();
            PopupConfirmation.ButtonNo.onClick.RemoveAllListeners();
            PopupConfirmation.Callback.RemoveAllListeners();
        }

        #endregion


        #region Nested types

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
                AvailableFront.SetActive(false);
                AvailableBack.SetActive(false);
                ResearchedFront.SetActive(true);
                NotEnoughFront.SetActive(false);
                PriceRoot.SetActive(false);
                Button.interactable = false;
            }

            public void SetAvailable()
            {
                AvailableFront.SetActive(true);
                AvailableBack.SetActive(true);
                ResearchedFront.SetActive(false);
                NotEnoughFront.SetActive(false);
                PriceRoot.SetActive(true);
                Button.interactable = true;
            }

            public void SetBlocked()
            {
                AvailableFront.SetActive(false);
                AvailableBack.SetActive(false);
                ResearchedFront.SetActive(false);
                NotEnoughFront.SetActive(true);
                PriceRoot.SetActive(true);
                Button.interactable = false;
            }
        }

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

        #endregion
    }
}
