/*
 * Mirrors the player's Steam inventory into InventoryManager.Instance when
 * GameSettings.SteamInventory is on. RefreshInventory asks Steam for all items and keeps the
 * returned handle. Full-update callbacks replace the local list: they delete local items Steam no
 * longer reports and add the rest. Other ready results delete matching items flagged as removed
 * and add the items they haven't seen. GetSteamItemDefinitionName separately reads an item
 * definition's icon URL and localized name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Steamworks;
using UnityEngine;
using UnityEngine.Networking;

public class SteamInventoryManager : Singleton<SteamInventoryManager>
{
	/// <summary>
	/// These three numbers appear only in the log messages of the matching callbacks.
	/// </summary>
	private const int kResultSource = 4700;

	private const int kFullUpdateSource = 4701;

	private const int kDefinitionUpdateSource = 4702;

    private Callback<SteamInventoryResultReady_t> SteamInventoryResultReady { get; set; }
    private Callback<SteamInventoryFullUpdate_t> SteamInventoryFullUpdate { get; set; }
    private Callback<SteamInventoryDefinitionUpdate_t> SteamInventoryDefinitionUpdate { get; set; }

    /// <summary>
    /// Handle of the latest full inventory result; Invalid when none is held, and reset when
    /// OnSteamInventoryResultReady destroys that handle.
    /// </summary>
    private SteamInventoryResult_t LastFullUpdate = SteamInventoryResult_t.Invalid;

    /// <summary>
    /// Does nothing while GameSettings.SteamInventory is off; otherwise GetAllItems writes the
    /// request handle into LastFullUpdate and the items arrive later through the callbacks.
    /// </summary>
    public void RefreshInventory()
    {
        if (GameSettings.SteamInventory)
        {
            bool success = SteamInventory.GetAllItems(out this.LastFullUpdate);
        }
    }

    private IEnumerator Start()
    {
        yield return new WaitUntil(() => SteamManager.Initialized);

        this.RefreshInventory();

        this.SteamInventoryResultReady = Callback<SteamInventoryResultReady_t>.Create(this.OnSteamInventoryResultReady);
        this.SteamInventoryFullUpdate = Callback<SteamInventoryFullUpdate_t>.Create(this.OnSteamInventoryFullUpdate);
        this.SteamInventoryDefinitionUpdate = Callback<SteamInventoryDefinitionUpdate_t>.Create(this.OnSteamInventoryDefinitionUpdate);
    }

    public class SteamItemPreviewInfo
    {
        public string NameInCurrentLanguage;

        public string IconLargeURL;

        public bool Problem;
    }

    /// <summary>
    /// Returns null when the inventory feature is off. Otherwise it returns an info object whose
    /// Problem flag is true if either property read failed; the failed field stays null while the
    /// other may still be filled.
    /// </summary>
    public SteamInventoryManager.SteamItemPreviewInfo GetSteamItemDefinitionName(string itemDef)
    {
        if (!GameSettings.SteamInventory)
        {
            Debug.LogFormat("SteamInventoryManager.GetSteamItemDefinitionName - GameSettings.SteamInventory is {0} -- not getting item info", GameSettings.SteamInventory);
            return null;
        }

        // itemDef must be a decimal integer string: "1001" becomes SteamItemDef_t(1001), and
        // int.Parse throws on anything else.
        int id = int.Parse(itemDef);
        string nameKeyCurrentLanguage = "name";

        // Only Russian has its own name key; every other language reads the plain name property.
        if (Localization.CurrentLanguage == "russian")
        {
            nameKeyCurrentLanguage = "name_russian";
        }

        SteamItemDef_t steam_item_def = new SteamItemDef_t(id);

        SteamInventoryManager.SteamItemPreviewInfo info = new SteamInventoryManager.SteamItemPreviewInfo();

        string icon_url_large;
        uint max_icon_url_large_length = (uint)1024 * 2;
        if (SteamInventory.GetItemDefinitionProperty(steam_item_def, "icon_url_large", out icon_url_large, ref max_icon_url_large_length))
        {
            info.IconLargeURL = icon_url_large;
        }
        else
        {
            info.Problem = true;
        }

        string name_value;
        uint name_value_length = (uint)1024 * 2;
        if (SteamInventory.GetItemDefinitionProperty(steam_item_def, nameKeyCurrentLanguage, out name_value, ref name_value_length))
        {
            info.NameInCurrentLanguage = name_value;
        }
        else
        {
            info.Problem = true;
        }

        return info;
    }

    private void OnSteamInventoryResultReady(SteamInventoryResultReady_t callback)
    {
        Debug.LogFormat("SteamInventoryManager.OnSteamInventoryResultReady {0} - {1} -- {2}", kResultSource, SteamInventory.GetResultStatus(callback.m_handle), callback.m_result);

        if (callback.m_result == EResult.k_EResultOK)
        {
            CSteamID steam_id = SteamUser.GetSteamID();
            // Results owned by someone other than the local user are skipped, but they are still
            // destroyed below.
            if (SteamInventory.CheckResultSteamID(callback.m_handle, steam_id))
            {
                bool success = false;
                SteamItemDetails_t[] item_details = null;
                uint size = 0;
                // The first call, with a null array, only reports the item count into size; the
                // second fills an array of that size.
                if (SteamInventory.GetResultItems(callback.m_handle, null, ref size))
                {
                    item_details = new SteamItemDetails_t[size];
                    success = SteamInventory.GetResultItems(callback.m_handle, item_details, ref size);
                }

                if (success)
                {
                    var inventory_items = InventoryManager.Instance.Items;

                    List<InventoryManager.Item> to_del = new List<InventoryManager.Item>();
                    // Each local item is matched by ID against the returned details. A matched
                    // detail is taken out of the array whether or not it is flagged removed, so
                    // the add loop below only sees details with no local counterpart.
                    foreach (InventoryManager.Item item in inventory_items)
                    {
                        bool found = false;
                        for (int i = 0, e = item_details.N(); i < e; ++i)
                        {
                            SteamItemDetails_t detail = item_details[i];
                            if (item.ID == detail.m_itemId.ToString())
                            {
                                ESteamItemFlags flags = (ESteamItemFlags)detail.m_unFlags;

                                // A match carrying the removed flag marks the local item for
                                // deletion; a match without it leaves the local item as it is.
                                if ((flags & ESteamItemFlags.k_ESteamItemRemoved) != 0)
                                {
                                    //flags == ESteamItemFlags.k_ESteamItemRemoved - it's actually removed
                                    found = true;
                                }

                                //swap remove
                                if (i < item_details.Length - 1)
                                {
                                    // The last element overwrites slot i and the array shrinks by
                                    // one, so [A, B, C] with A matched becomes [C, B]. Order is
                                    // lost, which is harmless because the loop breaks right after.
                                    item_details[i] = item_details.Last();
                                }
                                Array.Resize(ref item_details, item_details.Length - 1);
                                break;
                            }
                        }
                        if (found)
                        {
                            to_del.Add(item);
                        }
                    }

                    // Deletion waits until the scan above has finished enumerating
                    // InventoryManager's items.
                    foreach (InventoryManager.Item item in to_del)
                    {
                        InventoryManager.Instance.DelItem(item.ID);
                    }

                    for (int i = 0, e = item_details.N(); i < e; ++i)
                    {
                        SteamItemDetails_t detail = item_details[i];

                        ESteamItemFlags flags = (ESteamItemFlags)detail.m_unFlags;

                        // Leftover details flagged removed are skipped; the rest are added with
                        // item ID and definition ID as strings.
                        if ((flags & ESteamItemFlags.k_ESteamItemRemoved) == 0)
                        {
                            InventoryManager.Instance.AddItem(detail.m_itemId.ToString(), detail.m_iDefinition.ToString());
                        }
                    }
                }
            }
        }

        // Clears the stored handle before it is destroyed so LastFullUpdate never names a
        // destroyed result.
        if (callback.m_handle == LastFullUpdate)
        {
            LastFullUpdate = SteamInventoryResult_t.Invalid;
        }

        // Every ready result is destroyed here, failed ones included.
        SteamInventory.DestroyResult(callback.m_handle);
    }

    /// <summary>
    /// A full update is treated as the whole inventory: local items absent from it are deleted and
    /// each unmatched entry is added, with no removed-flag check.
    /// </summary>
    private void OnSteamInventoryFullUpdate(SteamInventoryFullUpdate_t callback)
    {
        Debug.LogFormat("SteamInventoryManager.OnSteamInventoryFullUpdate {0} - {1}", kFullUpdateSource, SteamInventory.GetResultStatus(callback.m_handle));

        bool success = false;
        SteamItemDetails_t[] item_details = null;
        uint size = 0;
        if (SteamInventory.GetResultItems(callback.m_handle, null, ref size))
        {
            item_details = new SteamItemDetails_t[size];
            success = SteamInventory.GetResultItems(callback.m_handle, item_details, ref size);
        }

        if(success)
        {
            var inventory_items = InventoryManager.Instance.Items;

            List<InventoryManager.Item> to_del = new List<InventoryManager.Item>();
            foreach (InventoryManager.Item item in inventory_items)
            {
                bool found = false;
                for (int i = 0, e = item_details.N(); i < e; ++i)
                {
                    SteamItemDetails_t detail = item_details[i];
                    if (item.ID == detail.m_itemId.ToString())
                    {
                        //swap remove
                        if (i < item_details.Length - 1)
                        {
                            item_details[i] = item_details.Last();
                        }
                        Array.Resize(ref item_details, item_details.Length - 1);
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    to_del.Add(item);
                }
            }

            foreach (InventoryManager.Item item in to_del)
            {
                InventoryManager.Instance.DelItem(item.ID);
            }

            for (int i = 0, e = item_details.N(); i < e; ++i)
            {
                SteamItemDetails_t detail = item_details[i];
                InventoryManager.Instance.AddItem(detail.m_itemId.ToString(), detail.m_iDefinition.ToString());
            }
        }

        // The handle is kept here rather than destroyed; it is cleared only if
        // OnSteamInventoryResultReady later destroys the same handle.
        this.LastFullUpdate = callback.m_handle;
    }

    private void OnSteamInventoryDefinitionUpdate(SteamInventoryDefinitionUpdate_t callback)
    {
        Debug.LogFormat("SteamInventoryManager.OnSteamInventoryDefinitionUpdate {0}", kDefinitionUpdateSource);
	}
}
