/*
 * Declares a component whose Start and Update methods are both empty, so it does nothing at
 * runtime.
 */
using UnityEngine;

public class HitSoundsDescriptor : MonoBehaviour {
    void Start() {
    }

    void Update() {
    }
}
