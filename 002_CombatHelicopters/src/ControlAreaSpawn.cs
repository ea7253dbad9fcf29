/*
 * Editor-side data for a control area: owning team, capture radius, respawn settings. The gizmo
 * shows the radius as a white wire sphere and a filled marker coloured by team.
 */
using UnityEngine;

[Beebyte.Obfuscator.Skip]
public class ControlAreaSpawn : MonoBehaviour
{
    public int team;

    public bool triggerOnly;
    public float invulnerableFor;
    public float controlRadius = 70;
    public bool repeatedSpawn = true;
    public float respawnTime = 60;

    void OnDrawGizmos()
    {
        Gizmos.color = Color.white;
        Gizmos.DrawWireSphere(transform.position, controlRadius);
        if (team == 0)
        {
            Gizmos.color = Color.white;
        }
        else if (team == 1)
        {
            Gizmos.color = Color.red;
        }
        else
        {
            Gizmos.color = Color.blue;
        }

        // The marker sits above the circle, offset by the instance ID modulo 7 so that nearby
        // areas do not overlap. Example: radius 70 and ID 15 gives 15 % 7 = 1, so the marker is 71
        // units up.
        Gizmos.DrawSphere(transform.position + Vector3.up * (controlRadius + (gameObject.GetInstanceID() % 7)), 12);
    }
}
