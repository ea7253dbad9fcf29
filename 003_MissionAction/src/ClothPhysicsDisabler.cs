/*
 * Declares an empty MonoBehaviour; attaching it adds no behaviour.
 */
using UnityEngine;

public class ClothPhysicsDisabler: MonoBehaviour
{	
}
