/*
 * Creates a PhotonRoot object from the prefab on Awake, unless an active one already exists in the
 * scene.
 */
using UnityEngine;
using Beebyte.Obfuscator;

[Skip]
public class PhotonRootInitializer : MonoBehaviour
{
    public GameObject photonRootPrefab;

    void Awake()
    {
        if (GameObject.Find("PhotonRoot") == null)
        {
            GameObject photonRoot = Instantiate(photonRootPrefab, Vector3.zero, Quaternion.identity) as GameObject;
            // Strips the "(Clone)" suffix so later Find checks match this instance.
            photonRoot.name = "PhotonRoot";
        }
    }
}
