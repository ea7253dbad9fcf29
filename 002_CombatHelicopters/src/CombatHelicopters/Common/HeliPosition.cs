/*
 * Holds one helicopter's flight state and advances it each time step from a HeliControl and an
 * EnhancedNewFlightPerf. ReEvaluate runs in a fixed order: pitch first, then forward and sideways
 * velocity, then the vertical speed target, then strafe tilt and heading. It ends by caching the
 * forward and combined speeds that GetForwardSpeed and GetCombinedSpeed return. For protobuf,
 * ToFloat must run before serializing, to pack the Vector3 fields into the tagged arrays and
 * scalars. FromFloat must run after deserializing, to rebuild them.
 */
using System;
using Beebyte.Obfuscator;
using Helicopters;
using ProtoBuf;
using UnityEngine;

namespace CombatHelicopters.Common
{
    [Serializable]
    [ProtoContract]
    public class HeliPosition : SmallData
    {
        /// <summary>
        /// Filled by ToFloat with direction x, y, z. FromFloat reads indexes 0 to 2, so a null or
        /// shorter array throws.
        /// </summary>
        [ProtoMember(1)] public float[] directionFloat;

        [ProtoMember(2)] public float[] positionFloat;

        /// <summary>
        /// Holds strafeSpeed then verticalSpeed, not the rotor vector. FromFloat needs at least two
        /// entries.
        /// </summary>
        [ProtoMember(3)] public float[] rotorFloat;

        public float[] glidingFloat;

        /// <summary>
        /// Simple mode only: control.desiredX clamped to the pitch range, which currentTangage
        /// eases toward.
        /// </summary>
        public float desiredTangage;

        /// <summary>
        /// In advanced mode, the strafeTilt of the previous step, used as the start of the next
        /// tilt move. In simple mode, yawTilt plus strafeTilt, capped from above by maximumTilt.
        /// </summary>
        public float finalTilt;

        /// <summary>
        /// Pitch in degrees. Values above angleTangageForward speed the craft forward, and values
        /// below -angleTangageBackward slow it.
        /// </summary>
        public float currentTangage;

        public float strafeSpeed;

        /// <summary>
        /// Positive means climbing. ReEvaluate moves it toward a target speed rather than adding an
        /// acceleration to it.
        /// </summary>
        public float verticalSpeed;

        /// <summary>
        /// Only the horizontal x and z of forwardMovement are sent; FromFloat rebuilds the vector
        /// with y set to 0.
        /// </summary>
        [ProtoMember(4)] public float forwardMovementX;

        [ProtoMember(5)] public float forwardMovementZ;

        public float floatingSpeed;

        /// <summary>
        /// Turn rate in degrees per second. Simple mode sets it directly each step, while advanced
        /// mode eases it toward a target.
        /// </summary>
        public float yawSpeed;

        public float yawAcceleration;

        /// <summary>
        /// Simple-mode bank caused by turning. It is added to strafeTilt to give finalTilt.
        /// </summary>
        public float yawTilt;

        [ProtoMember(6)] public float strafeTilt;

        [ProtoMember(7)] public bool landing;

        [ProtoMember(8)] public bool carryingCargo;

        /// <summary>
        /// Euler angles in degrees. ReEvaluate reads and writes only y, the heading, and never
        /// wraps it into 0 to 360.
        /// </summary>
        public Vector3 direction = Vector3.zero;

        public Vector3 position = Vector3.zero;

        public Vector3 rotor = Vector3.zero;

        public Vector3 forwardMovement = Vector3.zero;

        public Vector3 gliding = Vector3.zero;

        /// <summary>
        /// Height above ground, set from outside. Below 1.5 rotor diameters it enables ground
        /// effect on climb, descent and vertical damping.
        /// </summary>
        public float radioHeight;

        /// <summary>
        /// Both caches are written only by CalculateAdditionalValues and zeroed by NilMovement.
        /// </summary>
        private float lastCombinedSpeed;

        private float lastForwardSpeed;

        /// <summary>
        /// Fraction of upwardSpeedMax available at zero forward speed. It sums with
        /// CONST_VERTICAL_SPEED to 1.0 at the best-performance speed.
        /// </summary>
        private readonly float CONST_VERTICAL_NOSPEED = 0.45f;

        private readonly float CONST_VERTICAL_SPEED = 0.55f;

        private readonly float CONST_SPEED_PERCENT_MAX_PERFORMANCE = 0.37f;

        /// <summary>
        /// Ground effect is 0.3 + 0.6 * (1 - h / (1.5 * rotorDiameter)). With diameter 10 and h 7.5
        /// this is 0.3 + 0.6 * 0.5 = 0.6, so climb steps grow by 1.6 times; at h 0 they grow by 1.9
        /// times.
        /// </summary>
        private readonly float CONST_GROUND_EFFECT_CONSTANT = 0.3f;

        private readonly float CONST_GROUND_EFFECT_THRUST = 0.6f;

        /// <summary>
        /// Near the ground the descent target is limited to downwardSpeedMax * (0.25 + 0.75 * h /
        /// (1.5 * diameter)), which is a quarter of the maximum at h 0.
        /// </summary>
        private readonly float CONST_GROUND_EFFECT_DOWN_VERTICAL_DISCARD = 0.75f;

        private readonly float CONST_GROUND_EFFECT_ROTOR_COEF = 1.5f;

        private readonly float CONST_ALTITUDE_GAIN_ANGLE_PART = 0.5f;

        private readonly float CONST_ALTITUDE_GAIN_SPEED_PART = 0.5f;

        /// <summary>
        /// Drag at top speed is 2.5 + 1.8 * size per second, so size 1 gives 4.3.
        /// </summary>
        private readonly float CONST_MAXSPEED_DRAG_BASE = 2.5f;

        private readonly float CONST_MAXSPEED_DRAG_SIZE_DEPENDENT = 1.8f;

        private readonly float CONST_STRAFE_SPEED_VIA_YAW_STATIC = 0.25f;

        private readonly float CONST_SIMPLE_NO_LEFT_RIGHT_YAW = 0.6f;

        /// <summary>
        /// While diving, the extra speed scales by 0.3 + 0.7 * collective: 0.3 with no collective
        /// and 1.0 with full collective.
        /// </summary>
        private readonly float CONST_SPEED_GAIN_WITH_ALTITUDE_DROP_BY_COLLECTIVE = 0.7f;

        /// <summary>
        /// Allocates new arrays on every call. The y of forwardMovement and all tilt and pitch
        /// fields are not packed.
        /// </summary>
        public void ToFloat()
        {
            directionFloat = new[]
            {
                direction.x,
                direction.y,
                direction.z
            };
            positionFloat = new[]
            {
                position.x,
                position.y,
                position.z
            };
            rotorFloat = new[]
            {
                strafeSpeed,
                verticalSpeed
            };
            forwardMovementX = forwardMovement.x;
            forwardMovementZ = forwardMovement.z;
        }

        /// <summary>
        /// Restores only position, direction, strafe and vertical speed, and horizontal movement.
        /// Pitch, tilts and yaw state keep their local values.
        /// </summary>
        public void FromFloat()
        {
            direction = new Vector3(directionFloat[0], directionFloat[1], directionFloat[2]);
            position = new Vector3(positionFloat[0], positionFloat[1], positionFloat[2]);
            strafeSpeed = rotorFloat[0];
            verticalSpeed = rotorFloat[1];
            forwardMovement = new Vector3(forwardMovementX, 0f, forwardMovementZ);
        }

        /// <summary>
        /// Truncates toward zero to two decimals: 1.239 becomes 123.9, then 123, then 1.23, and
        /// -1.239 becomes -1.23.
        /// </summary>
        [SkipRename]
        private float ShortenFloat(in float val)
        {
            return (int) (val * 100f) / 100f;
        }

        /// <summary>
        /// Stops all motion and clears the cached speeds. Position, heading, pitch and tilts are
        /// left unchanged.
        /// </summary>
        public void NilMovement()
        {
            strafeSpeed = 0f;
            verticalSpeed = 0f;
            floatingSpeed = 0f;
            yawSpeed = 0f;
            forwardMovement = Vector3.zero;
            lastForwardSpeed = 0f;
            lastCombinedSpeed = 0f;
        }

        public float GetForwardSpeed()
        {
            return lastForwardSpeed;
        }

        public float GetCombinedSpeed()
        {
            return lastCombinedSpeed;
        }

        /// <summary>
        /// Forward speed is the length of the movement projected onto the heading, so backward
        /// flight also reports a positive value. Combined speed adds the signed strafe and vertical
        /// speeds to the horizontal magnitude. nperf is not read.
        /// </summary>
        private void CalculateAdditionalValues(in EnhancedNewFlightPerf nperf)
        {
            var yawRotation = Quaternion.Euler(0f, direction.y, 0f);
            var forward = yawRotation * Vector3.forward;
            lastForwardSpeed = Vector3.Project(forwardMovement, forward).magnitude;
            lastCombinedSpeed = forwardMovement.magnitude + strafeSpeed + verticalSpeed;
        }

        private void FigureOutRequest(HeliControl control)
        {
        }

        /// <summary>
        /// timepart is the step length that scales every rate. A null control returns at once and
        /// leaves all state and caches from the previous step.
        /// </summary>
        public void ReEvaluate(in EnhancedNewFlightPerf nperf, in HeliControl control, in float timepart, in bool remote)
        {
	        if (control == null)
		        return;

	        EnhancedNewFlightPerf nflp = nperf;
	        // With control.processed set, pitch follows control.feedbackCurrentTangage at twice
	        // the normal rate. Otherwise stick input is integrated and written back to that
	        // feedback field.
	        if (control.advanced) {
		        if (control.processed) {
			        currentTangage = Mathf.MoveTowardsAngle(currentTangage, control.feedbackCurrentTangage, 2 * nperf.tangageRotationSpeed * timepart);
		        }
		        else {
			        // With tangageRotationSpeed 30, cyclicForward 1 and timepart 0.1, pitch rises
			        // by 3 per step until it reaches tangageAngleDown.
			        currentTangage = Mathf.Clamp(currentTangage + control.cyclicForward * nperf.tangageRotationSpeed * timepart, -nperf.tangageAngleUp, nperf.tangageAngleDown);
			        control.feedbackCurrentTangage = currentTangage;
		        }
	        }
	        else {
		        desiredTangage = Mathf.Clamp(control.desiredX, -nperf.tangageAngleUp, nperf.tangageAngleDown);
		        currentTangage = Mathf.MoveTowardsAngle(currentTangage, desiredTangage, nperf.tangageRotationSpeed * timepart);
	        }

	        // Heading unit vector built from yaw only. The next two lines split horizontal
	        // velocity into the part along it and the sideways remainder.
	        Vector3 direction_forward = Quaternion.Euler(0, direction.y, 0) * Vector3.forward;
	        Vector3 forward_flatvelocity = Vector3.Project(forwardMovement, direction_forward);
	        Vector3 side_flatvelocity = forwardMovement - forward_flatvelocity;

	        // Unity's Vector3.Angle returns 0 for a zero vector, so a hovering craft counts as
	        // moving forward.
	        bool is_forwardspeed = Vector3.Angle(forward_flatvelocity, direction_forward) < 90f;

	        float cur_forwardspeed = forward_flatvelocity.magnitude * (is_forwardspeed ? 1 : -1);

	        float cur_dforwardspeed = 0;
	        Vector3 dSideSpeed = Vector3.zero;
	        float dPitchSpeedAccordingTangage = 0;
	        float dDiveSpeed = 0;
	        float maxCurrentForward = 0;
	        float maxCurrentUpward = 0;
	        float currentSideDeccelerationBorder = 0;
	        // Percent settings become fractions. The free inertia values apply when no branch
	        // below picks another set.
	        float inertiaRedistributionFree = nflp.inertiaRedistributionFree / 100f;
	        float horizontal_inertia_coef = nflp.GetInertiaRedistribution(in inertiaRedistributionFree, in carryingCargo);
	        float horizontal_inertia_decrease = nflp.GetInertiaDecrease(in nflp.inertiaDecrease, in carryingCargo);
	        if (control.advanced) {
		        // Pitch input, or pitch outside the neutral band, selects the rotor redistribution
		        // with the angle decrease. Failing that, a strafe tilt beyond 5 selects the strafe
		        // set.
		        if (Mathf.Abs(control.cyclicForward) > 0.05f || currentTangage > nperf.angleTangageForward || currentTangage < -nperf.angleTangageBackward) {
			        float inertiaRedistributionRotor = nflp.inertiaRedistributionRotor / 100f;
			        horizontal_inertia_coef = nflp.GetInertiaRedistribution(in inertiaRedistributionRotor, in carryingCargo);
			        horizontal_inertia_decrease = nflp.GetInertiaDecrease(in nflp.inertiaDecreaseAngle, in carryingCargo);
		        }
		        else if (Mathf.Abs(strafeTilt) > 5f) {
			        float inertiaRedistributionStrafe = nflp.inertiaRedistributionStrafe / 100f;
			        horizontal_inertia_coef = nflp.GetInertiaRedistribution(in inertiaRedistributionStrafe, in carryingCargo);
			        horizontal_inertia_decrease = nflp.GetInertiaDecrease(in nflp.inertiaDecreaseRotor, in carryingCargo);
		        }

		        if (control.collective > 0.05f) {
			        if (currentTangage > nperf.angleTangageForward) {
				        // Gain rises linearly from 0 at angleTangageForward to 1 at
				        // tangageAngleIdeal and stays at 1 beyond. With forward 5, ideal 25 and
				        // pitch 15 it is 0.5.
				        float gainWithTangage = ((currentTangage > nperf.tangageAngleIdeal ? nperf.tangageAngleIdeal : currentTangage) - nperf.angleTangageForward) / (nperf.tangageAngleIdeal - nperf.angleTangageForward);
				        cur_dforwardspeed += nperf.tangageForwardAcceleration * gainWithTangage * control.collective * timepart;
			        }
			        else if (-currentTangage > nperf.angleTangageBackward) {
				        float gainWithTangage = ((-currentTangage > nperf.angleTangageUpSlip ? nperf.angleTangageUpSlip : -currentTangage) - nperf.angleTangageBackward) / (nperf.angleTangageUpSlip - nperf.angleTangageBackward);
				        cur_dforwardspeed -= nperf.rotorBackwardAcceleration * gainWithTangage * control.collective * timepart;
			        }
		        }
	        }
	        else {
		        // In simple mode the angle decrease applies only while forward is held. Left or
		        // right adds the rotor decrease on top of the base value.
		        horizontal_inertia_decrease = (control.forward ? nflp.GetInertiaDecrease(in nflp.inertiaDecreaseAngle, in carryingCargo) : nflp.GetInertiaDecrease(in nflp.inertiaDecrease, in carryingCargo));
		        if (control.forward) {
			        cur_dforwardspeed += control.simpleMove * nperf.rotorForwardAcceleration * timepart;
			        float inertiaRedistributionRotor = nflp.inertiaRedistributionRotor / 100f;
			        horizontal_inertia_coef = nflp.GetInertiaRedistribution(in inertiaRedistributionRotor, in carryingCargo);
		        }
		        else if (control.backward) {
			        cur_dforwardspeed += control.simpleMove * nperf.rotorBackwardAcceleration * timepart;
			        float inertiaRedistributionRotor = nflp.inertiaRedistributionRotor / 100f;
			        horizontal_inertia_coef = nflp.GetInertiaRedistribution(in inertiaRedistributionRotor, in carryingCargo);
		        }
		        else if (control.right || control.left) {
			        horizontal_inertia_decrease += nflp.GetInertiaDecrease(in nflp.inertiaDecreaseRotor, in carryingCargo);
			        float inertiaRedistributionStrafe = nflp.inertiaRedistributionStrafe / 100f;
			        horizontal_inertia_coef = nflp.GetInertiaRedistribution(in inertiaRedistributionStrafe, in carryingCargo);
		        }
	        }


	        // dVerticalSpeed is a target vertical speed, while the two dRotor values are per-step
	        // limits on how far verticalSpeed may move toward it.
	        float dVerticalSpeed = 0;
	        float dRotorVerticalSpeed = 0;
	        float dRotorPitchSpeed = 0;
	        if (control.advanced) {
		        // Climb needs positive collective and a pitch no further forward than
		        // angleTangageDownSlip.
		        if (control.collective > 0.05f && currentTangage <= nperf.angleTangageDownSlip) {
			        // Climb target scales from 0.45 of upwardSpeedMax at zero forward speed to the
			        // full 1.0 once forward speed reaches 37% of forwardSpeedMax; e.g. max 100,
			        // speed 18.5 gives 0.45 + 0.55*0.5 = 0.725. Negative forward speed keeps it
			        // at 0.45. A zero forwardSpeedMax divides by zero.
			        dVerticalSpeed += control.collective * (CONST_VERTICAL_NOSPEED + CONST_VERTICAL_SPEED * Mathf.Clamp(cur_forwardspeed, 0f, CONST_SPEED_PERCENT_MAX_PERFORMANCE * nflp.forwardSpeedMax) / (CONST_SPEED_PERCENT_MAX_PERFORMANCE * nflp.forwardSpeedMax)) * nflp.upwardSpeedMax;
			        float ground_effect = 0;
			        if (radioHeight < CONST_GROUND_EFFECT_ROTOR_COEF * nflp.rotorDiameter) {
				        ground_effect = CONST_GROUND_EFFECT_CONSTANT + CONST_GROUND_EFFECT_THRUST * (1 - radioHeight / (CONST_GROUND_EFFECT_ROTOR_COEF * nflp.rotorDiameter));
			        }

			        if (ground_effect > 0)
				        dRotorVerticalSpeed += (1 + ground_effect) * nperf.rotorUpwardAcceleration * timepart;
			        else
				        dRotorVerticalSpeed += nperf.rotorUpwardAcceleration * timepart;
		        }
		        else if (control.collective < -0.05f) {
			        dVerticalSpeed += control.collective * nflp.downwardSpeedMax;
			        dRotorVerticalSpeed -= nperf.rotorDownwardAcceleration * timepart;
		        }
	        }
	        else if (control.up && currentTangage <= nperf.angleTangageDownSlip) {
		        // This speed is not clamped at zero, unlike the advanced branch, so backward
		        // flight lowers the climb fraction below 0.45.
		        dVerticalSpeed += nflp.upwardSpeedMax * (CONST_VERTICAL_NOSPEED + CONST_VERTICAL_SPEED * Mathf.Min(cur_forwardspeed, CONST_SPEED_PERCENT_MAX_PERFORMANCE * nflp.forwardSpeedMax) / (CONST_SPEED_PERCENT_MAX_PERFORMANCE * nflp.forwardSpeedMax));
		        float ground_effect = 0;
		        if (radioHeight < CONST_GROUND_EFFECT_ROTOR_COEF * nflp.rotorDiameter) {
			        ground_effect = CONST_GROUND_EFFECT_CONSTANT + CONST_GROUND_EFFECT_THRUST * (1 - radioHeight / (CONST_GROUND_EFFECT_ROTOR_COEF * nflp.rotorDiameter));
		        }

		        if (ground_effect > 0)
			        dRotorVerticalSpeed += control.simpleClimb * (1 + ground_effect) * nperf.rotorUpwardAcceleration * timepart;
		        else
			        dRotorVerticalSpeed += control.simpleClimb * nperf.rotorUpwardAcceleration * timepart;
	        }
	        else if (control.down) {
		        // The target is always the full descent speed; simpleClimb only scales the step.
		        dVerticalSpeed -= nflp.downwardSpeedMax;
		        dRotorVerticalSpeed += control.simpleClimb * nperf.rotorDownwardAcceleration * timepart;
	        }

	        if (currentTangage > nperf.angleTangageForward) {
		        float gainWithTangage = ((currentTangage > nperf.tangageAngleIdeal ? nperf.tangageAngleIdeal : currentTangage) - nperf.angleTangageForward) / (nperf.tangageAngleIdeal - nperf.angleTangageForward);
		        dPitchSpeedAccordingTangage += nperf.tangageForwardAcceleration * gainWithTangage * timepart;
		        if (currentTangage > nperf.angleTangageDownSlip) {
			        // Slip progress runs from 0 at angleTangageDownSlip to 1 at tangageAngleDown,
			        // and lowers the vertical target by up to tangageDownSpeedMax.
			        float slip_progress = (currentTangage - nperf.angleTangageDownSlip) / (nperf.tangageAngleDown - nperf.angleTangageDownSlip);
			        dRotorPitchSpeed -= nperf.tangageDownAcceleration * slip_progress * timepart;
			        dVerticalSpeed -= nflp.tangageDownSpeedMax * slip_progress;
			        // When already sinking, part of the descent turns into forward speed, scaled
			        // by the fraction of tangageDownSpeedMax already reached. Negative collective
			        // counts as zero here.
			        if (verticalSpeed < 0) {
				        float gainWithAltitudeDrift = 0;
				        if (control.advanced) {
					        gainWithAltitudeDrift = 1 - CONST_SPEED_GAIN_WITH_ALTITUDE_DROP_BY_COLLECTIVE + CONST_SPEED_GAIN_WITH_ALTITUDE_DROP_BY_COLLECTIVE * Mathf.Max(0f, control.collective);
				        }
				        else {
					        gainWithAltitudeDrift = 1 - CONST_SPEED_GAIN_WITH_ALTITUDE_DROP_BY_COLLECTIVE + CONST_SPEED_GAIN_WITH_ALTITUDE_DROP_BY_COLLECTIVE * control.simpleClimb;
				        }

				        float speedPart = Mathf.Min(Mathf.Abs(verticalSpeed), nflp.tangageDownSpeedMax) / nflp.tangageDownSpeedMax;
				        dDiveSpeed += Mathf.Max(0, gainWithAltitudeDrift * nperf.tangageDownAcceleration * speedPart * timepart);
			        }
		        }
	        }
	        else if (-currentTangage > nperf.angleTangageBackward) {
		        float absTangage = -currentTangage;
		        float gainWithTangage = (absTangage - nperf.angleTangageBackward) / (nperf.tangageAngleUp - nperf.angleTangageBackward);
		        dPitchSpeedAccordingTangage -= nperf.tangageBackwardAcceleration * gainWithTangage * timepart;
		        // Nose-up pitch trades forward speed for climb only above the minimal speed, and
		        // only while the pilot is not pushing forward, down or back.
		        if (cur_forwardspeed > nflp.tangageAdditionalVerticalMinimalSpeed && (control.advanced && control.cyclicForward <= 0f && control.collective >= 0f || !control.advanced && !control.down && !control.backward)) {
			        if (absTangage > nflp.tangageAdditionalVerticalAngle) {
				        float climbGainWithTangage = CONST_ALTITUDE_GAIN_ANGLE_PART * (absTangage - nflp.tangageAdditionalVerticalAngle) / (nperf.tangageAngleUp - nflp.tangageAdditionalVerticalAngle);
				        float gainWithSpeed = CONST_ALTITUDE_GAIN_SPEED_PART * Mathf.Min(cur_forwardspeed, nflp.forwardSpeedMax) / nflp.forwardSpeedMax;
				        dRotorPitchSpeed += nflp.tangageAdditionalVerticalAcceleration * (climbGainWithTangage + gainWithSpeed) * timepart;
				        // This assigns instead of adding, so it replaces any collective or key
				        // target set earlier. climbGainWithTangage / 0.5 runs from 0 to 1, scaling
				        // tangageAdditionalVerticalMax.
				        dVerticalSpeed = nflp.upwardSpeedMax + nflp.tangageAdditionalVerticalMax * climbGainWithTangage / CONST_ALTITUDE_GAIN_ANGLE_PART;
				        dPitchSpeedAccordingTangage -= nflp.tangageAdditionalVerticalLoss * (climbGainWithTangage + gainWithSpeed) * timepart;
			        }
		        }
		        else if (absTangage > nperf.angleTangageUpSlip && cur_forwardspeed < nperf.tangageAdditionalVerticalMinimalSpeed) {
			        float upSlipProgress = (-currentTangage - nperf.angleTangageUpSlip) / (nperf.tangageAngleUp - nperf.angleTangageUpSlip);
			        dVerticalSpeed -= nflp.tangageDownSpeedMax * upSlipProgress / 2f;
			        dRotorPitchSpeed -= nperf.tangageDownAccelerationBackward * upSlipProgress * timepart;
		        }
	        }

	        maxCurrentForward = nflp.GetSpeed(in nflp.forwardSpeedMax, in carryingCargo);
	        // The overall horizontal cap is 1.2 * max + 10, so a forward maximum of 50 gives 70.
	        maxCurrentUpward = 1.2f * maxCurrentForward + 10f;
	        currentSideDeccelerationBorder = maxCurrentForward;
	        // The soft border drops by tangageAngleSpeedDrop per degree below the ideal pitch and
	        // is held within 60% to 100% of the maximum. With max 50, ideal 20, pitch 10 and drop
	        // 1 it is 40; at pitch -20 it would be 10 and is raised to 30.
	        currentSideDeccelerationBorder -= nflp.tangageAngleSpeedDrop * (currentTangage > nflp.tangageAngleIdeal ? 0f : Mathf.Abs(currentTangage - nflp.tangageAngleIdeal));
	        currentSideDeccelerationBorder = Mathf.Clamp(currentSideDeccelerationBorder, 0.6f * maxCurrentForward, maxCurrentForward);
	        bool isAccelerating = cur_dforwardspeed + dPitchSpeedAccordingTangage >= 0;
	        bool isSteady = cur_dforwardspeed + dPitchSpeedAccordingTangage == 0;

	        // Per-step share of sideways speed that is removed at the sideways decay step. While
	        // accelerating, half of it is added along the heading, so sideways drift turns into
	        // forward speed.
	        float dAbsSpeed = timepart * side_flatvelocity.magnitude * horizontal_inertia_coef;
	        bool isTooFast = forward_flatvelocity.magnitude >= currentSideDeccelerationBorder;
	        bool isNearlyTooFast = forward_flatvelocity.magnitude >= maxCurrentForward;
	        dSideSpeed = isAccelerating ? 0.5f * dAbsSpeed * direction_forward : Vector3.zero;
	        float new_forward_velocity = 0;
	        // At or above maximumSpeed only drag, dive gain and braking from nose-up pitch apply;
	        // drag fades out as descent nears tangageDownSpeedMax. Between the border and the
	        // maximum, forward pitch gain is dropped and a small braking term is added. This test
	        // comes first because the border is never above the maximum.
	        if (isNearlyTooFast) {
		        float pitchDrag = Mathf.Min(verticalSpeed < 0f ? Mathf.Abs(verticalSpeed) : 0f, nflp.tangageDownSpeedMax) / nflp.tangageDownSpeedMax;
		        float dragSpeed = (CONST_MAXSPEED_DRAG_BASE + CONST_MAXSPEED_DRAG_SIZE_DEPENDENT * nflp.size) * (1f - pitchDrag);
		        new_forward_velocity = dDiveSpeed - dragSpeed * timepart + ((dPitchSpeedAccordingTangage < 0) ? dPitchSpeedAccordingTangage : 0);
	        }
	        else if (isTooFast) {
		        new_forward_velocity = cur_dforwardspeed + dDiveSpeed + ((dPitchSpeedAccordingTangage < 0) ? dPitchSpeedAccordingTangage : 0) - 0.25f * horizontal_inertia_decrease * timepart;
	        }
	        else {
		        new_forward_velocity = cur_dforwardspeed + dDiveSpeed + dPitchSpeedAccordingTangage;
	        }

	        Vector3 dforwardMovement = direction_forward * new_forward_velocity;

	        Vector3 adjusted_mm = forward_flatvelocity + dSideSpeed + dforwardMovement;
	        // Past the cap, a large enough braking step is applied as is. Otherwise forward speed
	        // shrinks by twice the horizontal deceleration; backward flight past backwardSpeedMax
	        // shrinks by one times that.
	        if (is_forwardspeed && adjusted_mm.magnitude > maxCurrentUpward) {
		        float minForwardDelta = nflp.rotorHorizontalDecceleration * timepart;
		        if (!isAccelerating && (dforwardMovement + dSideSpeed).magnitude > minForwardDelta)
			        forward_flatvelocity += dSideSpeed + dforwardMovement;
		        else
			        forward_flatvelocity = Vector3.ClampMagnitude(forward_flatvelocity, forward_flatvelocity.magnitude - 2f * nflp.rotorHorizontalDecceleration * timepart);
	        }
	        else if (!is_forwardspeed && adjusted_mm.magnitude > nflp.backwardSpeedMax) {
		        float minBackwardDelta = nflp.rotorHorizontalDecceleration * timepart;
		        if (isAccelerating && (dforwardMovement + dSideSpeed).magnitude > minBackwardDelta)
			        forward_flatvelocity += dSideSpeed + dforwardMovement;
		        else
			        forward_flatvelocity = Vector3.ClampMagnitude(forward_flatvelocity, forward_flatvelocity.magnitude - nflp.rotorHorizontalDecceleration * timepart);
	        }
	        else if (isSteady) {
		        forward_flatvelocity = Vector3.ClampMagnitude(forward_flatvelocity, forward_flatvelocity.magnitude - nflp.rotorHorizontalDecceleration * timepart);
	        }
	        else
		        forward_flatvelocity += dSideSpeed + dforwardMovement;

	        // Sideways speed decays by the inertia decrease plus the redistributed share, and
	        // never goes below zero.
	        float speed = Mathf.Max(0, side_flatvelocity.magnitude - horizontal_inertia_decrease * timepart - dAbsSpeed);
	        side_flatvelocity = Vector3.ClampMagnitude(side_flatvelocity, speed);
	        this.forwardMovement = side_flatvelocity + forward_flatvelocity;
	        this.forwardMovement = Vector3.ClampMagnitude(this.forwardMovement, maxCurrentUpward);						

	        // vertical movement
	        if (dVerticalSpeed == 0) {
		        float sign = 1f;
		        if (verticalSpeed > nflp.upwardSpeedMax)
			        sign = 2.5f;
		        else if (verticalSpeed < -nflp.downwardSpeedMax)
			        sign = 1.7f;
		        else if (radioHeight < CONST_GROUND_EFFECT_ROTOR_COEF * nflp.rotorDiameter)
			        sign = 1.0f + (1 - radioHeight / (CONST_GROUND_EFFECT_ROTOR_COEF * nflp.rotorDiameter));

		        verticalSpeed = Mathf.MoveTowards(verticalSpeed, 0f, sign * nperf.rotorVerticalDecceleration * timepart);
	        }
	        else {
		        // Climbing uses only the positive part of the step and descending only the
		        // negative part, so opposing steps can leave it at zero. An extra deceleration
		        // term speeds up a reversal of direction.
		        float speed_sign = dRotorVerticalSpeed + dRotorPitchSpeed;
		        if (dVerticalSpeed > 0) {
			        speed_sign = Mathf.Max(0f, speed_sign);
			        if (verticalSpeed < 0f)
				        speed_sign += nflp.rotorVerticalDecceleration * timepart;
		        }
		        else if (dVerticalSpeed < 0) {
			        speed_sign = Mathf.Abs(Mathf.Min(0f, speed_sign));
			        if (verticalSpeed > 0f)
				        speed_sign += nflp.rotorVerticalDecceleration * timepart;

			        if (radioHeight < CONST_GROUND_EFFECT_ROTOR_COEF * nflp.rotorDiameter) {
				        dVerticalSpeed = Mathf.Max(-nflp.downwardSpeedMax * (1 - CONST_GROUND_EFFECT_DOWN_VERTICAL_DISCARD + CONST_GROUND_EFFECT_DOWN_VERTICAL_DISCARD * radioHeight / (CONST_GROUND_EFFECT_ROTOR_COEF * nflp.rotorDiameter)), dVerticalSpeed);
			        }
		        }

		        verticalSpeed = Mathf.MoveTowards(verticalSpeed, dVerticalSpeed, speed_sign);
	        }

	        float new_strafeTilt = 0;
	        float max_perpendicular_speed = 0;
	        float dAccelerationPerp = 0; float dTiltPerp = 0;
	        if (control.advanced) {
		        if (control.cyclicLateral > 0.05) {
			        new_strafeTilt = -control.cyclicLateral;
		        }
		        else if (control.cyclicLateral < -0.05) {
			        new_strafeTilt = -control.cyclicLateral;
		        }

		        // Share of yaw taken from strafe tilt, from 0 at rest up to 0.8 at 80% of the top
		        // speed. Forward speed 40 with a maximum of 100 gives 40 / 80 * 0.8 = 0.4.
		        float conserveCurve = (cur_forwardspeed > 0) ? Mathf.Min(cur_forwardspeed, 0.8f * nflp.forwardSpeedMax) / (0.8f * nflp.forwardSpeedMax) : Mathf.Min(-cur_forwardspeed, 0.8f * nflp.backwardSpeedMax) / (0.8f * nflp.backwardSpeedMax);
		        conserveCurve *= 0.8f;
		        float tiltFromYaw = nflp.yawTilt + nflp.yawTiltAddWhenMaxSpeed;
		        float realForwardSpeedPercent = forwardMovement.magnitude / nperf.forwardSpeedMax;
		        float yawTiltAdditional = (realForwardSpeedPercent > 0 ? realForwardSpeedPercent * tiltFromYaw : 0);
		        float maxTilt = nflp.strafeMaxTiltStatic;
		        // Unity's Mathf.Sign returns 1 for zero, so zero tilt counts as positive.
		        // Reversing sign uses the coefficient-scaled rate, and the faster band applies
		        // above strafeSpeedBorder.
		        float strafeTiltAcceleration = (Mathf.Sign(new_strafeTilt) == Mathf.Sign(finalTilt)) ? nflp.strafeTiltAccelerationStatic : nflp.strafeTiltAccelerationStatic * nflp.strafeTiltAccelerationCoefStatic;
		        if (Mathf.Abs(cur_forwardspeed) > nflp.strafeSpeedBorder) {
			        maxTilt = nflp.strafeMaxTilt;
			        strafeTiltAcceleration = (Mathf.Sign(new_strafeTilt) == Mathf.Sign(finalTilt)) ? nflp.strafeTiltAcceleration : nflp.strafeTiltAcceleration * nflp.strafeTiltAccelerationCoef;
		        }

		        float fullTilt = Mathf.Min(maxTilt + yawTiltAdditional, nflp.maximumTilt);
		        new_strafeTilt *= fullTilt;

		        float yawTiltAcceleration = (Mathf.Sign(new_strafeTilt) == Mathf.Sign(finalTilt)) ? nflp.yawTiltAcceleration : nflp.yawTiltAcceleration + nflp.yawTiltAdditional;
		        float totalYawAcceleration = strafeTiltAcceleration + yawTiltAcceleration;
		        // While lateral input is held, tilt moves at the summed rates scaled by input
		        // size; once released, it returns at yawTiltDecceleration.
		        float tiltDecceleration = (Mathf.Abs(control.cyclicLateral) > 0.05) ? (totalYawAcceleration * Mathf.Abs(control.cyclicLateral)) : nflp.yawTiltDecceleration;
		        strafeTilt = Mathf.MoveTowards(finalTilt, new_strafeTilt, tiltDecceleration * timepart);
		        control.feedbackStrafeTilt = strafeTilt;
		        // Tilt is clamped to maxTilt either way before mapping to strafe speed, so full
		        // positive tilt gives -strafeMaxSpeed.
		        float perpendicularSpeed = -(Mathf.Clamp(strafeTilt, -maxTilt, maxTilt) / maxTilt);
		        max_perpendicular_speed = perpendicularSpeed * nflp.strafeMaxSpeed;
		        dAccelerationPerp = nflp.strafeAccelerationStatic;
		        strafeSpeed = Mathf.MoveTowards(strafeSpeed, max_perpendicular_speed, dAccelerationPerp * timepart);
		        finalTilt = strafeTilt;
		        float yawByStrafe = -1 * strafeTilt / fullTilt;
		        // Mirrors the pitch feedback: a processed control makes the heading follow
		        // feedbackCurrentDirection at twice yawSpeedMin instead of integrating torque.
		        if (control.processed) {
			        direction.y = Mathf.MoveTowardsAngle(direction.y, control.feedbackCurrentDirection, 2 * nflp.yawSpeedMin * timepart);
		        }
		        else {
			        // Turn rate goes from yawSpeedFull at rest to yawSpeedMin at top speed; at
			        // half speed it is their average.
			        float yawGain = (1f - ((cur_forwardspeed > 0f) ? Mathf.Abs(cur_forwardspeed / nflp.forwardSpeedMax) : Mathf.Abs(cur_forwardspeed / nflp.backwardSpeedMax))) * (nflp.yawSpeedMin - nflp.yawSpeedFull) + nflp.yawSpeedFull;
		        
			        float absYawControl = control.torque * (1 - conserveCurve) + conserveCurve * yawByStrafe;
			        if (Mathf.Abs(absYawControl) > 0.05) {
				        yawAcceleration = yawGain * absYawControl;
				        yawSpeed = Mathf.MoveTowards(yawSpeed, yawGain * absYawControl, yawGain * timepart);
			        }
			        else {
				        yawAcceleration = 0;
				        yawSpeed = Mathf.MoveTowards(yawSpeed, 0f, yawGain * timepart);
			        }

			        direction.y += yawSpeed * timepart;
			        control.feedbackCurrentDirection = direction.y;
		        }
	        }
	        else {
		        // Strafe input counts only when exactly one of left and right is held.
		        if (control.right && !control.left) {
			        new_strafeTilt = -control.simpleStrafe;
		        }
		        else if (control.left && !control.right) {
			        new_strafeTilt = -control.simpleStrafe;
		        }

		        float maxTilt = nflp.strafeMaxTilt;
		        if (Mathf.Abs(cur_forwardspeed) > nflp.strafeSpeedBorder) {
			        maxTilt = nflp.strafeMaxTilt;
			        // The strafe speed target follows whichever of strafeTilt and yawTilt is
			        // larger in magnitude. In the static band, the yaw-driven part is cut to a
			        // quarter.
			        max_perpendicular_speed = Mathf.Abs(strafeTilt) > Mathf.Abs(yawTilt) ? (-strafeTilt / maxTilt) : ((-Mathf.Sign(yawTilt)) * Mathf.Min(Mathf.Abs(yawTilt), maxTilt) / maxTilt);
			        max_perpendicular_speed *= nflp.strafeMaxSpeed;
			        new_strafeTilt *= nflp.strafeMaxTilt;
			        dAccelerationPerp = nflp.strafeAcceleration * timepart;
			        if (Mathf.Sign(strafeTilt) != Mathf.Sign(new_strafeTilt))
				        dTiltPerp = nflp.strafeTiltAccelerationCoef * nflp.strafeTiltAcceleration * timepart;
			        else
				        dTiltPerp = nflp.strafeTiltAcceleration * timepart;
		        }
		        else {
			        maxTilt = nflp.strafeMaxTiltStatic;
			        max_perpendicular_speed = Mathf.Abs(strafeTilt) > Mathf.Abs(yawTilt)
				        ? (-strafeTilt / maxTilt)
				        : (CONST_STRAFE_SPEED_VIA_YAW_STATIC * ((-Mathf.Sign(yawTilt)) * Mathf.Min(Mathf.Abs(yawTilt), maxTilt) / maxTilt));
			        max_perpendicular_speed *= nflp.strafeMaxSpeedStatic;
			        new_strafeTilt *= nflp.strafeMaxTiltStatic;
			        dAccelerationPerp = nflp.strafeAccelerationStatic * timepart;
			        if (Mathf.Sign(strafeTilt) != Mathf.Sign(new_strafeTilt))
				        dTiltPerp = nflp.strafeTiltAccelerationCoefStatic * nflp.strafeTiltAccelerationStatic * timepart;
			        else
				        dTiltPerp = nflp.strafeTiltAccelerationStatic * timepart;
		        }

		        // The target was computed from the strafeTilt of the previous step, because
		        // strafeTilt is only updated on the next line. Here both steps already include
		        // timepart.
		        strafeSpeed = Mathf.MoveTowards(strafeSpeed, max_perpendicular_speed, dAccelerationPerp);
		        strafeTilt = Mathf.MoveTowards(strafeTilt, new_strafeTilt, dTiltPerp);
		        float yawGain = 0;
		        float tiltBalance = 0;
		        float yawDifferencePart = 0;
		        float desiredDirection = control.desiredY;
		        float currentDirection = direction.y;
		        // DeltaAngle returns current minus desired, wrapped into -180 to 180.
		        yawDifferencePart = Mathf.DeltaAngle(desiredDirection, currentDirection);
		        yawGain = Mathf.Abs(yawDifferencePart);
		        // Tilt balance scales from 0.1 at no heading error to 1 at 15 degrees or more; 7.5
		        // degrees gives 0.55.
		        tiltBalance = 0.1f + 0.9f * (Mathf.Min(yawGain, 15f) / 15f);
		        // Errors of 0.2 degrees or less snap the heading to the target and stop the turn.
		        if (yawGain > 0.2f) {
			        float yawMax = nflp.yawSpeedMin;
			        float yawReduction = CONST_SIMPLE_NO_LEFT_RIGHT_YAW;
			        // The full yawSpeedFull applies only when the held left or right key matches
			        // the sign of the error; otherwise 0.6 of it is used.
			        if ((Mathf.Sign(yawDifferencePart) > 0f && control.left) || (Mathf.Sign(yawDifferencePart) < 0f && control.right)) {
				        yawReduction = 1f;
			        }

			        float yawMin = yawReduction * nflp.yawSpeedFull;
			        // This local hides the field. It runs from yawMin at rest to yawMax at top
			        // speed, times tiltBalance, and is then copied into the field.
			        float yawSpeed = ((1f - ((cur_forwardspeed > 0f) ? Mathf.Abs(cur_forwardspeed / nflp.forwardSpeedMax) : Mathf.Abs(cur_forwardspeed / nflp.backwardSpeedMax))) * (yawMax - yawMin) + yawMin) * tiltBalance;
			        yawAcceleration = yawSpeed;
			        this.yawSpeed = yawSpeed;
			        direction.y = Mathf.MoveTowardsAngle(direction.y, desiredDirection, this.yawSpeed * timepart);
		        }
		        else {
			        yawAcceleration = 0.0f;
			        yawSpeed = 0.0f;
			        direction.y = desiredDirection;
		        }

		        float numForwardGain = Mathf.Min(forwardMovement.magnitude, nperf.forwardSpeedMax) / nperf.forwardSpeedMax;
		        float yawTiltAdditional = (yawGain < 0.2f) ? 0f : (numForwardGain < 0f) ? 0f : nflp.yawTiltAddWhenMaxSpeed * numForwardGain;
		        // Outside the if-block, yawSpeed here is the field, so the target tilt is zero
		        // after a snap. Its sign follows the heading error.
		        float numRotateTilt = ((yawSpeed != 0f) ? 1 : 0) * tiltBalance * (nflp.yawTilt + yawTiltAdditional) * Mathf.Sign(yawDifferencePart);
		        if (numRotateTilt == 0.0f) {
			        yawTilt = Mathf.MoveTowards(yawTilt, numRotateTilt, nflp.yawTiltDecceleration * timepart);
		        }
		        else {
			        // Tilt builds faster when it has to cross zero to the other side.
			        float yawTiltStep = (Mathf.Sign(yawTilt) == Mathf.Sign(numRotateTilt)) ? nflp.yawTiltAcceleration : nflp.yawTiltAcceleration + nflp.yawTiltAdditional;
			        yawTilt = Mathf.MoveTowards(yawTilt, numRotateTilt, yawTiltStep * timepart);
		        }

		        finalTilt = Mathf.Min(yawTilt + strafeTilt, nflp.maximumTilt);
	        }

	        // Runs last so that the getters report the movement of this step.
	        CalculateAdditionalValues(in nperf);
        }

		/// <summary>
		/// Returns direction2 minus direction1, wrapped into -180 to 180 when it exceeds 180 in
		/// magnitude: from 10 to 350 gives 340, which becomes -20.
		/// </summary>
		private float AngleDifference(in float direction1, in float direction2)
		{
			float difference = direction2 - direction1;
			if (Mathf.Abs(difference) > 180)
			{
				difference = Mathf.Sign(difference) * (Mathf.Abs(difference) - 360);
			}
			return difference;
		}
    }
}
