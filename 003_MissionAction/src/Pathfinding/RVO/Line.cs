/*
 * A 2D line given by a point on it and a direction.
 */
using UnityEngine;

namespace Pathfinding.RVO {
	public struct Line {
		public Vector2 point;
		public Vector2 dir;
	}
}
