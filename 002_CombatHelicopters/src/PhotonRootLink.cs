/*
 * Component that only stores one GameObject reference in its public link field.
 */
using UnityEngine;

public class PhotonRootLink : MonoBehaviour
{
    public GameObject link;
}
