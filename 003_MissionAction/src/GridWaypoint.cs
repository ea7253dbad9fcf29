/*
 * Editor-drawn node of a waypoint graph with one-way links to other nodes and an adjustable
 * radius. Gizmos draw each node as a sphere, yellow when it is WayBuilder.CurrentSelection, and
 * each link as a band between the two spheres.
 */
using System.Collections.Generic;
using UnityEngine;

[Beebyte.Obfuscator.Skip]
public class GridWaypoint : MonoBehaviour
{
  public List<GridWaypoint> connectedWaypoints;

  private bool isSelected;

  public float radius = 3f;

  /// <summary>
  /// Links run one way, and the target gets no link back. A transform without a GridWaypoint adds
  /// null, which the RemoveAll at the end prunes along with destroyed nodes.
  /// </summary>
  public void AddConnection(Transform newConnection)
  {
    if (connectedWaypoints == null) {
      connectedWaypoints = new List<GridWaypoint>();
    }
    GridWaypoint graph = newConnection.GetComponent<GridWaypoint>();
    if (!connectedWaypoints.Contains(graph)) {
      connectedWaypoints.Add(graph);
      Debug.Log("added");
    } else {
      Debug.Log("already");
    }
    connectedWaypoints.RemoveAll(w => w == null);
  }

  public void RemoveConnection(Transform connection)
  {
    RemoveConnection(connection.GetComponent<GridWaypoint>());
  }

  public void RemoveConnection(GridWaypoint connection)
  {
    if (connectedWaypoints != null) {
      connectedWaypoints.RemoveAll(w => w == connection);
    }
  }

  public void DecreaseRadius()
  {
    // Shrinks by 30% with a floor of 1: 3 becomes 2.1, then 1.47, then 1.029, then 1.
    radius -= 0.3f * radius;
    if (radius < 1f) {
      radius = 1f;
    }
  }

  public void IncreaseRadius()
  {
    radius += 0.3f * radius;
  }

  public void Select()
  {
    isSelected = true;
  }

  public void DeSelect()
  {
    isSelected = false;
  }

  void OnDisable()
  {
    isSelected = false;
  }

  void OnDrawGizmos()
  {
    if (transform == WayBuilder.CurrentSelection) {
      Gizmos.color = Color.yellow;
    } else {
      Gizmos.color = Color.white;
    }
    Gizmos.DrawWireSphere(transform.position, radius);
    if (connectedWaypoints != null) {
      connectedWaypoints.ForEach(w => {
        Gizmos.DrawLine(transform.position, w.transform.position);
        Quaternion left = Quaternion.Euler(0f, -90f, 0f);
        Quaternion right = Quaternion.Euler(0f, 90f, 0f);
        Vector3 toOther = (w.transform.position - transform.position).normalized;
        // The side lines are offset by each end's own radius, rotated 90 degrees about Y, so the
        // band tapers between spheres of different sizes.
        Vector3 leftOffset = radius * toOther;
        Vector3 otherOffset = w.radius * toOther;
        Gizmos.DrawLine(transform.position + left * leftOffset, w.transform.position + left * otherOffset);
        Gizmos.DrawLine(transform.position + right * leftOffset, w.transform.position + right * otherOffset);
      });            
    }    
  }

  public void PrepareToDelete()
  {
    // Only the nodes in this node's own list are visited.
    connectedWaypoints.ForEach(w => { w.RemoveConnection(this); });
  }
}
