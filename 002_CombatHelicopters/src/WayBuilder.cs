/*
 * Holds the static CurrentSelection that GridWaypoint gizmos compare against to highlight the
 * selected node; Start and Update are empty.
 */
using Beebyte.Obfuscator;
using UnityEngine;

[Skip]
public class WayBuilder : MonoBehaviour {

    public static Transform CurrentSelection;

	void Start () {
	}

	void Update () {
    }
}
