/*
 * Slides the social panel and the main UI between a collapsed and an expanded layout. On awake it
 * records the social panel's anchored position and the main panel's offsetMin as the collapsed
 * targets. Expand flips IsExpanded and restarts a single coroutine. After an optional delay, that
 * coroutine fades the social panel and eases both transforms toward the targets for the new state.
 * Only one worker runs at a time, so a reversal mid-slide continues from wherever the transforms
 * currently are.
 */
using System.Collections;
using JEM.Unity.Common;
using JEM.Unity.UI.Animation;
using UnityEngine;
using UnityEngine.Serialization;

#pragma warning disable IDE1006
// ReSharper disable InconsistentNaming

namespace CombatHelicopters.Enhanced.GUI.Lobby
{
	public sealed class EnhancedGUIExpandBySocial : JEMSingletonBehaviour<EnhancedGUIExpandBySocial>
	{
		[FormerlySerializedAs("addiveUIPanel")]
		public UIFadeAnimation socialRootPanel;

		[FormerlySerializedAs("addiveUITransform")]
		public RectTransform socialRootTransform;

		[FormerlySerializedAs("mainUITransform")]
		public RectTransform mainRootTransform;

		[FormerlySerializedAs("expandingByAddiveSpeed")]
		public float expandingSpeed = 10.0f;

		public bool IsExpanded { get; private set; }

		/// <summary>
		/// Holds the running slide; replaced on each state change and cleared when a slide
		/// finishes.
		/// </summary>
		private Coroutine _expandWorker;

		private Vector2 _socialTransformOriginalPosition;

		private Vector2 _mainTransformOriginalOffsetMin;

		protected override void OnAwake()
		{
			_socialTransformOriginalPosition = socialRootTransform.anchoredPosition;
			_mainTransformOriginalOffsetMin = mainRootTransform.offsetMin;

			socialRootPanel.SetActive(true, true);

			bool expanded = false;
			Expand(in expanded);
		}

		public void Expand(in bool activeState)
		{
			float delay = 0f;
			
			Expand(in activeState, in delay);
		}
		
		public void Expand(in bool activeState, in float delay)
		{
			// Asking for the current state does nothing, so a slide already running toward it is
			// not restarted.
			if (IsExpanded == activeState)
			{
				return;
			}

			// Set before the worker starts so the worker, even after its delay, reads the latest
			// requested state.
			IsExpanded = activeState;

			if (_expandWorker != null)
			{
				StopCoroutine(_expandWorker);
			}

			_expandWorker = StartCoroutine(ExpandWorker(delay));
		}

		private IEnumerator ExpandWorker(float delay)
		{
			yield return new WaitForSeconds(delay);

			// The social panel is shown only in the collapsed state and fades out when expanding.
			socialRootPanel.SetActive(!IsExpanded);

			if (IsExpanded)
			{
				// Mirrors the original y and pushes it 10% further; for example an original y of
				// 200 gives a target of -220.
				Vector2 socialState = new Vector2(_socialTransformOriginalPosition.x,
				                                  -_socialTransformOriginalPosition.y * 1.1f);

				// Only the bottom offset changes, to 0, so the main panel's bottom edge moves onto
				// its anchor.
				Vector2 mainState = new Vector2(_mainTransformOriginalOffsetMin.x,
				                                0.0f);

				yield return Translate(socialState, mainState);
			}
			else
			{
				yield return Translate(_socialTransformOriginalPosition, _mainTransformOriginalOffsetMin);
			}

			_expandWorker = null;
		}

		private IEnumerator Translate(Vector2 socialState, Vector2 mainState)
		{
			// Loops until both transforms are within 0.1 units of their targets.
			while (Vector2.Distance(socialRootTransform.anchoredPosition, socialState) > 0.1f ||
			       Vector2.Distance(mainRootTransform.offsetMin, mainState) > 0.1f)
			{
				// Each frame covers this fraction of the remaining gap; at speed 10 and 60 fps
				// that is about 0.17. Lerp clamps it to 1, so a frame of 0.1 s or longer at speed
				// 10 lands exactly on the target.
				float value = Time.deltaTime * expandingSpeed;

				socialRootTransform.anchoredPosition = Vector2.Lerp(socialRootTransform.anchoredPosition,
				                                                    socialState,
				                                                    value);

				mainRootTransform.offsetMin = Vector2.Lerp(mainRootTransform.offsetMin,
				                                           mainState,
				                                           value);

				yield return new WaitForEndOfFrame();
			}

			// Snaps only the social panel exactly; the main panel's offsetMin is left within 0.1
			// of its target.
			socialRootTransform.anchoredPosition = socialState;
		}
	}
}
