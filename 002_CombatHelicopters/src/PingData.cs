/*
 * Describes a player ping sent over the network with protobuf; only members with ProtoMember are
 * serialized. The sender fills MapPosition and calls PrepareMapPosition so it travels as a float
 * array. Deserialize then runs Init on the receiving side: it restores MapPosition, finds the
 * sender's helicopter and works out bearings from the local helicopter to the sender and to the
 * map position. Distance, course and team are then read from the computed state.
 */
using CombatHelicopters.Photon;
using ProtoBuf;
using UnityEngine;

[ProtoContract(UseProtoMembersOnly = true)]
public class PingData
{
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
		ShortSpotted
	}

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

	/// <summary>
	/// Not serialized; Vector3.zero stands for no map position, and neither the array nor the
	/// bearing is built from it.
	/// </summary>
	public Vector3 MapPosition;

	public bool IsSelf => SenderID == Battlefield.ActorId();

	public PhotonHelicopterBase SenderHelicopter { get; private set; }

	/// <summary>
	/// 0 means not looked up yet, so a team whose value is 0 is fetched again on every read.
	/// </summary>
	private int _SenderTeam;
	public int SenderTeam
	{
		get
		{
			if (_SenderTeam == 0) {
				_SenderTeam = (int)CombatStatistics.GetLastTeam(SenderID);
			}

			return _SenderTeam;
		}
	}

	/// <summary>
	/// Horizontal distance on the XZ plane; height is ignored.
	/// </summary>
	public float SenderDistance
	{
		get
		{
			if (JEM.Unity.Common.JEMSingletonBehaviour<PhotonLauncher>.Instance.CurrentLocalHelicopter == null || SenderHelicopter == null)
			{
				// Puts the sender at maximum distance when we have no helicopter or the sender's
				// helicopter was not found.
				return float.MaxValue;
			}
			Vector2 senderXZ = SenderHelicopter.transform.position.GetXZ();
			Vector2 localXZ = JEM.Unity.Common.JEMSingletonBehaviour<PhotonLauncher>.Instance.CurrentLocalHelicopter.transform.position.GetXZ();
			return Vector2.Distance(senderXZ, localXZ);
		}
	}

	public float AngleToSender { get; private set; }

	public float AngleToMapPosition { get; private set; }

	/// <summary>
	/// Bearing in tens of degrees, 0 to 35. Example: 123 gives 12; 355 rounds to 36, which wraps to
	/// 0.
	/// </summary>
	public int CourseValue => Mathf.RoundToInt(AngleToSender / 10f) % 36;

	public int CourseFromMapPosition => Mathf.RoundToInt(AngleToMapPosition / 10f) % 36;

	public string PlayerName
	{
		get
		{
			// Ids of 0 or below get a placeholder rather than a name lookup.
			if (SenderID <= 0)
			{
				return "#NONE#";
			}
			return CombatStatistics.GetName(SenderID);
		}
	}

	/// <summary>
	/// Does nothing beyond logging when there is no local helicopter, so bearings and
	/// SenderHelicopter keep their defaults. A sender id equal to our own actor maps to the local
	/// helicopter, other positive ids to a remote one.
	/// </summary>
	public void Init()
	{
		PhotonHelicopterBase currentLocalHelicopter = JEM.Unity.Common.JEMSingletonBehaviour<PhotonLauncher>.Instance.CurrentLocalHelicopter;
		if (currentLocalHelicopter != null)
		{
			if (SenderID > 0)
			{
				SenderHelicopter = (IsSelf ? currentLocalHelicopter : PhotonStarter.Ref.GetRemoteHelicopter(SenderID));
				if (SenderHelicopter != null)
				{
					Vector2 senderXZ = SenderHelicopter.transform.position.GetXZ();
					Vector2 localXZ = currentLocalHelicopter.transform.position.GetXZ();
					// Vector2 difference widened to Vector3 with z = 0 for CircleAngle, measured
					// against north (0, 1).
					Vector3 toSender = senderXZ - localXZ;
					Vector2 north = new Vector2(0f, 1f);
					AngleToSender = VectorExtensions.CircleAngle(north, toSender);
				}
				else
				{
					Debug.LogError("Can't find helicopter recieved from ping: " + SenderID);
				}
			}
			// Rebuilds MapPosition from the received array, and PrepareMapPosition writes it back,
			// so the array matches the vector.
			TryCompileMapPosition();
			if (MapPosition != Vector3.zero)
			{
				Vector2 mapXZ = MapPosition.GetXZ();
				Vector2 localXZ = currentLocalHelicopter.transform.position.GetXZ();
				Vector3 toMapPosition = mapXZ - localXZ;
				Vector2 north = new Vector2(0f, 1f);
				AngleToMapPosition = VectorExtensions.CircleAngle(north, toMapPosition);
				PrepareMapPosition();
			}
			else
			{
				AngleToMapPosition = 0f;
			}
		}
		else
		{
			Debug.Log("Can't recieve ping when we have no helicopter");
		}
	}

	public void PrepareMapPosition()
	{
		if (MapPosition != Vector3.zero)
		{
			MapPositionAsAnArray = new float[3] { MapPosition.x, MapPosition.y, MapPosition.z };
		}
	}

	public void TryCompileMapPosition()
	{
		if (MapPositionAsAnArray != null)
		{
			MapPosition = new Vector3(MapPositionAsAnArray[0], MapPositionAsAnArray[1], MapPositionAsAnArray[2]);
		}
	}

	public static byte[] Serialize(PingData pingObject)
	{
		return MessageParser.Serialize(pingObject);
	}

	/// <summary>
	/// The object must be a byte array or the cast throws; Init runs at once, so bearings reflect
	/// the local helicopter's position at receipt.
	/// </summary>
	public static PingData Deserialize(object bytesArray)
	{
		PingData pingData = MessageParser.Deserialize<PingData>((byte[])bytesArray);
		pingData.Init();
		return pingData;
	}

	public override string ToString()
	{
		return $"[{PingType}] user: {PlayerName} [{SenderID}, {SenderTeam}]";
	}
}
