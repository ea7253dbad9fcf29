using UnityEngine;

/// <summary>
/// This is a rocket warning HUD script, displaying that a rocket has been locked on
/// </summary>
public class RocketWarningHUD : ModernBehaviour
{
	[SerializeField]
	private GameObject WarningObject;
	public float invokeTime = 1.5f;

	public void Init()
	{
		HideWarning();
	}

	/// <summary>
	/// Every new lock restarts the hide timer, so the warning stays up until invokeTime seconds
	/// after the last lock.
	/// </summary>
	public void OnMissileLocked()
	{
		ShowWarning();
	}

	protected void Awake()
	{
		Init();
		// Subscribed in Awake and removed in OnDestroy so warnings are still tracked while the
		// object is inactive.
		PhotonLocalHelicopter.OnMissileLocked += OnMissileLocked;
	}

	protected void OnDestroy()
	{
		PhotonLocalHelicopter.OnMissileLocked -= OnMissileLocked;
	}

	void ShowWarning()
	{
		WarningObject.SetActive(true);
		CancelInvoke("HideWarning");
		Invoke("HideWarning", invokeTime);
	}

	void HideWarning()
	{
		WarningObject.SetActive(false);
	}
}
