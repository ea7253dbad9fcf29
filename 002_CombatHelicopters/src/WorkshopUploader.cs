/*
 * Creates and publishes a Steam Workshop item. CreateItem asks Steam for a new item, and its
 * callback stores the id and shows it. UpdateItem fills an update handle with title, description,
 * metadata, visibility, tags, content and preview, submits it and polls upload progress in a
 * coroutine. The call results are created in Start, and UpdateItem relies on the id that
 * OnCreateItem stores, so Start and then CreateItem's callback must come first. Pressing Space
 * also queries the current player count.
 */
using System.Collections;
using CombatHelicopters.WorldCommon.Steamworks;
using Steamworks;
using UnityEngine;
using UnityEngine.UI;

public class WorkshopUploader : MonoBehaviour
{
	public Text ItemIDText;

	AppId_t AppID;
	/// <summary>
	/// This keeps its default value until OnCreateItem assigns the id Steam returned.
	/// </summary>
	PublishedFileId_t ItemID;
	UGCUpdateHandle_t ItemUpdateHandle;

	CallResult<CreateItemResult_t> CreateItemCallback;
	CallResult<SubmitItemUpdateResult_t> SubmitItemCallback;
	CallResult<NumberOfCurrentPlayers_t> m_NumberOfCurrentPlayers;

	protected Callback<GameOverlayActivated_t> m_GameOverlayActivated;

	void Start() {
		Debug.Log("Initialized: " + SteamManager.Initialized);

		AppID = SteamUtils.GetAppID();

		// Each CallResult is kept in a field and re-armed with Set for every API call, which
		// routes the answer to the matching handler.
		CreateItemCallback = CallResult<CreateItemResult_t>.Create(OnCreateItem);
		SubmitItemCallback = CallResult<SubmitItemUpdateResult_t>.Create(OnSubmitItem);
		m_NumberOfCurrentPlayers = CallResult<NumberOfCurrentPlayers_t>.Create(OnNumberOfCurrentPlayers);

		m_GameOverlayActivated = Callback<GameOverlayActivated_t>.Create(OnGameOverlayActivated);
	}

	public void CreateItem() {
		var create = SteamUGC.CreateItem(AppID, EWorkshopFileType.k_EWorkshopFileTypeCommunity);
		CreateItemCallback.Set(create);

	}


	void OnCreateItem(CreateItemResult_t result, bool bIOFailure) {
		Debug.Log("Item create result: " + result.m_eResult + ", " + result.m_nPublishedFileId
				  + ", agreement: " + (result.m_bUserNeedsToAcceptWorkshopLegalAgreement ? "TRUE" : "FALSE")
				  + ", bool: " + bIOFailure
				 );
		// The id is stored and displayed whatever m_eResult reports.
		ItemID = result.m_nPublishedFileId;
		ItemIDText.text = ItemID.ToString();
	}

	public void UpdateItem() {
		ItemUpdateHandle = SteamUGC.StartItemUpdate(AppID, ItemID);

		// Using &= rather than && means every setter still runs after one fails, and the total is
		// true only if all of them returned true.
		bool setResult = true;
		setResult &= SteamUGC.SetItemTitle(ItemUpdateHandle, "Test item " + Random.Range(0, 10000));
		setResult &= SteamUGC.SetItemDescription(ItemUpdateHandle, "Test item created at " + System.DateTime.Now + ", dont look at this lol");
		setResult &= SteamUGC.SetItemMetadata(ItemUpdateHandle, "META KEKEKE: " + Random.Range(0, 1000));
		setResult &= SteamUGC.SetItemVisibility(ItemUpdateHandle, ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPublic);
		setResult &= SteamUGC.SetItemTags(ItemUpdateHandle, new System.Collections.Generic.List<string>() { "tag", "helloworld" });

		setResult &= SteamUGC.AddItemKeyValueTag(ItemUpdateHandle, "somekey", "somevalue1");
		setResult &= SteamUGC.AddItemKeyValueTag(ItemUpdateHandle, "somekey", "somevalue2");

		setResult &= SteamUGC.SetItemContent(ItemUpdateHandle, "D:/WorkshopTest/"); // path to the folder you want to upload
		setResult &= SteamUGC.SetItemPreview(ItemUpdateHandle, "D:/Preview.png"); // path to item preview

		Debug.Log("Setting total result: " + setResult);

		// The second argument is the change note sent with the submission.
		var sic = SteamUGC.SubmitItemUpdate(ItemUpdateHandle, "D:/workshop.txt"); // put the commit text


		SubmitItemCallback.Set(sic);

		StartCoroutine(CheckItemUpdate());
	}

	IEnumerator CheckItemUpdate() {
		float pauseTime = 0.5f;
		float elapsed = 0.0f;
		ulong bytesDone = 0;
		// Starting at 1 makes bytesDone differ from bytesTotal, so the loop is entered before the
		// first progress poll.
		ulong bytesTotal = 1; // avoid / 0

		// The loop keeps polling for at least 3 seconds (six polls 0.5 s apart) and then until
		// done equals total. For example, once Steam reports 0/0 after the sixth poll, the loop
		// stops.
		while (bytesDone != bytesTotal || elapsed < 3.0f) {
			SteamUGC.GetItemUpdateProgress(ItemUpdateHandle, out bytesDone, out bytesTotal);

			// This is integer math, so 250 bytes done of 1000 gives 25, and a total of 0 is
			// replaced by 1 to avoid dividing by zero.
			var percents = 100ul * bytesDone / (bytesTotal != 0 ? bytesTotal : 1);
			Debug.LogFormat("Update state: {0}/{1} [{2}%]", bytesDone, bytesTotal, percents);
			yield return new WaitForSeconds(pauseTime);
			elapsed += pauseTime;
		}
	}

	void OnSubmitItem(SubmitItemUpdateResult_t result, bool bIOFailure) {
		Debug.Log("SUBMIT: " + result.m_eResult + ", agreement: " + result.m_bUserNeedsToAcceptWorkshopLegalAgreement + ", b: " + bIOFailure);
	}

	void Update() {
		// Each Space press sends one asynchronous request, and its answer arrives in
		// OnNumberOfCurrentPlayers.
		if (Input.GetKeyDown(KeyCode.Space)) {
			var api = SteamUserStats.GetNumberOfCurrentPlayers();
			m_NumberOfCurrentPlayers.Set(api);

			Debug.Log("Called GetNumberOfCurrentPlayers()");
		}

	}

	void OnNumberOfCurrentPlayers(NumberOfCurrentPlayers_t pCallback, bool bIOFailure) {
		// m_bSuccess is a byte flag, and only a value of 1 without an IO failure counts as
		// success.
		if (pCallback.m_bSuccess != 1 || bIOFailure) {
			Debug.Log("There was an error retrieving the NumberOfCurrentPlayers.");
			return;
		}

		Debug.Log("The number of players playing your game: " + pCallback.m_cPlayers);
	}

	void OnGameOverlayActivated(GameOverlayActivated_t pCallback) {
		// Any non-zero m_bActive means the overlay has opened.
		if (pCallback.m_bActive != 0) {
			Debug.Log("Steam Overlay has been activated");
		} else {
			Debug.Log("Steam Overlay has been closed");
		}
	}
}
