/*
 * A node for building a waypoint graph in the editor. Each node has a radius and a list of one-way
 * links to other nodes. AddConnection adds a link without duplicates, RemoveConnection drops one,
 * and PrepareToDelete takes this node out of each node it links to. OnDrawGizmos highlights the
 * node matching WayBuilder.CurrentSelection and draws each link as a corridor whose width at each
 * end is that node's radius.
 */
using System.Collections.Generic;
using Beebyte.Obfuscator;
using UnityEngine;

[Skip]
public class GridWaypoint : MonoBehaviour {
    public float radius = 3;
    public List<GridWaypoint> connectedWaypoints;
    bool isSelected = false;

    public void AddConnection(Transform newConnection) {
        // The list is created on first use, because it can still be null when nothing was
        // assigned.
        if (connectedWaypoints == null) {
            connectedWaypoints = new List<GridWaypoint>();
        }

        GridWaypoint wayPoint = newConnection.GetComponent<GridWaypoint>();
        if (connectedWaypoints.Contains(wayPoint) == false) {
            connectedWaypoints.Add(wayPoint);
            Debug.Log("added");
        } else {
            Debug.Log("already");
        }
        // Null entries are pruned after every add, which drops links to destroyed nodes. A
        // Transform without a GridWaypoint adds null, which this pass removes again, even though
        // "added" is logged.
        connectedWaypoints.RemoveAll(
            (GridWaypoint w) => {
                return w == null;
            }
        );
    }

    public void RemoveConnection(Transform connection) {
        RemoveConnection(connection.GetComponent<GridWaypoint>());
    }

    public void RemoveConnection(GridWaypoint connection) {
        // Removing from a node that has no list is a no-op.
        if (connectedWaypoints != null) {
            connectedWaypoints.RemoveAll(
                (GridWaypoint w) => {
                    return w == connection;
                }
            );
        }
    }

    public void DecreaseRadius() {
        // The radius shrinks by 30% with a floor of 1, for example 3 → 2.1 → 1.47 → 1.029 → 1.
        radius -= 0.3f * radius;
        if (radius < 1) {
            radius = 1;
        }
    }

    public void IncreaseRadius() {
        // The radius grows by 30% with no upper limit, for example 3 → 3.9.
        radius += 0.3f * radius;
    }

    public void Select() {
        isSelected = true;
    }

    public void DeSelect() {
        isSelected = false;
    }

    private void OnDisable() {
        isSelected = false;
    }

    void OnDrawGizmos() {
        if (transform == WayBuilder.CurrentSelection) {
            Gizmos.color = Color.yellow;
        } else {
            Gizmos.color = Color.white;
        }
        Gizmos.DrawWireSphere(transform.position, radius);

        if (connectedWaypoints != null) {
            connectedWaypoints.ForEach(
                w => {
                    Gizmos.DrawLine(transform.position, w.transform.position);
                    // The link direction is rotated ±90° about Y to get side offsets. Each offset
                    // is scaled by the radius of its own end, so the two side lines join the edges
                    // of both spheres.
                    Quaternion offsetLeft = Quaternion.Euler(0, -90, 0);
                    Quaternion offsetRight = Quaternion.Euler(0, 90, 0);
                    Vector3 radiusVectorLeft = radius * (w.transform.position - transform.position).normalized;
                    Vector3 radiusVectorRight = w.radius * (w.transform.position - transform.position).normalized;
                    Gizmos.DrawLine(transform.position + offsetLeft * radiusVectorLeft, w.transform.position + offsetLeft * radiusVectorRight);
                    Gizmos.DrawLine(transform.position + offsetRight * radiusVectorLeft, w.transform.position + offsetRight * radiusVectorRight);
                }
            );
        }
    }

    public void PrepareToDelete() {
        // Only nodes in this node's own list are updated; a node that links here without being
        // linked back keeps its reference.
        connectedWaypoints.ForEach(
            w => {
                w.RemoveConnection(this);
            }
        );
    }
}
