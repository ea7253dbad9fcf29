/*
 * Marks its GameObject to survive scene loads, from Awake onward.
 */
using UnityEngine;

public class DestroyDisabler : MonoBehaviour 
{
	void Awake () 
	{
		DontDestroyOnLoad(gameObject);
	}
}
