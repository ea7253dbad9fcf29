/*
 * Exposes the minimap texture through a static reference set in Awake.
 */
using UnityEngine;
using Beebyte.Obfuscator;

[Skip]
public class MinimapInfo : MonoBehaviour 
{
	public Texture2D minimapTex;

	public static MinimapInfo Ref;

	void Awake()
	{
		Ref = this;
	}
}
