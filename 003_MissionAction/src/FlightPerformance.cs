/*
 * Holds flight-tuning numbers on a Unity component and turns most of them into one comma-separated
 * line and back. ToCSV appends scalar fields and the CSV pieces of the nested SpeedDetails,
 * AngleRange and ValueRange objects in a fixed order. FromCSV splits that line and reads each
 * value back from a hard-coded index through the flo, speed, angle and range helpers. The write
 * order in ToCSV and the indexes in FromCSV must change together, or values land in the wrong
 * fields.
 */
using System;
using System.Globalization;
using System.Threading;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

public class FlightPerformance : MonoBehaviour
{
	public float defaultTangage;

	public FlightPerformance.SpeedDetails horForwSpeed;

	public FlightPerformance.AngleRange horForwAngle;

	public FlightPerformance.ValueRange horForwSpeedPercent;

	/// <summary>
	/// The horBack group is not part of the CSV format, so FromCSV leaves these three fields at
	/// their inspector values.
	/// </summary>
	public FlightPerformance.SpeedDetails horBackSpeed;

	public FlightPerformance.AngleRange horBackAngle;

	public FlightPerformance.ValueRange horBackSpeedPercent;

	public FlightPerformance.AngleRange defaultAngle;

	public FlightPerformance.AngleRange startingAngle;

	public FlightPerformance.SpeedDetails floatForwSpeed;

	public FlightPerformance.SpeedDetails floatBackSpeed;

	public FlightPerformance.ValueRange verticalSpeedLimit;

	public FlightPerformance.AngleRange glidingUpAngle;

	public FlightPerformance.ValueRange glidingUpSpeed;

	public FlightPerformance.AngleRange glidingDownAngle;

	public FlightPerformance.ValueRange glidingDownSpeed;

	/// <summary>
	/// Written as field 0 and read back with int.Parse rather than through flo.
	/// </summary>
	public ObscuredInt health = 90;

	/// <summary>
	/// Like RadiusLanding, size is neither written nor read by the CSV methods, so it keeps its
	/// inspector value across a round trip.
	/// </summary>
	[Header("РАЗМЕР ВЕРТОЛЕТА")]
	[Header("От 0 до 1")]
	public float size = 0.5f;

	[Tooltip("Расстояние от центра до хвоста")]
	public float RadiusLanding = 17f;

	public float tangageRotationSpeed = 30f;

	public float strafeAcceleration = 5f;

	public float strafeMaxSpeed = 20f;

	public float strafeMaxTilt = 25f;

	public float strafeTiltAcceleration = 15f;

	public float strafeTiltAccelerationCoef = 1.5f;

	public float strafeSpeedBorder = 10f;

	public float strafeAccelerationStatic = 15f;

	public float strafeMaxSpeedStatic = 30f;

	public float strafeMaxTiltStatic = 15f;

	public float strafeTiltAccelerationStatic = 10f;

	public float strafeTiltAccelerationCoefStatic = 2f;

	public float yawSpeedFull = 45f;

	public float yawSpeedMin = 45f;

	public float yawTilt = 10f;

	public float yawTiltAddWhenMaxSpeed = 15f;

	public float yawTiltAcceleration = 20f;

	public float yawTiltDecceleration = 45f;

	public float yawTiltAdditional = 30f;

	public float maximumTilt = 60f;

	public float verticalAcceleration = 5f;

	public float verticalDecceleration = 10f;

	public float glidingAcceleration = 10f;

	public float glidingDecceleration = 15f;

	/// <summary>
	/// Writes 53 comma-separated fields in the order FromCSV reads them. Each SpeedDetails takes
	/// three fields, and each AngleRange or ValueRange takes two. The horBack fields, size and
	/// RadiusLanding are not written. Numbers are formatted with the invariant culture, so the
	/// decimal separator is always a dot and never adds extra fields.
	/// </summary>
	public string ToCSV()
	{
		// The nested CSV properties and the float concatenations format with the thread's current
		// culture, so the culture is switched to invariant for the whole build and the saved one
		// is put back at the end.
		CultureInfo currentCulture = Thread.CurrentThread.CurrentCulture;
		Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
		string text = string.Empty;
		// health becomes index 0, defaultTangage index 1 and tangageRotationSpeed index 2.
		text += this.health;
		text += ",";
		text = text + this.defaultTangage + ",";
		text = text + this.tangageRotationSpeed + ",";
		// Each nested CSV value adds more than one field. horForwSpeed fills indexes 3 to 5, so
		// horForwAngle starts at 6, which is the offset FromCSV uses.
		text = text + this.horForwSpeed.CSV + ",";
		text = text + this.horForwAngle.CSV + ",";
		text = text + this.horForwSpeedPercent.CSV + ",";
		text = text + this.defaultAngle.CSV + ",";
		text = text + this.startingAngle.CSV + ",";
		text = text + this.floatForwSpeed.CSV + ",";
		text = text + this.floatBackSpeed.CSV + ",";
		text = text + this.strafeAcceleration + ",";
		text = text + this.strafeMaxSpeed + ",";
		text = text + this.strafeMaxTilt + ",";
		text = text + this.strafeTiltAcceleration + ",";
		text = text + this.strafeTiltAccelerationCoef + ",";
		text = text + this.strafeSpeedBorder + ",";
		text = text + this.strafeAccelerationStatic + ",";
		text = text + this.strafeMaxSpeedStatic + ",";
		text = text + this.strafeMaxTiltStatic + ",";
		text = text + this.strafeTiltAccelerationStatic + ",";
		text = text + this.strafeTiltAccelerationCoefStatic + ",";
		text = text + this.yawSpeedFull + ",";
		text = text + this.yawSpeedMin + ",";
		text = text + this.yawTilt + ",";
		text = text + this.yawTiltAddWhenMaxSpeed + ",";
		text = text + this.yawTiltAcceleration + ",";
		text = text + this.yawTiltDecceleration + ",";
		text = text + this.yawTiltAdditional + ",";
		text = text + this.maximumTilt + ",";
		text = text + this.verticalAcceleration + ",";
		text = text + this.verticalDecceleration + ",";
		text = text + this.verticalSpeedLimit.CSV + ",";
		text = text + this.glidingAcceleration + ",";
		text = text + this.glidingDecceleration + ",";
		text = text + this.glidingUpAngle.CSV + ",";
		text = text + this.glidingUpSpeed.CSV + ",";
		text = text + this.glidingDownAngle.CSV + ",";
		// The last value gets no trailing comma, so splitting the result gives exactly 53 entries
		// with no empty one at the end.
		text += this.glidingDownSpeed.CSV;
		// Restoring the saved culture leaves the caller's thread formatting as it was before the
		// call.
		Thread.CurrentThread.CurrentCulture = currentCulture;
		return text;
	}

	public void FromCSV(string raw)
	{
		// Only commas split the line and nothing is trimmed, so each value's position alone
		// decides which field it fills.
		string[] fields = raw.Split(new char[]
		{
			','
		});
		// A line with fewer than 53 fields throws at the first missing index, and extra fields are
		// ignored. Fields are assigned in order, so a failure partway leaves the earlier ones
		// already updated.
		this.health = int.Parse(fields[0]);
		this.defaultTangage = this.flo(fields, 1);
		this.tangageRotationSpeed = this.flo(fields, 2);
		this.horForwSpeed = this.speed(fields, 3);
		this.horForwAngle = this.angle(fields, 6);
		this.horForwSpeedPercent = this.range(fields, 8);
		this.defaultAngle = this.angle(fields, 10);
		this.startingAngle = this.angle(fields, 12);
		this.floatForwSpeed = this.speed(fields, 14);
		// floatBackSpeed reads 17 to 19, so the strafe block begins at index 20 and runs one float
		// per index up to 30.
		this.floatBackSpeed = this.speed(fields, 17);
		this.strafeAcceleration = this.flo(fields, 20);
		this.strafeMaxSpeed = this.flo(fields, 21);
		this.strafeMaxTilt = this.flo(fields, 22);
		this.strafeTiltAcceleration = this.flo(fields, 23);
		this.strafeTiltAccelerationCoef = this.flo(fields, 24);
		this.strafeSpeedBorder = this.flo(fields, 25);
		this.strafeAccelerationStatic = this.flo(fields, 26);
		this.strafeMaxSpeedStatic = this.flo(fields, 27);
		this.strafeMaxTiltStatic = this.flo(fields, 28);
		this.strafeTiltAccelerationStatic = this.flo(fields, 29);
		this.strafeTiltAccelerationCoefStatic = this.flo(fields, 30);
		this.yawSpeedFull = this.flo(fields, 31);
		this.yawSpeedMin = this.flo(fields, 32);
		this.yawTilt = this.flo(fields, 33);
		this.yawTiltAddWhenMaxSpeed = this.flo(fields, 34);
		this.yawTiltAcceleration = this.flo(fields, 35);
		this.yawTiltDecceleration = this.flo(fields, 36);
		this.yawTiltAdditional = this.flo(fields, 37);
		this.maximumTilt = this.flo(fields, 38);
		this.verticalAcceleration = this.flo(fields, 39);
		this.verticalDecceleration = this.flo(fields, 40);
		// verticalSpeedLimit takes indexes 41 and 42, which is why glidingAcceleration is read
		// from 43.
		this.verticalSpeedLimit = this.range(fields, 41);
		this.glidingAcceleration = this.flo(fields, 43);
		this.glidingDecceleration = this.flo(fields, 44);
		this.glidingUpAngle = this.angle(fields, 45);
		this.glidingUpSpeed = this.range(fields, 47);
		this.glidingDownAngle = this.angle(fields, 49);
		// Reads indexes 51 and 52, the last two of the 53 fields.
		this.glidingDownSpeed = this.range(fields, 51);
	}

	/// <summary>
	/// Uses the invariant culture, like ToCSV, so both sides share the same decimal separator.
	/// </summary>
	private float flo(string[] split, int index)
	{
		// Text that is not a number makes float.Parse throw, and that aborts the whole FromCSV
		// call.
		return float.Parse(split[index], CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Reads limit, acc and dec from index, index+1 and index+2, matching SpeedDetails.CSV.
	/// </summary>
	private FlightPerformance.SpeedDetails speed(string[] split, int index)
	{
		return new FlightPerformance.SpeedDetails
		{
			limit = this.flo(split, index),
			acc = this.flo(split, index + 1),
			dec = this.flo(split, index + 2)
		};
	}

	/// <summary>
	/// Reads angleFrom and angleTo from index and index+1, matching AngleRange.CSV.
	/// </summary>
	private FlightPerformance.AngleRange angle(string[] split, int index)
	{
		return new FlightPerformance.AngleRange
		{
			angleFrom = this.flo(split, index),
			angleTo = this.flo(split, index + 1)
		};
	}

	/// <summary>
	/// Reads min and max from index and index+1, matching ValueRange.CSV.
	/// </summary>
	private FlightPerformance.ValueRange range(string[] split, int index)
	{
		return new FlightPerformance.ValueRange
		{
			min = this.flo(split, index),
			max = this.flo(split, index + 1)
		};
	}

	[Serializable]
	public class SpeedDetails
	{
		public string CSV
		{
			get
			{
				// The float values are formatted with whatever culture is current at call time.
				// Inside ToCSV that is invariant, so a separate call under a culture with a
				// decimal comma would add extra commas to the line.
				return string.Concat(new object[]
				{
					string.Empty,
					this.limit,
					",",
					this.acc,
					",",
					this.dec
				});
			}
		}

		public float limit;

		public float acc;

		public float dec;
	}

	[Serializable]
	public class AngleRange
	{
		public float Min
		{
			get
			{
				// Returns the negated start angle: angleFrom 10 gives Min -10.
				return -this.angleFrom;
			}
		}

		public float Max
		{
			get
			{
				return -this.angleTo;
			}
		}

		public float Angle
		{
			get
			{
				// Mathf.DeltaAngle gives the shortest signed turn in degrees, from -180 to 180.
				// From 350 to 10 it gives 20, and from 10 to 350 it gives -20.
				return Mathf.DeltaAngle(this.angleFrom, this.angleTo);
			}
		}

		public string CSV
		{
			get
			{
				return string.Concat(new object[]
				{
					string.Empty,
					this.angleFrom,
					",",
					this.angleTo
				});
			}
		}

		public float angleFrom;

		public float angleTo;
	}

	[Serializable]
	public class ValueRange
	{
		public float Diff
		{
			get
			{
				// The absolute value makes the order of the bounds irrelevant: min 5 and max 2
				// give 3.
				return Mathf.Abs(this.max - this.min);
			}
		}

		public string CSV
		{
			get
			{
				// Produces "min,max", the two fields that the range helper reads back from index
				// and index+1.
				return string.Concat(new object[]
				{
					string.Empty,
					this.min,
					",",
					this.max
				});
			}
		}

		public float min;

		public float max;
	}
}
