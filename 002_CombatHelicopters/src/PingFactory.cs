/*
 * Builds PingData for the local player. Each ping takes its sender ID from PhotonStarter and gets
 * its map position from PingData.Init. NumberPing maps the numbers 1 to 7 onto the long ping
 * types, and the help and backing pings also carry the sender's health.
 */
using CombatHelicopters.HUD;
using CombatHelicopters.Photon;
using JEM.Unity.Common;
using UnityEngine;

public static class PingFactory
{
    public static readonly int PING_INDEX_MAX = 7;
    public const int PING_INDEX_MIN = 1;

    /// <summary>
    /// Public numbering of the long pings, 1 to 7. These numbers are not the PingData.Type enum
    /// values.
    /// </summary>
    public const int
        PING_LONG_YES = 1,
        PING_LONG_NO = 2,
        PING_LONG_ATTACKING = 3,
        PING_LONG_COVER = 4,
        PING_LONG_FOLLOW = 5,
        PING_LONG_HELP = 6,
        PING_LONG_BACKING = 7;

    public static PingData ZonePing(string zoneID)
    {
        var data = BasePing(PingData.Type.Zone);
        data.ZoneID = zoneID;
        return data;
    }

    public static PingData SpotPing(Vector3 position)
    {
        PingData pingData = new PingData()
        {
            SenderID = PhotonStarter.Ref.LocalPlayerId(),
            PingType = PingData.Type.ShortSpotted,
            MapPosition = position,
        };

        pingData.Init();
        return pingData;
    }

    public static PingData NumberPing(int number)
    {
        switch (number)
        {
            case PingFactory.PING_LONG_YES:
                return BasePing(PingData.Type.LongYes);

            case PingFactory.PING_LONG_NO:
                return BasePing(PingData.Type.LongNo);

            case PingFactory.PING_LONG_ATTACKING:
                return BasePing(PingData.Type.LongAttacking);

            case PingFactory.PING_LONG_COVER:
                return BasePing(PingData.Type.LongCover);

            case PingFactory.PING_LONG_FOLLOW:
                return BasePing(PingData.Type.LongFollow);

            case PingFactory.PING_LONG_HELP:
                return PingWithHealth(PingData.Type.LongHelp);

            case PingFactory.PING_LONG_BACKING:
                return PingWithHealth(PingData.Type.LongBacking);

            // Any number outside 1 to 7 logs an error and returns null, so callers need to check
            // the result.
            default:
                Debug.LogError("Unknown ping number: " + number);
                return null;
        }
    }

    private static PingData BasePing(PingData.Type type)
    {
        PingData pingData = new PingData()
        {
            SenderID = PhotonStarter.Ref.LocalPlayerId(),
            PingType = type,
        };

        pingData.Init();
        return pingData;
    }

    private static PingData PingWithHealth(PingData.Type type)
    {
        PingData ping = BasePing(type);
        // The health percent is rounded up, so 42.3 becomes 43. This requires PhotonLauncher to
        // have a current local helicopter.
        ping.SenderHealth = Mathf.CeilToInt(JEMSingletonBehaviour<PhotonLauncher>.Instance.CurrentLocalHelicopter.hitDetector.HealthPercent);
        return ping;
    }
}
