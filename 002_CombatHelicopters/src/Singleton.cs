using UnityEngine;

/// <summary>
/// One scene instance of T: looked up on first use and kept in _Instance until it is destroyed.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	protected static T _Instance;

	public static T Instance
	{
		get
		{
			if (_Instance == null)
			{
				_Instance = FindObjectOfType<T>();
			}
			return _Instance;
		}
	}

	/// <summary>
	/// True for the instance that _Instance holds, false for a duplicate.
	/// </summary>
	protected bool IsItOriginal
	{
		get { return _Instance == this; }
	}

	protected void Awake()
	{
		if (_Instance == null)
		{
			_Instance = this as T;
		}
	}

	protected void OnDestroy()
	{
		if (_Instance == this)
		{
			_Instance = null;
		}
	}
}
