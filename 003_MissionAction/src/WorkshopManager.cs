/*
 * Collects the player's subscribed Workshop items into WorkshopItem objects and also sends an
 * asynchronous query for the same subscriptions, whose results are logged when Steam answers. The
 * call result is created in OnEnable, so LoadItems must run after the component is enabled; the
 * query handle is kept in a field because OnTest reads metadata through it.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using Steamworks;

public class WorkshopManager : Singleton<WorkshopManager>
{
	private List<WorkshopItem> Items = new List<WorkshopItem>();

	CallResult<SteamUGCQueryCompleted_t> testRes;

	void OnEnable()
	{
		testRes = CallResult<SteamUGCQueryCompleted_t>.Create(OnTest);
	}

	UGCQueryHandle_t query;

	public void LoadItems()
	{
		Items.Clear();
		uint num = SteamUGC.GetNumSubscribedItems();

		// The count fetched above sizes the array, and the same count bounds how many IDs are
		// copied into it.
		PublishedFileId_t[] published = new PublishedFileId_t[num];
		SteamUGC.GetSubscribedItems(published, num);

		foreach (var item in published)
		{
			WorkshopItem workshopItem = new WorkshopItem(item);
			Items.Add(workshopItem);
		}

		var playerID = SteamUser.GetSteamID();
		var account = playerID.GetAccountID();
		var appID = SteamUtils.GetAppID();

		// Requests page 1 of the subscribed list, usable-in-game items only, oldest first, with
		// this app as the consumer and no creator app.
		query =
		SteamUGC.CreateQueryUserUGCRequest(
			account, EUserUGCList.k_EUserUGCList_Subscribed, EUGCMatchingUGCType.k_EUGCMatchingUGCType_UsableInGame,
			EUserUGCListSortOrder.k_EUserUGCListSortOrder_CreationOrderAsc, AppId_t.Invalid, appID, 1);

		SteamAPICall_t handle = SteamUGC.SendQueryUGCRequest(query);
		testRes.Set(handle);
	}

	void OnTest(SteamUGCQueryCompleted_t pCallback, bool bIOFailure)
	{
		Debug.Log("Callback: " + pCallback +", " +pCallback.m_unNumResultsReturned);

		SteamUGCDetails_t outDetails;
		string metadata;
		for (uint i = 0; i < pCallback.m_unNumResultsReturned; i++)
		{
			SteamUGC.GetQueryUGCResult(pCallback.m_handle, i, out outDetails);
			Debug.Log(outDetails);

			// Metadata is read into a buffer of at most 1000 characters.
			SteamUGC.GetQueryUGCMetadata(query, i, out metadata, 1000);
			Debug.Log(metadata);
		}

	}
}
