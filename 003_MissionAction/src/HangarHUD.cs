/*
 * Shows helicopters in the hangar scene: one showcase model, a squadron, or a training-flight
 * helicopter. The showcase model's name, armament, door gunner variant, flares and camo are
 * cached, so LoadModel only respawns, re-arms or repaints what changed. Each model is spawned
 * through HelicopterLoader at a transform taken from HangarDescriptor.Instance. PrepareModel then
 * replaces the spinning rotors with slowly turning stopped ones, EnableArmament toggles parts in a
 * recursive walk, and PaintHelicopter applies the camo. After a load, the Soviet and US scenery
 * groups are switched to match the nation, and the public loaders do nothing while
 * HangarDescriptor.Instance is null.
 */
using System.Collections.Generic;
using UnityEngine;

public class HangarHUD : MonoBehaviour
{
	/// <summary>
	/// HelicopterLoader on this same GameObject, fetched in Awake and used for hangar models;
	/// training spawns and painting go through HelicopterLoader.Ref instead.
	/// </summary>
	private HelicopterLoader Loader;

	private string CurrentModelName;

	private HelicopterInfo CurrentModel;

	/// <summary>
	/// This field and the cached fields below describe the showcase model that is currently
	/// spawned; LoadModel compares them with its arguments to skip work.
	/// </summary>
	private HelicopterInfo previousSingleModel;

	private string previousSingleModelName;

	private int previousSingleModification;

	private int previousSingleGunners;

	private bool previousSingleFlares;

	private int previousSingleCamo;

	/// <summary>
	/// Spawned by LoadTrainingHelicopter and destroyed by CleanUpTrainingFlight.
	/// </summary>
	private GameObject trainingHelicopter;

	private int CurrentModelModification = -1;

	private List<GameObject> previousSquadron = new List<GameObject>();

	/// <summary>
	/// Sign of the first main rotor's direction times speed, written by PrepareModel; it keeps the
	/// default of 1 until a model with a stop rotor is prepared.
	/// </summary>
	private float SingleModelRotationDir = 1f;

	public static HangarHUD Ref { get; private set; }

	private void Awake()
	{
		// Whichever instance runs Awake last becomes the static reference.
		Ref = this;
		Loader = GetComponent<HelicopterLoader>();
	}

	/// <summary>
	/// A new name respawns the model with every option passed to the loader, so the cache is set to
	/// match and the later update blocks are skipped for that call. The same name with other
	/// options only re-arms and repaints. For example, the same model with camo changing from 0 to
	/// 2 skips the first two blocks and only repaints.
	/// </summary>
	public void LoadModel(string model, int modification, int doorGunnerVariant = 0, bool flares = false, int camo = 0)
	{
		if (HangarDescriptor.Instance == null)
		{
			return;
		}
		if (previousSingleModelName != model)
		{
			if (previousSingleModel != null)
			{
				Object.DestroyImmediate(previousSingleModel.gameObject);
			}
			previousSingleModelName = model;
			previousSingleModel = Loader.LoadHangarHelicopter(previousSingleModelName, GetSinglePosition(), modification, doorGunnerVariant, flares, camo).GetComponent<HelicopterInfo>();
			PrepareModel(previousSingleModel.transform);
			// Camera zoom is limited by the new model's landing radius.
			AerodromeCameraSwitcher.Instance.SetZoomMax(previousSingleModel.GetComponent<NewFlightPerf>().RadiusLanding);
			previousSingleModification = modification;
			previousSingleGunners = doorGunnerVariant;
			previousSingleFlares = flares;
			previousSingleCamo = camo;
		}
		// Removes any squadron so it is not shown next to the showcase model.
		ClearSquadron();
		bool isSoviet = previousSingleModel.nation == Nation.USSR;
		SetSovietGroup(isSoviet);
		SetUSGroup(!isSoviet);
		// Camo is recorded here as well, so the block below does not paint a second time in the
		// same call.
		if (previousSingleModification != modification || previousSingleGunners != doorGunnerVariant || previousSingleFlares != flares)
		{
			previousSingleModification = modification;
			previousSingleGunners = doorGunnerVariant;
			previousSingleFlares = flares;
			EnableArmament(previousSingleModel.transform, previousSingleModification, previousSingleFlares, previousSingleGunners);
			previousSingleCamo = camo;
			PaintHelicopter(previousSingleModel, previousSingleModelName, camo);
		}
		if (previousSingleCamo != camo)
		{
			PaintHelicopter(previousSingleModel, previousSingleModelName, camo);
			previousSingleCamo = camo;
		}
	}

	public void UnloadModel()
	{
		// Resetting the name lets a later LoadModel with a non-empty name spawn a fresh model
		// instead of using the destroyed one.
		if (previousSingleModel != null)
		{
			Object.DestroyImmediate(previousSingleModel.gameObject);
			previousSingleModelName = string.Empty;
			previousSingleModification = 0;
			previousSingleGunners = 0;
			previousSingleFlares = false;
			previousSingleCamo = 0;
		}
	}

	public void LoadTrainingHelicopter(bool fromBase, string model, int armament, int gunners, bool flares, int camo)
	{
		SquadData.HelicopterData helicopter = new SquadData.HelicopterData(model, armament, gunners, flares, camo);
		LoadTrainingHelicopter(fromBase, helicopter);
	}

	/// <summary>
	/// Replaces the showcase model with a training helicopter and caches that helicopter's
	/// settings. CleanUpTrainingFlight later rebuilds the showcase from this cache.
	/// </summary>
	public void LoadTrainingHelicopter(bool fromBase, SquadData.HelicopterData helicopter)
	{
		if (HangarDescriptor.Instance == null)
		{
			return;
		}
		if (previousSingleModel != null)
		{
			Object.DestroyImmediate(previousSingleModel.gameObject);
		}
		HangarDescriptor.Instance.PrepareTrainingFlight();
		previousSingleModelName = helicopter.Model;
		previousSingleModification = helicopter.Armament;
		previousSingleGunners = helicopter.DoorGunnerVariant;
		previousSingleFlares = helicopter.Flares;
		previousSingleCamo = helicopter.CamoNum;
		Transform position = GetSinglePosition();
		// A false fromBase places the helicopter at the shooting position instead of the showcase
		// spot.
		if (!fromBase)
		{
			position = GetShootingPosition();
		}
		trainingHelicopter = HelicopterLoader.Ref.LoadTrainingFlightHelicopter(position, helicopter).gameObject;
	}

	public void CleanUpTrainingFlight()
	{
		if (trainingHelicopter != null)
		{
			Object.DestroyImmediate(trainingHelicopter);
		}
		// Clearing the name makes LoadModel respawn the model. The destroyed showcase compares
		// equal to null in Unity, so it is not destroyed a second time. Only the armament is
		// restored; gunners, flares and camo go back to 0, false and 0.
		string modelName = previousSingleModelName;
		previousSingleModelName = string.Empty;
		LoadModel(modelName, previousSingleModification, 0, false, 0);
	}

	/// <summary>
	/// Each helicopter is spawned without gunners, flares or camo, and those are applied afterwards
	/// from its own data.
	/// </summary>
	public void LoadSquadron(SquadData squadron)
	{
		if (HangarDescriptor.Instance == null)
		{
			return;
		}
		ClearSquadron();
		int index = 1;
		foreach (SquadData.HelicopterData helicopter in squadron.Helicopters)
		{
			Transform position = GetSquadronPosition(index);
			index++;
			HelicopterInfo info = Loader.LoadHangarHelicopter(helicopter.Model, position, helicopter.Armament, 0, false, 0).GetComponent<HelicopterInfo>();
			PrepareModel(info.transform);
			EnableArmament(info.transform, helicopter.Armament, helicopter.Flares, helicopter.DoorGunnerVariant);
			PaintHelicopter(info, helicopter.Model, helicopter.CamoNum);
			previousSquadron.Add(info.gameObject);
		}
		// A squadron Nation value of 0 selects the Soviet scenery group.
		bool isSoviet = squadron.Nation == 0;
		SetSovietGroup(isSoviet);
		SetUSGroup(!isSoviet);
	}

	private void ClearSquadron()
	{
		if (previousSquadron.Count > 0)
		{
			for (int i = previousSquadron.Count - 1; i >= 0; i--)
			{
				Object.DestroyImmediate(previousSquadron[i]);
			}
			previousSquadron.Clear();
		}
	}

	/// <summary>
	/// k of 1 maps to slot 0 and k of 2 to slot 1; any other k maps to slot 2. With four
	/// helicopters, the fourth shares the third helicopter's transform.
	/// </summary>
	public Transform GetSquadronPosition(int k)
	{
		if (k == 1)
		{
			return HangarDescriptor.Instance.SquadPosition[0];
		}
		if (k == 2)
		{
			return HangarDescriptor.Instance.SquadPosition[1];
		}
		return HangarDescriptor.Instance.SquadPosition[2];
	}

	public Transform GetSinglePosition()
	{
		return HangarDescriptor.Instance.SinglePosition;
	}

	public Transform GetShootingPosition()
	{
		return HangarDescriptor.Instance.ShootingPosition;
	}

	/// <summary>
	/// Only items whose activeSelf differs from val are switched.
	/// </summary>
	public void SetSovietGroup(bool val)
	{
		foreach (GameObject item in HangarDescriptor.Instance.EnableWhenSoviet)
		{
			if (item.activeSelf != val)
			{
				item.SetActiveWithTest(val);
			}
		}
	}

	public void SetUSGroup(bool val)
	{
		foreach (GameObject item in HangarDescriptor.Instance.EnableWhenUS)
		{
			if (item.activeSelf != val)
			{
				item.SetActiveWithTest(val);
			}
		}
	}

	/// <summary>
	/// Rotors are paired with stop rotors by index. If the counts differ, an error is logged and
	/// the extra stop rotors turn with direction 1 or Vector3.right.
	/// </summary>
	private void PrepareModel(Transform tr)
	{
		EnableOnlyInHangar[] hangarOnly = tr.gameObject.GetComponentsInChildren<EnableOnlyInHangar>(true);
		foreach (EnableOnlyInHangar item in hangarOnly)
		{
			item.gameObject.SetActive(true);
		}
		RotorScript[] rotors = tr.gameObject.GetComponentsInChildren<RotorScript>(true);
		StopRotorScript[] stopRotors = tr.gameObject.GetComponentsInChildren<StopRotorScript>(true);
		if (rotors.Length != stopRotors.Length)
		{
			Debug.LogError("RotorScript count != StopRotorScript count");
		}
		foreach (RotorScript rotor in rotors)
		{
			rotor.gameObject.SetActive(false);
		}
		for (int i = 0; i < stopRotors.Length; i++)
		{
			StopRotorScript stopRotor = stopRotors[i];
			stopRotor.gameObject.SetActive(true);
			// For example, a rotor with direction -1 and speed 300 gives Mathf.Sign(-300) = -1, so
			// the stopped rotor turns the other way.
			float direction = (i < rotors.Length) ? Mathf.Sign(rotors[i].direction * rotors[i].rotorSpeed) : 1f;
			// Squadron loads also run this, so the stored direction comes from the most recently
			// prepared model.
			if (i == 0)
			{
				SingleModelRotationDir = direction;
			}
			stopRotor.StartSlowRotation(direction);
		}
		TailRotorScript[] tailRotors = tr.gameObject.GetComponentsInChildren<TailRotorScript>(true);
		StopTailRotorScript[] stopTailRotors = tr.gameObject.GetComponentsInChildren<StopTailRotorScript>(true);
		if (tailRotors.Length != stopTailRotors.Length)
		{
			Debug.LogError("TailRotorScript count != StopTailRotorScript count");
		}
		foreach (TailRotorScript tailRotor in tailRotors)
		{
			tailRotor.gameObject.SetActive(false);
		}
		for (int i = 0; i < stopTailRotors.Length; i++)
		{
			StopTailRotorScript stopTailRotor = stopTailRotors[i];
			stopTailRotor.gameObject.SetActive(true);
			Vector3 rotation = (i < tailRotors.Length) ? tailRotors[i].GetRotationVetor() : Vector3.right;
			stopTailRotor.StartSlowRotation(rotation);
		}
	}

	public float GetSingleModelRotorRotationDir()
	{
		return SingleModelRotationDir;
	}

	/// <summary>
	/// Runs on every node, active or not, and recurses into all children. A node with an
	/// ArmamentGroup stays active only if its id matches armamentId. A door gunner node stays
	/// active only for the matching variant, and a DropIRCM node only when flares is true. When one
	/// node has several of these components, the last check applied decides its state.
	/// </summary>
	private void EnableArmament(Transform tr, int armamentId, bool flares = false, int doorGunners = 0)
	{
		if (tr.GetComponent<ArmamentGroup>() != null)
		{
			tr.gameObject.SetActive(tr.GetComponent<ArmamentGroup>().id == armamentId);
		}
		if (tr.GetComponent<DoorGunnerController>() != null)
		{
			tr.gameObject.SetActiveWithTest(tr.GetComponent<DoorGunnerController>().doorGunnerVariant == doorGunners);
		}
		if (tr.GetComponent<DropIRCM>() != null)
		{
			tr.gameObject.SetActiveWithTest(flares);
		}
		foreach (Transform child in tr)
		{
			EnableArmament(child, armamentId, flares, doorGunners);
		}
	}

	private void PaintHelicopter(HelicopterInfo helo, string name, int camoNum)
	{
		HelicopterLoader.Ref.PaintHelicopter(helo.transform, helo, name, camoNum, true, false);
	}
}
