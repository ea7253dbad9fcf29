/*
 * Singleton that holds the source behaviour lists for ATGM sight effects, copies them onto the
 * camera of each newly active scene, and tells CameraMode which copied set to toggle for a
 * helicopter. Awake resolves BasicATGM and GrayscaleATGM to tagged entries of ATGMBehaviours, then
 * copies. Further copies follow activeSceneChanged, with CopiedLevels preventing repeats. When a
 * tag matches, the resolved list is the same object held in ATGMBehaviours, so its
 * CopiedBehaviours track the most recent copy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class HelicopterPostEffects : Singleton<HelicopterPostEffects>
{
	[Header("ATGM")]
	[SerializeField]
	private HelicopterPostEffects.HelicopterComponents BasicATGM;

	[SerializeField]
	private HelicopterPostEffects.HelicopterComponents GrayscaleATGM;

	[SerializeField]
	private List<HelicopterPostEffects.BehavioursList> ATGMBehaviours;

	/// <summary>
	/// Scenes already handled, by name and handle; each loaded scene's camera receives the copies
	/// only once, even when the scene becomes active again, and a reloaded scene gets them anew.
	/// </summary>
	private List<string> CopiedLevels = new List<string>();

	private void Awake()
	{
		// References must be resolved before the first copy so the shared lists receive the copied
		// behaviours.
		base.Awake();
		this.InitReferences();
		this.CopyComponents();
		SceneManager.activeSceneChanged += this.OnActiveSceneChanged;
	}

	private void OnActiveSceneChanged(Scene previousScene, Scene currentScene)
	{
		this.CopyComponents();
	}

	private void OnDestroy()
	{
		SceneManager.activeSceneChanged -= this.OnActiveSceneChanged;
		base.OnDestroy();
	}

	private void InitReferences()
	{
		this.BasicATGM.Init(this.ATGMBehaviours);
		this.GrayscaleATGM.Init(this.ATGMBehaviours);
	}

	private void CopyComponents()
	{
		Scene activeScene = SceneManager.GetActiveScene();
		// Scene "A" with handle 5 gives the key "A#5".
		string name = activeScene.name + "#" + activeScene.handle;
		if (this.CopiedLevels.Contains(name))
		{
			return;
		}
		// The name is recorded before the camera lookup, so a scene with no camera object is not
		// searched again until it is reloaded.
		this.CopiedLevels.Add(name);
		GameObject gameObject = GameObject.Find(CameraController.CameraBaseObjectName);
		if (gameObject == null)
		{
			return;
		}
		Camera componentInChildren = gameObject.gameObject.GetComponentInChildren<Camera>();
		if (componentInChildren == null)
		{
			Debug.LogError("Can't find camera to copy components");
			return;
		}
		foreach (HelicopterPostEffects.BehavioursList behavioursList in this.ATGMBehaviours)
		{
			// Copies are created disabled (changeEnabled true, isEnabled false), and CameraMode
			// enables them as needed.
			behavioursList.CopyToGameObject(componentInChildren.gameObject, true, false);
		}
	}

	public HelicopterPostEffects.ATGMParameters GetATGMComponents(HelicopterInfo helicopter)
	{
		// Returns a new parameters object on each call, but its Behaviours is the shared list
		// chosen by specialInfrared.
		bool specialInfrared = helicopter.specialInfrared;
		return new HelicopterPostEffects.ATGMParameters
		{
			IsGrayscale = specialInfrared,
			Behaviours = (specialInfrared ? this.GrayscaleATGM : this.BasicATGM).List
		};
	}

	[Serializable]
	public class ATGMParameters
	{
		public bool IsGrayscale;

		public HelicopterPostEffects.BehavioursList Behaviours = new HelicopterPostEffects.BehavioursList();
	}

	[Serializable]
	private class HelicopterComponents
	{
		[HideInInspector]
		public HelicopterPostEffects.BehavioursList List;

		public string BehavioursTag = "#NONE#";

		public void Init(List<HelicopterPostEffects.BehavioursList> behavioursLists)
		{
			// When no entry matches the tag, an error is logged and an empty list is used instead,
			// so toggling this set later affects nothing.
			HelicopterPostEffects.BehavioursList behavioursList = behavioursLists.Find((HelicopterPostEffects.BehavioursList a) => a.Tag == this.BehavioursTag);
			this.List = behavioursList;
			if (behavioursList == null)
			{
				Debug.LogError("Couldn't find ComponentsList with tag: " + this.BehavioursTag);
				behavioursList = new HelicopterPostEffects.BehavioursList();
				behavioursList.Tag = this.BehavioursTag;
				this.List = behavioursList;
			}
		}
	}

	[Serializable]
	public class BehavioursList
	{
		public string Tag = "#NOTAG#";

		[SerializeField]
		private List<Behaviour> Behaviours;

		[HideInInspector]
		public List<Behaviour> CopiedBehaviours = new List<Behaviour>();

		public void CopyToGameObject(GameObject destination, bool changeEnabled = false, bool isEnabled = false)
		{
			// Replacing CopiedBehaviours means the copies placed in an earlier scene are no longer
			// toggled.
			this.CopiedBehaviours = new List<Behaviour>(this.Behaviours.Count);
			foreach (Behaviour behaviour in this.Behaviours)
			{
				Behaviour behaviour2 = behaviour.CopyTo(destination);
				// The shader of an ImageEffectBase is assigned separately after CopyTo.
				if (behaviour is ImageEffectBase)
				{
					(behaviour2 as ImageEffectBase).shader = (behaviour as ImageEffectBase).shader;
				}
				this.CopiedBehaviours.Add(behaviour2);
			}
			if (changeEnabled)
			{
				this.SetBehavioursState(isEnabled);
			}
		}

		public void EnableBehaviours()
		{
			this.SetBehavioursState(true);
		}

		public void DisableBehaviours()
		{
			this.SetBehavioursState(false);
		}

		/// <summary>
		/// Acts only on the copies, never on the source behaviours. Before the first copy the list
		/// is empty and the call does nothing.
		/// </summary>
		public void SetBehavioursState(bool enabled)
		{
			foreach (Behaviour behaviour in this.CopiedBehaviours)
			{
				behaviour.enabled = enabled;
			}
		}
	}
}
