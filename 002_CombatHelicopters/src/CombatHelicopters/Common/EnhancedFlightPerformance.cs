/*
 * Holds a helicopter's tunable flight parameters as Unity inspector fields and turns a fixed
 * subset of them into one comma-separated line and back. ToCSV writes 53 values in a set order,
 * with each nested SpeedDetails giving three values and each AngleRange or ValueRange giving two.
 * FromCSV splits the line on commas and reads each field back from its fixed position through
 * small static parsers that take a start index. Both directions write and read floats with the
 * invariant culture, so the decimal separator is '.' on any device locale. The two methods must
 * keep the same field order, because nothing but position identifies a value.
 */
using System;
using System.Globalization;
using CodeStage.AntiCheat.ObscuredTypes;
using JetBrains.Annotations;
using UnityEngine;

namespace CombatHelicopters.Common
{
    public class EnhancedFlightPerformance : MonoBehaviour
    {
        /// <summary>
        /// Written first in the CSV line and read back with int.Parse, then stored through
        /// ObscuredInt's implicit conversion from int.
        /// </summary>
        public ObscuredInt health = 90;

        [Header("HELICOPTER SIZE")]
        [Header("0 to 1")]
        public float size = .5f;

        [Tooltip("Distance from center to tail")] public float RadiusLanding = 17;

        public float defaultTangage;

        public float tangageRotationSpeed = 30;

        //cruise - горизонтальное движение
        public SpeedDetails horForwSpeed;

        public AngleRange horForwAngle;

        public ValueRange horForwSpeedPercent;

        public SpeedDetails horBackSpeed;

        public AngleRange horBackAngle;

        public ValueRange horBackSpeedPercent;


        public AngleRange defaultAngle;

        public AngleRange startingAngle;

        public SpeedDetails floatForwSpeed;

        public SpeedDetails floatBackSpeed;

        public ValueRange verticalSpeedLimit;

        public float strafeAcceleration = 5;

        public float strafeMaxSpeed = 20;

        public float strafeMaxTilt = 25;

        public float strafeTiltAcceleration = 15;

        public float strafeTiltAccelerationCoef = 1.5f;

        public float strafeSpeedBorder = 10;


        public float strafeAccelerationStatic = 15;

        public float strafeMaxSpeedStatic = 30;

        public float strafeMaxTiltStatic = 15;

        public float strafeTiltAccelerationStatic = 10;

        public float strafeTiltAccelerationCoefStatic = 2;

        public float yawSpeedFull = 45;

        public float yawSpeedMin = 45;

        public float yawTilt = 10;

        public float yawTiltAddWhenMaxSpeed = 15;

        public float yawTiltAcceleration = 20;

        public float yawTiltDecceleration = 45;

        public float yawTiltAdditional = 30;

        public float maximumTilt = 60;

        public float verticalAcceleration = 5;

        public float verticalDecceleration = 10;

        // Planning info
        public float glidingAcceleration = 10;

        public float glidingDecceleration = 15;

        public AngleRange glidingUpAngle;

        public ValueRange glidingUpSpeed;

        public AngleRange glidingDownAngle;

        public ValueRange glidingDownSpeed;


        /// <summary>
        /// Builds the line in the exact order FromCSV reads it. Fields not listed here, such as
        /// size, RadiusLanding and the horBack group, are not written and keep their current values
        /// when a line is loaded. Every nested object must be non-null, or reading its CSV property
        /// throws.
        /// </summary>
        public string ToCSV()
        {
            // The nested CSV properties add their own commas, so splitting on ',' later yields one
            // flat list of 53 values.
            return "" +
                   health + ","
                   + defaultTangage.ToString(CultureInfo.InvariantCulture) + ","
                   + tangageRotationSpeed.ToString(CultureInfo.InvariantCulture) + ","
                   + horForwSpeed.CSV + ","
                   + horForwAngle.CSV + ","
                   + horForwSpeedPercent.CSV + ","
                   + defaultAngle.CSV + ","
                   + startingAngle.CSV + ","
                   + floatForwSpeed.CSV + ","
                   + floatBackSpeed.CSV + ","
                   + strafeAcceleration.ToString(CultureInfo.InvariantCulture) + ","
                   + strafeMaxSpeed.ToString(CultureInfo.InvariantCulture) + ","
                   + strafeMaxTilt.ToString(CultureInfo.InvariantCulture) + ","
                   + strafeTiltAcceleration.ToString(CultureInfo.InvariantCulture) + ","
                   + strafeTiltAccelerationCoef.ToString(CultureInfo.InvariantCulture) + ","
                   + strafeSpeedBorder.ToString(CultureInfo.InvariantCulture) + ","
                   + strafeAccelerationStatic.ToString(CultureInfo.InvariantCulture) + ","
                   + strafeMaxSpeedStatic.ToString(CultureInfo.InvariantCulture) + ","
                   + strafeMaxTiltStatic.ToString(CultureInfo.InvariantCulture) + ","
                   + strafeTiltAccelerationStatic.ToString(CultureInfo.InvariantCulture) + ","
                   + strafeTiltAccelerationCoefStatic.ToString(CultureInfo.InvariantCulture) + ","
                   + yawSpeedFull.ToString(CultureInfo.InvariantCulture) + ","
                   + yawSpeedMin.ToString(CultureInfo.InvariantCulture) + ","
                   + yawTilt.ToString(CultureInfo.InvariantCulture) + ","
                   + yawTiltAddWhenMaxSpeed.ToString(CultureInfo.InvariantCulture) + ","
                   + yawTiltAcceleration.ToString(CultureInfo.InvariantCulture) + ","
                   + yawTiltDecceleration.ToString(CultureInfo.InvariantCulture) + ","
                   + yawTiltAdditional.ToString(CultureInfo.InvariantCulture) + ","
                   + maximumTilt.ToString(CultureInfo.InvariantCulture) + ","
                   + verticalAcceleration.ToString(CultureInfo.InvariantCulture) + ","
                   + verticalDecceleration.ToString(CultureInfo.InvariantCulture) + ","
                   + verticalSpeedLimit.CSV + ","
                   + glidingAcceleration.ToString(CultureInfo.InvariantCulture) + ","
                   + glidingDecceleration.ToString(CultureInfo.InvariantCulture) + ","
                   + glidingUpAngle.CSV + ","
                   + glidingUpSpeed.CSV + ","
                   + glidingDownAngle.CSV + ","
                   + glidingDownSpeed.CSV;
        }

        /// <summary>
        /// Reads the values in ToCSV's order, by fixed index: 0 is health, 3 to 5 are horForwSpeed,
        /// and 51 to 52 are glidingDownSpeed. A line with fewer than 53 values throws
        /// IndexOutOfRangeException, and a bad number throws FormatException. Either way, the
        /// fields before the failing one are already overwritten. Extra trailing values are
        /// ignored. Nested fields get new objects rather than being edited in place.
        /// </summary>
        public void FromCSV(in string raw)
        {
            // AngleRange and ValueRange write ", " with a space, so some parts keep a leading
            // blank. float.Parse's default number style allows leading white space, so those parts
            // still parse.
            string[] split = raw.Split(',');
            health = int.Parse(split[0]);
            defaultTangage = Flo(in split, 1);
            tangageRotationSpeed = Flo(in split, 2);
            horForwSpeed = Speed(in split, 3); // 3, 4, 5
            horForwAngle = Angle(in split, 6); // 6, 7
            horForwSpeedPercent = Range(in split, 8); // 8, 9
            defaultAngle = Angle(in split, 10); // 10, 11
            startingAngle = Angle(in split, 12); // 12, 13
            floatForwSpeed = Speed(in split, 14); // 14, 15, 16
            floatBackSpeed = Speed(in split, 17); // 17, 18, 19
            strafeAcceleration = Flo(in split, 20);
            strafeMaxSpeed = Flo(in split, 21);
            strafeMaxTilt = Flo(in split, 22);
            strafeTiltAcceleration = Flo(in split, 23);
            strafeTiltAccelerationCoef = Flo(in split, 24);
            strafeSpeedBorder = Flo(in split, 25);
            strafeAccelerationStatic = Flo(in split, 26);
            strafeMaxSpeedStatic = Flo(in split, 27);
            strafeMaxTiltStatic = Flo(in split, 28);
            strafeTiltAccelerationStatic = Flo(in split, 29);
            strafeTiltAccelerationCoefStatic = Flo(in split, 30);
            yawSpeedFull = Flo(in split, 31);
            yawSpeedMin = Flo(in split, 32);
            yawTilt = Flo(in split, 33);
            yawTiltAddWhenMaxSpeed = Flo(in split, 34);
            yawTiltAcceleration = Flo(in split, 35);
            yawTiltDecceleration = Flo(in split, 36);
            yawTiltAdditional = Flo(in split, 37);
            maximumTilt = Flo(in split, 38);
            verticalAcceleration = Flo(in split, 39);
            verticalDecceleration = Flo(in split, 40);
            verticalSpeedLimit = Range(in split, 41); // 41, 42
            glidingAcceleration = Flo(in split, 43);
            glidingDecceleration = Flo(in split, 44);
            glidingUpAngle = Angle(in split, 45); // 45, 46
            glidingUpSpeed = Range(in split, 47); // 47, 48
            glidingDownAngle = Angle(in split, 49); // 49, 50
            glidingDownSpeed = Range(in split, 51); // 51, 52
        }

        /// <summary>
        /// Parses one part with the invariant culture so that '.' is always the decimal separator,
        /// matching how ToCSV formats the values.
        /// </summary>
        private static float Flo([NotNull] in string[] split, in int index)
        {
            return float.Parse(split[index], CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads three consecutive parts in the same order SpeedDetails.CSV writes them: limit,
        /// then acc, then dec. For index 3, that is parts 3, 4 and 5.
        /// </summary>
        private static SpeedDetails Speed([NotNull] in string[] split, in int index)
        {
            return new SpeedDetails
            {
                limit = Flo(in split, in index),
                acc = Flo(in split, index + 1),
                dec = Flo(in split, index + 2)
            };
        }

        /// <summary>
        /// Reads two consecutive parts as angleFrom then angleTo, matching AngleRange.CSV.
        /// </summary>
        private static AngleRange Angle([NotNull] in string[] split, in int index)
        {
            return new AngleRange
            {
                angleFrom = Flo(in split, in index),
                angleTo = Flo(in split, index + 1)
            };
        }

        /// <summary>
        /// Reads two consecutive parts as min then max, matching ValueRange.CSV.
        /// </summary>
        private static ValueRange Range([NotNull] in string[] split, in int index)
        {
            return new ValueRange
            {
                min = Flo(in split, in index),
                max = Flo(in split, index + 1)
            };
        }

        /// <summary>
        /// Serializable so Unity shows and stores it as a nested group inside the component.
        /// </summary>
        [Serializable]
        public class SpeedDetails
        {
            public float limit;

            public float acc;

            public float dec;

            /// <summary>
            /// Produces three comma-joined invariant-culture numbers, which is the layout Speed
            /// expects.
            /// </summary>
            public string CSV => limit.ToString(CultureInfo.InvariantCulture) + "," + acc.ToString(CultureInfo.InvariantCulture) + "," + dec.ToString(CultureInfo.InvariantCulture);
        }

        [Serializable]
        public class AngleRange
        {
            public float angleFrom;

            public float angleTo;

            /// <summary>
            /// Min and Max return the stored angles with their signs flipped. For example,
            /// angleFrom 20 gives Min -20.
            /// </summary>
            public float Min => -angleFrom;

            public float Max => -angleTo;

            /// <summary>
            /// Mathf.DeltaAngle gives the shortest signed turn from angleFrom to angleTo, wrapped
            /// into -180 to 180. For example, from 350 to 10 gives 20, not -340.
            /// </summary>
            public float Angle => Mathf.DeltaAngle(angleFrom, angleTo);

            /// <summary>
            /// Formatting with the invariant culture keeps '.' as the decimal separator. The ", "
            /// separator leaves a leading space that float.Parse accepts.
            /// </summary>
            public string CSV => string.Format(CultureInfo.InvariantCulture, "{0}, {1}", angleFrom, angleTo);
        }

        [Serializable]
        public class ValueRange
        {
            public float min;

            public float max;

            /// <summary>
            /// The result is the range's width whatever the order of the two values. For example,
            /// min 8 and max 3 give 5.
            /// </summary>
            public float Diff => Mathf.Abs(max - min);

            public string CSV => string.Format(CultureInfo.InvariantCulture, "{0}, {1}", min, max);
        }
    }
}
