/*
 * Renders one helicopter cell of the tech tree UI. Init takes the helicopter's ID, price and click
 * callback, then finds its display info by matching the progress-manager name against the loaded
 * helicopter collection. From that it fills in icons, armament markers, status text, backgrounds,
 * price and the bureau header. Status flags are read live from ProgressManager, so Init must be
 * called again after progress changes to update the cell.
 */
using System;
using CombatHelicopters.Common;
using CombatHelicopters.HUD;
using CombatHelicopters.WorldCommon.Managers;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using JEM.Unity.Common;

public class TreeNode : MonoBehaviour
{
    [SerializeField]
    private int HelicopterID = -1;

    [SerializeField]
	private GameObject HeaderRoot;

    [SerializeField]
	private Text HeaderLabel;

    [SerializeField]
	private Image StatusBack;

    [SerializeField]
	private TextMeshProUGUI StatusLabel;

    [SerializeField]
	private GameObject PriceHolder;

    [SerializeField]
	private Image CurrencyIcon;

    [SerializeField]
	private TextMeshProUGUI PriceLabel;

    [SerializeField]
	private Image TypeIcon;

    [SerializeField]
	private Button Button;

    [SerializeField]
	private Image ButtonImage;

    [SerializeField]
	private Image HelicopterImage;

    [SerializeField]
	private Image HelicopterBack;

    [SerializeField]
	private TextMeshProUGUI HelicopterName;

    [SerializeField]
    private Image[] AmmoIcons;

    [SerializeField]
    private Sprite[] ClassIcons;

    [SerializeField]
	private Sprite ArmamentIconPurchased;

    [SerializeField]
	private Sprite ArmamentIconAvailable;

    [SerializeField]
    private Sprite HelicopterBackPurchased;

    [SerializeField]
    private Sprite HelicopterBackCommon;

    [SerializeField]
    private Sprite WIPSymbolIcon;

    /// <summary>
    /// Each of these four flags queries ProgressManager again on every access, and Init reads them
    /// in a fixed priority order.
    /// </summary>
    private bool IsCompleted => ProgressManager.GetInstance().IsHelicopterFullyPurchased(HelicopterID);

    private bool IsPurchased => ProgressManager.GetInstance().IsHelicopterOpen(HelicopterID);

    private bool HasItemsToResearch => ProgressManager.GetInstance().IsHelicopterHaveItemsToPurchase(HelicopterID);

    private bool IsAvailableToUnlock => ProgressManager.GetInstance().CanBuyHelicopter(HelicopterID);

    private void OnDestroy()
    {
        Button.onClick.RemoveAllListeners();
    }

    public void Init(in int helicopterID, in int price, Action<int> callback, in string bureauID = null)
    {
        HelicopterID = helicopterID;
        var helicopterName = ProgressManager.GetInstance().GetHelicopterName(HelicopterID);
        HelicopterName.text = Localization.Get("Helicopter.Name." + helicopterName, "# " + helicopterName);
        PriceLabel.text = price.ToString();
        var info = GetInfo();
        // Without info, the cell shows a placeholder sprite and the first class icon, and the
        // armament icons are left as they were.
        if (info == null)
        {
            Debug.LogErrorFormat("TreeNode.GetInfo ERROR: info for helicopter with id='{0}' not found", HelicopterID);

            HelicopterImage.sprite = WIPSymbolIcon;
            TypeIcon.sprite = ClassIcons[0];
        }
        else
        {
            // An opened helicopter gets IconPassive and a locked one gets IconActive.
            HelicopterImage.sprite = IsPurchased
                ? info.IconPassive
                : info.IconActive;
            // ClassIcons must have an entry for every CombatClass value, indexed by that value's
            // number.
            TypeIcon.sprite = ClassIcons[(int)info.CombatClass];

            // AmmoIcons must hold at least ArmamentAmount entries; the first that many are shown
            // and the rest are hidden. For example, with 2 armaments and 4 icons, icons 0 and 1
            // show the purchased or available sprite, and icons 2 and 3 are hidden.
            var ammoTypesCount = info.ArmamentAmount;
            for (var modificationIndex = 0; modificationIndex < ammoTypesCount; modificationIndex++)
            {
                var ammoIcon = AmmoIcons[modificationIndex];
                if (IsModificationOpen(HelicopterID, modificationIndex))
                {
                    ammoIcon.sprite = ArmamentIconPurchased;
                }
                else
                {
                    ammoIcon.sprite = ArmamentIconAvailable;
                }
                ammoIcon.gameObject.SetActive(true);
            }

            for (var modificationIndex = ammoTypesCount; modificationIndex < AmmoIcons.N(); modificationIndex++)
            {
                AmmoIcons[modificationIndex].gameObject.SetActive(false);
            }
        }

        // States are checked in priority order: fully purchased, then open with items to research,
        // then purchasable, and otherwise locked. Only the last two states show the price.
        if (IsCompleted)
        {
            StatusBack.gameObject.SetActive(false);
            StatusLabel.text = Localization.Get("HelicoptersTree.Node.Purchased");
            
            HelicopterBack.sprite = HelicopterBackPurchased;

            ButtonImage.sprite = HelicopterBackPurchased;

            PriceHolder.SetActive(false);
        }
        else if (HasItemsToResearch)
        {
            StatusBack.gameObject.SetActive(true);
            StatusLabel.text = Localization.Get("HelicoptersTree.Node.Research");
            
            HelicopterBack.sprite = HelicopterBackCommon;
            
            ButtonImage.sprite = HelicopterBackCommon;

            PriceHolder.SetActive(false);
        }
        else if (IsAvailableToUnlock)
        {
            StatusBack.gameObject.SetActive(true);
            StatusLabel.text = Localization.Get("HelicoptersTree.Node.Available");
            
            HelicopterBack.sprite = HelicopterBackCommon;
            
            ButtonImage.sprite = HelicopterBackCommon;

            PriceHolder.SetActive(true);
        }
        else
        {
            // A locked cell shows no status badge or text, but its price stays visible.
            StatusBack.gameObject.SetActive(false);
            StatusLabel.text = string.Empty;
            
            HelicopterBack.sprite = HelicopterBackCommon;
            
            ButtonImage.sprite = HelicopterBackCommon;

            PriceHolder.SetActive(true);
        }

        // TreeView always passes an empty string here, so in that view the header is hidden.
        if (string.IsNullOrEmpty(bureauID))
        {
            HeaderRoot.SetActive(false);
        }
        else
        {
            HeaderLabel.text = Localization.Get("HelicoptersTree.Bureau." + bureauID);
            HeaderRoot.SetActive(true);
        }

        // Clearing first stops repeated Init calls from stacking listeners. The lambda reads the
        // HelicopterID field at click time, so it reports the ID set by the latest Init.
        Button.onClick.RemoveAllListeners();
        Button.onClick.AddListener(() => { callback(HelicopterID); });
    }

    /// <summary>
    /// Finds the helicopter prefab whose object name equals the progress-manager name for this ID
    /// and returns its EnhancedHelicopterInfo. It logs and returns null when the loader is missing,
    /// and returns null when no name matches.
    /// </summary>
    [CanBeNull]
    private EnhancedHelicopterInfo GetInfo()
    {
        if (HelicopterLoader.Instance == null)
        {
            Debug.LogError("TreeNode.GetInfo ERROR: HelicopterLoader.Ref is null");
        }
        else
        {
            var helicopterName = ProgressManager.Instance.GetHelicopterName(HelicopterID);
            foreach (var helicopter in HelicopterLoader.HelicopterCollection.Helicopters)
            {
                if (helicopter.name == helicopterName)
                {
                    return helicopter.GetComponent<EnhancedHelicopterInfo>();
                }
            }
        }

        return null;
    }
    
    /// <summary>
    /// Icon indices start at 0, but the progress manager is asked with the index plus one, so icon
    /// 0 checks modification 1.
    /// </summary>
    private static bool IsModificationOpen([NonNegativeValue] in int helicopterID, [NonNegativeValue] in int modificationIndex)
    {
        return ProgressManager.GetInstance().IsModificationOpen(helicopterID, modificationIndex+1);
    }
}
