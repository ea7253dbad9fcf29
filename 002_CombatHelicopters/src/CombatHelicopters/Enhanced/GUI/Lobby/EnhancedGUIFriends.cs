/*
 * Keeps the lobby friends list in step with EnhancedFriends. When a refresh ends, a coroutine
 * rebuild updates existing rows matched by identity and instantiates rows for new friends. It then
 * destroys rows whose friend is gone, sorts by Order, reorders the siblings to match, sets the
 * empty-list panel, and activates the rows one per frame. A refresh beginning stops a running
 * rebuild, and a refresh ending starts a fresh one. Going offline destroys every row and hides the
 * empty panel. m_friendsInstances is the only record of rows, so any destroyed row must also leave
 * it.
 */
using System.Collections;
using System.Collections.Generic;
using CombatHelicopters.Enhanced.Common;
using CombatHelicopters.Enhanced.Platform;
using JEM.Unity.Common;
using JEM.Unity.Extension;
using JEM.Unity.UI.Animation;
using UnityEngine;

#pragma warning disable IDE1006
// ReSharper disable InconsistentNaming

namespace CombatHelicopters.Enhanced.GUI.Lobby
{
	public sealed class EnhancedGUIFriends : SystemSingleton<EnhancedGUIFriends>
	{
		public GameObject friendsRoot;

		[Space]

		public UIFadeAnimation refreshingFriends;

		public UIFadeAnimation applyingFriends;

		[Space]

		public GameObject friendInstancePrefab;

		public RectTransform friendInstanceContent;

		[Space]

		public UIFadeAnimation noFriendsActivePanel;

		/// <summary>
		/// After a completed rebuild, list order matches both friend Order and sibling order under
		/// the content transform.
		/// </summary>
		private readonly List<EnhancedGUIFriendInstance> m_friendsInstances = new List<EnhancedGUIFriendInstance>();

		private Coroutine _friendsRebuildCoroutine;

		protected override void OnAwake()
		{
			base.OnAwake();

			EnhancedFriends.OnRefreshingFriendsBegin += OnRefreshingFriendsBegin;
			EnhancedFriends.OnRefreshingFriendsEnd += OnRefreshingFriendsEnd;

			EnhancedMaster.OnMasterStatusChanged += OnMasterStatusChanged;

			// Initialization

			refreshingFriends.SetActive(false, true);
			applyingFriends.SetActive(false, true);
			noFriendsActivePanel.SetActive(true, true);

			// Clones copy the prefab's inactive state, so new rows stay hidden until the final
			// activation loop.
			friendInstancePrefab.SetActive(false);
		}

		protected override void OnSingletonDestroyed()
		{
			base.OnSingletonDestroyed();

			EnhancedFriends.OnRefreshingFriendsBegin -= OnRefreshingFriendsBegin;
			EnhancedFriends.OnRefreshingFriendsEnd -= OnRefreshingFriendsEnd;

			EnhancedMaster.OnMasterStatusChanged -= OnMasterStatusChanged;
		}

		protected override IEnumerator OnReinitializeFirstPhase()
		{
			AdjustOfflineMode();

			yield return null;
		}

		private void OnRefreshingFriendsBegin()
		{
			// Rows already added by the stopped rebuild stay in the list, so the next rebuild
			// finds and updates them instead of adding duplicates.
			if (_friendsRebuildCoroutine != null)
			{
				StopCoroutine(_friendsRebuildCoroutine);
			}
		}

		private void OnRefreshingFriendsEnd()
		{
			if (_friendsRebuildCoroutine != null)
			{
				StopCoroutine(_friendsRebuildCoroutine);
			}

			// Each rebuild starts from scratch and reads the friend list as it is at that moment.
			_friendsRebuildCoroutine = StartCoroutine(FriendsRebuildWorker());
		}

		private void OnMasterStatusChanged(EnhancedMasterStatus status)
		{
			// Ignore starting for now, but something that could make the GUI blink
			if (status == EnhancedMasterStatus.IsStarting)
			{
				return;
			}

			AdjustOfflineMode();
		}

		private void AdjustOfflineMode()
		{
			// Only the offline status clears rows; nothing repopulates them here, which waits for
			// the next refresh end.
			if (EnhancedMaster.MasterStatus == EnhancedMasterStatus.IsOffline)
			{
				for (int i = 0; i < m_friendsInstances.Count; i++)
				{
					Destroy(m_friendsInstances[i].gameObject);
				}

				m_friendsInstances.Clear();

				// Also hides the empty-list notice, so offline shows neither rows nor that
				// message.
				noFriendsActivePanel.SetActive(false);
			}
		}

		private IEnumerator FriendsRebuildWorker()
		{
			IReadOnlyList<IPlatformFriend> friends = EnhancedFriends.Friends;

			var toAdd = new List<IPlatformFriend>();

			int i;

			// Looking for existing instances, if it's not present, then add it to a new list

			for (i = 0; i < friends.Count; i++)
			{
				IPlatformFriend friend = friends[i];

				bool found = false;

				// Compares every friend with every row by Identity, which is quadratic in the list
				// sizes.
				for (int j = 0; j < m_friendsInstances.Count; j++)
				{
					EnhancedGUIFriendInstance friendInstance = m_friendsInstances[j];
					if (friend.Identity == friendInstance.Friend.Identity)
					{
						// Matching rows are refreshed in place and keep their GameObject.
						friendInstance.SetFriend(in friend);

						found = true;
						break;
					}
				}

				if (!found)
				{
					toAdd.Add(friend);
				}
			}



			for (i = 0; i < toAdd.Count; i++)
			{
				IPlatformFriend friend = toAdd[i];

				var instanceObj = Instantiate(friendInstancePrefab, friendInstanceContent);
				instanceObj.transform.ResetLocalPosition();

				// Yielding a plain object waits one frame in a Unity coroutine, so one new row is
				// created per frame.
				yield return instanceObj;

				var friendInstance = instanceObj.GetComponent<EnhancedGUIFriendInstance>();
				
				friendInstance.SetFriend(in friend);

				m_friendsInstances.Add(friendInstance);
			}

			// Removals are collected first so the list is not changed while it is being scanned.
			var toRemove = new List<EnhancedGUIFriendInstance>();

			// Remove any unnecessary friends instances
			for (int j = 0; j < m_friendsInstances.Count; j++)
			{
				EnhancedGUIFriendInstance friendInstance = m_friendsInstances[j];

				bool found = false;

				for (int k = 0; k < friends.Count; k++)
				{
					IPlatformFriend friend = friends[k];

					if (friendInstance.Friend.Identity == friend.Identity)
					{
						found = true;
						break;
					}
				}

				if (!found)
				{
					toRemove.Add(friendInstance);
				}
			}

			for (i = 0; i < toRemove.Count; i++)
			{
				EnhancedGUIFriendInstance instance = toRemove[i];

				Destroy(instance.gameObject);

				// Removed before the frame's wait, so a rebuild stopped there leaves no destroyed row in the list.
				m_friendsInstances.Remove(instance);

				yield return instance.gameObject;
			}

			// Sort
			m_friendsInstances.Sort((x, y) => x.Friend.Order.CompareTo(y.Friend.Order));

			// Moving each row to last in sorted order makes the hierarchy match; for example,
			// Orders 3, 1, 2 end up as siblings 1, 2, 3.
			for (int j = 0; j < m_friendsInstances.Count; j++)
			{
				m_friendsInstances[j].transform.SetAsLastSibling();
			}
			
			// Enable if friends count is zero
			noFriendsActivePanel.SetActive(m_friendsInstances.Count == 0);

			// Enable friends instances
			for (i = 0; i < m_friendsInstances.Count; i++)
			{
				EnhancedGUIFriendInstance instance = m_friendsInstances[i];

				// Activates one row per frame through the yield below, so the list fills in
				// gradually.
				instance.SetActive(true);

				yield return instance;
			}
		}
	}
}
