/*
 * Exposes a minimap texture through a static reference assigned in Awake.
 */
using Beebyte.Obfuscator;
using UnityEngine;

[Skip]
public class MinimapInfo : MonoBehaviour
{
    public Texture2D minimapTex;

    public static MinimapInfo Ref;

    private void Awake()
    {
        Ref = this;
    }
}
