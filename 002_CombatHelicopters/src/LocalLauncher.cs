/*
 * Sets up a standalone session when the scene has no PhotonRoot object. Awake creates the aim
 * axis, a building damage object and an HUD in local mode where they are missing, switches
 * PhotonStarter to local mode and publishes itself in Ref. OnGUI then lists every helicopter
 * twice, once per team; a click loads that helicopter through HelicopterLoader and locks the
 * mouse, and LostHelicopter unlocks it and brings the list back.
 */
using CombatHelicopters.Common;
using CombatHelicopters.HUD.Game;
using CombatHelicopters.Photon;
using System;
using UnityEngine;

[Beebyte.Obfuscator.SkipRename]
public class LocalLauncher : MonoBehaviour
{
    [Beebyte.Obfuscator.SkipRename]
    public GameObject aimAxisPrefab;
    [Beebyte.Obfuscator.SkipRename]
    public GameObject weaponBuildingDamagePrefab;
    [Beebyte.Obfuscator.SkipRename]
    public GameObject hudPrefab;
    private bool IsActive;
    private HelicopterLoader helicopterLoader;
    public static LocalLauncher Ref;
    private bool playing;
    private bool mouseLock;

    private void Awake()
    {
        // When PhotonRoot exists nothing here runs: IsActive stays false, Ref is not set, and
        // OnGUI draws nothing.
        if (GameObject.Find("PhotonRoot") == null)
        {
            IsActive = true;
            helicopterLoader = base.GetComponent<HelicopterLoader>();
            UnityEngine.Object.Instantiate<GameObject>(this.aimAxisPrefab, Vector3.zero, Quaternion.identity).name = "AimAxis";
            if (GameObject.Find("WeaponBuildingDamage") == null)
            {
                UnityEngine.Object.Instantiate<GameObject>(this.weaponBuildingDamagePrefab, Vector3.zero, Quaternion.identity).name = "WeaponBuildingDamage";
            }
            if (IngameHUD.Ref == null)
            {
                GameObject hud = UnityEngine.Object.Instantiate<GameObject>(this.hudPrefab, Vector3.zero, Quaternion.identity);
                hud.name = "HUD";
                hud.GetComponent<IngameHUD>().LocalMode();
            }
            PhotonStarter.LocalMode();
            LocalLauncher.Ref = this;
        }
    }

    private void OnGUI()
    {
        if (this.IsActive && !this.playing && this.helicopterLoader != null)
        {
            GUI.Label(new Rect(0.5f * Screen.width - 100f, 0.2f * Screen.height, 200f, 20f), "Вертолет:");
            float rowOffset = 0f;
            foreach (GameObject helicopter in HelicopterLoader.HelicopterCollection.Helicopters)
            {
                // Rows start 30 px below the label and are 30 px apart. Example on 1920x1080: the
                // label sits at y 216 and the first row at y 246, with the TeamA button at x 380
                // and the TeamB button at x 1340.
                rowOffset += 30f;
                if (GUI.Button(new Rect(0.25f * Screen.width - 100f, 0.2f * Screen.height + rowOffset, 200f, 20f), helicopter.name ?? ""))
                {
                    this.TakeHelicopter(helicopter.name, EnhancedNationTeam.TeamA);
                    this.ToggleMouseLock(true);
                }
                if (GUI.Button(new Rect(0.75f * Screen.width - 100f, 0.2f * Screen.height + rowOffset, 200f, 20f), helicopter.name ?? ""))
                {
                    this.TakeHelicopter(helicopter.name, EnhancedNationTeam.TeamB);
                    this.ToggleMouseLock(true);
                }
            }
        }
    }

    public void DisableLocalScripts()
    {
        foreach (MonoBehaviour script in base.gameObject.GetComponents<MonoBehaviour>())
        {
            // Disables every MonoBehaviour on this object except MapDescriptor, this one included,
            // so its OnGUI stops drawing until EnableLocalScripts turns all of them back on.
            if (!(script is MapDescriptor))
            {
                script.enabled = false;
            }
        }
    }

    public void EnableLocalScripts()
    {
        foreach (MonoBehaviour monoBehaviour in base.gameObject.GetComponents<MonoBehaviour>())
        {
            monoBehaviour.enabled = true;
        }
    }

    private void TakeHelicopter(string modelname, EnhancedNationTeam team)
    {
        // Setting playing hides the selection list until LostHelicopter clears it.
        this.playing = true;
        UnityEngine.Debug.Log("take " + modelname + " locally");
        this.helicopterLoader.LoadLocalHelicopter(modelname, null, team, 0);
    }

    public void LostHelicopter()
    {
        this.ToggleMouseLock(false);
        this.playing = false;
    }

    /// <summary>
    /// The stored value is inverted by the private overload, so the inverse of the argument is
    /// stored: the final lock state is the argument. Passing true ends with the cursor locked.
    /// </summary>
    public void ToggleMouseLock(bool mouseLocked)
    {
        this.mouseLock = !mouseLocked;
        this.ToggleMouseLock();
    }

    private void ToggleMouseLock()
    {
        this.mouseLock = !this.mouseLock;
        this.UpdateMouseLock();
    }

    private void UpdateMouseLock()
    {
        // The cursor is hidden exactly while it is locked.
        Cursor.visible = !this.mouseLock;
        Screen.lockCursor = this.mouseLock;
        UnityEngine.Debug.Log("LocalLauncher: mouse lock: " + this.mouseLock);
    }
}
