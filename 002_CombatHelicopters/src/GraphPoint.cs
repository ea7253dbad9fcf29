/*
 * Node of a hand-built waypoint graph. Each point lists directed connections, caches their
 * distances in Awake, and carries scratch values that ClearTempValues resets to MaxValue and null.
 * Awake also runs in edit mode.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class GraphPoint : MonoBehaviour
{
	public enum Type
	{
		Standart,
		AStar
	}

	public float RoadRange = 5;
	public bool AdjacentToAStar { get; private set; }
	public Type PointType;

	public List<GraphPoint> Connections = new List<GraphPoint>();
	public float DistanceFromStart;
	public GraphPoint PreviousPoint;

	/// <summary>
	/// Local position, so distances and sampled points are in the parent's space.
	/// </summary>
	public Vector3 Position
	{
		get { return transform.localPosition; }
	}

	/// <summary>
	/// Filled once in Awake, so entry i pairs with Connections[i] as the list stood at that time.
	/// </summary>
	public float[] ConnectionDistances { get; private set; }

	private void Awake()
	{
		AdjacentToAStar = GetAdjacentToAstar();
		ConnectionDistances = new float[Connections.Count];

		for (int i = 0; i < Connections.Count; i++)
		{
			ConnectionDistances[i] = Vector3.Distance(Position, Connections[i].Position);
		}

		// An A* point must not connect to another A* point; Awake only logs an error if it does.
		if (AdjacentToAStar && PointType == Type.AStar)
		{
			Debug.LogError("ERROR: " + ToString() + " is both adjacent to A* and A* center!");
		}
	}

	public Vector3 GetPositionInside()
	{
		float angle = Random.Range(0f, 360 * Mathf.Deg2Rad);
		// The square root spreads points evenly over the disc's area: a draw of 0.25 lands at half
		// of RoadRange.
		float range = Mathf.Sqrt(Random.Range(0f, 1f)) * RoadRange;
		// X and Z are offsets around Position; Y comes from the point.
		return new Vector3(Position.x + range * Mathf.Sin(angle), Position.y, Position.z + range * Mathf.Cos(angle));
	}

	public float Distance(GraphPoint point)
	{
		return Distance(point.Position);
	}

	public float Distance(Vector3 position)
	{
		return Vector3.Distance(Position, position);
	}

	public void ClearTempValues()
	{
		DistanceFromStart = float.MaxValue;
		PreviousPoint = null;
	}


	bool GetAdjacentToAstar()
	{
		foreach (GraphPoint connectedPoint in Connections)
		{
			if (connectedPoint != null && connectedPoint.PointType == Type.AStar)
			{
				return true;
			}
		}

		return false;
	}

	public override string ToString()
	{
		return "Point: " + Position;
	}

	public bool HasConnection(GraphPoint point)
	{
		return Connections.Contains(point);
	}

	/// <summary>
	/// Links one way only and leaves the other point's list untouched; a duplicate is refused with
	/// a logged error.
	/// </summary>
	public void AddConnection(GraphPoint point)
	{
		if (!HasConnection(point))
		{
			Connections.Add(point);
		}
		else
		{
			Debug.LogError("Cant add connection from " + Position + " to " + point.Position + " - it already exists");
		}
	}

	public void RemoveConnection(GraphPoint point)
	{
		if (HasConnection(point))
		{
			Connections.Remove(point);
		}
		else
		{
			Debug.LogError("Cant remove connection from " + Position + " to " + point.Position + " - it doesnt exist");
		}
	}
}
