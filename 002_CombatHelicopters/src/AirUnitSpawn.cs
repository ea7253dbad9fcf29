/*
 * Spawn area for air units that can deactivate its listed UFO units on start and draws its
 * inherited radius in cyan in the editor.
 */
using System.Collections.Generic;
using UnityEngine;

[Beebyte.Obfuscator.Skip]
public class AirUnitSpawn : UnitSpawn
{
    public List<UFOScript> ufoUnits;
    public bool hideOnStart = true;

    private void Start()
    {
        // The units are switched off in Start, so they are inactive before the first frame update.
        if (hideOnStart)
        {
            foreach (var unit in ufoUnits)
                unit.gameObject.SetActive(false);
        }
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.cyan;
        Gizmos.DrawWireSphere(transform.position, radius);
    }
}
