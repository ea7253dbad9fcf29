/*
 * Three levels numbered 0 to 2; PM is 1 here but 3 in RTPLodLevel.
 */
using UnityEngine;

public enum TerrainShaderLod {
    POM=0,
    PM=1,
    SIMPLE=2
}
