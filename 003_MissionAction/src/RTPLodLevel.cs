/*
 * Five terrain shader levels, numbered 0 to 4 as listed.
 */
using UnityEngine.Rendering;


public enum RTPLodLevel {
    POM_SoftShadows=0,
    POM_HardShadows=1,
    POM_NoShadows=2,
    PM=3,
    SIMPLE=4
}
