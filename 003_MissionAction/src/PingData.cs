/*
 * Describes one team ping passed between players: PingFactory fills it, MessageParser turns it
 * into bytes, and the receiver rebuilds it and calls Init. Init works out, relative to the local
 * helicopter, the angle to the sender's helicopter and to an optional map point. MapPosition is
 * not in the contract, so it travels as the three-float array: PrepareMapPosition copies it out
 * before sending and TryCompileMapPosition copies it back after receiving. A MapPosition of
 * exactly zero means no map point.
 */
using System;
using UnityEngine;
using ProtoBuf;

[ProtoContract(UseProtoMembersOnly = true)]
public class PingData
{
    [ProtoMember(2)]
    public int SenderID;
    [ProtoMember(3)]
    public Type PingType;
    [ProtoMember(4)]
    public string ZoneID;
    [ProtoMember(5)]
    public int SenderHealth;

	[ProtoMember(6)]
	public float[] MapPositionAsAnArray;

	public Vector3 MapPosition;

	/// <summary>
	/// Zero means not looked up yet; SenderTeam fills it lazily and keeps asking CombatStatistics
	/// while the answer is still 0.
	/// </summary>
	private int _SenderTeam = 0;
	


    public bool IsSelf 
    { get { return SenderID == Battlefield.ActorId(); } }
    
    private PhotonHelicopterBase _SenderHelicopter;
    public PhotonHelicopterBase SenderHelicopter
    {
        get {return _SenderHelicopter;}
        private set {_SenderHelicopter = value;}
    }

	public int SenderTeam 
	{ 
		get
		{
			if(_SenderTeam == 0)
			{
				_SenderTeam = CombatStatistics.GetLastTeam(SenderID);
			}
			

			return _SenderTeam;
		}
    }
    
    public float SenderDistance
    {
        get 
        {
            // Maximum distance when we have no helicopter or the sender's helicopter was not found.
            if(PhotonLauncher.Ref.CurrentLocalHelicopter == null || SenderHelicopter == null)
                return float.MaxValue;
            // Distance on the horizontal XZ plane only; float.MaxValue when either helicopter is
            // missing makes the ping fail any finite range check in PingsManager.
            return Vector2.Distance(SenderHelicopter.transform.position.GetXZ(), 
                                    PhotonLauncher.Ref.CurrentLocalHelicopter.transform.position.GetXZ());
        }
    }
    
    public float AngleToSender {get; private set;}

	public float AngleToMapPosition {get; private set;}

    /// <summary>
    /// Splits the angle into 36 ten-degree steps; for example 357 becomes 35.7, rounds to 36 and
    /// wraps to 0 through % 36, while 123 gives 12.
    /// </summary>
    public int CourseValue 
    {get { return Mathf.RoundToInt(AngleToSender / 10.0f) % 36; }}

	public int CourseFromMapPosition
	{get {return Mathf.RoundToInt(AngleToMapPosition / 10.0f) % 36;} }

    public string PlayerName
    { get {return SenderID > 0 ? CombatStatistics.GetName(SenderID) : "#NONE#";} }
    
    public void Init()
    {
        PhotonHelicopterBase helicopter = PhotonLauncher.Ref.CurrentLocalHelicopter;
        if(helicopter != null)
        {
			if(SenderID > 0)
			{
				// For the local player's own ping the sender helicopter is the local one, so its
				// distance comes out as zero.
				SenderHelicopter = IsSelf ? 
					helicopter : PhotonStarter.Ref.GetRemoteHelicopter(SenderID);
				if(SenderHelicopter != null)
				{
					Vector2 objXZ = SenderHelicopter.transform.position.GetXZ();
					Vector2 currXZ = helicopter.transform.position.GetXZ();
					Vector3 locTargDir = objXZ - currXZ;
					Vector2 northAxis = new Vector2(0.0f, 1.0f);
					AngleToSender = northAxis.CircleAngle(locTargDir);

				}
				else
				{
					Debug.LogError("Can't find helicopter recieved from ping: " + 
						SenderID);
				}
			}

			// Rebuilds MapPosition from the received array, if any; on the sending side the array
			// is still null and MapPosition already holds the point set by the factory.
			TryCompileMapPosition();
			if(MapPosition != Vector3.zero)
			{
				Vector2 objXZMap = MapPosition.GetXZ();
				Vector2 currXZ = helicopter.transform.position.GetXZ();
				Vector3 locTargDir = objXZMap - currXZ;
				Vector2 northAxis = new Vector2(0.0f, 1.0f);
				AngleToMapPosition = northAxis.CircleAngle(locTargDir);
				// Fills the array from MapPosition so the point is part of the serialized message.
				PrepareMapPosition();
			}
			else
			{
				
				AngleToMapPosition = 0;
			}
        }
        else
            Debug.Log("Can't recieve ping when we have no helicopter");
    }
    
	public void PrepareMapPosition()
    {
        if(MapPosition != Vector3.zero)
        {
            MapPositionAsAnArray = new float[3]
            {
                MapPosition.x, 
                MapPosition.y,
                MapPosition.z
            };
        }
    }
    
    public void TryCompileMapPosition()
    {
        if(MapPositionAsAnArray != null)
        {
            MapPosition = new Vector3(MapPositionAsAnArray[0], 
                                      MapPositionAsAnArray[1], 
                                      MapPositionAsAnArray[2]);
        }
    }
    
    public static byte[] Serialize(PingData pingObject)
    {
        return MessageParser.Serialize<PingData>(pingObject);
    }
    
    public static PingData Deserialize(System.Object bytesArray)
    {
        var ping = MessageParser.Deserialize<PingData>((byte[])bytesArray);
        ping.Init();
        return ping;
    }
    
    public override string ToString()
    {
        return string.Format("[{0}] user: {1} [{2}, {3}]", PingType, PlayerName, SenderID, SenderTeam);
    }
    
    public enum Type
    {
        Zone,
        LongYes,
        LongNo,
        LongAttacking,
        LongCover,
        LongFollow,
        LongHelp,
        LongBacking,
        ShortSpotted,
    }
}
