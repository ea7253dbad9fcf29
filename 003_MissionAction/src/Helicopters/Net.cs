/*
 * Holds one helicopter's flight state and steps it forward in time through ReEvaluate. Each step
 * reads a HeliControl and NewFlightPerf, then updates pitch (tangage), the forward and lateral
 * parts of horizontal velocity, vertical speed, roll and heading, and at the end caches forward
 * and combined speed. ReEvaluate also writes feedback values back into the control, and when
 * control.processed is set it eases toward those values instead of using stick input. Protobuf
 * only carries the tagged float arrays and scalars, so ToFloat must run before serializing and
 * FromFloat after deserializing. MakeShot is a separate protobuf message holding weapon ids.
 */
using Newtonsoft.Json;
using ProtoBuf;
using UnityEngine.Networking;
using UnityEngine;
using System;

namespace Helicopters {
	[ProtoContractAttribute()]
	[Serializable]
	public class HeliPosition : SmallData {
		
		/// <summary>
		/// Euler angles in degrees; ReEvaluate only reads and writes y, which it uses as the
		/// heading.
		/// </summary>
		public Vector3 direction = Vector3.zero;
		public Vector3 position = Vector3.zero;
		public Vector3 rotor = Vector3.zero;
		[ProtoMemberAttribute(1)]
		public float[] directionFloat;
		[ProtoMemberAttribute(2)]
		public float[] positionFloat;
		/// <summary>
		/// Despite its name, this carries strafeSpeed and verticalSpeed (two elements), not the
		/// rotor vector.
		/// </summary>
		[ProtoMemberAttribute(3)]
		public float[] rotorFloat;
		/// <summary>
		/// Horizontal velocity. ReEvaluate splits it into a part along the heading and a lateral
		/// remainder, and only x and z go over the wire, so y is restored as 0.
		/// </summary>
		public Vector3 forwardMovement = Vector3.zero;
		/// <summary>
		/// Simple-mode target pitch, taken from control.desiredX and clamped to the pitch range.
		/// </summary>
		public float desiredTangage;
		/// <summary>
		/// Roll carried between steps: in advanced mode it equals strafeTilt after the step, in
		/// simple mode it is yawTilt plus strafeTilt capped at nperf.maximumTilt.
		/// </summary>
		public float finalTilt;
		/// <summary>
		/// Pitch in degrees. Positive values past angleTangageForward push forward and sink;
		/// negative values past angleTangageBackward push backward and may climb.
		/// </summary>
		public float currentTangage;
		public Vector3 gliding = Vector3.zero;
		public float[] glidingFloat;

		public float strafeSpeed;
		public float verticalSpeed;
		[ProtoMemberAttribute(4)]
		public float forwardMovementX;
		[ProtoMemberAttribute(5)]
		public float forwardMovementZ;
		public float floatingSpeed;
		public float yawSpeed;
		public float yawAcceleration;
		/// <summary>
		/// Simple-mode roll produced by turning toward control.desiredY; it is also a source of
		/// sideways speed.
		/// </summary>
		public float yawTilt;

		[ProtoMemberAttribute(6)]
		public float strafeTilt;

		[ProtoMemberAttribute(7)]
		public bool landing;
		[ProtoMemberAttribute(8)]
		public bool carryingCargo;

		/// <summary>
		/// Height above ground. It is read here but never written, and is compared against 1.5
		/// times rotorDiameter to decide on ground effect.
		/// </summary>
		public float radioHeight;
	
		/// <summary>
		/// Cached by CalculateAdditionalValues at the end of each ReEvaluate and cleared by
		/// NilMovement.
		/// </summary>
		private float lastCombinedSpeed;
		private float lastForwardSpeed;

		/// <summary>
		/// Climb target is 45% of upwardSpeedMax when hovering, rising to 100% once forward speed
		/// reaches 37% of forwardSpeedMax.
		/// </summary>
		readonly float CONST_VERTICAL_NOSPEED = 0.45f;
		readonly float CONST_VERTICAL_SPEED = 0.55f;
		readonly float CONST_SPEED_PERCENT_MAX_PERFORMANCE = 0.37f;

		/// <summary>
		/// Ground-effect cushion factor is 0.3 plus up to 0.6 more as height drops, applied below
		/// 1.5 rotor diameters; the 0.75 limits descent speed there.
		/// </summary>
		readonly float CONST_GROUND_EFFECT_CONSTANT = 0.3f;
		readonly float CONST_GROUND_EFFECT_THRUST = 0.6f;
		readonly float CONST_GROUND_EFFECT_DOWN_VERTICAL_DISCARD = 0.75f;
		readonly float CONST_GROUND_EFFECT_ROTOR_COEF = 1.5f;

		/// <summary>
		/// Nose-up altitude gain is split evenly between a pitch share and a speed share, which sum
		/// to at most 1.
		/// </summary>
		readonly float CONST_ALTITUDE_GAIN_ANGLE_PART = 0.5f;
		readonly float CONST_ALTITUDE_GAIN_SPEED_PART = 0.5f;

		/// <summary>
		/// Drag applied per second above maximum speed, scaled by perf.size: 2.5 + 1.8 × size.
		/// </summary>
		readonly float CONST_MAXSPEED_DRAG_BASE = 2.5f;
		readonly float CONST_MAXSPEED_DRAG_SIZE_DEPENDENT = 1.8f;

		readonly float CONST_STRAFE_SPEED_VIA_YAW_STATIC = 0.25f;

		readonly float CONST_SIMPLE_NO_LEFT_RIGHT_YAW = 0.6f;
	
		/// <summary>
		/// Share of nose-down speed gain that depends on collective; the remaining 0.3 always
		/// applies.
		/// </summary>
		readonly float CONST_SPEED_GAIN_WITH_ALTITUDE_DROP_BY_COLLECTIVE = 0.7f;

		public HeliPosition() {
			
		}
		
		/// <summary>
		/// Packs the Vector3 and speed fields into the protobuf-tagged members; call before
		/// serializing.
		/// </summary>
		public void ToFloat() {
			directionFloat = new float[] {direction.x, direction.y, direction.z};
			positionFloat = new float[] {position.x, position.y, position.z};
			rotorFloat = new float[] { strafeSpeed, verticalSpeed};
			
			forwardMovementX = forwardMovement.x;
			forwardMovementZ = forwardMovement.z;
		}
		
		/// <summary>
		/// Inverse of ToFloat. The arrays must be non-null with at least 3, 3 and 2 elements,
		/// otherwise this throws.
		/// </summary>
		public void FromFloat() {
			direction = new Vector3(directionFloat[0], directionFloat[1], directionFloat[2]);
			position = new Vector3(positionFloat[0], positionFloat[1], positionFloat[2]);
			strafeSpeed = rotorFloat[0];
			verticalSpeed = rotorFloat[1];
			forwardMovement = new Vector3(forwardMovementX, 0f, forwardMovementZ);
		}

		/// <summary>
		/// Truncates toward zero to two decimals, e.g. 1.239 → 1.23 and -1.239 → -1.23.
		/// </summary>
		float ShortenFloat(float val) {
			return (Int32)(val * 100.0f) / 100.0f;
		}

		/// <summary>
		/// Stops all motion, including the cached speeds, but leaves pitch, roll and heading as
		/// they are.
		/// </summary>
		public void NilMovement() {
			strafeSpeed = 0f;
			verticalSpeed = 0f;
			floatingSpeed = 0f;
			yawSpeed = 0f;
			forwardMovement = Vector3.zero;
			lastForwardSpeed = 0f;
			lastCombinedSpeed = 0f;
		}

		/// <summary>
		/// A magnitude, so it is never negative, even when flying backward.
		/// </summary>
		public float GetForwardSpeed() {
			return lastForwardSpeed;
		}

		public float GetCombinedSpeed() {
			return lastCombinedSpeed;
		}

		/// <summary>
		/// Forward speed is the length of forwardMovement projected on the heading. Combined speed
		/// adds the signed strafe and vertical speeds to the full horizontal magnitude, so with
		/// magnitude 10, strafe -2 and vertical -3 it is 5.
		/// </summary>
		void CalculateAdditionalValues(NewFlightPerf nperf) {
			Quaternion directionCalc = Quaternion.Euler(0, direction.y, 0);
			Vector3 flyDirectionCalc = directionCalc * Vector3.forward;
			float fwdSpeed = Vector3.Project(forwardMovement,flyDirectionCalc).magnitude;
			lastForwardSpeed = fwdSpeed;
			lastCombinedSpeed = forwardMovement.magnitude + strafeSpeed + verticalSpeed;
		}

		void FigureOutRequest(HeliControl control) {
		}

		/// <summary>
		/// Advances the state by timepart seconds. The order matters: pitch is updated first, and
		/// every later stage reads the new currentTangage. Forward and vertical targets and their
		/// step sizes are gathered before any velocity changes. The horizontal, vertical and
		/// strafe/yaw stages run next, and the speed cache is refreshed last.
		/// </summary>
		public void ReEvaluate(NewFlightPerf nperf, HeliControl control, float timepart, bool remote) {
			
			NewFlightPerf perf = nperf;
			// Advanced mode: a processed control eases toward its stored feedback pitch at double
			// rate; otherwise cyclic input is integrated and published as feedback.
			if (control.advanced) {
				if (control.processed) {
					currentTangage = Mathf.MoveTowardsAngle(currentTangage, control.feedbackCurrentTangage, 2.0f * nperf.tangageRotationSpeed * timepart);
					
				} else {

					// E.g. cyclicForward 1, tangageRotationSpeed 20 and timepart 0.1 add 2
					// degrees, clamped to [-tangageAngleUp, tangageAngleDown].
					currentTangage = Mathf.Clamp(currentTangage + control.cyclicForward * nperf.tangageRotationSpeed * timepart,-nperf.tangageAngleUp, nperf.tangageAngleDown);
					control.feedbackCurrentTangage = currentTangage;
				}
			} else {
				
				desiredTangage = Mathf.Clamp(control.desiredX, -nperf.tangageAngleUp, nperf.tangageAngleDown);
				currentTangage = Mathf.MoveTowardsAngle (currentTangage, desiredTangage, nperf.tangageRotationSpeed * timepart);
			}


			// Heading 90 gives flyDirection (1,0,0). forwardMovement (3,0,4) then splits into
			// forward (3,0,0) and lateral (0,0,4), giving speedForRedistribution 3; for (-3,0,4)
			// the angle is 180 and it is -3.
			Quaternion directionRotation = Quaternion.Euler (0, this.direction.y, 0);
			Vector3 flyDirection = directionRotation * Vector3.forward;
			Vector3 forwardComponent = Vector3.Project (forwardMovement, flyDirection);
			Vector3 lateralComponent = forwardMovement - forwardComponent;
			// For a zero forward component Vector3.Angle returns 0, so a stopped helicopter counts
			// as moving forward.
			bool movingForward = Vector3.Angle (forwardComponent, flyDirection) < 90f;
			float speedForRedistribution = forwardComponent.magnitude * (movingForward ? 1f : -1f);

		
			// Inertia redistribution to other directions
			float inertiaRedistribution = perf.GetInertiaRedistribution (perf.inertiaRedistributionFree / 100f, carryingCargo);
			// Default decay rates; the branches below replace them depending on which input is
			// active.
			float inertiaDecrease = perf.GetInertiaDecrease (perf.inertiaDecrease, carryingCargo);

			float forwardAccelerationVector = 0f;
		
			if (control.advanced) {
				// Strong cyclic input or pitch beyond either threshold selects the rotor rates;
				// otherwise a roll over 5 degrees selects the strafe rates.
				if (Mathf.Abs (control.cyclicForward) > 0.05f || currentTangage > nperf.angleTangageForward || currentTangage < -nperf.angleTangageBackward) {
					// Change how speed gets redistributed in different directions if pedals aren't controlled
					//Set redistribution of after-strafe speed of ship, while we control our ship in another direction (not brake or accelerating)
					inertiaRedistribution = perf.GetInertiaRedistribution (perf.inertiaRedistributionRotor / 100f, carryingCargo);
					inertiaDecrease = perf.GetInertiaDecrease (perf.inertiaDecreaseAngle, carryingCargo);

				} else if (Mathf.Abs (strafeTilt) > 5f){
					//Set redistribution of after-strafe speed of ship, while we control our ship in another direction (not brake or accelerating)

					inertiaRedistribution = perf.GetInertiaRedistribution (perf.inertiaRedistributionStrafe / 100f, carryingCargo);
					inertiaDecrease = perf.GetInertiaDecrease (perf.inertiaDecreaseRotor, carryingCargo);
				}
			
				// Acceleration part

				if (control.collective > 0.05f) {
				
					// Acceleration forward and backward
				
					if (currentTangage > nperf.angleTangageForward) {
						// Scales linearly from 0 at angleTangageForward to 1 at tangageAngleIdeal,
						// capped there; e.g. with forward 5, ideal 15 and pitch 10 the factor is
						// 0.5.
						float realTangage = currentTangage > nperf.tangageAngleIdeal ? nperf.tangageAngleIdeal : currentTangage;
						float angular = (realTangage - nperf.angleTangageForward) / (nperf.tangageAngleIdeal - nperf.angleTangageForward);
						forwardAccelerationVector += nperf.tangageForwardAcceleration * angular * control.collective * timepart;
					} else if (-currentTangage > nperf.angleTangageBackward) {
						// Same scaling for nose-up pitch, between angleTangageBackward and
						// angleTangageUpSlip.
						float realTangage = -currentTangage > nperf.angleTangageUpSlip ? nperf.angleTangageUpSlip : -currentTangage;
						float angular = (realTangage - nperf.angleTangageBackward) / (nperf.angleTangageUpSlip - nperf.angleTangageBackward);							
					
						// Going back with tangaged nose-upwards each second, in order to balance it, so pilot gets it tangage expanded
						// and gets opportunity to fully control our helicopter
						forwardAccelerationVector -= nperf.rotorBackwardAcceleration * angular * control.collective * timepart;
					}
				}
			} else {
				// Changes to how initial momentum is redistributed if S, A or E is pressed
				inertiaDecrease = control.forward ? perf.GetInertiaDecrease (perf.inertiaDecreaseAngle, carryingCargo) : perf.GetInertiaDecrease (perf.inertiaDecrease, carryingCargo);

				// In both forward and backward the direction comes from control.simpleMove.
				if (control.forward) {
					forwardAccelerationVector += control.simpleMove * nperf.rotorForwardAcceleration * timepart;
					inertiaRedistribution = perf.GetInertiaRedistribution (perf.inertiaRedistributionRotor / 100f, carryingCargo);
				} else if (control.backward) {
					forwardAccelerationVector += control.simpleMove * nperf.rotorBackwardAcceleration * timepart;
					inertiaRedistribution = perf.GetInertiaRedistribution (perf.inertiaRedistributionRotor / 100f, carryingCargo);
				} else if (control.right || control.left) {
					// Sideways keys stack the rotor decay on top of the one chosen above.
					inertiaDecrease += perf.GetInertiaDecrease (perf.inertiaDecreaseRotor, carryingCargo);
					inertiaRedistribution = perf.GetInertiaRedistribution (perf.inertiaRedistributionStrafe / 100f, carryingCargo);
				}
			}

			// verticalVelocityDelta is the target vertical speed. The two floating values add up
			// to the most vertical speed may change toward it this step.
			float verticalVelocityDelta = 0.0f;
			float floatingVerticalAcceleration = 0f;
			float floatingVerticalBySpeed = 0f;
		
			// Climb target example: upwardSpeedMax 10 and forwardSpeedMax 50 give 4.5 × collective
			// when hovering, and 10 × collective from forward speed 18.5 upward.
			if (control.advanced) {
				// Rising
				if (control.collective > 0.05f && currentTangage <= nperf.angleTangageDownSlip) {
					// Increase vertical velocity up to 55% if we rising full speed or half speed if we list forward/back

					verticalVelocityDelta += control.collective * (CONST_VERTICAL_NOSPEED + CONST_VERTICAL_SPEED * Mathf.Clamp (speedForRedistribution, 0f, CONST_SPEED_PERCENT_MAX_PERFORMANCE * perf.forwardSpeedMax) / (CONST_SPEED_PERCENT_MAX_PERFORMANCE * perf.forwardSpeedMax)) * perf.upwardSpeedMax;

					// rotorDiameter 10 sets the threshold at 15; radioHeight 5 gives cushion 0.3 +
					// 0.6 × (1 − 1/3) = 0.7, so the climb step is ×1.7, and 0.9 at ground level.
					float cushion = 0f;
					if (radioHeight < CONST_GROUND_EFFECT_ROTOR_COEF * perf.rotorDiameter) {
						cushion = CONST_GROUND_EFFECT_CONSTANT + CONST_GROUND_EFFECT_THRUST * (1f - radioHeight / (CONST_GROUND_EFFECT_ROTOR_COEF * perf.rotorDiameter));
					}
					if (cushion > 0) {
						floatingVerticalBySpeed += (1f + cushion) * nperf.rotorUpwardAcceleration * timepart;
					} else {
						floatingVerticalBySpeed += nperf.rotorUpwardAcceleration * timepart;
					}
				// Falling
				} else if (control.collective < -0.05f) {
					// Collective is negative here, so the target is a descent proportional to it.
					verticalVelocityDelta += control.collective * perf.downwardSpeedMax;
				
					floatingVerticalBySpeed -= nperf.rotorDownwardAcceleration * timepart;
				}
			
			} else {
				// Rising
				if (control.up && currentTangage <= nperf.angleTangageDownSlip) {
					// Increase vertical velocity up to 55% if we rising full speed or half speed if we list forward/back

					verticalVelocityDelta += perf.upwardSpeedMax * (CONST_VERTICAL_NOSPEED + CONST_VERTICAL_SPEED * Mathf.Min(speedForRedistribution, CONST_SPEED_PERCENT_MAX_PERFORMANCE * perf.forwardSpeedMax) / (CONST_SPEED_PERCENT_MAX_PERFORMANCE * perf.forwardSpeedMax));
				
					// Unlike advanced mode, Mathf.Min has no lower bound here, so negative
					// speedForRedistribution (moving backward) pushes the climb target below 45%.
					float cushion = 0f;
					if (radioHeight < CONST_GROUND_EFFECT_ROTOR_COEF * perf.rotorDiameter) {
						cushion = CONST_GROUND_EFFECT_CONSTANT + CONST_GROUND_EFFECT_THRUST * (1f - radioHeight / (CONST_GROUND_EFFECT_ROTOR_COEF * perf.rotorDiameter));
					}
					if (cushion > 0) {
						floatingVerticalBySpeed += control.simpleClimb * (1f + cushion) * nperf.rotorUpwardAcceleration * timepart;
					} else {
						floatingVerticalBySpeed += control.simpleClimb * nperf.rotorUpwardAcceleration * timepart;
					}
				// Falling
				} else if (control.down) {
					// The target is the full descent speed regardless of input strength, while the
					// step size scales with simpleClimb.
					verticalVelocityDelta -= perf.downwardSpeedMax;

					floatingVerticalBySpeed += control.simpleClimb * nperf.rotorDownwardAcceleration * timepart;
				}
			}

			// Tangaged forward
			float angleAcceleration = 0f;
			// Pitch-driven change of forward speed, applied whatever the collective.
			float tangageAcceleration = 0f;

			if (currentTangage > nperf.angleTangageForward) {
				float realTangage = currentTangage > nperf.tangageAngleIdeal ? nperf.tangageAngleIdeal : currentTangage;
				float angular = (realTangage - nperf.angleTangageForward) / (nperf.tangageAngleIdeal - nperf.angleTangageForward);
				
				tangageAcceleration += nperf.tangageForwardAcceleration * angular * timepart;

				// Past angleTangageDownSlip the nose-down attitude also sinks, scaled from 0 there
				// to 1 at tangageAngleDown.
				if (currentTangage > nperf.angleTangageDownSlip) {

					float localAngular = (currentTangage - nperf.angleTangageDownSlip)/ (nperf.tangageAngleDown - nperf.angleTangageDownSlip);

					floatingVerticalAcceleration -= nperf.tangageDownAcceleration * localAngular * timepart;

					verticalVelocityDelta -= perf.tangageDownSpeedMax * localAngular;

					// While descending, part of the sink rate becomes forward gain.
					// localCollective is 0.3 at zero collective and 1.0 at full, and the share
					// grows with sink speed up to tangageDownSpeedMax.
					if (verticalSpeed < 0) {
						float localCollective = 0.0f;
						if (control.advanced) {
							localCollective = 1.0f - CONST_SPEED_GAIN_WITH_ALTITUDE_DROP_BY_COLLECTIVE + CONST_SPEED_GAIN_WITH_ALTITUDE_DROP_BY_COLLECTIVE * Mathf.Max (0.0f, control.collective);
						} else {
							localCollective = 1.0f - CONST_SPEED_GAIN_WITH_ALTITUDE_DROP_BY_COLLECTIVE + CONST_SPEED_GAIN_WITH_ALTITUDE_DROP_BY_COLLECTIVE * control.simpleClimb;	
						}
						float forwardLocalAngular = Mathf.Min(Mathf.Abs(verticalSpeed), perf.tangageDownSpeedMax) / perf.tangageDownSpeedMax;

						angleAcceleration += Mathf.Max(0.0f, localCollective * nperf.tangageDownAcceleration * forwardLocalAngular * timepart);
					}
				}
			// or tangaged back
			} else if (-currentTangage > nperf.angleTangageBackward) {
				// Nose-up uses the full range to tangageAngleUp, with no cap at an ideal angle.
				float realTangage = -currentTangage;
				float angular = (realTangage - nperf.angleTangageBackward) / (nperf.tangageAngleUp - nperf.angleTangageBackward);
				
				tangageAcceleration -= nperf.tangageBackwardAcceleration * angular * timepart;

				// Altitude can be gained from pitch only when fast enough and the pilot is not
				// pushing down or backward.
				bool conditionsForAircraft = speedForRedistribution > perf.tangageAdditionalVerticalMinimalSpeed && ((control.advanced && control.cyclicForward <= 0f && control.collective >= 0f)
				                                                                                                     || (!control.advanced && !control.down && !control.backward));
			
				if (conditionsForAircraft) {
			
					if (realTangage > perf.tangageAdditionalVerticalAngle) {
					
						// At full nose-up and at or above max speed both shares are 0.5, so the
						// climb rate multiplier reaches 1.
						float angleLocalAngular = CONST_ALTITUDE_GAIN_ANGLE_PART * (realTangage - perf.tangageAdditionalVerticalAngle) / (nperf.tangageAngleUp - perf.tangageAdditionalVerticalAngle);
						float speedLocalAngular = CONST_ALTITUDE_GAIN_SPEED_PART * Mathf.Min (speedForRedistribution, perf.forwardSpeedMax) / (perf.forwardSpeedMax);
						
						floatingVerticalAcceleration += perf.tangageAdditionalVerticalAcceleration * (angleLocalAngular + speedLocalAngular) * timepart;
						// This assignment replaces any target set earlier: the climb target
						// becomes upwardSpeedMax plus up to tangageAdditionalVerticalMax.
						verticalVelocityDelta = perf.upwardSpeedMax + perf.tangageAdditionalVerticalMax * (angleLocalAngular) / CONST_ALTITUDE_GAIN_ANGLE_PART;
						tangageAcceleration -= perf.tangageAdditionalVerticalLoss * (angleLocalAngular + speedLocalAngular) * timepart;
					}
				} else if (realTangage > nperf.angleTangageUpSlip && speedForRedistribution < nperf.tangageAdditionalVerticalMinimalSpeed) {
					// Losing altitude if flying too slow

					float localAngular = (-currentTangage - nperf.angleTangageUpSlip) / (nperf.tangageAngleUp - nperf.angleTangageUpSlip);
					// Too slow with the nose high: sink at up to half of tangageDownSpeedMax.
					verticalVelocityDelta -= perf.tangageDownSpeedMax * localAngular / 2;
					floatingVerticalAcceleration -= nperf.tangageDownAccelerationBackward * localAngular * timepart;
				}
			}

			// maximumSpeedTotal is the hard cap; e.g. maximumSpeed 50 gives 70.
			float maximumSpeed = perf.GetSpeed (perf.forwardSpeedMax, carryingCargo);
			float maximumSpeedTotal = 1.2f*maximumSpeed + 10f;

			float maximumSpeedPossibleTangaged = maximumSpeed;

			// Figure out maximum speed (losing some speed by tangaging down)
			float maximumSpeedTangaged = maximumSpeed - perf.tangageAngleSpeedDrop * (currentTangage > perf.tangageAngleIdeal ? 0.0f : Mathf.Abs (currentTangage - perf.tangageAngleIdeal)); 
			maximumSpeedTangaged = Mathf.Clamp (maximumSpeedTangaged,0.6f*maximumSpeed,maximumSpeed);

			// Zero total acceleration counts as accelerating and as going evenly.
			bool isAccelerating = forwardAccelerationVector + tangageAcceleration >= 0 ? true : false;
			bool isEvenlyGoing = forwardAccelerationVector + tangageAcceleration == 0 ? true : false;

			// Lateral speed drained this step. Half of it is added along the heading when
			// accelerating, turning some sideways momentum into forward speed.
			float bleedingSpeed = timepart * lateralComponent .magnitude * inertiaRedistribution;

			// maximumSpeedPossibleTangaged equals maximumSpeed, which is never below
			// maximumSpeedTangaged, so the first flag implies the second and the branches below
			// run from most to least severe.
			bool maximumSpeedExceededTangaged = forwardComponent.magnitude >= maximumSpeedTangaged ? true : false;
			bool maximumSpeedExceededPossibleTangaged = forwardComponent.magnitude >= maximumSpeedPossibleTangaged ? true : false;
		
			Vector3 slowingDeceleration = isAccelerating ? (0.5f) * bleedingSpeed * flyDirection : Vector3.zero;
			Vector3 movementPossible = new Vector3 ();

			if (maximumSpeedExceededPossibleTangaged) {
				// Exceed maximum for nose down
				float extraLossLocalAngular = Mathf.Min (verticalSpeed < 0 ? Mathf.Abs (verticalSpeed) : 0f, perf.tangageDownSpeedMax) / perf.tangageDownSpeedMax;
				float extraLoss = (CONST_MAXSPEED_DRAG_BASE + CONST_MAXSPEED_DRAG_SIZE_DEPENDENT * perf.size) * (1f - extraLossLocalAngular);
				float verticalAmortization = tangageAcceleration < 0 ? tangageAcceleration : 0;
			
				float total = angleAcceleration - extraLoss * timepart + verticalAmortization;
				movementPossible = flyDirection * total;
			} else if (maximumSpeedExceededTangaged) {
				
				float verticalAmortization = tangageAcceleration < 0 ? tangageAcceleration : 0;
			
				// Between the pitch-limited and absolute maximum, rotor thrust still applies but a
				// quarter of inertiaDecrease is taken away.
				float total = forwardAccelerationVector + angleAcceleration + verticalAmortization - 0.25f * inertiaDecrease * timepart;
				movementPossible = flyDirection * total;
			} else {
			
				float total = forwardAccelerationVector + angleAcceleration + tangageAcceleration;

				movementPossible = flyDirection * total;
			}

			// Forward motion above maximumSpeedTotal: a deceleration larger than the fixed braking
			// amount is applied as is, otherwise forward speed shrinks by twice the braking
			// amount.
			if (movingForward) {
				// Check if we are too lazy to beat Maximum speed calculated from vertical speed and tangage
				if ((forwardComponent + slowingDeceleration + movementPossible).magnitude > maximumSpeedTotal) {
					float redistrubtingSpeedCulled = perf.rotorHorizontalDecceleration * timepart;

					if (!isAccelerating) {
						if ((movementPossible + slowingDeceleration).magnitude > redistrubtingSpeedCulled) {
							forwardComponent += slowingDeceleration + movementPossible;
						} else {
							forwardComponent = Vector3.ClampMagnitude (forwardComponent, forwardComponent.magnitude - 2f * perf.rotorHorizontalDecceleration * timepart);
						}
					} else {
						forwardComponent = Vector3.ClampMagnitude (forwardComponent, forwardComponent.magnitude - 2f * perf.rotorHorizontalDecceleration * timepart);
					}

				} else {
					// With no net acceleration, forward speed coasts down by the braking amount.
					if (isEvenlyGoing) {
						forwardComponent = Vector3.ClampMagnitude (forwardComponent, forwardComponent.magnitude - perf.rotorHorizontalDecceleration * timepart);
					} else {
						forwardComponent += slowingDeceleration + movementPossible;
					}
				}
			
			} else {
				// Check if we are too lazy to beat reverse speed calculated from vertical speed and tangage
				if ((forwardComponent + slowingDeceleration + movementPossible).magnitude > perf.backwardSpeedMax) {
					float redistrubtingSpeedCulled = perf.rotorHorizontalDecceleration * timepart;
					if (isAccelerating) {
						if ((movementPossible + slowingDeceleration).magnitude > redistrubtingSpeedCulled) {
							forwardComponent += slowingDeceleration + movementPossible;
						} else {
							forwardComponent = Vector3.ClampMagnitude (forwardComponent, forwardComponent.magnitude - perf.rotorHorizontalDecceleration * timepart);
						}
					} else {
						forwardComponent = Vector3.ClampMagnitude (forwardComponent, forwardComponent.magnitude - perf.rotorHorizontalDecceleration * timepart);
					}
				} else {
					if (isEvenlyGoing) {
						forwardComponent = Vector3.ClampMagnitude (forwardComponent, forwardComponent.magnitude - perf.rotorHorizontalDecceleration * timepart);
					} else {
						forwardComponent += slowingDeceleration + movementPossible;
					}
				}
			}

			// Lateral speed loses both the decay and the bled share, floored at 0; ClampMagnitude
			// keeps its direction.
			float remainingSpeed = Mathf.Max (0, lateralComponent.magnitude - inertiaDecrease * timepart - bleedingSpeed);
			lateralComponent = Vector3.ClampMagnitude (lateralComponent, remainingSpeed);

			forwardMovement = lateralComponent + forwardComponent;

			// Movement can be only limited by maximum speeds, set in unit perfomance settings
			forwardMovement = Vector3.ClampMagnitude (forwardMovement, maximumSpeedTotal);

					
			// With no vertical target, vertical speed brakes to 0. Braking is 2.5× when faster
			// than upwardSpeedMax and 1.7× when sinking faster than downwardSpeedMax. Near the
			// ground it is 1 + (1 − h/threshold), e.g. 1.8 at height 3 with threshold 15.
			if (verticalVelocityDelta == 0) {
				float zeroVerticalBrakingMultiplier = 1f;
				if (this.verticalSpeed > perf.upwardSpeedMax) {
					zeroVerticalBrakingMultiplier = 2.5f;
				} else if (this.verticalSpeed < -perf.downwardSpeedMax) {
					zeroVerticalBrakingMultiplier = 1.7f;
				} else if (radioHeight < CONST_GROUND_EFFECT_ROTOR_COEF * perf.rotorDiameter) {
					zeroVerticalBrakingMultiplier = 1f + (1f - radioHeight / (CONST_GROUND_EFFECT_ROTOR_COEF * perf.rotorDiameter));
				}
				verticalSpeed = Mathf.MoveTowards (verticalSpeed, 0f, zeroVerticalBrakingMultiplier * nperf.rotorVerticalDecceleration * timepart);
			} else {
				// For a climb target only positive steps count, and for a descent only negative
				// ones. A speed moving the opposite way gets the braking rate added, so it
				// reverses faster.
				float verticalInertiaToCulled = floatingVerticalBySpeed + floatingVerticalAcceleration;
				if (verticalVelocityDelta > 0) {
					verticalInertiaToCulled = Mathf.Max (0f, verticalInertiaToCulled);
					if (verticalSpeed < 0) {
						verticalInertiaToCulled += perf.rotorVerticalDecceleration * timepart;
					}	
				} else if (verticalVelocityDelta < 0) {

					verticalInertiaToCulled = Mathf.Abs (Mathf.Min (0f, verticalInertiaToCulled));
									
					// Special case: if we are going down and starting to fly too low - reduce controlled falling down
					if (verticalSpeed > 0) {
						verticalInertiaToCulled += perf.rotorVerticalDecceleration * timepart;
					}

					// Near the ground the allowed descent shrinks. downwardSpeedMax 10 with
					// threshold 15 allows 2.5 at height 0 and 6.25 at 7.5.
					if (radioHeight < CONST_GROUND_EFFECT_ROTOR_COEF * perf.rotorDiameter) {

						verticalVelocityDelta = Mathf.Max (-perf.downwardSpeedMax * (1f - CONST_GROUND_EFFECT_DOWN_VERTICAL_DISCARD + CONST_GROUND_EFFECT_DOWN_VERTICAL_DISCARD * radioHeight / (CONST_GROUND_EFFECT_ROTOR_COEF * perf.rotorDiameter)), verticalVelocityDelta);

					}
				}

				verticalSpeed = Mathf.MoveTowards (verticalSpeed, verticalVelocityDelta, verticalInertiaToCulled);
			}

			float requestedStrafeSpeedTangage = 0f;
			float requestedStrafeAcceleration = 0f;
			float requestedStrafeTilt = 0f;
			float additionalForStrafeTilt = 0f;
			float additionalTiltByYaw = 0f;

			if (control.advanced) {

				// Both branches negate the stick; inside the 0.05 dead zone the requested roll
				// stays 0.
				if (control.cyclicLateral > 0.05f) {
					requestedStrafeTilt = -control.cyclicLateral;
				} else if (control.cyclicLateral < -0.05f) {
					requestedStrafeTilt = -control.cyclicLateral;
				} 

				// The roll limit grows with horizontal speed by up to yawTilt plus
				// yawTiltAddWhenMaxSpeed at forwardSpeedMax.
				float maximumYawTilt = nperf.yawTilt + nperf.yawTiltAddWhenMaxSpeed;
				float aspectState = this.forwardMovement.magnitude/nperf.forwardSpeedMax;

				float reverseStrafeAddition = aspectState > 0f ? aspectState * maximumYawTilt : 0f;

				// Ranges 0–0.8 and reaches 0.8 at 80% of the relevant max speed; e.g.
				// forwardSpeedMax 50 and speed 20 give 0.4.
				float forwardStrafeSpeedMod = (speedForRedistribution > 0 ? Mathf.Min (speedForRedistribution, 0.8f * nperf.forwardSpeedMax) / (0.8f * nperf.forwardSpeedMax) : Mathf.Min (-speedForRedistribution, 0.8f * nperf.backwardSpeedMax) / (0.8f * nperf.backwardSpeedMax)) * 0.8f;

				// Maximum roll to which we will roll irregardless from speed
				float maximumTilt = nperf.strafeMaxTiltStatic;

				// Relation of tilt acceleration to strafeSpeed
				float tiltAcceleration = Mathf.Sign (requestedStrafeTilt) == Mathf.Sign (finalTilt) ? nperf.strafeTiltAccelerationStatic : nperf.strafeTiltAccelerationStatic * nperf.strafeTiltAccelerationCoefStatic;
			
				if (Mathf.Abs (speedForRedistribution) > nperf.strafeSpeedBorder) {
					// With speed large enough maximum roll, and acceleration of roll will be flexible, depending on MaxRoll; otherwise there will be constant roll for strafing
					maximumTilt = nperf.strafeMaxTilt;
					tiltAcceleration = Mathf.Sign (requestedStrafeTilt) == Mathf.Sign (finalTilt) ? nperf.strafeTiltAcceleration : nperf.strafeTiltAcceleration * nperf.strafeTiltAccelerationCoef;
				}

				// The flexible limit never exceeds nperf.maximumTilt.
				float maximumTiltFlex = Mathf.Min (maximumTilt + reverseStrafeAddition, nperf.maximumTilt);

				requestedStrafeTilt *= maximumTiltFlex;
			
				// Calculate acceleration of yaw tilt (irregardless from strafe speed)
				float yawTiltAcceleration = Mathf.Sign (requestedStrafeTilt) == Mathf.Sign (finalTilt) ? nperf.yawTiltAcceleration : nperf.yawTiltAcceleration + nperf.yawTiltAdditional;
				float totalTiltAcceleration = tiltAcceleration + yawTiltAcceleration;

				// With the stick held, roll moves at the combined rate scaled by stick deflection;
				// released, it returns at yawTiltDecceleration.
				float tiltDecceleration = Mathf.Abs (control.cyclicLateral) > 0.05f ? totalTiltAcceleration * Mathf.Abs (control.cyclicLateral) : nperf.yawTiltDecceleration;

				// Starts from finalTilt, the roll kept from the previous step.
				strafeTilt = Mathf.MoveTowards (finalTilt, requestedStrafeTilt, tiltDecceleration * timepart);
				control.feedbackStrafeTilt = strafeTilt;
				// Roll as a fraction of maximumTilt, sign inverted, maps to a target strafe speed
				// of up to strafeMaxSpeed.
				requestedStrafeSpeedTangage = -(Mathf.Clamp (strafeTilt, -maximumTilt, maximumTilt) / maximumTilt);

				requestedStrafeSpeedTangage *= nperf.strafeMaxSpeed;

				requestedStrafeAcceleration = nperf.strafeAccelerationStatic;

				strafeSpeed = Mathf.MoveTowards (strafeSpeed, requestedStrafeSpeedTangage, requestedStrafeAcceleration * timepart);

				finalTilt = strafeTilt;

				// Roll as a fraction of the flexible limit, sign inverted; it drives yaw at speed.
				float tiltYaw = -1f * strafeTilt / maximumTiltFlex;


				if (control.processed) {
					direction.y = Mathf.MoveTowardsAngle (direction.y, control.feedbackCurrentDirection, 2.0f * nperf.yawSpeedMin * timepart);

				} else {

					// Interpolates by speed: yawSpeedMin at standstill, yawSpeedFull at max speed;
					// e.g. 60 and 30 give 45 at half speed.
					float yawSpeedMod = (1f - (speedForRedistribution > 0 ? Mathf.Abs (speedForRedistribution / nperf.forwardSpeedMax) : Mathf.Abs (speedForRedistribution / nperf.backwardSpeedMax))) * (nperf.yawSpeedMin - nperf.yawSpeedFull) + nperf.yawSpeedFull;

					// At standstill yaw follows torque only; at 80% speed or more it is 0.2 torque
					// plus 0.8 roll.
					float resultTiltAdditionCoef = control.torque * (1f - forwardStrafeSpeedMod) + forwardStrafeSpeedMod * tiltYaw;

					if (Mathf.Abs (resultTiltAdditionCoef) > 0.05f) {
						yawAcceleration = yawSpeedMod * resultTiltAdditionCoef;
						// Yaw rate ramps toward the target by yawSpeedMod per second rather than
						// jumping.
						yawSpeed = Mathf.MoveTowards (yawSpeed, yawSpeedMod * resultTiltAdditionCoef, yawSpeedMod * timepart);
					} else {
						this.yawAcceleration = 0f;
						yawSpeed = Mathf.MoveTowards (yawSpeed, 0f, yawSpeedMod * timepart);
					}
					// The heading is not wrapped and may leave the 0–360 range.
					direction.y += yawSpeed * timepart;
					control.feedbackCurrentDirection = direction.y;	
				}
				
		
			} else {
 				// Pressing both keys leaves the requested roll at 0.
 				if (control.right && !control.left) {
					requestedStrafeTilt = -control.simpleStrafe;
				} else if (control.left && !control.right) {
					requestedStrafeTilt = -control.simpleStrafe;
				}
			
				float maximumTilt = nperf.strafeMaxTilt;

				if (Mathf.Abs (speedForRedistribution) > nperf.strafeSpeedBorder) {

					maximumTilt = nperf.strafeMaxTilt;

					// Whichever of strafeTilt and yawTilt is larger in size drives the strafe
					// speed target, as a fraction from -1 to 1.
					requestedStrafeSpeedTangage = Mathf.Abs (strafeTilt) > Mathf.Abs (yawTilt) ? -strafeTilt / maximumTilt : -Mathf.Sign(yawTilt) * Mathf.Min (Mathf.Abs (yawTilt), maximumTilt)/ maximumTilt;

					requestedStrafeSpeedTangage *= nperf.strafeMaxSpeed;
					requestedStrafeTilt *= nperf.strafeMaxTilt;

					// In simple mode the step sizes already include timepart, so the MoveTowards
					// calls below use them directly.
					requestedStrafeAcceleration = nperf.strafeAcceleration * timepart;

					// Reversing roll direction scales the rate by strafeTiltAccelerationCoef.
					if (Mathf.Sign (this.strafeTilt) != Mathf.Sign (requestedStrafeTilt)) {
						additionalForStrafeTilt = nperf.strafeTiltAccelerationCoef * nperf.strafeTiltAcceleration * timepart;
					} else {
						additionalForStrafeTilt = nperf.strafeTiltAcceleration * timepart;
					}
				} else {
				
					maximumTilt = nperf.strafeMaxTiltStatic;

					// At low speed, roll caused by yaw contributes only a quarter as much to
					// strafe speed.
					requestedStrafeSpeedTangage = Mathf.Abs (strafeTilt) > Mathf.Abs (yawTilt) ? -strafeTilt / maximumTilt : CONST_STRAFE_SPEED_VIA_YAW_STATIC*(-Mathf.Sign(yawTilt) * Mathf.Min (Mathf.Abs (yawTilt), maximumTilt) / maximumTilt);

					requestedStrafeSpeedTangage *= nperf.strafeMaxSpeedStatic;
					requestedStrafeTilt *= nperf.strafeMaxTiltStatic;

					requestedStrafeAcceleration = nperf.strafeAccelerationStatic * timepart;

					if (Mathf.Sign (this.strafeTilt) != Mathf.Sign (requestedStrafeTilt)) {
						additionalForStrafeTilt = nperf.strafeTiltAccelerationCoefStatic * nperf.strafeTiltAccelerationStatic * timepart;
					} else {
						additionalForStrafeTilt = nperf.strafeTiltAccelerationStatic * timepart;
					}
				}

				strafeSpeed = Mathf.MoveTowards (strafeSpeed, requestedStrafeSpeedTangage, requestedStrafeAcceleration);

				strafeTilt = Mathf.MoveTowards (strafeTilt, requestedStrafeTilt, additionalForStrafeTilt);
			
				float tiltYaw = -1f * strafeTilt / maximumTilt;
			
				float angleHelper = control.desiredY;
				float angleCurrent = direction.y;

				// Signed difference from the desired heading to the current one, within -180..180.
				additionalTiltByYaw = Mathf.DeltaAngle (angleHelper, angleCurrent);
				float angleDifInOne80 = Mathf.Abs (additionalTiltByYaw);
				// Turn and tilt factor: 0.1 when aligned, 1.0 at 15 degrees or more; e.g. 7.5
				// degrees gives 0.55.
				float standingOnSpot = 0.1f + 0.9f * (Mathf.Min (angleDifInOne80, 15f) / 15f);

				if (angleDifInOne80 > 0.2f) {
					float yawSpeedMin = nperf.yawSpeedMin;
					float yawSpeedMul = CONST_SIMPLE_NO_LEFT_RIGHT_YAW; 
					// Turning runs at 0.6 of full yaw speed unless the held key matches the turn
					// direction.
					if ((Mathf.Sign(additionalTiltByYaw) > 0.0f && control.left) || (Mathf.Sign(additionalTiltByYaw) < 0.0f && control.right)) {
						yawSpeedMul = 1.0f;
					}

					float yawSpeedFull = yawSpeedMul * nperf.yawSpeedFull;
		
					float yawSpeedMod = (1f - (speedForRedistribution > 0 ? Mathf.Abs (speedForRedistribution / nperf.forwardSpeedMax) : Mathf.Abs (speedForRedistribution / nperf.backwardSpeedMax))) * (yawSpeedMin - yawSpeedFull) + yawSpeedFull;
					float realSpeed = yawSpeedMod * standingOnSpot;
				
					yawAcceleration = realSpeed;
					// Simple mode sets the yaw rate directly, with no ramp.
					yawSpeed = realSpeed;

					direction.y = Mathf.MoveTowardsAngle (direction.y, angleHelper, yawSpeed * timepart);

				} else {
					yawAcceleration = 0f;
					yawSpeed = 0f;
					// Within 0.2 degrees the heading snaps to the target and the yaw rate is
					// cleared.
					direction.y = angleHelper;
				}
			
				float speedGain = Mathf.Min (this.forwardMovement.magnitude, nperf.forwardSpeedMax) / (nperf.forwardSpeedMax);
			
				// Extra roll while turning grows with speed and is 0 when the heading is already
				// aligned.
				float realYawTilt = ((angleDifInOne80 < 0.2f ? 0f : (speedGain < 0 ? 0f : nperf.yawTiltAddWhenMaxSpeed * speedGain)));
			
				// Target roll from turning, in the turn's direction; 0 whenever the yaw rate is 0.
				float transitionalYawTilt = (yawSpeed != 0 ? 1f : 0f) * standingOnSpot * (nperf.yawTilt + realYawTilt) * Mathf.Sign (additionalTiltByYaw);

				if (transitionalYawTilt == 0) {
					yawTilt = Mathf.MoveTowards (yawTilt, transitionalYawTilt, nperf.yawTiltDecceleration * timepart);
				} else {
					// Reversing roll direction adds yawTiltAdditional to the rate.
					float yawTiltAcceleration = Mathf.Sign (yawTilt) == Mathf.Sign (transitionalYawTilt) ? nperf.yawTiltAcceleration : nperf.yawTiltAcceleration + nperf.yawTiltAdditional;
					yawTilt = Mathf.MoveTowards (yawTilt, transitionalYawTilt, yawTiltAcceleration * timepart);
				}

				// The sum is capped above at nperf.maximumTilt.
				finalTilt = Mathf.Min (yawTilt + strafeTilt, nperf.maximumTilt);
			}

			// Runs last, so the cached speeds reflect the updated state.
			CalculateAdditionalValues(nperf);
		}
	
		/// <summary>
		/// Wraps a heading difference into about ±180; e.g. from 350 to 10 gives -340, which
		/// becomes 20.
		/// </summary>
		float AngleDifference(float direction1, float direction2) {
			float val = direction2 - direction1;
			if (Math.Abs (val) > 180f) {
				val = Mathf.Sign(val) * (Mathf.Abs(val) - 360f);
			}
			return val;
		}
	}

	
	/// <summary>
	/// Protobuf message whose only serialized member is the weapon id array.
	/// </summary>
	[ProtoContractAttribute()]
	public class MakeShot
	{
		[ProtoMemberAttribute(1)]
		public int[] weapon;
		public MakeShot() {
		}
		/// <summary>
		/// Stores the array reference that is passed in.
		/// </summary>
		public MakeShot(int[] weaponId) {
			this.weapon = weaponId;
		}
	}
}
