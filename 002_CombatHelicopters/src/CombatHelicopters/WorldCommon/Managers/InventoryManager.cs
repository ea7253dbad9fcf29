/*
 * Keeps an in-memory list of inventory items, each an ID with a type, and raises an event for each
 * item added or deleted. Each add or delete restarts a one-second timer whose expiry asks
 * HatsManager to save, so a burst of edits leads to one save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CombatHelicopters.WorldCommon.UI.Hats;
using JEM.Unity.Common;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;

namespace CombatHelicopters.WorldCommon.Managers {
	public sealed class InventoryManager : JEMSingletonBehaviour<InventoryManager> {
		#region Sinleton implementating routine
		protected override void OnAwake() {
			
		}//OnAwake
		#endregion
		
		

		/// <summary>
		/// Serializable UnityEvent subclass so Unity can show and store its listeners in the
		/// Inspector.
		/// </summary>
		[Serializable] public class InventoryEvent : UnityEvent<Item> { }

		public InventoryEvent ItemWasAdded = new InventoryEvent();
		public InventoryEvent ItemWasDeleted = new InventoryEvent();
		
		public List<Item> Items = new List<Item>();
		
		[Serializable] public class Item {
			public string ID;
			public string TypeID;
		}
		
		/// <summary>
		/// There is no duplicate check: adding the same ID twice keeps two entries, and DelItem
		/// later removes both.
		/// </summary>
		public void AddItem([NotNull] string id, [NotNull] string typeID) {
			if(id == null) {
				throw new ArgumentNullException(nameof(id));
			}
			if(typeID == null) {
				throw new ArgumentNullException(nameof(typeID));
			}

			var item = new Item { ID = id, TypeID = typeID };
			Items.Add(item);
			ItemWasAdded.Invoke(item);

			ServerCheckDelayed();
		}//AddItem

		public void DelItem([NotNull] string id) {
			if(id == null) {
				throw new ArgumentNullException(nameof(id));
			}

			// Matches are copied with ToArray because removing from Items while Where enumerates
			// it would throw. Each removed item raises its own event, and a call with no match
			// still schedules the check.
			foreach(var item in Items.Where(item => item.ID == id).ToArray()) {
				Items.Remove(item);
				ItemWasDeleted.Invoke(item);
			}

			ServerCheckDelayed();
		}//DelItem

		public bool ExistsByType([NotNull] string type) {
			if(type == null) {
				throw new ArgumentNullException(nameof(type));
			}

			// Exact string comparison on TypeID, returning at the first match.
			for(var i = 0; i < Items.Count; i++ ) {
				if(Items[i].TypeID == type) {
					return true;
				}
			}
			return false;
		}//ExistsByType



		/// <summary>
		/// Cancels any pending ServerCheck before scheduling a new one; e.g. edits at 0.0s and 0.6s
		/// lead to a single save at 1.6s.
		/// </summary>
		private void ServerCheckDelayed() {
			CancelInvoke(nameof(ServerCheck));
			Invoke(nameof(ServerCheck), 1.0f);
		}//ServerCheckDelayed
		
		private void ServerCheck() {
			HatsManager.GetInstance().Save();
		}//ServerCheck
	}//InventoryManager
}
