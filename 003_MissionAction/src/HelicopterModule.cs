/*
 * Describes one damageable helicopter subsystem: its type, the colliders that belong to it and
 * radii around a local centre point. Damage accumulates through AddDamage until WipeDamage resets
 * it. The collider centre is averaged lazily in local space and converted to world space on
 * request. Gizmos show the module's extent in the editor.
 */
using UnityEngine;
using System.Collections.Generic;

public class HelicopterModule : MonoBehaviour
{
    public enum HelicopterModuleType
    {
        UNKNOWN = 0,
        ENGINE = 1,
        FUEL = 2,
        HYDRAULICS = 3,
        ROTOR = 4,
        TAIL = 5,
    }

    public HelicopterModuleType moduleType;

    public List<Collider> colliders;
    public bool fullDamageFromCollider;
    public Vector3 relativeCenter;

    public float fullDamageRadius = 0.3f;
    public float partialDamageRadius = 1f;

    private Vector3 _colliderCenter;
    private float _damage;


    /// <summary>
    /// Averages the colliders' bounds centres in this transform's local space. For example, centres
    /// at local z = 1 and z = 3 give (0, 0, 2). With no colliders, the result is zero.
    /// </summary>
    private Vector3 CalculateRelativeColliderCenter()
    {
        Vector3 result = Vector3.zero;

        if(colliders != null && colliders.Count > 0)
        {
            foreach(Collider c in colliders)
            {
                result += transform.InverseTransformPoint(c.bounds.center);
            }
            result /= colliders.Count;
        }

        return result;
    }

    public Vector3 ColliderCenterWorld
    {
        get
        {
            // Zero doubles as "not computed yet", so a true average of exactly zero is recomputed
            // on every access.
            if (_colliderCenter == Vector3.zero)
                _colliderCenter = CalculateRelativeColliderCenter();

            return transform.TransformPoint(_colliderCenter);
        }
    }

    public Vector3 ColliderCenterRelative
    {
        get
        {
            if (_colliderCenter == Vector3.zero)
                _colliderCenter = CalculateRelativeColliderCenter();

            return _colliderCenter;
        }
    }


    public Vector3 ModuleHeartWorld
    {
        get
        {
            return transform.TransformPoint(relativeCenter);
        }
    }

    public float Damage
    {
        get { return _damage; }
    }

    /// <summary>
    /// Adds without any cap or clamp, so the total keeps growing until WipeDamage.
    /// </summary>
    public void AddDamage(float dam)
    {
        _damage += dam;
    }

    public void WipeDamage()
    {
        _damage = 0f;
    }


    private void OnDrawGizmosSelected()
    {

        // With sphere-based damage, the partial-damage radius is drawn around relativeCenter. In
        // both modes, a line and marker go to each collider.
        if (!fullDamageFromCollider)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(transform.TransformPoint(relativeCenter), partialDamageRadius);

            if (colliders != null)
            {
                Gizmos.color = Color.red;

                foreach(Collider c in colliders)
                {
                    Gizmos.DrawLine(transform.position, c.gameObject.transform.position);
                    Gizmos.DrawSphere(c.gameObject.transform.position, 0.3f);
                }
            }
        }
        else
        {
            if (colliders != null)
            {
                Gizmos.color = Color.red;

                foreach (Collider c in colliders)
                {
                    Gizmos.DrawLine(transform.position, c.gameObject.transform.position);
                    Gizmos.DrawSphere(c.gameObject.transform.position, 0.3f);
                }
            }
        }
    }
}
