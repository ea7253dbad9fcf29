/*
 * Keeps static, id-keyed registries of where helicopters, tanks, AA units and buildings are, for
 * map display and destruction handling. Remote helicopters feed Helicopters through UpdatePos with
 * their actor number and yaw, and drop out through Remove when they leave. Tanks and AA are plain
 * position tables written by UpdateTank and UpdateAA and pruned together by RemoveTarget.
 * Buildings hold GameObjects so an externally reported death can be passed on to the building
 * itself. Clear empties all four tables at once.
 */
using System.Collections.Generic;
using CombatHelicopters.Photon;
using UnityEngine;

public class Map
{
	/// <summary>
	/// Mutable entry, so UpdatePos can change it in place and anyone holding the same instance sees
	/// the new values.
	/// </summary>
	public class PositionOnMap
	{
		public Vector3 Position;

		/// <summary>
		/// Heading as one angle; PhotonRemoteHelicopter passes the y component of its direction
		/// here.
		/// </summary>
		public float Direction;

		public PositionOnMap(Vector3 position, float direction)
		{
			Position = position;
			Direction = direction;
		}

		public void Update(Vector3 position, float direction)
		{
			Position = position;
			Direction = direction;
		}
	}

	public static Dictionary<int, PositionOnMap> Helicopters { get; } = new Dictionary<int, PositionOnMap>();

	public static Dictionary<int, Vector3> Tanks { get; } = new Dictionary<int, Vector3>();
	public static Dictionary<int, Vector3> AA { get; } = new Dictionary<int, Vector3>();
	

	/// <summary>
	/// Private, so buildings enter only through RegisterBuilding and leave through the two death
	/// methods or Clear.
	/// </summary>
	private static readonly Dictionary<int, GameObject> Buildings = new Dictionary<int, GameObject>();

	/// <summary>
	/// Upsert: an existing entry is updated in place rather than replaced, so the PositionOnMap
	/// instance for an id stays the same while it is listed.
	/// </summary>
	public static void UpdatePos(int id, Vector3 pos, float direction)
	{
		if (Helicopters.ContainsKey(id))
		{
			Helicopters[id].Update(pos, direction);
		}
		else
		{
			Helicopters.Add(id, new PositionOnMap(pos, direction));
		}
	}

	public static void Remove(int id)
	{
		Helicopters.Remove(id);
	}

	public static void UpdateTank(int id, Vector3 point)
	{
		if (Tanks.ContainsKey(id))
		{
			Tanks[id] = point;
		}
		else
		{
			Tanks.Add(id, point);
		}
	}

	public static void UpdateAA(int id, Vector3 point)
	{
		if (AA.ContainsKey(id))
		{
			AA[id] = point;
		}
		else
		{
			AA.Add(id, point);
		}
	}
	
	/// <summary>
	/// An id present in both Tanks and AA is removed from both; an unknown id does nothing.
	/// </summary>
	public static void RemoveTarget(int id) {
		if (Tanks.ContainsKey(id)) {
			Tanks.Remove(id);
		}
		
		if (AA.ContainsKey(id)) {
			AA.Remove(id);
		}
	}

	/// <summary>
	/// Dictionary.Add throws if the id is already registered, so each building id can be registered
	/// only once until it is removed or cleared.
	/// </summary>
	public static void RegisterBuilding(int id, GameObject go)
	{
		Buildings.Add(id, go);
	}

	public static void BuildingDeadInternally(int id)
	{
		if (Buildings.Remove(id))
		{
			PhotonStarter instance = PhotonStarter.Ref;
		}
	}

	/// <summary>
	/// The entry is removed before the message is sent, so a second external report for the same id
	/// finds nothing and sends no second "DeadExternally".
	/// </summary>
	public static void BuildingDeadExternally(int id)
	{
		if (Buildings.ContainsKey(id))
		{
			GameObject building = Buildings[id];
			Buildings.Remove(id);
			building.SendMessage("DeadExternally");
		}
	}

	public static void Clear()
	{
		Helicopters.Clear();
		Tanks.Clear();
		AA.Clear();
		Buildings.Clear();
	}
}
