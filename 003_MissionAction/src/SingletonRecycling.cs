/*
 * Keeps the first component of type T as the singleton and destroys the whole GameObject of any
 * later duplicate on Awake.
 */
using UnityEngine;

public class SingletonRecycling<T> : Singleton<T> where T : MonoBehaviour
{
	protected void Awake()
	{
		if (_Instance != (T)null) {
			Debug.LogWarning(string.Format("Singleton of type {0} already exists, removing self", typeof(T).FullName));
			Destroy(this.gameObject);                           
		}
		else
			_Instance = GetComponent<T>();
	}
}
