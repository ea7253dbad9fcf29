/*
 * A Unity component that waits for the Steamworks wrapper to report initialized, then registers
 * inventory callbacks, logs the player's items and the item definition IDs, reads two properties
 * of definition 2 and asks Steam to generate one item of that definition. Synchronous queries are
 * printed through PrintResultItems and their handles released at once. Results Steam delivers
 * later reach the callback handlers, which log the status and items of the handle they receive.
 * The registrations are kept in fields for as long as the component exists.
 */
using Steamworks;
using System.Collections;
using UnityEngine;

public class SteamHats : MonoBehaviour {

  protected Callback<SteamInventoryResultReady_t> SteamInventoryResultReady;
  protected Callback<SteamInventoryFullUpdate_t> SteamInventoryFullUpdate;
  protected Callback<SteamInventoryDefinitionUpdate_t> SteamInventoryDefinitionUpdate;

  /// <summary>
  /// Unity runs Start as a coroutine because it returns IEnumerator, so waiting for initialization
  /// does not block frames.
  /// </summary>
  private IEnumerator Start() {
    yield return new WaitUntil(() => SteamManager.Initialized);

    // Registration happens before any inventory request below, so result notifications for those
    // requests have a handler.
    SteamInventoryResultReady = Callback<SteamInventoryResultReady_t>.Create(OnSteamInventoryResultReady);
    SteamInventoryFullUpdate = Callback<SteamInventoryFullUpdate_t>.Create(OnSteamInventoryFullUpdate);
    SteamInventoryDefinitionUpdate = Callback<SteamInventoryDefinitionUpdate_t>.Create(OnSteamInventoryDefinitionUpdate);

    GetAllItems();

    GetItemDefinitionIDs();

    bool status = SteamInventory.LoadItemDefinitions();
    Debug.LogFormat("GetItemDefinitionProperty status={0}", status);

    var pchPropertyName = "name";

    // The 15-character string's length becomes the buffer size passed in. The call may replace
    // both the string and the size through ref.
    var pchValueBuffer = "000000000000000";
    uint punValueBufferSize = (uint)pchValueBuffer.Length;
    status = SteamInventory.GetItemDefinitionProperty(new SteamItemDef_t(2), pchPropertyName, ref pchValueBuffer, ref punValueBufferSize);
    Debug.LogFormat("GetItemDefinitionProperty status={0} pchPropertyName={1} pchValueBuffer={2} punValueBufferSize={3}", status, pchPropertyName, pchValueBuffer, punValueBufferSize);

    pchPropertyName = "display_type";

    // Both values are reset because the previous call may have overwritten the string and the
    // size.
    pchValueBuffer = "000000000000000";
    punValueBufferSize = (uint)pchValueBuffer.Length;
    status = SteamInventory.GetItemDefinitionProperty(new SteamItemDef_t(2), pchPropertyName, ref pchValueBuffer, ref punValueBufferSize);
    Debug.LogFormat("GetItemDefinitionProperty status={0} pchPropertyName={1} pchValueBuffer={2} punValueBufferSize={3}", status, pchPropertyName, pchValueBuffer, punValueBufferSize);

    var pArrayItemDefs = new SteamItemDef_t[] { new SteamItemDef_t(2) };
    var punArrayQuantity = new uint[] { 1 };

    SteamInventoryResult_t result;
    // The two arrays and the count of 1 describe a single unit of definition 2. The status is read
    // right away, and the handle is destroyed after logging.
    status = SteamInventory.GenerateItems(out result, pArrayItemDefs, punArrayQuantity, 1);
    Debug.LogFormat("GetItemDefinitionProperty status={0} result={1}", status, SteamInventory.GetResultStatus(result));
    SteamInventory.DestroyResult(result);
  }

  private void PrintResultItems(SteamInventoryResult_t result) {
    // At most 100 items are copied. punOutItemsArraySize goes in as that capacity and comes back
    // as the number written, which bounds the loop.
    uint unItemsArraySize = 100;
    var pItemsArray = new SteamItemDetails_t[unItemsArraySize];
    uint punOutItemsArraySize = unItemsArraySize;
    bool status = SteamInventory.GetResultItems(result, pItemsArray, ref punOutItemsArraySize);
    Debug.LogFormat("SteamHats.PrintResultItems status={0} punOutItemsArraySize={1}",
                    status, punOutItemsArraySize);
    for (var i = 0; i < punOutItemsArraySize; ++i) {
      var item = pItemsArray[i];
      Debug.LogFormat(" steam # {0}) m_itemId={1} m_iDefinition={2} m_unQuantity={3} m_unFlags={4}",
                      i, item.m_itemId, item.m_iDefinition, item.m_unQuantity, item.m_unFlags);
    }
  }

  private void GetAllItems() {
    // The status and timestamp are logged as they stand at call time, before the items are printed
    // and the handle released.
    bool status = SteamInventory.GetAllItems(out var result);
    Debug.LogFormat("SteamHats.GetAllItems status={0} result={1} timestamp={2}", status,
                  SteamInventory.GetResultStatus(result), SteamInventory.GetResultTimestamp(result));

    PrintResultItems(result);

    SteamInventory.DestroyResult(result);
  }

  private void GetItemDefinitionIDs() {
    // Six placeholder entries of -1 form the default capacity.
    var items = new[] { new SteamItemDef_t(-1), new SteamItemDef_t(-1), new SteamItemDef_t(-1),
                        new SteamItemDef_t(-1), new SteamItemDef_t(-1), new SteamItemDef_t(-1) };

    uint count;
    // determine count
    bool status = SteamInventory.GetItemDefinitionIDs(null, out count);
    // The array is enlarged to that count if needed before this call fills it.
    if (count > items.Length) items = new SteamItemDef_t[count];
    status = SteamInventory.GetItemDefinitionIDs(items, out count);

    Debug.LogFormat("SteamHats.GetItemDefinitionIDs status={0} count={1}", status, count);
    // Both bounds apply. With count 3 and six entries, three lines print. The array length also
    // caps the loop if count exceeds it.
    for (var i = 0; i < count && i < items.Length; ++i) {
      var item = items[i];
      Debug.LogFormat(" steam # {0}) item={1}", i, item.m_SteamItemDef);
    }
  }

  private void OnSteamInventoryResultReady(SteamInventoryResultReady_t callback) {
    Debug.LogFormat("SteamHats.OnSteamInventoryResultReady callback={0} m_handle={1} result_status={2} m_result={3}",
                    callback, callback.m_handle, SteamInventory.GetResultStatus(callback.m_handle), callback.m_result);
    PrintResultItems(callback.m_handle);
  }
  
  private void OnSteamInventoryFullUpdate(SteamInventoryFullUpdate_t callback) {
    Debug.LogFormat("SteamHats.OnSteamInventoryFullUpdate callback={0} m_handle={1} result_status={2}",
                    callback, callback.m_handle, SteamInventory.GetResultStatus(callback.m_handle));
    // A full update carries a handle to the whole inventory, and its items are printed the same
    // way as other results.
    PrintResultItems(callback.m_handle);
  }
  
  private void OnSteamInventoryDefinitionUpdate(SteamInventoryDefinitionUpdate_t callback) {
    // Only the callback itself is logged; definitions are not re-read here.
    Debug.LogFormat("SteamHats.OnSteamInventoryDefinitionUpdate callback={0}", callback);
  }
}
