/*
 * Shared enums, delegates and interfaces for the pathfinding graphs, paths and modifiers. Enums
 * without explicit values number from 0 in declaration order, while PathCompleteState and
 * PathState give their values explicitly.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding {
	public enum ColliderType {
		Sphere,
		Capsule,
		Ray
	}

	public enum GraphDebugMode {
		Areas,
		G,
		H,
		F,
		Penalty,
		Connections,
		Tags
	}

	public delegate void GraphNodeDelegate (GraphNode node);

	/// <summary>
	/// Returns bool, unlike GraphNodeDelegate; INavmesh.GetNodes takes this form.
	/// </summary>
	public delegate bool GraphNodeDelegateCancelable (GraphNode node);

	public enum GraphUpdateThreading {
		UnityThread,
		SeparateThread,
		SeparateAndUnityInit
	}

	public enum Heuristic {
		Manhattan,
		DiagonalManhattan,
		Euclidean,
		None
	}

	public enum HeuristicOptimizationMode {
		None,
		Random,
		RandomSpreadOut,
		Custom
	}

	public interface INavmesh {
		void GetNodes (GraphNodeDelegateCancelable del);
	}

	public interface IPathModifier {
		int Order { get; }

		void Apply (Path p);
		void PreProcess (Path p);
	}

	public interface IRaycastableGraph {
		bool Linecast (Vector3 start, Vector3 end);
		bool Linecast (Vector3 start, Vector3 end, GraphNode hint);
		bool Linecast (Vector3 start, Vector3 end, GraphNode hint, out GraphHitInfo hit);
		bool Linecast (Vector3 start, Vector3 end, GraphNode hint, out GraphHitInfo hit, List<GraphNode> trace);
	}

	public interface IUpdatableGraph {
		void UpdateArea (GraphUpdateObject o);
		void UpdateAreaInit (GraphUpdateObject o);
		GraphUpdateThreading CanUpdateAsync (GraphUpdateObject o);
	}

	/// <summary>
	/// Six is declared after Eight, so its value is 2; numeric comparisons of these values do not
	/// follow the neighbour count.
	/// </summary>
	public enum NumNeighbours {
		Four,
		Eight,
		Six
	}

	public delegate void OnGraphDelegate (NavGraph graph);

	public delegate void OnPathDelegate (Path p);

	public delegate void OnScanDelegate (AstarPath script);

	public delegate void OnScanStatus (Progress progress);

	/// <summary>
	/// NotCalculated is 0, so a default-initialized value reads as not calculated.
	/// </summary>
	public enum PathCompleteState {
		NotCalculated = 0,
		Error = 1,
		Complete = 2,
		Partial = 3
	}

	public enum PathLog {
		None,
		Normal,
		Heavy,
		InGame,
		OnlyErrors
	}

	/// <summary>
	/// Created is 0, so a default-initialized value reads as Created.
	/// </summary>
	public enum PathState {
		Created = 0,
		PathQueue = 1,
		Processing = 2,
		ReturnQueue = 3,
		Returned = 4
	}

	public enum RayDirection {
		Up,
		Down,
		Both
	}
}
