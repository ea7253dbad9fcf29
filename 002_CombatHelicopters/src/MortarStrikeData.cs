/*
 * Describes one volley: a strike point per mortar with its launch and impact delays, plus the
 * owner, encoded with protobuf. Mortar references are not encoded. Before encoding,
 * SerializeMortar stores each mortar's position as its ID, and after decoding the mortar is looked
 * up by that position through the mortars controller. Serialize and Deserialize wrap these steps
 * around MessageParser, so they are the entry points for both directions.
 */
using System.Collections.Generic;
using JEM.Unity.Common;
using ProtoBuf;
using UnityEngine;

[ProtoContract]
public class MortarStrikeData
{
	[ProtoContract]
	public class MortarStrikePoint
	{
		[ProtoIgnore]
		public MortarController Mortar;

		[ProtoMember(3)]
		public float LaunchPause;

		[ProtoMember(4)]
		public float HitPause;

		[ProtoMember(1)]
		public PBVector3 Point = Vector3.zero;

		[ProtoMember(2)]
		public int CollisionLayer = UnityConstants.Layers.Ground;

		[ProtoMember(5)]
		private PBVector3 MortarID;

		public void SerializeMortar()
		{
			MortarID = Mortar.transform.position;
		}

		public void DeserializeMortar()
		{
			Mortar = JEMSingletonBehaviour<MatchLogic>.Instance.MortarsController.GetMortar(MortarID);
		}
	}

	[ProtoMember(1)]
	public MortarStrikePoint[] Strikes { get; private set; }

	[ProtoMember(2)]
	public int OwnerID;

	public MortarStrikeData(List<MortarController> mortars, float damageRadius, Vector2 center, int ownerID)
	{
		GenerateStrikePoints(mortars, damageRadius, center);
		OwnerID = ownerID;
	}

	/// <summary>
	/// Parameterless constructor through which protobuf creates the object when decoding.
	/// </summary>
	public MortarStrikeData()
	{
	}

	private void GenerateStrikePoints(List<MortarController> mortars, float damageRadius, Vector2 center)
	{
		int count = mortars.Count;
		Strikes = new MortarStrikePoint[count];
		for (int i = 0; i < count; i++)
		{
			MortarController mortarController = mortars[i];
			float angle = Random.Range(0f, Mathf.PI * 2f);
			// The square root of a uniform draw spreads points evenly over the disk's area instead
			// of crowding the center. For example, a draw of 0.25 lands at half the radius.
			float distanceFromCenter = damageRadius * Mathf.Sqrt(Random.Range(0f, 1f));
			Vector2 flatPoint = center + distanceFromCenter * new Vector2(Mathf.Sin(angle), Mathf.Cos(angle));
			float maxDistance = 2000f;
			// The ray starts at height 1000 and runs 2000 units down, so it finds ground anywhere
			// between 1000 and -1000.
			if (Physics.Raycast(new Vector3(flatPoint.x, maxDistance / 2f, flatPoint.y), -Vector3.up, out var hitInfo, maxDistance, Helper.ObstaclesLayers))
			{
				float missileStartTime = mortarController.GetMissileStartTime();
				// The flight time is the straight-line distance over MissileVelocity. For example,
				// 400 units at 200 gives 2 seconds, so a launch pause of 1.5 gives a HitPause of
				// 3.5.
				float flightTime = (mortarController.transform.position - hitInfo.point).magnitude / mortarController.MissileVelocity;
				Strikes[i] = new MortarStrikePoint
				{
					Mortar = mortarController,
					Point = hitInfo.point,
					CollisionLayer = hitInfo.collider.gameObject.layer,
					LaunchPause = missileStartTime,
					HitPause = missileStartTime + flightTime
				};
			}
			else
			{
				Debug.LogError($"Couldn't raycast mortar strike in point {flatPoint}");
				// A fallback point still keeps its Mortar so that SerializeMortar can identify it.
				Strikes[i] = new MortarStrikePoint
				{
					Mortar = mortarController
				};
			}
		}
	}

	private void SerializeIDs()
	{
		MortarStrikePoint[] strikes = Strikes;
		for (int i = 0; i < strikes.Length; i++)
		{
			strikes[i].SerializeMortar();
		}
	}

	private void DeserializeIDs()
	{
		MortarStrikePoint[] strikes = Strikes;
		for (int i = 0; i < strikes.Length; i++)
		{
			strikes[i].DeserializeMortar();
		}
	}

	public static byte[] Serialize(MortarStrikeData strikeObject)
	{
		strikeObject.SerializeIDs();
		return MessageParser.Serialize(strikeObject);
	}

	public static MortarStrikeData Deserialize(object bytesArray)
	{
		MortarStrikeData mortarStrikeData = MessageParser.Deserialize<MortarStrikeData>((byte[])bytesArray);
		mortarStrikeData.DeserializeIDs();
		return mortarStrikeData;
	}

	/// <summary>
	/// Gives the point count and the first point, or NONE when there are no points.
	/// </summary>
	public override string ToString()
	{
		int count = Strikes.Length;
		return count + " points, 1st = " + ((count > 0) ? ((Vector3)Strikes[0].Point).ToString() : "NONE");
	}
}
