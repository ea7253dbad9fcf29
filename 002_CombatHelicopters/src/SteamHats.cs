/*
 * Logs the local user's Steam inventory and item definitions once Steamworks is up, and keeps
 * logging inventory results as Steam reports them. Start waits for SteamManager.Initialized,
 * registers three callbacks, logs all owned items and every definition ID, loads definitions,
 * reads two properties of definition 2, and requests one generated item of that definition. The
 * result-ready and full-update callbacks pass their result handle to PrintResultItems, which logs
 * each item in it. The definition-update callback only logs that it fired.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CombatHelicopters.WorldCommon.Steamworks;

public class SteamHats : MonoBehaviour
{
	protected Steamworks.Callback<Steamworks.SteamInventoryResultReady_t>     SteamInventoryResultReady;
	protected Steamworks.Callback<Steamworks.SteamInventoryFullUpdate_t>      SteamInventoryFullUpdate;
	protected Steamworks.Callback<Steamworks.SteamInventoryDefinitionUpdate_t> SteamInventoryDefinitionUpdate;


    private IEnumerator Start()
	{
		// Wait until steamworks is initialized.
		yield return new WaitUntil(() => SteamManager.Initialized);

		// Register steamworks callbacks.
		SteamInventoryResultReady    = Steamworks.Callback<Steamworks.SteamInventoryResultReady_t>.Create    (OnSteamInventoryResultReady);
		SteamInventoryFullUpdate     = Steamworks.Callback<Steamworks.SteamInventoryFullUpdate_t>.Create     (OnSteamInventoryFullUpdate);
		SteamInventoryDefinitionUpdate = Steamworks .Callback<Steamworks.SteamInventoryDefinitionUpdate_t>.Create(OnSteamInventoryDefinitionUpdate);

		// These requests run only after the callbacks above are registered, so results they
		// trigger can reach the handlers.
		GetAllItems();
		GetItemDefinitionIDs();

		bool inventoryLoadResult = Steamworks.SteamInventory.LoadItemDefinitions();
		Debug.LogFormat("GetItemDefinitionProperty status={0}", inventoryLoadResult);

		string pchPropertyName  = "name";
		// Only the length of this literal matters: the parameter is out, so its contents are
		// replaced, and its 15 characters become the buffer size passed by ref. The size as the
		// call leaves it is logged.
		string pchValueBuffer   = "000000000000000";
		uint   punValueBufferSize = (uint)pchValueBuffer.Length;
 		bool getPropresult = Steamworks.SteamInventory.GetItemDefinitionProperty(new Steamworks.SteamItemDef_t(2), pchPropertyName, out pchValueBuffer, ref punValueBufferSize);
		Debug.LogFormat("GetItemDefinitionProperty status={0} pchPropertyName={1} pchValueBuffer={2} punValueBufferSize={3}", getPropresult, pchPropertyName, pchValueBuffer, punValueBufferSize);

		pchPropertyName = "display_type";
		// The buffer and size are reset before the second read because the first call replaced the
		// string and may have changed the size.
		pchValueBuffer  = "000000000000000";
		punValueBufferSize = (uint)pchValueBuffer.Length;
 		getPropresult = Steamworks.SteamInventory.GetItemDefinitionProperty(new Steamworks.SteamItemDef_t(2), pchPropertyName, out pchValueBuffer, ref punValueBufferSize);
		Debug.LogFormat("GetItemDefinitionProperty status={0} pchPropertyName={1} pchValueBuffer={2} punValueBufferSize={3}", getPropresult, pchPropertyName, pchValueBuffer, punValueBufferSize);

		Steamworks.SteamInventoryResult_t outResult;
		Steamworks.SteamItemDef_t[] defs = { new Steamworks.SteamItemDef_t(2) };
		uint[] quantities = { 1 };
		// Asks for one item of definition 2; the final 1 is the length of both arrays. The handle
		// is destroyed right after its status is logged.
		bool generatedResult = Steamworks.SteamInventory.GenerateItems(out outResult, defs, quantities, 1);
        Debug.LogFormat("GetItemDefinitionProperty status={0} result={1}", generatedResult, Steamworks.SteamInventory.GetResultStatus(outResult));
		Steamworks.SteamInventory.DestroyResult(outResult);
	}


	private void PrintResultItems(Steamworks.SteamInventoryResult_t result)
    {
        const int                 MaxHats  = 100;
        Steamworks.SteamItemDetails_t[] details  = new Steamworks.SteamItemDetails_t[MaxHats];
        // hatsCount goes in as the capacity of details, which is 100 entries, and comes back as
        // the number of entries written, which then bounds the loop.
        uint                      hatsCount = MaxHats;
        bool                      gotResult = Steamworks.SteamInventory.GetResultItems(result, details, ref hatsCount);
		Debug.LogFormat("SteamHats.PrintResultItems status={0} punOutItemsArraySize={1}", gotResult, hatsCount);
		for (int i = 0; i < hatsCount; i++)
		{
			Steamworks.SteamItemDetails_t hat = details[i];
			Debug.LogFormat(" steam # {0}) m_itemId={1} m_iDefinition={2} m_unQuantity={3} m_unFlags={4}", i, hat.m_itemId, hat.m_iDefinition, hat.m_unQuantity, hat.m_unFlags);
        }
    }

	private void GetAllItems()
	{
		// Requests all owned items, logs the call's status and the result's status and timestamp,
		// prints the items, then destroys the handle. The result is therefore read in the same
		// step as the request.
		Steamworks.SteamInventoryResult_t outResult;
		bool result = Steamworks.SteamInventory.GetAllItems(out outResult);
		Debug.LogFormat("SteamHats.GetAllItems status={0} result={1} timestamp={2}", result, Steamworks.SteamInventory.GetResultStatus(outResult), Steamworks.SteamInventory.GetResultTimestamp(outResult));
		PrintResultItems(outResult);
		Steamworks.SteamInventory.DestroyResult(outResult);
	}

	private void GetItemDefinitionIDs()
    {
		// Six slots are preset to -1. When the count query reports 6 or fewer, this array is
		// filled as it is; with 4 definitions, slots 4 and 5 keep -1 but the loop stops before
		// them. With 10 definitions, a new array of 10 replaces it.
		Steamworks.SteamItemDef_t[] defs = new Steamworks.SteamItemDef_t[] { new Steamworks.SteamItemDef_t(-1), new Steamworks.SteamItemDef_t(-1), new Steamworks.SteamItemDef_t(-1), new Steamworks.SteamItemDef_t(-1), new Steamworks.SteamItemDef_t(-1), new Steamworks.SteamItemDef_t(-1) };
		uint count = 0;
		// The first call, with a null array, is a count query. The array is enlarged to that
		// count if needed before the second call fills it.
		bool getDefCountResult = Steamworks.SteamInventory.GetItemDefinitionIDs(null, out count);
		if (count > defs.Length) defs = new Steamworks.SteamItemDef_t[count];
		getDefCountResult = Steamworks.SteamInventory.GetItemDefinitionIDs(defs, out count);
		Debug.LogFormat("SteamHats.GetItemDefinitionIDs status={0} count={1}", getDefCountResult, count);
		// The loop runs to the count returned by the call, but never past the end of the array.
		for (int i = 0; i < count && i < defs.Length; i++)
		{
			Steamworks.SteamItemDef_t def = defs[i];
			Debug.LogFormat(" steam # {0}) item={1}", i, def.m_SteamItemDef);
		}
	}


	private void OnSteamInventoryResultReady(Steamworks.SteamInventoryResultReady_t callback)
    {
        Debug.LogFormat("SteamHats.OnSteamInventoryResultReady callback={0} m_handle={1} result_status={2} m_result={3}", callback, callback.m_handle, Steamworks.SteamInventory.GetResultStatus(callback.m_handle), callback.m_result);
		PrintResultItems(callback.m_handle);
	}

	private void OnSteamInventoryFullUpdate(Steamworks.SteamInventoryFullUpdate_t callback)
	{
		Debug.LogFormat("SteamHats.OnSteamInventoryFullUpdate callback={0} m_handle={1} result_status={2}", callback, callback.m_handle, Steamworks.SteamInventory.GetResultStatus(callback.m_handle));
		PrintResultItems(callback.m_handle);
	}

	private void OnSteamInventoryDefinitionUpdate(Steamworks.SteamInventoryDefinitionUpdate_t callback)
	{
		Debug.LogFormat("SteamHats.OnSteamInventoryDefinitionUpdate callback={0}", callback);
	}
}
