/*
 * Holds a simple list of inventory items, each with an ID and a type ID, and raises an event for
 * each addition or removal. Every change restarts a one-second timer, so a burst of edits ends in
 * a single HatsManager.Save call.
 */
using System.Collections.Generic;
using Beebyte.Obfuscator;
using UnityEngine;
using UnityEngine.Events;
using System.Linq;

public class InventoryManager : Singleton<InventoryManager> {

	[System.Serializable]
	public class Item
	{
        public string ID;
        public string TypeID;
	}

    [System.Serializable]
    public class InventoryEvent : UnityEvent<Item> { }

    public InventoryEvent ItemWasAdded = new InventoryEvent();
    public InventoryEvent ItemWasDeleted = new InventoryEvent();

	public List<Item> Items = new List<Item>();

    public void AddItem(string id, string typeID)
	{
        Item item = new Item();
        item.ID = id;
        item.TypeID = typeID;
        Items.Add(item);
        ItemWasAdded.Invoke(item);

        ServerCheckDelayed();
	}

	public void DelItem(string id)
	{
        // Matches are copied to an array before removal because the list cannot be modified while
        // it is enumerated. Every item sharing the ID is removed, each with its own event, and an
        // ID with no match still schedules a check.
        Item[] items = Items.Where(item => item.ID == id).ToArray();
        foreach (var item in items)
        {
            Items.Remove(item);
            ItemWasDeleted.Invoke(item);
        }

        ServerCheckDelayed();
	}

    /// <summary>
    /// Linear scan that returns true on the first item with the given type.
    /// </summary>
    public bool ExistsByType(string type)
	{
        foreach (var item in Items)
        {
            if (item.TypeID == type)
                return true;
        }
        return false;
	}

    private void ServerCheckDelayed()
    { // to decrease requests amount
        // Cancelling the pending call before rescheduling makes this a debounce; for example,
        // three edits 0.2 s apart give one save 1 s after the last edit.
        CancelInvoke("ServerCheck");
        Invoke("ServerCheck", 1f);
    }

    private void ServerCheck()
    {
        HatsManager.Instance.Save();
    }

}
