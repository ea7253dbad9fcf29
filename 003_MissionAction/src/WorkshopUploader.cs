/*
 * Test harness for publishing a Workshop item through Steam's asynchronous calls. CreateItem asks
 * Steam for a new item and OnCreateItem stores its ID, which UpdateItem then fills in with title,
 * description, tags, content and preview before submitting; a coroutine logs upload progress while
 * OnSubmitItem logs the result. Pressing Space requests the current player count, and overlay open
 * and close events are logged. Start must run first, since it creates every call result and
 * callback the other methods use.
 */
using System;
using UnityEngine;
using System.Collections;
using Steamworks;
using SimpleJSON;
using UnityEngine.UI;
using System.Collections.Generic;

public class WorkshopUploader : MonoBehaviour
{
	public Text ItemIDText;

	AppId_t AppID;

	/// <summary>
	/// Zero until OnCreateItem runs, so UpdateItem only targets a real item after CreateItem has
	/// completed.
	/// </summary>
	PublishedFileId_t ItemID;
	UGCUpdateHandle_t ItemUpdateHandle;

	CallResult<CreateItemResult_t> CreateItemCallback;
	CallResult<SubmitItemUpdateResult_t> SubmitItemCallback;
	CallResult<NumberOfCurrentPlayers_t> m_NumberOfCurrentPlayers;

	protected Callback<GameOverlayActivated_t> m_GameOverlayActivated;

	void Start()
	{
		Debug.Log("Initialized: " + SteamManager.Initialized);

		AppID = SteamUtils.GetAppID();

		CreateItemCallback = CallResult<CreateItemResult_t>.Create(OnCreateItem);
		SubmitItemCallback = CallResult<SubmitItemUpdateResult_t>.Create(OnSubmitItem);
		m_NumberOfCurrentPlayers = CallResult<NumberOfCurrentPlayers_t>.Create(OnNumberOfCurrentPlayers);

		m_GameOverlayActivated = Callback<GameOverlayActivated_t>.Create(OnGameOverlayActivated);
	}

	public void CreateItem()
	{
		var res = SteamUGC.CreateItem(AppID, EWorkshopFileType.k_EWorkshopFileTypeCommunity);

		// Binding the call handle routes Steam's reply to OnCreateItem when callbacks are run.
		CreateItemCallback.Set(res);
	}

	void OnCreateItem(CreateItemResult_t result, bool b)
	{
		Debug.Log("Item create result: " + result.m_eResult + ", " + result.m_nPublishedFileId + ", agreement: " + (result.m_bUserNeedsToAcceptWorkshopLegalAgreement ? "TRUE" : "FALSE")+", bool: "+b);
		ItemID = result.m_nPublishedFileId;
		ItemIDText.text = ItemID.ToString();
	}

	public void UpdateItem()
	{
		ItemUpdateHandle = SteamUGC.StartItemUpdate(AppID, ItemID);

		// Starts true and is ANDed with each setter's result, so it ends false if any single
		// setter failed; the update is submitted either way.
		bool b = true;

		b &= SteamUGC.SetItemTitle(ItemUpdateHandle, "Test item " + UnityEngine.Random.Range(0, 10000));
		b &= SteamUGC.SetItemDescription(ItemUpdateHandle, "Test item created at " + DateTime.Now+", dont look at this lol");
		b &= SteamUGC.SetItemMetadata(ItemUpdateHandle, "META KEKEKE: "+UnityEngine.Random.Range(0,1000));
		b &= SteamUGC.SetItemVisibility(ItemUpdateHandle, ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPublic);
		b &= SteamUGC.SetItemTags(ItemUpdateHandle, new List<string>() { "tag", "helloworld" });
		b &= SteamUGC.AddItemKeyValueTag(ItemUpdateHandle, "somekey", "somevalue1");
		b &= SteamUGC.AddItemKeyValueTag(ItemUpdateHandle, "somekey", "somevalue2");
		b &= SteamUGC.SetItemContent(ItemUpdateHandle, @"D:/WorkshopTest/");
		b &= SteamUGC.SetItemPreview(ItemUpdateHandle, "D:/Preview.png");

		Debug.Log("Setting total result: " + b);

		// The string passed here is the change note attached to this update.
		var res = SteamUGC.SubmitItemUpdate(ItemUpdateHandle, @"D:/workshop.txt");

		SubmitItemCallback.Set(res);

		StartCoroutine(CheckItemUpdate());
	}

	IEnumerator CheckItemUpdate()
	{
		float interval = 0.5f;
		float totalTime = 0f;
		ulong punBytesProcessed = 0;
		// Starting at 0 of 1 makes the first check differ, so the loop is entered.
		ulong punBytesTotal = 1;
		// Polling continues every 0.5 seconds until processed equals total and at least 3 seconds
		// have passed, e.g. an already finished upload is still polled six times.
		while (punBytesProcessed != punBytesTotal || totalTime<3f)
		{
			SteamUGC.GetItemUpdateProgress(ItemUpdateHandle, out punBytesProcessed, out punBytesTotal);
			// A total of 0 is replaced by 1 to avoid dividing by zero; e.g. 50 of 200 bytes gives
			// 100*50/200 = 25.
			ulong percent = (100*punBytesProcessed/(punBytesTotal==0 ? 1:punBytesTotal));

			Debug.Log(	string.Format("Update state: {0}/{1} [{2}%]", punBytesProcessed, punBytesTotal, percent));
			yield return new WaitForSeconds(interval);
			totalTime += interval;
		}
	}

	void OnSubmitItem(SubmitItemUpdateResult_t result, bool b)
	{
		Debug.Log("SUBMIT: " + result.m_eResult + ", agreement: " + result.m_bUserNeedsToAcceptWorkshopLegalAgreement + ", b: " + b);
	}

	void Update()
	{
		if (Input.GetKeyDown(KeyCode.Space))
		{
			SteamAPICall_t querry = SteamUserStats.GetNumberOfCurrentPlayers();

			m_NumberOfCurrentPlayers.Set(querry);

			Debug.Log("Called GetNumberOfCurrentPlayers()");
		}
	}

	void OnNumberOfCurrentPlayers(NumberOfCurrentPlayers_t pCallback, bool bIOFailure)
	{
		// m_bSuccess is a byte flag where 1 means success, and an IO failure is reported as an
		// error as well.
		if(pCallback.m_bSuccess!=1 || bIOFailure)
		{
			Debug.Log("There was an error retrieving the NumberOfCurrentPlayers.");
		}
		else
		{
			Debug.Log("The number of players playing your game: " + pCallback.m_cPlayers);
		}
	}
	void OnGameOverlayActivated(GameOverlayActivated_t pCallback)
	{
		// Any non-zero m_bActive means the overlay opened.
		if (pCallback.m_bActive != 0)
		{
			Debug.Log("Steam Overlay has been activated");
		}
		else
		{
			Debug.Log("Steam Overlay has been closed");
		}
	}
}
