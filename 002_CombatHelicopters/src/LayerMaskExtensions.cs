/*
 * Tests whether the layer's bit is set in the mask; for example layer 3 checks bit value 8.
 */
using UnityEngine;

public static class LayerMaskExtensions
{
    public static bool Contains(this LayerMask lm, int layer)
    {
        return lm == (lm | (1 << layer));
    }
}
