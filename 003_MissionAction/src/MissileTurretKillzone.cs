/*
 * Lists kill zone spheres for a missile turret, with centers taken from transforms or from fixed
 * vectors and each paired by index with an entry in Radius. The turret controller searches these
 * spheres instead of its default range.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
[Beebyte.Obfuscator.Skip]
public class MissileTurretKillzone : MonoBehaviour
{
  	public List<Transform> TransformCenter;
	public List<Vector3> VectorCenter;
	public List<float> Radius;
	
	private void OnDrawGizmosSelected()
	{
		if (Radius != null) {
			// Draws red spheres when the object is selected. Transform centers are drawn if their
			// count matches Radius; otherwise vector centers are tried.
			if (TransformCenter != null && TransformCenter.Count == Radius.Count) {
                Gizmos.color = Color.red;
				for (int i = 0, l = TransformCenter.Count; i < l; i++) {
					var center = TransformCenter[i].position;
					var radius = Radius[i];
					Gizmos.DrawWireSphere(center, radius);
				}
			} else if (VectorCenter != null && VectorCenter.Count == Radius.Count) {
                Gizmos.color = Color.red;
                for (int i = 0, l = VectorCenter.Count; i < l; i++) {
					var center = VectorCenter[i];
					var radius = Radius[i];
					Gizmos.DrawWireSphere(center, radius);
				}
			}
		}
	}
}
