/*
 * Sends, receives and rate-limits team pings. SendPing accepts a ping only while fewer than
 * MaximumPings are still inside their PingClearTime window, shows it locally through ReceivePing
 * and broadcasts it. ReceivePing raises OnPingRecieved only for pings from the local team within
 * the per-type radio range. The ClearPings coroutine, started on enable, drops expired entries so
 * new pings can be sent again.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;

public class PingsManager : Singleton<PingsManager>
{
    /// <summary>
    /// Starts as an empty handler so it can be invoked with no subscribers.
    /// </summary>
    public static Action<PingData> OnPingRecieved = (a) => {};
    
    [SerializeField]
    private List<PingDistanceData> PingDistancesParameters;
    
    private Dictionary<PingData.Type, float> PingDistances;
    
    [SerializeField]
    private int MaximumPings = 8;
    
    [SerializeField]
    private float PingClearTime = 40f;
	
    [SerializeField]
    private float MaxPingDistanceDefault = 20000f;
    
    [Serializable]
    private class PingDistanceData
    {
        public PingData.Type Type;
        public float MaxDistance;
    }
    
    /// <summary>
    /// Expiry time of each recently sent ping; entries are appended as the current time plus a
    /// fixed delay, so the list stays sorted oldest first.
    /// </summary>
    private LinkedList<float> PingTimes = new LinkedList<float>();
    
    void Awake()
    {
        base.Awake();
        PingDistances = new Dictionary<PingData.Type, float>(PingDistancesParameters.Count);
        foreach(var dist in PingDistancesParameters)
        {
            // Add throws if the same ping type appears twice in the inspector list.
            PingDistances.Add(dist.Type, dist.MaxDistance);
        }         
    }
    
    void OnEnable()
    {
        StartCoroutine(ClearPings());
    }
    
    public void SendPing(PingData data)
    {
        if(PhotonLauncher.Ref.CurrentLocalHelicopter != null)
        {
            if(PingTimes.Count < MaximumPings)
            {
                // The sender's own ping goes through the same team and range filter as remote
                // ones.
                ReceivePing(data);
                PingTimes.AddLast(Time.time + PingClearTime);
                PhotonStarter.Ref.SendMapPing(data);
            }
            else
            {
                Debug.Log(string.Format("Can't create the ping ({0}), wait", data));
            }
        }
        else
        {
            Debug.Log("Can't send ping when no helicopter is chosen");
        }
    }
    
    public void ReceivePing(PingData data)
    {
        if(PhotonLauncher.Ref.CurrentLocalHelicopter != null &&
           data.SenderTeam == PhotonLauncher.Ref.CurrentTeam &&
		   IsRadioReachable(data))
        {
            OnPingRecieved(data);
        }
    }
    
    private bool IsRadioReachable(PingData ping)
    {
        float maxDistance;
        if(!PingDistances.TryGetValue(ping.PingType, out maxDistance))
            maxDistance = MaxPingDistanceDefault;
        return ping.SenderDistance <= maxDistance;
    }
    
    private IEnumerator ClearPings()
    {
        WaitForSeconds maxWaitTime = new WaitForSeconds(PingClearTime);
        while(true)
        {
            while(PingTimes.First != null && PingTimes.First.Value <= Time.time)
                PingTimes.RemoveFirst();
            var ping = PingTimes.First;
            if(ping != null)
            {
                // The extra 0.1 seconds wakes the coroutine just after the oldest entry expires;
                // for example, expiry at 50 with the time at 45 waits 5.1 seconds.
                float timeToExpire = ping.Value - Time.time + 0.1f;
                if(timeToExpire > 0)
                {
                    yield return new WaitForSeconds(timeToExpire);
                }
                else
                {
                    Debug.LogError("Ping wait time is wrong: " + timeToExpire + 
                          ", ping time: " + ping.Value + 
                          ", current time: " + Time.time);
                }
            }
            else
            {
                yield return maxWaitTime;
            }
        }
    }
}
