/*
 * Activates every object in a serialized list when this component is enabled and deactivates them
 * when it is disabled, so the objects follow its enabled state.
 */
using System.Collections.Generic;
using CombatHelicopters.HeliborneCommon.Utils.ModernBehaviour;
using UnityEngine;

public class ChainObjectsEnabler : ModernBehaviour {

	[SerializeField]
	List<GameObject> Objects = default(List<GameObject>);

	void Awake() {
		// Going backwards lets RemoveAt drop null entries without skipping the entry that slides
		// into the freed index.
		for (int i = Objects.Count - 1; i >= 0; i--) {
			if (Objects[i] == null) {
				Debug.LogError("Null objects on '" + gameObject.name + "' #" +i);

				Objects.RemoveAt(i);
			}
		}
	}

	void OnEnable() {
		SetObjects(true);
	}

	void OnDisable() {
		SetObjects(false);
	}

	void SetObjects(bool enabled) {
		foreach (var go in Objects) {
			go.SetActive(enabled);
		}
	}

}
