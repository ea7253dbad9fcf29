/*
 * Keeps the local InventoryManager in step with the Steam inventory. Once the platform is
 * prepared, it requests all items and registers three Steam inventory callbacks. The result-ready
 * handler deletes local items whose Steam entry carries the removed flag, adds unlisted Steam
 * items, then destroys the result handle. The full-update handler makes the local list match Steam
 * by deleting items Steam no longer lists and adding new ones. A static helper reads an item
 * definition's name and large icon, and both requests and lookups are skipped when
 * GameSettings.SteamInventory is off.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CombatHelicopters.Client;
using CombatHelicopters.Enhanced.Common;
using CombatHelicopters.HUD;
using CombatHelicopters.Photon;
using JEM.Unity.Common;
using JetBrains.Annotations;
using Steamworks;
using UnityEngine;

namespace CombatHelicopters.WorldCommon.Managers
{
	public sealed class SteamInventoryManager : SystemSingleton<SteamInventoryManager>
	{
		#region Steam callbacks
		
		/// <summary>
		/// Kept in fields so the callback registrations stay referenced.
		/// </summary>
		private Callback<SteamInventoryResultReady_t> _steamInventoryResultReady;
		private Callback<SteamInventoryFullUpdate_t> _steamInventoryFullUpdate;
		private Callback<SteamInventoryDefinitionUpdate_t> _steamInventoryDefinitionUpdate;
		
		#endregion

		#region Init
		
		protected override IEnumerator OnPrepareBeforePhoton()
		{
			// Reserve.
			yield return null;
		}

		protected override IEnumerator OnPrepareAfterPlatform()
		{
			RefreshInventory();

			_steamInventoryResultReady = Callback<SteamInventoryResultReady_t>.Create(OnSteamInventoryResultReady);
			_steamInventoryFullUpdate = Callback<SteamInventoryFullUpdate_t>.Create(OnSteamInventoryFullUpdate);
			_steamInventoryDefinitionUpdate = Callback<SteamInventoryDefinitionUpdate_t>.Create(OnSteamInventoryDefinitionUpdate);
			
			yield return new WaitForEndOfFrame();
		}
		#endregion

		#region Internal Logic

		/// <summary>
		/// Handle of the latest all-items request or full update. It is set back to Invalid when
		/// the result-ready handler destroys that same handle.
		/// </summary>
		private SteamInventoryResult_t _lastFullUpdate = SteamInventoryResult_t.Invalid;

		public void RefreshInventory()
		{
			if (GameSettings.SteamInventory)
			{
				// GetAllItems only starts the request and stores its handle; the items arrive
				// later through the callbacks.
				bool result = SteamInventory.GetAllItems(out _lastFullUpdate);
				if (GameSettings.DebugModeBool)
					Debug.LogFormat("SteamInventoryManager.RefreshInventory - {0} -- {1}",
						result,
						SteamInventory.GetResultStatus(_lastFullUpdate));
			}
			else
			{
				if (GameSettings.DebugModeBool)
					Debug.LogFormat("SteamInventoryManager.RefreshInventory - GameSettings.SteamInventory is {0} -- not refreshing inventory",
						GameSettings.SteamInventory);
			}
		}
		
		#endregion

		#region Callbacks
		
		public class SteamItemPreviewInfo
		{
			public string NameInCurrentLanguage;
			public string IconLargeURL;
			public bool Problem;
		}
		
		/// <summary>
		/// Gets Steam item name and large icon URL.
		/// Returns null when Steam Inventory is disabled in game settings.
		/// </summary>
		/// <param name="itemDef">Steam item definition</param>  
		[CanBeNull]
		public static SteamItemPreviewInfo GetSteamItemDefinitionName([NotNull] string itemDef)
		{
			if (itemDef == null) { throw new ArgumentNullException(nameof(itemDef)); }
			
			if (!GameSettings.SteamInventory)
			{
				if (GameSettings.DebugModeBool)
					Debug.LogFormat("SteamInventoryManager.GetSteamItemDefinitionName - GameSettings.SteamInventory is {0} -- not getting item info",
						GameSettings.SteamInventory);
				return null;
			}
			
			// The id must be a decimal int, such as 100, or int.Parse throws FormatException.
			SteamItemDef_t iDef = new SteamItemDef_t(int.Parse(itemDef));
			// Russian players get the name_russian property, and everyone else gets the plain
			// name.
			string nameProperty = Localization.CurrentLanguage == "russian" ? "name_russian" : "name";
			const uint bufferSize = 2048;
			SteamItemPreviewInfo itemPreviewInfo = new SteamItemPreviewInfo();
			
			// Each lookup starts from its own copy of the 2048 size because the call takes it by
			// ref. A failed lookup sets Problem, but the object is still returned.
			uint bufSize1 = bufferSize;
			if (SteamInventory.GetItemDefinitionProperty(iDef, "icon_url_large", out string iconLargeURL, ref bufSize1)) 
				itemPreviewInfo.IconLargeURL = iconLargeURL;
			else
				itemPreviewInfo.Problem = true;

			uint bufSize2 = bufferSize;
			if (SteamInventory.GetItemDefinitionProperty(iDef, nameProperty, out string nameLocalized, ref bufSize2))
				itemPreviewInfo.NameInCurrentLanguage = nameLocalized;
			else
				itemPreviewInfo.Problem = true;

			return itemPreviewInfo; // Never null
		}
		
		/// <summary>
		/// System SteamInventoryResultReady callback function.
		/// Removes inventory items flagged as removed by Steam and adds Steam items that are not in the inventory yet.
		/// </summary>
		private void OnSteamInventoryResultReady(SteamInventoryResultReady_t callback)
		{
			if (GameSettings.DebugModeBool)
				Debug.LogFormat("SteamInventoryManager.OnSteamInventoryResultReady {0} - {1} -- {2}",
					SteamInventoryResultReady_t.k_iCallback,
					SteamInventory.GetResultStatus(callback.m_handle),
					callback.m_result);
			// Only successful results that belong to the local Steam user are applied; the handle
			// is destroyed either way.
			if (callback.m_result == EResult.k_EResultOK && SteamInventory.CheckResultSteamID(callback.m_handle, SteamUser.GetSteamID()))
			{
				bool result = false;
				SteamItemDetails_t[] dets = null;
				uint num = 0u;
				// This uses a two-call pattern: passing a null array asks only for the count in
				// num, and the second call fills an array of that size.
				if (SteamInventory.GetResultItems(callback.m_handle, null, ref num))
				{
					dets = new SteamItemDetails_t[num];
					result = SteamInventory.GetResultItems(callback.m_handle, dets, ref num);
				}
				if (result)
				{
					List<InventoryManager.Item> invItems = JEMSingletonBehaviour<InventoryManager>.GetInstance().Items;
					List<InventoryManager.Item> outdatedInvItems = new List<InventoryManager.Item>();
					foreach (InventoryManager.Item item in invItems)
					{
						bool itemFound = false;
						for (int i = 0, len = dets.N(); i < len; i++)
						{
							SteamItemDetails_t sItem = dets[i];
							if (item.ID != sItem.m_itemId.ToString()) continue;
							// 256 is the Steamworks removed flag, and a matched local item
							// carrying it is marked for deletion.
							if ((sItem.m_unFlags & 256) != 0)
								itemFound = true;
							// Swap-remove: the last entry is copied over the match and the array
							// shrinks by one. Each Steam entry therefore matches at most one local
							// item, and whatever is left over is new. For example, [A, B, C]
							// matching at index 0 becomes [C, B].
							if (i < (dets.Length - 1)) dets[i] = dets.Last();
							Array.Resize(ref dets, dets.Length - 1);
							break;
						}
						if (itemFound) outdatedInvItems.Add(item);
					}
					// Deletion runs after the loop so the list being enumerated is not changed
					// inside it.
					foreach (InventoryManager.Item item2 in outdatedInvItems)
					{
						JEMSingletonBehaviour<InventoryManager>.GetInstance().DelItem(item2.ID);
					}
					for (int j = 0, length = dets.N(); j < length; j++)
					{
						SteamItemDetails_t iDef = dets[j];
						// Leftover entries are added unless they carry the removed flag.
						if ((iDef.m_unFlags & 256) == 0U)
							JEMSingletonBehaviour<InventoryManager>.GetInstance().AddItem(iDef.m_itemId.ToString(), iDef.m_iDefinition.ToString());
					}
				}
			}
			// Forgets the stored handle if it is this one, so it never points at a destroyed
			// result.
			if (callback.m_handle == _lastFullUpdate) _lastFullUpdate = SteamInventoryResult_t.Invalid;
			SteamInventory.DestroyResult(callback.m_handle);
		}
		
		private void OnSteamInventoryFullUpdate(SteamInventoryFullUpdate_t callback)
		{
			if (GameSettings.DebugModeBool)
				Debug.LogFormat("SteamInventoryManager.OnSteamInventoryFullUpdate {0} - {1}",
					SteamInventoryFullUpdate_t.k_iCallback,
					SteamInventory.GetResultStatus(callback.m_handle));
			bool result = false;
			SteamItemDetails_t[] dets = null;
			uint num = 0u;
			if (SteamInventory.GetResultItems(callback.m_handle, null, ref num))
			{
				dets = new SteamItemDetails_t[num];
				result = SteamInventory.GetResultItems(callback.m_handle, dets, ref num);
			}
			if (result)
			{
				List<InventoryManager.Item> invItems = JEMSingletonBehaviour<InventoryManager>.GetInstance().Items;
				List<InventoryManager.Item> removeInvItems = new List<InventoryManager.Item>();
				foreach (InventoryManager.Item item in invItems)
				{
					bool itemFound = false;
					for (int i = 0, len = dets.N(); i < len; i++)
					{
						SteamItemDetails_t sItem = dets[i];
						if (item.ID != sItem.m_itemId.ToString()) continue;
						if (i < (dets.Length - 1)) dets[i] = dets.Last();
						Array.Resize(ref dets, dets.Length - 1);
						itemFound = true;
						break;
					}
					// Here any local item that Steam no longer lists is deleted; the removed flag
					// is not consulted.
					if (!itemFound) removeInvItems.Add(item);
				}
				foreach (InventoryManager.Item item2 in removeInvItems)
				{
					JEMSingletonBehaviour<InventoryManager>.GetInstance().DelItem(item2.ID);
				}
				for (int j = 0, length = dets.N(); j < length; j++)
				{
					SteamItemDetails_t item3 = dets[j];
					// Every leftover Steam entry is added as a new local item, keyed by item id
					// with its definition id.
					JEMSingletonBehaviour<InventoryManager>.GetInstance().AddItem(item3.m_itemId.ToString(), item3.m_iDefinition.ToString());
				}
			}
			// The handle is kept as the latest full update.
			_lastFullUpdate = callback.m_handle;
		}
		
		private static void OnSteamInventoryDefinitionUpdate(SteamInventoryDefinitionUpdate_t callback)
		{
			// Only logs, and only in debug mode.
			if (GameSettings.DebugModeBool)
				Debug.LogFormat("SteamInventoryManager.OnSteamInventoryDefinitionUpdate {0}",
					SteamInventoryDefinitionUpdate_t.k_iCallback);
		}
		#endregion

		protected override string SystemName { get; } = "STEAM INVENTORY";
	}
}
