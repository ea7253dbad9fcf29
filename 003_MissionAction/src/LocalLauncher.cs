/*
 * Starts a local play session when the scene has no object named PhotonRoot. It spawns the aim
 * axis, plus the building-damage and HUD objects if they are absent, switches the starter and HUD
 * to local mode, and draws a helicopter selection menu. Choosing a helicopter loads it through the
 * HelicopterLoader on the same object and locks the cursor. LostHelicopter unlocks the cursor and
 * reopens the menu.
 */
using UnityEngine;
using Beebyte.Obfuscator;

[SkipRename]
public class LocalLauncher : MonoBehaviour
{
    [SkipRename]
    public GameObject aimAxisPrefab;
    [SkipRename]
    public GameObject weaponBuildingDamagePrefab;
    [SkipRename]
    public GameObject hudPrefab;

    /// <summary>
    /// True only when Awake found no PhotonRoot; otherwise OnGUI draws nothing.
    /// </summary>
    private bool IsActive;
    private HelicopterLoader helicopterLoader;
    /// <summary>
    /// Set only in local mode, so it stays null whenever a PhotonRoot object exists.
    /// </summary>
    public static LocalLauncher Ref;
    /// <summary>
    /// While true, the selection menu is hidden. TakeHelicopter sets it and LostHelicopter clears
    /// it.
    /// </summary>
    private bool playing = false;
    private bool mouseLock = false;


    void Awake()
    {
        var photonRootObject = GameObject.Find("PhotonRoot");
        if (photonRootObject == null)
        {
            IsActive = true;

            helicopterLoader = GetComponent<HelicopterLoader>();

            GameObject aimAxis = Instantiate(aimAxisPrefab, Vector3.zero, Quaternion.identity) as GameObject;
            aimAxis.name = "AimAxis";

            // Created only once per scene; an existing WeaponBuildingDamage object or HUD instance
            // is reused instead.
            if (GameObject.Find("WeaponBuildingDamage") == null)
            {
                var weaponBuildingDamage = Instantiate(weaponBuildingDamagePrefab, Vector3.zero, Quaternion.identity) as GameObject;
                weaponBuildingDamage.name = "WeaponBuildingDamage";
            }

            if (IngameHUD.Ref == null)
            {
                var hud = Instantiate(hudPrefab, Vector3.zero, Quaternion.identity) as GameObject;
                hud.name = "HUD";
                hud.GetComponent<IngameHUD>().LocalMode();
            }

            PhotonStarter.LocalMode();
            Ref = this;
        }
    }

    void OnGUI()
    {
        if (IsActive && !playing && helicopterLoader != null)
        {
            GUI.Label(new Rect(0.5f * Screen.width - 100, 0.2f * Screen.height, 200, 20), "Вертолет:");

           

            // Vertical offset of the current row. Each model adds 30 pixels, so the first pair of
            // buttons sits 30 pixels below the title and the third pair 90 pixels below.
            float i = 0;
            foreach (var heli in helicopterLoader.helimodels)
            {
                i += 30;
                // The left-quarter button takes the model for team 1. The right-quarter button on
                // the same row takes the same model for team 2.
                if (GUI.Button(new Rect(0.25f * Screen.width - 100, 0.2f * Screen.height + i, 200, 20), "" + heli.name))
                {
                    TakeHelicopter(heli.name, 1);
                    ToggleMouseLock(true);
                }

                if (GUI.Button(new Rect(0.75f * Screen.width - 100, 0.2f * Screen.height + i, 200, 20), "" + heli.name))
                {
                    TakeHelicopter(heli.name, 2);
                    ToggleMouseLock(true);
                }
            }
        }
    }

	/// <summary>
	/// Turns off every MonoBehaviour on this object except the MapDescriptor, including this
	/// launcher itself, so its menu stops drawing. EnableLocalScripts turns all of them back on
	/// without exception.
	/// </summary>
	public void DisableLocalScripts()
	{
		foreach(var component in gameObject.GetComponents<MonoBehaviour>())
		{
			if(component is MapDescriptor) continue;
			
			component.enabled = false;
		}
	}

	public void EnableLocalScripts()
	{
		foreach(var component in gameObject.GetComponents<MonoBehaviour>())
		{
			component.enabled = true;
		}
	}

	private void TakeHelicopter(string modelname, int team)
    {
		playing = true;
		UnityEngine.Debug.Log("take " + modelname + " locally");
		helicopterLoader.LoadLocalHelicopter(modelname, null, team, 0);
    }

    /// <summary>
    /// Unlocks the cursor and clears playing, which brings the selection menu back.
    /// </summary>
    public void LostHelicopter()
    {
        ToggleMouseLock(false);
        playing = false;
    }
    
    /// <summary>
    /// Pre-inverts the flag so that the toggle below lands on the requested value. Asking for true
    /// sets mouseLock to false, the toggle flips it to true, and the cursor is then hidden and
    /// locked.
    /// </summary>
    public void ToggleMouseLock(bool mouseLocked)
    {
        mouseLock = !mouseLocked;
        ToggleMouseLock();
    }

    private void ToggleMouseLock()
    {
        mouseLock = !mouseLock;
        UpdateMouseLock();
    }

    /// <summary>
    /// The cursor is visible exactly when it is not locked.
    /// </summary>
    private void UpdateMouseLock()
    {
        Cursor.visible = !mouseLock;
        Screen.lockCursor = mouseLock;
        Debug.Log("LocalLauncher: mouse lock: " + mouseLock);
    }
}
