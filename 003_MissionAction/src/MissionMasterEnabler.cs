/*
 * Turns two lists of scene objects on or off from PlayerData.IsHistoric, with one list shown only
 * in historic mode and the other only outside it. Start runs this once, and DoEnabling can be
 * rerun later through the static Instance that Awake sets.
 */
using System.Collections.Generic;
using Cypher;
using UnityEngine;

[Beebyte.Obfuscator.Skip]
public class MissionMasterEnabler : MonoBehaviour {
    public static MissionMasterEnabler Instance;

    public List<GameObject> enableIfHistoric;
    public List<GameObject> enableIfNonhistoric;

    private void Awake() {
        Instance = this;
    }

    // Start is called before the first frame update
    void Start() {
        DoEnabling();
    }

    public void DoEnabling() {
        Debug.Log("MissionMasterEnabler re-enabling the map, enabling historic = " + PlayerData.IsHistoric);

        foreach (var mh in enableIfHistoric) {
            mh.SetActiveWithTest(PlayerData.IsHistoric);
        }

        foreach (var mh in enableIfNonhistoric) {
            mh.SetActiveWithTest(!PlayerData.IsHistoric);
        }
    }

}
