/*
 * Keeps a list of graph points, answers nearest-point queries and finds a shortest route between
 * two points. FindPath runs Dijkstra's algorithm from lastPoint, writing distances and
 * predecessors onto the points themselves and reusing one queue list, so calls must not overlap.
 * The route is read back by following predecessors from firstPoint toward lastPoint.
 */
using CombatHelicopters.HeliborneCommon.Utils.Extensions;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class PathGraph : MonoBehaviour
{
	public List<GraphPoint> Points = new List<GraphPoint>();
	
	private List<GraphPoint> PathfinderQueue = new List<GraphPoint>();

	/// <summary>
	/// Linear scan: ties keep the earlier point in Points, and an empty list returns null.
	/// </summary>
	public GraphPoint GetNearestPoint(Vector3 position)
	{
		GraphPoint result = null;
		float minimalDistance = float.MaxValue;
		foreach ( var point in Points )
		{
			float distance = point.Distance( position );
			if ( distance < minimalDistance )
			{
				minimalDistance = distance;
				result = point;
			}
		}
		return result;
	}

	public GraphPoint GetNearestPointOfType(Vector3 position, GraphPoint.Type type)
	{
		GraphPoint result = null;
		float minimalDistance = float.MaxValue;
		foreach ( var point in Points )
		{
			if ( point.PointType == type )
			{
				float distance = point.Distance( position );
				if ( distance < minimalDistance )
				{
					minimalDistance = distance;
					result = point;
				}
			}
		}
		return result;
	}

	public List<GraphPoint> FindPath(GraphPoint firstPoint, GraphPoint lastPoint)
	{
		PathfinderQueue.Clear();
		foreach ( var point in Points )
		{
			point.ClearTempValues();
			PathfinderQueue.Add( point );
			if ( point == lastPoint )
			{
				point.DistanceFromStart = 0;
			}
		}

		// Picks the unvisited point with the smallest distance; if none is below float.MaxValue,
		// the rest are unreachable and null is returned.
		while ( !PathfinderQueue.Empty() )
		{
			GraphPoint closestNode = null;
			float minimalDistance = float.MaxValue;
			foreach ( var point in PathfinderQueue )
			{
				if ( point.DistanceFromStart < minimalDistance )
				{
					minimalDistance = point.DistanceFromStart;
					closestNode = point;
				}
			}
			if ( closestNode == null )
				return null;

			PathfinderQueue.Remove( closestNode );

			// Stopping once firstPoint is settled is enough, since its predecessor chain is final
			// by then.
			if ( closestNode == firstPoint )
			{
				break;
			}
			for ( int i = 0, len = closestNode.Connections.Count; i < len; i++ )
			{
				GraphPoint connected = closestNode.Connections[i];
				float distance = closestNode.DistanceFromStart + closestNode.ConnectionDistances[i];
				if ( distance < connected.DistanceFromStart )
				{
					connected.DistanceFromStart = distance;
					connected.PreviousPoint = closestNode;
				}
			}
		}
		// The walk stops at the first point without a predecessor and does not add it; when
		// firstPoint equals lastPoint, the list is empty.
		var previous = firstPoint;
		var path = new List<GraphPoint>();
		while ( previous.PreviousPoint != null )
		{
			path.Add( previous );
			previous = previous.PreviousPoint;
		}
		return path;
	}
}
