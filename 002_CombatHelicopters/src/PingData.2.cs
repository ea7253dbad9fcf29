/*
 * Holds one map ping: its sender, type, zone, sender health and a 2D map position.
 */
using CombatHelicopters.HUD;
using CombatHelicopters.Photon;
using UnityEngine;

public class PingData
{
    public enum Type
    {
        Unknown = 0,

        ShortConfirmed,
        ShortSpotted,
        ShortFired,

        // Backgrounds
        BackgroundGreen,
        BackgroundBlue,
        BackgroundOrange,
        BackgroundRed,

        // Long
        LongYes,
        LongNo,
        LongAttacking,
        LongCover,
        LongFollow,
        LongHelp,
        LongBacking,

        // Zones
        Zone,
    }

    public string ZoneID = "0";
    public string SenderID = "0";
    /// <summary>
    /// Stays -1 unless PingFactory's help or backing pings fill it in.
    /// </summary>
    public int SenderHealth = -1;
    public Vector3 MapPosition = Vector3.zero;

    public Type PingType = Type.Unknown;

    /// <summary>
    /// These are enum values: LongYes is 8 and LongBacking is 14, which differs from PingFactory's
    /// numbering of 1 to 7.
    /// </summary>
    public const int PING_INDEX_MIN = (int)Type.LongYes;
    public const int PING_INDEX_MAX = (int)Type.LongBacking;

    public void Init(MapPingsController.Ping ping)
    {
        ping.MapPosition = this.MapPosition;
        ping.PingData = this;
		Debug.Log("tacmap:ping.init");
    }

    public void Init()
    {
        Vector3 worldPosition = HelicopterUIPingsDispatcher.GetWorldSpacePositionFromPing();
        // World X and Z become map X and Y. For example, world (120, 40, -30) gives map (120, -30,
        // 0).
        MapPosition = new Vector3(worldPosition.x, worldPosition.z, 0f);
    }
}
