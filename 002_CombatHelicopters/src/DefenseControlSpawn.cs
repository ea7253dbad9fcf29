/*
 * Unit spawn area drawn as a magenta wire sphere in the editor.
 */
using UnityEngine;

[Beebyte.Obfuscator.Skip]
public class DefenseControlSpawn : UnitSpawn
{
    void OnDrawGizmos()
    {
        Gizmos.color = Color.magenta;
        Gizmos.DrawWireSphere(transform.position, radius);
    }
}
