/*
 * Adds nothing to the weapon indicator and only gives this slot its own component type.
 */
using UnityEngine;

public class RadioSpotterIndicator : WeaponIndicator {
}
