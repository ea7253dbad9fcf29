/*
 * Builds hand-made approach routes to parkings from the transform hierarchy. Each component is a
 * parking root, and each leaf below it is an entry point whose parent chain back to the root forms
 * a path. Routes and leaves per root live in static collections shared by all instances, filled in
 * Start and emptied by ClearExtensions. Static queries find the nearest entry, look up its path or
 * measure its length.
 */
using System.Collections.Generic;
using UnityEngine;
using Pathfinding;

/// <summary>
/// сделали вручную проходы для парковки
/// </summary>
[Beebyte.Obfuscator.SkipRename]
public class VehicleParking : MonoBehaviour {
	[Beebyte.Obfuscator.SkipRename]
	public bool tankPositionTeam1 = false;
	[Beebyte.Obfuscator.SkipRename]
	public bool tankPositionTeam2 = false;
	
	/// <summary>
	/// Keyed by the exact root position, so lookups must pass the same Vector3. A second parking at
	/// the same position makes Add throw.
	/// </summary>
	static Dictionary<Vector3, List<Vector3>> leafsByRoot = new Dictionary<Vector3, List<Vector3>>();
	static List<PathToParking> paths = new List<PathToParking>();

	void Start () {
		Battlefield.RegisterVehicleFortifyPosition(this);
 		leafsByRoot.Add(transform.position, new List<Vector3>());
		RegisterExtensionRecursively(transform, transform);
	}

	void RegisterExtensionRecursively(Transform node, Transform root) {
		if(node.childCount == 0) {
			var rootPosition = root.position;
			var leafPosition = node.position;

			var pathToParking = new List<Vector3>();
			// проходим рекурсивно по кишкам в обратном порядке
			for (var tr = node; tr != root; tr = tr.parent)
			{
				pathToParking.Add(tr.position);
			}
			// добавляем точку стоянки в конец
			pathToParking.Add(rootPosition);
				
			// строим путь к стоянке
			paths.Add(new PathToParking(){parkingPosition = rootPosition, extensionPosition = leafPosition, path = pathToParking});
			leafsByRoot[rootPosition].Add(node.position);
		} else {
			foreach(Transform child in node) {
				RegisterExtensionRecursively(child, root);
			}
		}
	}

	public static void ClearExtensions() {
		paths.Clear();
		leafsByRoot.Clear();
	}

	public static bool IsParkingPositionExist(Vector3 parking) {
		return leafsByRoot.ContainsKey(parking);
	}

	/// <summary>
	/// Returns Vector3.zero when the parking is unknown or has no leaves.
	/// </summary>
	public static Vector3 ClosestExtensionToParking(Vector3 position, Vector3 parking) {

		var minDist = float.MaxValue;
		Vector3 minDestination = Vector3.zero;

		List<Vector3> leafs = null;
		if(leafsByRoot.TryGetValue(parking, out leafs)) {
			for(int i = 0, c=leafs.Count; i < c; i++) {
				var dest = leafs[i];
				var distance = Vector3.Distance(position, dest);
				if(distance < minDist) {
					minDist = distance;
					minDestination = dest;
				}
			}
		}
		return minDestination;
	}

	public static float GetParkingDistance(Vector3 positionFrom, Vector3 positionTo, float searchRadius) {
		foreach(var kvp in leafsByRoot) {
			var parking = kvp.Key;
			var parkingPath = kvp.Value;
			// The last registered leaf of each parking is its entry. The first parking wins whose
			// entry is within 50 ground units of the start and whose position is within
			// searchRadius of the target. If no parking qualifies, 0 is returned.
			var firstWayPoint = parkingPath[parkingPath.Count - 1];
			if(
			   Vector2.Distance(positionFrom.GetXZ(), firstWayPoint.GetXZ()) < 50f
			   && Vector2.Distance(positionTo.GetXZ(), parking.GetXZ()) < searchRadius
			   ) {
				float dist = 0;
				var mainPath = FindPathToParking(parking, firstWayPoint);
				for (int i = 1, c=mainPath.Count; i < c; i++) {
					dist += Vector2.Distance(mainPath[i].GetXZ(), mainPath[i-1].GetXZ());
				}
				Debug.DrawLine(firstWayPoint + Vector3.up * 100f, parking + Vector3.up * 100f, Color.red, 30f);
				return dist;
			}
		} return 0;
	}

	public static List<Vector3> BuildPathToParking(Vector3 parking, Vector3 position) {
		var minDest = ClosestExtensionToParking(position, parking);
		var path = FindPathToParking(parking, minDest);
		return path;
	}

	public static List<Vector3> FindPathToParking(Vector3 parking, Vector3 firstPoint) {
	
		var res = paths.Find(p => p.parkingPosition == parking && p.extensionPosition == firstPoint);
		if(res == null) return null;
		return res.path;
	}

	void OnDrawGizmosSelected() {
		Gizmos.color = Color.cyan;
		
		DrawExtensionRecursive(transform, 1);
	}

	void DrawExtensionRecursive(Transform tr, int lay) {
		if(tr.childCount > 0) {
			foreach(Transform t in tr) {
				Gizmos.DrawLine(tr.position, t.position);
				DrawExtensionRecursive(t, lay + 1);
			}
		}
		// Spheres shrink with depth: radius 3 at the root, 1.5 one level down, 1 two levels down.
		Gizmos.DrawWireSphere(tr.position, 3F / lay);
	}

	public class PathToParking {
		public Vector3 parkingPosition;
		public Vector3 extensionPosition;
		public List<Vector3> path;
	}
}
