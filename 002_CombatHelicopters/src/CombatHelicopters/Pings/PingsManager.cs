/*
 * Limits how many map pings the local player can send and filters incoming pings by team and radio
 * range. SendPing records an expiry time in _pingTimes for each ping it sends, and the ClearPings
 * coroutine drops expired times so that new pings are allowed again. ReceivePing raises the static
 * OnPingReceived only for pings that pass the checks. OnPrepareBeforePhoton builds the per-type
 * range table and then starts ClearPings; OnEnable starts it again only once that preparation has
 * run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CombatHelicopters.Enhanced.Common;
using CombatHelicopters.Photon;
using JEM.Unity.Common;
using JetBrains.Annotations;
using UnityEngine;

namespace CombatHelicopters.Pings
{
	public sealed class PingsManager : SystemSingleton<PingsManager>
	{
		[SerializeField] private int MaximumPings = 8;
		[SerializeField] private float PingClearTime = 40;
		[SerializeField] private float MaxPingDistanceDefault = 20000;

		[SerializeField] private List<PingDistanceData> PingDistancesParameters;

		/// <summary>
		/// Expiry times are kept oldest first. Each one is Time.time plus the same PingClearTime,
		/// appended at the end, so the list stays sorted and ClearPings only has to check the head.
		/// </summary>
		private readonly LinkedList<float> _pingTimes = new LinkedList<float>();
		
		private Dictionary<PingData.Type, float> _pingDistances;

		protected override IEnumerator OnPrepareBeforePhoton()
		{
			// A type listed twice in PingDistancesParameters makes Add throw.
			_pingDistances = new Dictionary<PingData.Type, float>(PingDistancesParameters.Count);
			foreach (var pingData in PingDistancesParameters)
			{
				_pingDistances.Add(pingData.Type, pingData.MaxDistance);
			}
			yield return _pingDistances;
			
			StartCoroutine(ClearPings());
		}

		private void OnEnable()
		{
			if (!IsPreparedBeforePhoton) return;
			StartCoroutine(ClearPings());
		}

		public void SendPing([NotNull] PingData data)
		{
			if (data == null) { throw new ArgumentNullException(nameof(data)); }

			if (JEMSingletonBehaviour<PhotonLauncher>.Instance.CurrentLocalHelicopter != null)
			{
				// At most MaximumPings unexpired pings are allowed at a time. With the defaults
				// that is 8 pings within 40 seconds, after which sending must wait for the oldest
				// to expire.
				if (_pingTimes.Count < MaximumPings)
				{
					// The sender gets its own ping through the same ReceivePing path as pings from
					// the server.
					ReceivePing(data);
					
					_pingTimes.AddLast(Time.time + PingClearTime);
					
					PhotonStarter.Ref.SendMapPing(data);
				}
				else
				{
					Debug.Log($"Can't create the ping ({data}), wait");
				}
			}
			else
			{
				Debug.Log("Can't send ping when no helicopter is chosen");
			}
		}

		/// <summary>
		/// Calls when a local ping has been sent or a new ping has been received from a server.
		/// </summary>
		public void ReceivePing([NotNull] PingData data)
		{
			if (data == null) { throw new ArgumentNullException(nameof(data)); }
			
			var localPlayer = JEMSingletonBehaviour<PhotonLauncher>.Instance.CurrentLocalHelicopter;

			if (localPlayer == null) return;
			if (data.SenderTeam == JEMSingletonBehaviour<PhotonLauncher>.Instance.CurrentTeam && IsRadioReachable(data))
			{
				OnPingReceived.Invoke(data);
			}
		}

		private bool IsRadioReachable([NotNull] PingData ping)
		{
			if (ping == null) { throw new ArgumentNullException(nameof(ping)); }

			// Types missing from the table fall back to MaxPingDistanceDefault, and the range
			// check is inclusive.
			if (!_pingDistances.TryGetValue(ping.PingType, out var maxDistance))
			{
				maxDistance = MaxPingDistanceDefault;
			}
			
			return ping.SenderDistance <= maxDistance;
		}

		private IEnumerator ClearPings()
		{
			WaitForSeconds maxWaitTime = new WaitForSeconds(PingClearTime);

			while (true)
			{
				while (true)
				{
					if (_pingTimes.First != null && _pingTimes.First.Value <= Time.time)
					{
						_pingTimes.RemoveFirst();
					}
					else
					{
						break;
					}
				}

				var pingTimesFirst = _pingTimes.First;
				if (pingTimesFirst != null)
				{
					// Sleeps until the head expires; for example, head 140 and time 120 give a
					// 20.1 second wait.
					var waitTime = pingTimesFirst.Value - Time.time + 0.1f; // 0.1f to 100% guarantee clearing.
					if (waitTime > 0)
					{
						yield return new WaitForSeconds(waitTime);
					}
					else
					{
						Debug.LogError($"Ping wait time is wrong: {waitTime}, " +
						               $"ping time: {pingTimesFirst.Value}, current time: {Time.time}");
					}
				}
				else
				{
					// With no pings pending, it sleeps a full PingClearTime before checking again.
					yield return maxWaitTime;
				}
			}
		}

		/// <summary>
		/// Starts with an empty handler so that Invoke needs no null check.
		/// </summary>
		public static event Action<PingData> OnPingReceived = (_) => { };

		protected override string SystemName { get; } = "MSC";
		
		[Serializable]
		private class PingDistanceData
		{ 
			public PingData.Type Type;
			public float MaxDistance;
		}
        
	}
}
