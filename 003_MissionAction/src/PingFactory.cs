/*
 * Builds PingData objects for the local player: a zone ping, a spot ping at a world position, or a
 * numbered radio ping chosen by values 1 to 7. Every result has SenderID set to the local player
 * and has already run Init.
 */
using UnityEngine;

public static class PingFactory
{
    public static readonly int PING_INDEX_MAX = 7;
    public const int PING_INDEX_MIN = 1;
    
    public const int PING_LONG_YES = 1;
    public const int PING_LONG_NO = 2;
    public const int PING_LONG_ATTACKING = 3;
    public const int PING_LONG_COVER = 4;
    public const int PING_LONG_FOLLOW = 5;
    public const int PING_LONG_HELP = 6;
    public const int PING_LONG_BACKING = 7;
    
    public static PingData ZonePing(string zoneID)
    {
        PingData data = BasePing(PingData.Type.Zone);
        data.ZoneID = zoneID;
        return data;
    }

	/// <summary>
	/// Builds the object directly instead of using BasePing so MapPosition is set before Init,
	/// which turns it into the array that gets serialized.
	/// </summary>
	public static PingData SpotPing(Vector3 position)
	{
		PingData data = new PingData
        {
            SenderID = PhotonStarter.Ref.LocalPlayerId(),
            PingType = PingData.Type.ShortSpotted
        };
        
			data.MapPosition = position;

        data.Init();
		return data;
	}
	
    public static PingData NumberPing(int number)
    {
        switch(number)
        {
            case PING_LONG_YES:
                return BasePing(PingData.Type.LongYes);
            case PING_LONG_NO:
                return BasePing(PingData.Type.LongNo);
            case PING_LONG_ATTACKING:
                return BasePing(PingData.Type.LongAttacking);
            case PING_LONG_COVER:
                return BasePing(PingData.Type.LongCover);
            case PING_LONG_FOLLOW:
                return BasePing(PingData.Type.LongFollow);
            case PING_LONG_HELP:
                return PingWithHealth(PingData.Type.LongHelp);
            case PING_LONG_BACKING:
                return PingWithHealth(PingData.Type.LongBacking);
            // Any number outside 1 to 7 is logged and yields null, so callers must handle null.
            default:
                Debug.LogError("Unknown ping number: " + number);
                break;
        }
        return null;
    }
    
    private static PingData BasePing(PingData.Type type)
    {
        PingData data = new PingData
        {
            SenderID = PhotonStarter.Ref.LocalPlayerId(),
            PingType = type
        };
        data.Init();
        return data;
    }
    
    private static PingData PingWithHealth(PingData.Type type)
    {
        PingData data = BasePing(type);
        // Health is rounded up, so 42.3 percent is sent as 43; this dereferences the local
        // helicopter, so one must exist.
        data.SenderHealth = Mathf.CeilToInt(PhotonLauncher.Ref.CurrentLocalHelicopter.hitDetector.HealthPercent);
        return data;
    }
}
