/*
 * Visual cell for one helicopter in the tech tree. Init stores the helicopter ID and fills the
 * name, price, picture, class icon, armament slots, status and optional bureau header from
 * ProgressManager and the matching HelicopterInfo model, then wires the button to report that ID
 * through the given callback. The state queries read ProgressManager at each access, so calling
 * Init again redraws the cell from current progress.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class TreeNode : MonoBehaviour
{
    [SerializeField]
    private GameObject HeaderRoot;

    [SerializeField]
    private Text HeaderLabel;

    [SerializeField]
    private Image StatusBack;

    [SerializeField]
    private Text StatusLabel;

    [SerializeField]
    private GameObject PriceHolder;

    [SerializeField]
    private Image CurrencyIcon;

    [SerializeField]
    private Text PriceLabel;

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
    private Text HelicopterName;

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
    /// Set by Init; -1 until then.
    /// </summary>
    [SerializeField]
    private int HelicopterID = -1;

    /// <summary>
    /// These properties query ProgressManager on every read rather than caching, so each reflects
    /// progress at the moment Init evaluates it.
    /// </summary>
    private bool IsCompleted { get { return Singleton<ProgressManager>.Instance.IsHelicopterFullyPurchased(HelicopterID); } }

    private bool IsPurchased  { get { return Singleton<ProgressManager>.Instance.IsHelicopterOpen(HelicopterID); } }

    private bool HasItemsToResearch { get { return Singleton<ProgressManager>.Instance.IsHelicopterHaveItemsToPurchase(HelicopterID); } }

    private bool IsAvailableToUnlock { get { return Singleton<ProgressManager>.Instance.CanBuyHelicopter(HelicopterID); } }

    private bool IsModificationOpen(int helicopterID, int modificationIndex)
    {
        // Slot indices start at 0 while the query receives index plus one: slot 0 asks about
        // modification 1.
        return Singleton<ProgressManager>.Instance.IsModificationOpen(helicopterID, modificationIndex + 1);
    }

    public void Init(int helicopterID, int price, Action<int> callback, string bureauID = null)
    {
        HelicopterID = helicopterID;

        string name = Singleton<ProgressManager>.Instance.GetHelicopterName(HelicopterID);
        HelicopterName.text = Localization.Get(string.Format("Helicopter.Name.{0}", name), "# " + name);

        PriceLabel.text = price.ToString();

        HelicopterInfo helicopter = GetInfo();
        // Without model info the cell shows a placeholder picture and the first class icon and
        // leaves the ammo icons as they were.
        if(null == helicopter)
        {
            Debug.LogErrorFormat("TreeNode.GetInfo ERROR: info for helicopter with id='{0}' not found", HelicopterID);
            HelicopterImage.sprite = WIPSymbolIcon;
            TypeIcon.sprite = ClassIcons[0];
        }
        else
        {
            // An opened helicopter uses its passive icon and an unopened one its active icon.
            HelicopterImage.sprite = IsPurchased ? helicopter.iconPassive : helicopter.iconActive;
            // The combat class value indexes ClassIcons directly, so the array must follow that
            // enum's order.
            TypeIcon.sprite = ClassIcons[(int)helicopter.GetCombatClass()];

            int helicopterArmamentAmount = helicopter.armamentAmount;
            // Shows one ammo icon per armament slot, marked purchased when its modification is
            // open, and hides the rest; AmmoIcons must hold at least armamentAmount entries.
            for(int i = 0; i < helicopterArmamentAmount; ++i)
            {
                Image ammoIcon = AmmoIcons[i];
                if(IsModificationOpen(HelicopterID, i))
                {
                    ammoIcon.sprite = ArmamentIconPurchased;
                }
                else
                {
                    ammoIcon.sprite = ArmamentIconAvailable;
                }
                ammoIcon.gameObject.SetActiveWithTest(true);
            }
            for(int i = helicopterArmamentAmount, count = AmmoIcons.N(); i < count; ++i)
            {
                Image ammoIcon = AmmoIcons[i];
                ammoIcon.gameObject.SetActiveWithTest(false);
            }
        }

        // States are checked in priority order: fully purchased, then items left to research, then
        // available to unlock, else locked. A helicopter with items left to research that is also
        // buyable shows Research.
        if(IsCompleted)
        {
            StatusBack.gameObject.SetActiveWithTest(false);
            StatusLabel.text = Localization.Get("HelicoptersTree.Node.Purchased");
            HelicopterBack.sprite = HelicopterBackPurchased;
            ButtonImage.sprite = HelicopterBackPurchased;
            PriceHolder.SetActiveWithTest(false);
        }
        else if(HasItemsToResearch)
        {
            StatusBack.gameObject.SetActiveWithTest(true);
            StatusLabel.text = Localization.Get("HelicoptersTree.Node.Research");
            HelicopterBack.sprite = HelicopterBackCommon;
            ButtonImage.sprite = HelicopterBackCommon;
            PriceHolder.SetActiveWithTest(false);
        }
        else if(IsAvailableToUnlock)
        {
            StatusBack.gameObject.SetActiveWithTest(true);
            StatusLabel.text = Localization.Get("HelicoptersTree.Node.Available");
            HelicopterBack.sprite = HelicopterBackCommon;
            ButtonImage.sprite = HelicopterBackCommon;
            PriceHolder.SetActiveWithTest(true);
        }
        else
        {
            // Locked: no status text, but the price stays visible.
            StatusBack.gameObject.SetActiveWithTest(false);
            StatusLabel.text = string.Empty;
            HelicopterBack.sprite = HelicopterBackCommon;
            ButtonImage.sprite = HelicopterBackCommon;
            PriceHolder.SetActiveWithTest(true);
        }

        // A null or empty bureau ID hides the header; TreeView passes an empty one.
        if(string.IsNullOrEmpty(bureauID))
        {
            HeaderRoot.SetActiveWithTest(false);
        }
        else
        {
            HeaderLabel.text = Localization.Get(string.Format("HelicoptersTree.Bureau.{0}", bureauID));
            HeaderRoot.SetActiveWithTest(true);
        }

        // Clearing first keeps a reused node from firing callbacks left by an earlier Init.
        Button.onClick.RemoveAllListeners();
        Button.onClick.AddListener(() =>
        {
            // Reads the field at click time, so it reports the ID from the latest Init.
            callback(HelicopterID);
        });
    }

    /// <summary>
    /// Finds the HelicopterLoader model whose GameObject name equals the helicopter's name and
    /// returns its HelicopterInfo; returns null when the loader is missing or no model matches.
    /// </summary>
    private HelicopterInfo GetInfo()
    {
        if(null == HelicopterLoader.Ref)
        {
            Debug.LogError("TreeNode.GetInfo ERROR: HelicopterLoader.Ref is null");
        }
        else
        {
            string name = Singleton<ProgressManager>.Instance.GetHelicopterName(HelicopterID);
            foreach(GameObject helicopter in HelicopterLoader.Ref.helimodels)
            {
                if(helicopter.name == name)
                {
                    return helicopter.GetComponent<HelicopterInfo>();
                }
            }
        }
        return null;
    }

    private void OnDestroy()
    {
        Button.onClick.RemoveAllListeners();
    }
}
