/*
 * Makes sure an object named PhotonRoot exists on scene load, instantiating the prefab at the
 * origin only if none is found.
 */
using Beebyte.Obfuscator;
using UnityEngine;

[Skip]
public class PhotonRootInitializer : MonoBehaviour
{
	public GameObject photonRootPrefab;

	private void Awake()
	{
		if (GameObject.Find("PhotonRoot") == null)
		{
			GameObject photonRoot = Object.Instantiate(photonRootPrefab, Vector3.zero, Quaternion.identity) as GameObject;
			photonRoot.name = "PhotonRoot";
		}
	}
}
