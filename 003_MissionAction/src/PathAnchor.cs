/*
 * Component with an empty Start and Update; it holds no data.
 */
using UnityEngine;

[Beebyte.Obfuscator.Skip]
public class PathAnchor : MonoBehaviour
{
	private void Start()
	{
	}

	private void Update()
	{
	}
}
