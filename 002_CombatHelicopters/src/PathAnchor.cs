using UnityEngine;


using Beebyte.Obfuscator;

/* Рекомендовалось применить к классу, поскольку
 * производится выборка по имени объекта в цепочках.
 */
[Skip]
public class PathAnchor : MonoBehaviour 
{
	// Use this for initialization
	void Start()
	{
	}

	// Update is called once per frame
	void Update() 
	{
	}
}
