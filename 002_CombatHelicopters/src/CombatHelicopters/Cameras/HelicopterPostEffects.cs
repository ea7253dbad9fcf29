/*
 * Adds the configured ATGM post-effect behaviours to the camera under the camera base object,
 * disabled, once for each loaded scene instance. InitReferences must run first: it resolves the
 * basic and grayscale entries by tag to the same BehavioursList objects held in ATGMBehaviours.
 * Each copy replaces a list's CopiedBehaviours with the new camera's components. Because of that,
 * lists returned by GetATGMComponents always enable or disable the copies made in the latest
 * copied scene. Copying is repeated on every active-scene change until the subscription is removed
 * when the singleton is destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CombatHelicopters.Enhanced.Common;
using CombatHelicopters.HUD;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace CombatHelicopters.Cameras
{
	/// <summary>
	/// Copies the ATGM post-effect behaviours onto the scene camera once for each loaded scene, and
	/// picks the plain or grayscale set for a helicopter.
	/// </summary>
	public sealed class HelicopterPostEffects : SystemSingleton<HelicopterPostEffects>
	{
		[Serializable]
		public class ATGMParameters
		{
			public bool IsGrayscale = false;

			public BehavioursList Behaviours = new BehavioursList();
		}
		[Header("ATGM")]
		[SerializeField] private HelicopterComponents BasicATGM;
		[SerializeField] private HelicopterComponents GrayscaleATGM;

		[SerializeField] private List<BehavioursList> ATGMBehaviours;

		private readonly List<string> _copiedLevels = new  List<string>();

		protected override string SystemName { get; } = "POST PROCESSING";

		protected override IEnumerator OnPrepareBeforePhoton()
		{
			InitReferences();
			CopyComponents(); // both if infrared setting off or on
			SceneManager.activeSceneChanged += OnActiveSceneChanged;
			yield return new WaitForEndOfFrame();
		}

		protected override void OnSingletonDestroyed()
		{
			SceneManager.activeSceneChanged -= OnActiveSceneChanged;
		}

		private void OnActiveSceneChanged(Scene previousScene, Scene currentScene)
		{
			CopyComponents();
		}

		private void InitReferences()
		{
			BasicATGM?.Init(ATGMBehaviours);
			GrayscaleATGM?.Init(ATGMBehaviours);
		}
		
		private void CopyComponents()
		{
			Scene activeScene = SceneManager.GetActiveScene();
			string sceneName = activeScene.name + "#" + activeScene.handle;
			// Scenes are tracked by name and handle, so each loaded instance of a scene is
			// copied once, including a reload of a scene with the same name.
			if (_copiedLevels.Contains(sceneName))
			{
				return;
			}

			GameObject cameraBaseObject = GameObject.Find(CameraController.CameraBaseObjectName);
			if (!cameraBaseObject)
			{
				return;
			}
			Camera cameraTarget = cameraBaseObject.gameObject.GetComponentInChildren<Camera>();

			if (!cameraTarget)
			{
				Debug.LogError("Can't find camera to copy components");
				return;
			}

			// The scene is recorded only once a camera is found, so a scene without a camera
			// base is retried on the next scene change.
			_copiedLevels.Add(sceneName);

			// The copies are added with their enabled state forced off, so nothing shows until a
			// list is enabled.
			if (ATGMBehaviours != null)
			{
				foreach (var parameters in ATGMBehaviours)
				{
					parameters.CopyToGameObject(cameraTarget.gameObject, true, false);
				}
			}
		}

		public ATGMParameters GetATGMComponents([NotNull] EnhancedHelicopterInfo helicopter)
		{
			if (helicopter == null)
			{
				throw new ArgumentNullException(nameof(helicopter));
			}

			// The helicopter's special infrared flag alone selects the grayscale set.
			bool isGrayscale = helicopter.SpecialInfrared;
			ATGMParameters parameters = new ATGMParameters
			{
				IsGrayscale = isGrayscale,
				Behaviours = (isGrayscale ? GrayscaleATGM : BasicATGM)?.List
			};
			return parameters;
		}

		[Serializable]
		public class BehavioursList
		{
			[SerializeField]
			private List<Behaviour> Behaviours;
			[HideInInspector] public List<Behaviour> CopiedBehaviours = new List<Behaviour>();

			public string Tag = "#NOTAG#";

			public void CopyToGameObject(GameObject destination, bool changeEnabled = false, bool isEnabled = false)
			{
				// Each call starts a fresh list, so earlier copies stay on their old camera but
				// are no longer tracked here.
				this.CopiedBehaviours = new List<Behaviour>(this.Behaviours.Count);
				for (int i = 0; i < this.Behaviours.Count; i++)
				{
					Behaviour copiedBehaviour = this.Behaviours[i].CopyTo<Behaviour>(destination);
					this.CopiedBehaviours.Add(copiedBehaviour);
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

			public void SetBehavioursState(bool enabled)
			{
				// Only the copies from the latest CopyToGameObject call are affected.
				foreach (var copiedBehaviour in this.CopiedBehaviours)
				{
					copiedBehaviour.enabled = enabled;
				}
			}
		}
		
		[Serializable]
		private class HelicopterComponents
		{
			public string BehavioursTag = "#NONE#";
			[HideInInspector] public BehavioursList List;

			public void Init(List<BehavioursList> behavioursLists)
			{
				// The first list whose Tag matches is used.
				var foundBehaviours = behavioursLists.Find(a => a.Tag == BehavioursTag);
				List = foundBehaviours;
				if (foundBehaviours == null)
				{
					Debug.LogError($"Couldn't find ComponentsList with tag: {BehavioursTag}");
					// The placeholder is not added to the shared lists, so it is never copied and
					// its enable or disable calls change nothing.
					foundBehaviours = new BehavioursList 
					{
						Tag = BehavioursTag
					};
					List = foundBehaviours;
				}
			}
		}
	}
}
