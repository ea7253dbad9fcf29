/*
 * Singleton that rebuilds its list of subscribed Workshop items and then sends an asynchronous
 * query for the user's subscribed items. When Steam answers, it logs each result's details and
 * metadata. The call result is created in OnEnable, so LoadItems has to run after the component is
 * enabled.
 */
using System.Collections.Generic;
using UnityEngine;
using JEM.Unity.Common;
using Steamworks;

public sealed class WorkshopManager : JEMSingletonBehaviour<WorkshopManager>
{
	List<WorkshopItem> Items = new List<WorkshopItem>();
	CallResult<SteamUGCQueryCompleted_t> testRes;

	UGCQueryHandle_t query;

	protected override void OnAwake() {
	}

	void OnEnable() {
		testRes = CallResult<SteamUGCQueryCompleted_t>.Create(OnTest);
	}

	public void LoadItems() {
		Items.Clear();

		// The array is sized to the current subscription count, and numItems is the count Steam
		// actually filled, which bounds the loop.
		var installedItems = new PublishedFileId_t[SteamUGC.GetNumSubscribedItems()];
		int numItems = (int)SteamUGC.GetSubscribedItems(installedItems, (uint)installedItems.Length);

		for (int i = 0; i < numItems; i++) {
			WorkshopItem item = new WorkshopItem(installedItems[i]);
			Items.Add(item);
		}

		var acc = SteamUser.GetSteamID().GetAccountID();
		var app = SteamUtils.GetAppID();

		// The last argument is the page number, and Steam numbers these pages from 1.
		query = SteamUGC.CreateQueryUserUGCRequest(acc, EUserUGCList.k_EUserUGCList_Subscribed, EUGCMatchingUGCType.k_EUGCMatchingUGCType_UsableInGame, EUserUGCListSortOrder.k_EUserUGCListSortOrder_CreationOrderAsc, AppId_t.Invalid, app, 1);
		var queryCall = SteamUGC.SendQueryUGCRequest(query);

		testRes.Set(queryCall);
	}

	void OnTest(SteamUGCQueryCompleted_t pCallback, bool bIOFailure) {
		Debug.Log("Callback: " + pCallback + ", " + pCallback.m_unNumResultsReturned);


		for (uint i = 0; i < pCallback.m_unNumResultsReturned; i++) {
			SteamUGCDetails_t details;
			SteamUGC.GetQueryUGCResult(pCallback.m_handle, i, out details);
			Debug.Log(details);

			string meta;
			// Metadata is read through the handle that LoadItems stored in query, and 1000 is the
			// buffer size for the text.
			SteamUGC.GetQueryUGCMetadata(query, i, out meta, 1000);

			Debug.Log(meta);
		}
	}
}
