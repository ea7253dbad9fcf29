/*
 * Builds a soldier route from a coarse PathGraph route whose AStar-type points are replaced by
 * detailed segments from the Seeker component. CalculateSoldierPath lays out the fixed positions
 * and records A* tasks with insertion indexes. CalculateAStarTasks then runs the tasks one at a
 * time, each in the previous one's callback, and passes the filled list to finishCallback. On a
 * lookup failure it logs, and the callback is not called.
 */
using System;
using System.Collections.Generic;
using CombatHelicopters.HeliborneCommon.Utils.Extensions;
using CombatHelicopters.HeliborneCommon.Utils.ModernBehaviour;
using UnityEngine;

[RequireComponent(typeof(Seeker))]
[RequireComponent(typeof(WarriorController))]
public class PathSeeker : ModernBehaviour
{
	private Seeker Seeker;
	private WarriorController WarriorController;

	void Awake()
	{
		Seeker = GetComponent<Seeker>();
		WarriorController = GetComponent<WarriorController>();	
	}

	private struct AStarSearchTask
	{
		public Vector3 Start;
		public Vector3 End;
		public int InsertIndex;
	}

	/// <summary>
	/// If the nearest A* node lies within 3 units, only AStar-type graph points are considered. The
	/// chosen point is rejected, giving null, when it is 50 units or more away.
	/// </summary>
	private GraphPoint GetNearestPoint(AstarPath aStar, PathGraph graph, Vector3 point)
	{
		var info = aStar.GetNearest( point );
		GraphPoint result;
		if ( Vector3.Distance( point, (Vector3)info.node.position ) < MaxAStarNodeDistance )
		{
			result = graph.GetNearestPointOfType( point, GraphPoint.Type.AStar );
		}
		else
		{
			result = graph.GetNearestPoint( point );
		}
		if ( result.Distance( point ) < MaxGraphNodeDistance )
		{
			return result;
		}
		else
		{
			return null;
		}
	}
	
	private static float MaxAStarNodeDistance = 3;
	private static float MaxGraphNodeDistance = 50;

	/// <summary>
	/// Each insert shifts later positions, and the InsertIndex values were fixed before any insert.
	/// The tasks stay correct only when inserted from the highest index down.
	/// </summary>
	private void CalculateAStarTasks(List<Vector3> path, List<AStarSearchTask> tasks, Action<List<Vector3>> finishCallback)
	{
		if ( tasks.Empty() )
		{
			if ( finishCallback != null )
				finishCallback( path );
		}
		else
		{
			var task = tasks.Pop();
			Seeker.StartPath( task.Start, task.End, (aStarPath) =>
			{
				path.InsertRange( task.InsertIndex, aStarPath.vectorPath );
				CalculateAStarTasks( path, tasks, finishCallback );
			} );
		}
	}

	public void CalculateSoldierPath(AstarPath aStar, PathGraph graph, Vector3 finish, Action<List<Vector3>> finishCallback)
	{
		var start = transform.position;
		var firstPoint = GetNearestPoint( aStar, graph, start );
		if ( firstPoint == null )
		{
			Debug.LogError( "Cant find soldier path - first point for " + transform.position + " is null" );
			return;
		}
		var lastPoint = GetNearestPoint( aStar, graph, finish );
		if ( lastPoint == null )
		{
			Debug.LogError( "Cant find soldier path - last point for " + finish + " is null" );
			return;
		}
		var graphPath = graph.FindPath( firstPoint, lastPoint );

		if ( graphPath == null || graphPath.Empty() )
		{
			Debug.LogError( "Cant find path from " + firstPoint + " to " + lastPoint );
			return;
		}
		// For example, the route A(AStar), B(next to A*), C(AStar), D gives the path [start, B,
		// D], a task from start to B inserted at 1 and a task from B to D inserted at 2; C is
		// skipped.
		var path = new List<Vector3>( graphPath.Count );
		var tasks = new List<AStarSearchTask>();
		path.Add( start );
		//Start point is in the A* - adding task
		if ( graphPath[0].PointType == GraphPoint.Type.AStar )
		{
			//from first element to next or to finish
			var endPosition = graphPath.Count >= 2 ? graphPath[1].Position : finish;
			var task = new AStarSearchTask()
			{
				Start = start,
				End = endPosition,
				InsertIndex = path.Count
			};
			tasks.Add( task );
		}
		for ( int i = 0, len = graphPath.Count; i < len; i++ )
		{
			var point = graphPath[i];
			var position = point.GetPositionInside();
			if ( point.PointType != GraphPoint.Type.AStar )
			{
				path.Add( position );
			}

			//handle case where we should look for in the A* after some position
			if ( point.AdjacentToAStar )
			{
				//Jumping to A* detection - adding task
				if ( i + 1 < len && graphPath[i + 1].PointType == GraphPoint.Type.AStar )
				{
					//skip index to exclude next point
					var aStarEndPosition = i + 2 < len ? graphPath[i + 2].GetPositionInside() : finish;
					var task = new AStarSearchTask()
					{
						Start = position,
						End = aStarEndPosition,
						InsertIndex = path.Count
					};
					tasks.Add( task );
					//A* searched path will be instead of point + distant one
					i++;
				}
			}
		}
		CalculateAStarTasks( path, tasks, finishCallback );
	}
}
