/*
 * Switches two inspector-assigned groups of map objects on or off depending on whether the player
 * is in historic mode. This runs once at Start and again whenever DoEnabling is called through the
 * static Instance.
 */
using UnityEngine;
using System.Collections.Generic;
using Beebyte.Obfuscator;

[Skip]
public class MissionMasterEnabler : MonoBehaviour {
    public List<GameObject> enableIfHistoric;
    public List<GameObject> enableIfNonhistoric;

    public static MissionMasterEnabler Instance;

    void Awake() {
        // Each Awake overwrites Instance, so with several enablers in a scene the last one to wake
        // is the one reachable from outside.
        Instance = this;
    }

    void Start () {
        DoEnabling();    
    }

    /// <summary>
    /// Public so the map can be re-toggled after PlayerData.IsHistoric changes, not only at Start.
    /// </summary>
    public void DoEnabling() {
        Debug.Log("MissionMasterEnabler re-enabling the map, enabling historic = " + PlayerData.IsHistoric);
        // Objects in the historic list end up active exactly when IsHistoric is true, and the
        // other list gets the opposite state.
        enableIfHistoric.ForEach((GameObject go) => go.SetActive(PlayerData.IsHistoric));
        enableIfNonhistoric.ForEach((GameObject go) => go.SetActive(!PlayerData.IsHistoric));
    }
}
