/*
 * Extends the flight parameter component with rotor, inertia, tilt and cargo settings, and gives
 * its own CSV layout of 59 values that replaces the base one. ToCSV switches the thread culture to
 * invariant while it concatenates floats, then restores it. FromCSV walks the split parts with a
 * cursor field that its parser advances, so the order of assignments alone fixes each field's
 * position and must match ToCSV. Three helpers scale a base value down by a cargo percentage and
 * clamp it to a floor. The base gliding, vertical-limit and range fields are not part of this
 * layout.
 */
using System;
using System.Globalization;
using CodeStage.AntiCheat.ObscuredTypes;
using JetBrains.Annotations;
using UnityEngine;

// ReSharper disable InconsistentNaming

namespace CombatHelicopters.Common
{
    public sealed class EnhancedNewFlightPerf : EnhancedFlightPerformance
    {
        /// <summary>
        /// Used by GetSpeed as the percentage cut from a base speed while cargo is carried.
        /// </summary>
        [Space]
        [Header("Loss of maximum speed while transporting cargo")]
        public float cargoSpeedDropPercent;

        /// <summary>
        /// Used by both GetInertiaDecrease and GetInertiaRedistribution as the percentage
        /// subtracted from their base value when cargo is true.
        /// </summary>
        [Header("Increase inertia during shipping")]
        public float cargoInertiaIncreasePercent;
        
        [Space]
        [Header("Rotor diameter (for tandem - approximate)")]
        public float rotorDiameter = 10;

        [Header("MAX SPEEDS")]
        [Header("Maximum forward speed")]
        public float forwardSpeedMax = 56;

        [Header("Maximum speed back")]
        public float backwardSpeedMax = 26;


        [Header("Maximum speed up")]
        public float upwardSpeedMax = 8;

        [Header("Maximum speed down")]
        public float downwardSpeedMax = 5;


        [Space]
        [Header("ROTOR ACCELERATION / BRAKING")]
        [Header("ROTOR ACCELERATION / BRAKING")]
        public float rotorForwardAcceleration = 10;

        [Header("Backward acceleration")]
        public float rotorBackwardAcceleration = 6;

        [Header("Rotor acceleration up")]
        public float rotorUpwardAcceleration = 10;

        [Header("Rotor acceleration downward")]
        public float rotorDownwardAcceleration = 6;

        [Header("Deceleration vertically")]
        public float rotorVerticalDecceleration = 3;

        [Header("Braking horizontally with no forward acceleration")]
        public float rotorHorizontalDecceleration = 3;


        [Header("Inertia: extinction during free flight")]
        [Header("Inertia of forward flight")]
        public float inertiaDecrease = 2;

        [Header("Inertia: inertia decay if pressed forward")]
        public float inertiaDecreaseAngle = 2;

        [Header("Inertia: additional extinction when strafe left-right")]
        public float inertiaDecreaseRotor = 2;


        [Space]
        [Header("Quality of inertia transition to forward flight (free flight)")]
        public float inertiaRedistributionFree = 30;

        [Header("Quality of inertia transition to forward flight (if pressed forward)")]
        public float inertiaRedistributionRotor = 70;

        [Header("The quality of the transition of inertia to flight forward (if pressed to the right-left, but not forward)")]
        public float inertiaRedistributionStrafe = 10;


        [Header("TILT FORWARD OR BACK")]
        [Header("The angle of tilt down, after which the helicopter accelerates forward")]
        public float angleTangageForward = 8;

        [Header("The angle of inclination upward, after which the helicopter accelerates backward")]
        public float angleTangageBackward = 6;

        [Header("Forward acceleration with maximum downward tilt - m / s")]
        public float tangageForwardAcceleration = 5;

        [Header("Acceleration back at maximum tilt upwards - m / s")]
        public float tangageBackwardAcceleration = 5;

        [Header("The angle of inclination downward, after which the lift is lost")]
        public float angleTangageDownSlip = 10;

        [Header("The angle of inclination upwards, after which the lift is lost")]
        public float angleTangageUpSlip = 10;

        [Header("Acceleration down at maximum downward tilt - m / s")]
        public float tangageDownAcceleration = 4;

        [Header("Acceleration down at maximum tilt up - m / s")]
        public float tangageDownAccelerationBackward = 1.6f;
        
        [Header("Maximum speed down with maximum tilt down or up")]
        public float tangageDownSpeedMax = 15;


        [Header("LIFTING FORCE AERODYNAMIC")]
        [Header("Minimum heading speed required for additional lift")]
        public float tangageAdditionalVerticalMinimalSpeed = 7;

        [Header("Minimum upward angle to create additional lift")]
        public float tangageAdditionalVerticalAngle = 3;

        [Header("Maximum loss of horizontal speed per second")]
        public float tangageAdditionalVerticalLoss = 15;

        [Header("Maximum additional acceleration vertical")]
        public float tangageAdditionalVerticalAcceleration = 15;

        [Header("Additional vertical speed limit")]
        public float tangageAdditionalVerticalMax = 7;


        [Header("HELICOPTER TILT ANGLES")]
        [Header("Maximum downward tilt")]
        public float tangageAngleDown = 45;

        [Header("Ideal downward slope - maximum speed")]
        public float tangageAngleIdeal = 17;

        [Header("Percentage of speed subtracted for each angle of deviation from ideal")]
        public float tangageAngleSpeedDrop = 1.3f;

        [Header("Maximum slope up")]
        public float tangageAngleUp = 20;


        /// <summary>
        /// With cargo, the result is baseValue minus cargoSpeedDropPercent percent of it, and never
        /// below 10. For example, base 56 at 25% gives 56 - 14 = 42, and base 12 at 25% gives 9,
        /// which is clamped to 10. The floor also applies without cargo, so a base below 10 comes
        /// back as 10.
        /// </summary>
        public float GetSpeed(in float baseValue, in bool cargo)
        {
            return Mathf.Max(baseValue - (cargo ? cargoSpeedDropPercent * baseValue / 100 : 0), 10);
        }
        
        /// <summary>
        /// Subtracts cargoInertiaIncreasePercent percent of the base when cargo is true, with a
        /// floor of 0.5. For example, base 2 at 50% gives 1, and at 90% gives 0.2, which becomes
        /// 0.5.
        /// </summary>
        public float GetInertiaDecrease(in float baseValue, in bool cargo)
        {
            return Mathf.Max(baseValue - (cargo ? cargoInertiaIncreasePercent * baseValue / 100 : 0), .5f);
        }

        /// <summary>
        /// Uses the same percentage as GetInertiaDecrease but with a floor of 0, so a percentage
        /// over 100 yields 0 instead of a negative value. For example, 70 at 150% gives -35, which
        /// is clamped to 0.
        /// </summary>
        public float GetInertiaRedistribution(in float baseValue, in bool cargo)
        {
            return Mathf.Max(baseValue - (cargo ? cargoInertiaIncreasePercent * baseValue / 100 : 0), 0);
        }

        /// <summary>
        /// Declared without override, so a call made through an EnhancedFlightPerformance reference
        /// runs the base 53-value format instead of this one. The field order here is the position
        /// contract that FromCSV relies on.
        /// </summary>
        public string ToCSV()
        {
            // Floats joined with + use the current culture, so the culture is set to invariant for
            // the whole concatenation to keep '.' as the decimal separator on any locale. Without
            // this, a comma decimal would add extra parts when the line is split.
            var previousCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
            return "" +
                   health + ","
                   + defaultTangage + ","
                   + tangageRotationSpeed + ","
                   + rotorDiameter + ","
                   + forwardSpeedMax + ","
                   + backwardSpeedMax + ","
                   + upwardSpeedMax + ","
                   + downwardSpeedMax + ","
                   + rotorForwardAcceleration + ","
                   + rotorBackwardAcceleration + ","
                   + rotorUpwardAcceleration + ","
                   + rotorDownwardAcceleration + ","
                   + rotorVerticalDecceleration + ","
                   + rotorHorizontalDecceleration + ","
                   + inertiaDecrease + ","
                   + inertiaDecreaseAngle + ","
                   + inertiaDecreaseRotor + ","
                   + inertiaRedistributionFree + ","
                   + inertiaRedistributionRotor + ","
                   + inertiaRedistributionStrafe + ","
                   + cargoSpeedDropPercent + ","
                   + cargoInertiaIncreasePercent + ","
                   + angleTangageForward + ","
                   + angleTangageBackward + ","
                   + tangageForwardAcceleration + ","
                   + tangageBackwardAcceleration + ","
                   + angleTangageDownSlip + ","
                   + angleTangageUpSlip + ","
                   + tangageDownAcceleration + ","
                   + tangageDownAccelerationBackward + ","
                   + tangageDownSpeedMax + ","
                   + tangageAdditionalVerticalMinimalSpeed + ","
                   + tangageAdditionalVerticalAngle + ","
                   + tangageAdditionalVerticalLoss + ","
                   + tangageAdditionalVerticalAcceleration + ","
                   + tangageAdditionalVerticalMax + ","
                   + tangageAngleDown + ","
                   + tangageAngleIdeal + ","
                   + tangageAngleSpeedDrop + ","
                   + tangageAngleUp + ","
                   + strafeAcceleration + ","
                   + strafeMaxSpeed + ","
                   + strafeMaxTilt + ","
                   + strafeTiltAcceleration + ","
                   + strafeTiltAccelerationCoef + ","
                   + strafeSpeedBorder + ","
                   + strafeAccelerationStatic + ","
                   + strafeMaxSpeedStatic + ","
                   + strafeMaxTiltStatic + ","
                   + strafeTiltAccelerationStatic + ","
                   + strafeTiltAccelerationCoefStatic + ","
                   + yawSpeedFull + ","
                   + yawSpeedMin + ","
                   + yawTilt + ","
                   + yawTiltAddWhenMaxSpeed + ","
                   + yawTiltAcceleration + ","
                   + yawTiltDecceleration + ","
                   + yawTiltAdditional + ","
                   + maximumTilt;
            }
            finally
            {
                // Runs even when building the string throws, so the thread never stays on the
                // invariant culture after the call.
                System.Threading.Thread.CurrentThread.CurrentCulture = previousCulture;
            }
        }

        /// <summary>
        /// Read cursor shared between FromCSV and Flo. It holds the index of the next part to
        /// parse, and it stays at one past the last part read after a load.
        /// </summary>
        private int _csvIndex;
        
        /// <summary>
        /// Like ToCSV, this hides the base method rather than overriding it. Each Flo call consumes
        /// the next part, so reordering these lines changes which value lands in which field. A
        /// line shorter than 59 parts throws partway through, after the earlier fields have already
        /// been assigned. Extra parts are ignored.
        /// </summary>
        public void FromCSV(in string raw)
        {
            string[] split = raw.Split(',');
            health = int.Parse(split[0]);
            // The cursor starts at 1 because part 0 was just consumed by health. It is reset on
            // every call, so loading twice starts fresh each time.
            _csvIndex = 1;
            defaultTangage = Flo(in split);
            tangageRotationSpeed = Flo(in split);
            rotorDiameter = Flo(in split);
            forwardSpeedMax = Flo(in split);
            backwardSpeedMax = Flo(in split);
            upwardSpeedMax = Flo(in split);
            downwardSpeedMax = Flo(in split);
            rotorForwardAcceleration = Flo(in split);
            rotorBackwardAcceleration = Flo(in split);
            rotorUpwardAcceleration = Flo(in split);
            rotorDownwardAcceleration = Flo(in split);
            rotorVerticalDecceleration = Flo(in split);
            rotorHorizontalDecceleration = Flo(in split);
            inertiaDecrease = Flo(in split);
            inertiaDecreaseAngle = Flo(in split);
            inertiaDecreaseRotor = Flo(in split);
            inertiaRedistributionFree = Flo(in split);
            inertiaRedistributionRotor = Flo(in split);
            inertiaRedistributionStrafe = Flo(in split);
            cargoSpeedDropPercent = Flo(in split);
            cargoInertiaIncreasePercent = Flo(in split);
            angleTangageForward = Flo(in split);
            angleTangageBackward = Flo(in split);
            tangageForwardAcceleration = Flo(in split);
            tangageBackwardAcceleration = Flo(in split);
            angleTangageDownSlip = Flo(in split);
            angleTangageUpSlip = Flo(in split);
            tangageDownAcceleration = Flo(in split);
            tangageDownAccelerationBackward = Flo(in split);
            tangageDownSpeedMax = Flo(in split);
            tangageAdditionalVerticalMinimalSpeed = Flo(in split);
            tangageAdditionalVerticalAngle = Flo(in split);
            tangageAdditionalVerticalLoss = Flo(in split);
            tangageAdditionalVerticalAcceleration = Flo(in split);
            tangageAdditionalVerticalMax = Flo(in split);
            tangageAngleDown = Flo(in split);
            tangageAngleIdeal = Flo(in split);
            tangageAngleSpeedDrop = Flo(in split);
            tangageAngleUp = Flo(in split);
            strafeAcceleration = Flo(in split);
            strafeMaxSpeed = Flo(in split);
            strafeMaxTilt = Flo(in split);
            strafeTiltAcceleration = Flo(in split);
            strafeTiltAccelerationCoef = Flo(in split);
            strafeSpeedBorder = Flo(in split);
            strafeAccelerationStatic = Flo(in split);
            strafeMaxSpeedStatic = Flo(in split);
            strafeMaxTiltStatic = Flo(in split);
            strafeTiltAccelerationStatic = Flo(in split);
            strafeTiltAccelerationCoefStatic = Flo(in split);
            yawSpeedFull = Flo(in split);
            yawSpeedMin = Flo(in split);
            yawTilt = Flo(in split);
            yawTiltAddWhenMaxSpeed = Flo(in split);
            yawTiltAcceleration = Flo(in split);
            yawTiltDecceleration = Flo(in split);
            yawTiltAdditional = Flo(in split);
            maximumTilt = Flo(in split);
        }

        /// <summary>
        /// Parses the part at the cursor with the invariant culture and then advances the cursor by
        /// one. The first call after the reset reads part 1, which is defaultTangage.
        /// </summary>
        private float Flo(in string[] split)
        {
            float result = float.Parse(split[_csvIndex], CultureInfo.InvariantCulture);
            // The cursor moves only after a successful parse, so after a FormatException it still
            // points at the part that failed.
            _csvIndex++;
            return result;
        }
    }
}
