/*
 * Singleton that hands out the match's scene managers and the trooper deploy and pick-up tuning
 * values, all set in the inspector and exposed through read-only properties. The only member with
 * behaviour is DeployTrooperPointer, which spawns its pointer object on first use.
 */
using UnityEngine;
using UnityEngine.Serialization;
using JEM.Unity.Common;
using CombatHelicopters.HeliborneCommon.Utils;

public class MatchLogic : JEMSingletonBehaviour<MatchLogic> {
	[Header("Objects")]
	[SerializeField] SkyScanner SkyScannerInstance;
	public SkyScanner SkyScanner {
		get { return SkyScannerInstance; }
	}

	[SerializeField] DynamicTurretsManager DynamicTurretsManagerInstance;
	public DynamicTurretsManager DynamicTurretsManager {
		get { return DynamicTurretsManagerInstance; }
	}

	/// <summary>
	/// FormerlySerializedAs lets scenes saved under the old field name keep their reference.
	/// </summary>
	[FormerlySerializedAs("MoartarsControllerInstance")]
	[SerializeField] MortarsController MortarsControllerInstance;
	public MortarsController MortarsController {
		get { return MortarsControllerInstance; }
	}

	[SerializeField] SpectatorManager SpectatorManagerInstance;
	public SpectatorManager SpectatorManager {
		get { return SpectatorManagerInstance; }
	}

	[Header("Prefabs")]
	[SerializeField] GameObject DeployTrooperPointerPrefab;
	GameObject DeployTrooperPointerInstance;
	/// <summary>
	/// Spawns from the prefab on the first read, and again whenever the cached instance compares
	/// equal to null, as a destroyed Unity object does.
	/// </summary>
	public GameObject DeployTrooperPointer {
		get {
			if (DeployTrooperPointerInstance == null)
				DeployTrooperPointerInstance = DeployTrooperPointerPrefab.Spawn();
			return DeployTrooperPointerInstance;
		}
	}

	[Header("Trooper's Parameters")]
	[SerializeField] float DeployMaxDistanceValue = 100f;
	public float DeployTrooperMaxDistance {
		get { return DeployMaxDistanceValue; }
	}
	[SerializeField] float DeployPointerDistanceValue = 200f;
	public float DeployTrooperPointerDistance {
		get { return DeployPointerDistanceValue; }
	}
	[SerializeField] float DeployDeltaValue = 2.5f;
	public float DeployTrooperDelta {
		get { return DeployDeltaValue; }
	}

	[SerializeField] float PickUpMaxDistanceValue = 100f;
	public float PickUpTrooperMaxDistance {
		get { return PickUpMaxDistanceValue; }
	}

	/// <summary>
	/// Defaults to (1, 1) unless the inspector overrides it.
	/// </summary>
	[SerializeField] Vector2 TrooperThresholdSpeedValue = Vector2.one;
	public Vector2 TrooperThresholdSpeed {
		get { return TrooperThresholdSpeedValue; }
	}

	protected override void OnAwake() {
		
	}
}
