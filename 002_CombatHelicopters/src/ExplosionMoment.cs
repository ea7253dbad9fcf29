/*
 * On start, pushes its own Rigidbody once with an explosion centred at its position plus offset,
 * and in the editor draws that blast sphere when the object is selected.
 */
using UnityEngine;
using Beebyte.Obfuscator;

[Skip]
public class ExplosionMoment : MonoBehaviour
{
    public float power;
    public float radius;
    public Vector3 offset;
    public float upwardsModifier = 2.0f;

    private void Start()
    {
        if (GetComponent<Rigidbody>() != null)
        {
            GetComponent<Rigidbody>().AddExplosionForce(power, transform.position + offset, radius, upwardsModifier);
        }
        else
        {
            Debug.LogError("MISTAKE!!! No Rigidbody on " + name + " with ExplosionMoment");
        }
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;
        // Drawing clamps the radius to at least 0.3 so a zero blast stays visible; physics uses
        // the real value.
        Gizmos.DrawWireSphere(transform.position + offset, radius > 0.3f ? radius : 0.3f);
    }
}
