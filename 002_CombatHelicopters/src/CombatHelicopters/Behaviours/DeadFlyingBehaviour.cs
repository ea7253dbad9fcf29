/*
 * Animates a destroyed helicopter's fall by hand on a Rigidbody until it first touches ground or
 * water. Start caches the Rigidbody and the "Body" child, and Initialize must then seed the speeds
 * from the velocity at death and from the flight performance values. Each FixedUpdate eases the
 * body toward a wobble and ramps up a yaw spin. It also bleeds off forward and strafe speed and
 * pulls vertical speed toward a fixed fall speed. FirstHitGround or FirstHitWater freezes the
 * motion, and the object is destroyed if it lands near a base position set by
 * ReceiveAfterHitDestructionValues.
 */
using System;
using CombatHelicopters.Common;
using UnityEngine;

namespace CombatHelicopters.Behaviours
{
	public class DeadFlyingBehaviour : MonoBehaviour
	{
		private void Start()
		{
			this._rigidbody = base.GetComponent<Rigidbody>();
			this._body = base.transform.Find("Body");
		}

		public void Initialize(Vector3 modelVelocity, EnhancedNewFlightPerf flightPerf, float rotorRotationDirection = 1f)
		{
			Transform transform = base.transform;
			this._initialDirection = transform.forward;
			this._initialStrafeDirection = transform.right;
			this._forwardSpeed = modelVelocity.z;
			this._verticalSpeed = modelVelocity.y;
			this._strafeSpeed = modelVelocity.x;
			// The spin runs against the rotor's sign: a positive rotor direction gives -1.
			this._circularRotationDirection = ((rotorRotationDirection > 0f) ? -1f : 1f);
			this._circularRotationSpeed = 4f * flightPerf.yawSpeedMin;
			// The drop rates scale with size. For example, size 1 gives a forward decay of 6, a
			// vertical change rate of 3, a terminal fall speed of 5 and a 1-second spin ramp.
			this._forwardDropSpeed = flightPerf.size * 4f + 2f;
			this._verticalDropSpeed = flightPerf.size * 2f + 1f;
			this._verticalTerminalSpeed = flightPerf.size * 3f + 2f;
			this._circularStartPeriod = flightPerf.size * 1f;
			// With size 0 the start time equals the current time, so the ramp test in FixedUpdate
			// is false and its division never runs.
			this._circularStartTime = Time.time + this._circularStartPeriod;
		}

		public void ReceiveAfterHitDestructionValues(Vector3 newBasePosition, float destructIn)
		{
			this._basePosition = newBasePosition;
			this._baseDestructIn = destructIn;
		}

		private void FixedUpdate()
		{
			float fixedDeltaTime = Time.fixedDeltaTime;
			// Once either hit flag is set, the script stops moving or rotating the object.
			if (this._deadHitGround || this._deadHitWater)
			{
				return;
			}
			float wobblePitch = 20f * Mathf.PerlinNoise(fixedDeltaTime * 0.2f, 0f);
			float wobbleRoll = 20f * Mathf.PerlinNoise(0f, fixedDeltaTime * 0.6f);
			Quaternion rotation = this._body.rotation;
			// The third argument of MoveTowardsAngle caps each step in degrees. Pitch and roll
			// ease toward the noise targets at 1 degree per second, and local yaw returns to 0 at
			// 10 degrees per second.
			rotation = Quaternion.Euler(Mathf.MoveTowardsAngle(rotation.eulerAngles.x, wobblePitch, fixedDeltaTime), Mathf.MoveTowardsAngle(rotation.eulerAngles.y, 0f, 10f * fixedDeltaTime), Mathf.MoveTowardsAngle(rotation.eulerAngles.z, wobbleRoll, fixedDeltaTime));
			this._body.rotation = rotation;
			// The spin ramps linearly over the start period. With a 1 s period and 0.5 s left, the
			// factor is 1 - 0.5/1 = 0.5, so half the full spin speed applies.
			float spinSpeed = this._circularRotationSpeed * ((this._circularStartTime > Time.time) ? (1f - (this._circularStartTime - Time.time) / this._circularStartPeriod) : 1f);
			this._rigidbody.rotation = Quaternion.Euler(Mathf.MoveTowardsAngle(this._rigidbody.rotation.eulerAngles.x, 0f, 10f * fixedDeltaTime), this._rigidbody.rotation.eulerAngles.y + this._circularRotationDirection * spinSpeed * fixedDeltaTime, Mathf.MoveTowardsAngle(this._rigidbody.rotation.eulerAngles.z, 0f, 10f * fixedDeltaTime));
			this._forwardSpeed = Mathf.MoveTowards(this._forwardSpeed, 0f, this._forwardDropSpeed * fixedDeltaTime);
			this._strafeSpeed = Mathf.MoveTowards(this._strafeSpeed, 0f, this._strafeDropSpeed * fixedDeltaTime);
			// Vertical speed moves toward minus the terminal speed rather than toward zero. For
			// example, +2 with rate 3 and terminal 5 reaches -5 after about 2.33 s.
			this._verticalSpeed = Mathf.MoveTowards(this._verticalSpeed, -this._verticalTerminalSpeed, this._verticalDropSpeed * fixedDeltaTime);
			// Forward and strafe steps use the directions captured in Initialize, so the yaw spin
			// does not bend the flight path; the vertical step follows the current up vector.
			Vector3 forwardStep = this._initialDirection * (this._forwardSpeed * fixedDeltaTime);
			Vector3 strafeStep = this._initialStrafeDirection * (this._strafeSpeed * fixedDeltaTime);
			Vector3 verticalStep = base.transform.up * (this._verticalSpeed * fixedDeltaTime);
			Vector3 newPosition = this._rigidbody.position + (forwardStep + strafeStep + verticalStep);
			this._rigidbody.MovePosition(newPosition);
		}

		public void FirstHitWater(Vector3 contact)
		{
			this._deadHitWater = true;
			this.CheckIfBaseDestruction();
		}

		public void FirstHitGround(Vector3 contact)
		{
			this._deadHitGround = true;
			this.CheckIfBaseDestruction();
		}

		private void CheckIfBaseDestruction()
		{
			// A zero base position means no base values were received, so base destruction is
			// skipped.
			if (this._basePosition == Vector3.zero)
			{
				return;
			}
			if (Vector3.Distance(base.transform.position, this._basePosition) < this._baseDestructionDistance)
			{
				// The delay comes from _baseDestructIn, which is 3 seconds unless
				// ReceiveAfterHitDestructionValues changed it.
				UnityEngine.Object.Destroy(base.gameObject, this._baseDestructIn);
			}
		}

		private float _circularStartPeriod = 2f;

		private float _forwardDropSpeed = 5f;

		private float _verticalDropSpeed = 10f;

		private float _verticalTerminalSpeed = 12f;

		private float _strafeDropSpeed = 4f;

		private float _circularRotationSpeed = 150f;

		private float _circularRotationDirection = 1f;

		private float _circularStartTime;

		private Vector3 _initialDirection;

		private Vector3 _initialStrafeDirection;

		private float _forwardSpeed;

		private float _verticalSpeed;

		private float _strafeSpeed;

		private bool _deadHitWater;

		private bool _deadHitGround;

		private Rigidbody _rigidbody;

		private Transform _body;

		private Vector3 _basePosition = Vector3.zero;

		private float _baseDestructIn = 3f;

		private float _baseDestructionDistance = 100f;
	}
}
