/*
 * At Start, runs HelicopterStateHelper.ExtractColliders on its own object with the Default layer
 * and keeps the returned colliders in c for inspection.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CombatHelicopters.Enhanced.Experimental
{
    public class TestColliderExtract : MonoBehaviour
    {
        public Collider[] c;

        private void Start()
        {
            HelicopterStateHelper.ExtractColliders(gameObject, out List<Collider> list, LayerMask.NameToLayer("Default"));
            c = list.ToArray();
        }
    }
}
