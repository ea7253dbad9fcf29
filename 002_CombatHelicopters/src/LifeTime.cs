/*
 * Counts Time down every frame and recycles the object once it reaches zero or below.
 */
using CombatHelicopters.HeliborneCommon.Utils;
using UnityEngine;

public class LifeTime : MonoBehaviour
{
	public float Time = 0.0f;
    
	private void Update()
	{
		if ( Time > 0.0f)
		{
			Time -= UnityEngine.Time.deltaTime;
		}
		else
		{
			gameObject.Recycle();
		}
	}
}
