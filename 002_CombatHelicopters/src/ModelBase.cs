/*
 * Declares an empty MonoBehaviour base with no fields or behaviour.
 */
using UnityEngine;

public class ModelBase : MonoBehaviour {

}
