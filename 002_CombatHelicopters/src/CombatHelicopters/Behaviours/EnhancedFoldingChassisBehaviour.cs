/*
 * Drives landing-gear folding by scrubbing one animator state to a normalized time instead of
 * letting the animation play. Awake poses it at the initial value of fully 1. The animator stays
 * disabled until ModelBehaviourStartedWithOwner supplies the model behaviour and its flight data.
 * After that, each Update decides whether the gear should be open from the landing flag, forward
 * and vertical speed, and a downward ground raycast. It then moves the fold value toward 1 (open)
 * or 0 (retracted) at _foldSpeed per second.
 */
using CombatHelicopters.Common;
using UnityEngine;
using UnityEngine.Events;

namespace CombatHelicopters.Behaviours
{
	public class EnhancedFoldingChassisBehaviour : MonoBehaviour
	{
		private void Awake()
		{
			this.UpdateAnimation();
		}

		private void UpdateAnimation()
		{
			// With inversion, fold 0.25 plays the state at time 0.75.
			float normalizedTime = this._invertAnimation ? (1f - this._normalizedFold) : this._normalizedFold;
			this._helicopterAnimator.Play(this._animationStateName, 0, normalizedTime);
		}

		private void ModelBehaviourStartedWithOwner(GameObject sender)
		{
			this._modelBehaviour = sender.GetComponent<ModelBehaviour>();
			this._isRemote = this._modelBehaviour.IsRemote();
			this._heliData = this._modelBehaviour.GetHeliData();
			this._groundCheckBitMask = LayerMask.GetMask(new string[]
			{
				"Ground"
			});
			this._helicopterAnimator.enabled = true;
			this._initialized = true;
		}

		private void Update()
		{
			if (!this._initialized)
			{
				// Before initialization the animator is held off every frame, so the pose set in
				// Awake stays.
				this._helicopterAnimator.enabled = false;
				return;
			}
			if (!this._helicopterAnimator.gameObject.activeInHierarchy)
			{
				return;
			}
			if (!this._heliData.position.landing)
			{
				bool withinEngageDistance = false;
				float groundDistance = 0f;
				// The engage range grows with descent speed. For example, falling at 5 m/s gives
				// 10 + 10 * 0.5 * 1 = 15, falling at 10 m/s or more gives 20, and climbing gives
				// 10. Fast forward flight or no ground hit within 50 units counts as out of range.
				if (this._heliData.position.GetForwardSpeed() < this._maximumAllowedSpeed && this.TryReachingGroundByRaycast(this._maxRayLength, out groundDistance) && groundDistance < this._engageDistance + this._engageDistance * Mathf.Clamp(this._heliData.position.verticalSpeed * -1f / 10f, 0f, 1f) * this._startEngageBySpeedCoefficient)
				{
					withinEngageDistance = true;
				}
				if (withinEngageDistance)
				{
					// Climbing faster than 1 while above 20% of the engage distance (2 units by
					// default) marks a takeoff and retracts the gear. Vertical speeds from 0 to 1
					// inside the range leave the previous decision unchanged.
					if (this._heliData.position.verticalSpeed > 1f)
					{
						if (groundDistance > this._engageDistance * 0.2f)
						{
							this._startedTakeoff = true;
							this._shouldOpenChassis = false;
						}
					}
					else if (this._heliData.position.verticalSpeed < 0f)
					{
						this._shouldOpenChassis = true;
					}
				}
				else
				{
					this._shouldOpenChassis = false;
				}
				// During a takeoff, the gear opens only if the helicopter starts descending,
				// whatever the range test said.
				if (this._startedTakeoff)
				{
					if (this._heliData.position.verticalSpeed < 0f)
					{
						this._shouldOpenChassis = true;
					}
					else
					{
						this._shouldOpenChassis = false;
					}
				}
			}
			else
			{
				this._shouldOpenChassis = true;
			}
			if (this._shouldOpenChassis)
			{
				// Opening ends any takeoff state, and so does reaching full retraction below.
				this._startedTakeoff = false;
				if (this.NormalizedFold < 1f)
				{
					// With _foldSpeed 1 a full open or close takes one second; the setter clamps
					// any overshoot into 0 to 1.
					this.NormalizedFold += Time.deltaTime * this._foldSpeed;
				}
			}
			else
			{
				if (this.NormalizedFold > 0f)
				{
					this.NormalizedFold -= Time.deltaTime * this._foldSpeed;
				}
				else
				{
					this._startedTakeoff = false;
				}
			}
			this.UpdateAnimation();
		}

		private bool TryReachingGroundByRaycast(float rayLength, out float distance)
		{
			RaycastHit raycastHit = this._modelBehaviour.Raycast(Vector3.down, rayLength, this._groundCheckBitMask);
			distance = raycastHit.distance;
			// A Collider converts to false when nothing was hit, and then the distance is 0.
			return raycastHit.collider;
		}

		private float _normalizedFold = 1f;

		[SerializeField]
		private float _maximumAllowedSpeed = 20f;

		[SerializeField]
		private float _engageDistance = 10f;

		[SerializeField]
		private float _foldSpeed = 1f;

		[SerializeField]
		private float _startEngageBySpeedCoefficient = 1f;

		private float _maxRayLength = 50f;

		private ModelBehaviour _modelBehaviour;

		[SerializeField]
		private Animator _helicopterAnimator;

		[SerializeField]
		private bool _invertAnimation;

		private string _animationStateName = "Scene";

		private HeliData _heliData;

		private int _groundCheckBitMask;

		private bool _initialized;

		private bool _isRemote;

		private bool _landed;

		private bool _startedTakeoff;

		private bool _shouldOpenChassis;

		private float NormalizedFold
		{
			get
			{
				return this._normalizedFold;
			}
			set
			{
				this._normalizedFold = Mathf.Clamp(value, 0f, 1f);
			}
		}
	}
}
