/*
 * Component that stores one GameObject reference in its link field.
 */
using UnityEngine;

public class PhotonRootLink : MonoBehaviour {

    public GameObject link;
}
