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

	public ObscuredInt health = 90;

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
		CultureInfo currentCulture = Thread.CurrentThread.CurrentCulture;
		Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
		string text = string.Empty;
		text += this.health;
		text += ",";
		text = text + this.defaultTangage + ",";
		text = text + this.tangageRotationSpeed + ",";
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
		text += this.glidingDownSpeed.CSV;
		Thread.CurrentThread.CurrentCulture = currentCulture;
		return text;
	}

	/// <summary>
	/// Reads a line written by ToCSV. Indices are fixed positions in that layout, so the field
	/// order here and in ToCSV must change together. The line needs at least 53 fields (indices 0
	/// to 52). With fewer, an index is out of range and an exception is thrown. A non-numeric field
	/// makes Parse throw. Either way, the fields assigned before the failure keep their new values.
	/// The horBack fields, size and RadiusLanding are not in the line, so they keep their current
	/// values.
	/// </summary>
	public void FromCSV(string raw)
	{
		string[] array = raw.Split(new char[]
		{
			','
		});
		// health is parsed as int and converted to ObscuredInt on assignment.
		this.health = int.Parse(array[0]);
		this.defaultTangage = this.flo(array, 1);
		this.tangageRotationSpeed = this.flo(array, 2);
		// A SpeedDetails uses three fields (3, 4, 5), so the next value starts at 6.
		this.horForwSpeed = this.speed(array, 3);
		this.horForwAngle = this.angle(array, 6);
		this.horForwSpeedPercent = this.range(array, 8);
		this.defaultAngle = this.angle(array, 10);
		this.startingAngle = this.angle(array, 12);
		this.floatForwSpeed = this.speed(array, 14);
		this.floatBackSpeed = this.speed(array, 17);
		this.strafeAcceleration = this.flo(array, 20);
		this.strafeMaxSpeed = this.flo(array, 21);
		this.strafeMaxTilt = this.flo(array, 22);
		this.strafeTiltAcceleration = this.flo(array, 23);
		this.strafeTiltAccelerationCoef = this.flo(array, 24);
		this.strafeSpeedBorder = this.flo(array, 25);
		this.strafeAccelerationStatic = this.flo(array, 26);
		this.strafeMaxSpeedStatic = this.flo(array, 27);
		this.strafeMaxTiltStatic = this.flo(array, 28);
		this.strafeTiltAccelerationStatic = this.flo(array, 29);
		this.strafeTiltAccelerationCoefStatic = this.flo(array, 30);
		this.yawSpeedFull = this.flo(array, 31);
		this.yawSpeedMin = this.flo(array, 32);
		this.yawTilt = this.flo(array, 33);
		this.yawTiltAddWhenMaxSpeed = this.flo(array, 34);
		this.yawTiltAcceleration = this.flo(array, 35);
		this.yawTiltDecceleration = this.flo(array, 36);
		this.yawTiltAdditional = this.flo(array, 37);
		this.maximumTilt = this.flo(array, 38);
		this.verticalAcceleration = this.flo(array, 39);
		this.verticalDecceleration = this.flo(array, 40);
		this.verticalSpeedLimit = this.range(array, 41);
		this.glidingAcceleration = this.flo(array, 43);
		this.glidingDecceleration = this.flo(array, 44);
		this.glidingUpAngle = this.angle(array, 45);
		this.glidingUpSpeed = this.range(array, 47);
		this.glidingDownAngle = this.angle(array, 49);
		this.glidingDownSpeed = this.range(array, 51);
	}

	/// <summary>
	/// Uses the invariant culture, like ToCSV, so both sides share the same decimal separator.
	/// </summary>
	private float flo(string[] split, int num)
	{
		return float.Parse(split[num], CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Reads limit, acc and dec from num, num+1 and num+2, matching SpeedDetails.CSV.
	/// </summary>
	private FlightPerformance.SpeedDetails speed(string[] split, int num)
	{
		return new FlightPerformance.SpeedDetails
		{
			limit = this.flo(split, num),
			acc = this.flo(split, num + 1),
			dec = this.flo(split, num + 2)
		};
	}

	/// <summary>
	/// Reads angleFrom and angleTo from num and num+1, matching AngleRange.CSV.
	/// </summary>
	private FlightPerformance.AngleRange angle(string[] split, int num)
	{
		return new FlightPerformance.AngleRange
		{
			angleFrom = this.flo(split, num),
			angleTo = this.flo(split, num + 1)
		};
	}

	/// <summary>
	/// Reads min and max from num and num+1, matching ValueRange.CSV.
	/// </summary>
	private FlightPerformance.ValueRange range(string[] split, int num)
	{
		return new FlightPerformance.ValueRange
		{
			min = this.flo(split, num),
			max = this.flo(split, num + 1)
		};
	}

	[Serializable]
	public class SpeedDetails
	{
		public string CSV
		{
			get
			{
				// The leading empty string makes Concat treat the values as strings. The result is
				// "limit,acc,dec" and adds three CSV fields.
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
		/// <summary>
		/// Min and Max are the stored angles with their signs flipped. For example, angleFrom 15
		/// gives Min -15.
		/// </summary>
		public float Min
		{
			get
			{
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

		/// <summary>
		/// Signed shortest difference in degrees, in the range -180 to 180. For example, from 350
		/// to 10 gives 20, not -340.
		/// </summary>
		public float Angle
		{
			get
			{
				return Mathf.DeltaAngle(this.angleFrom, this.angleTo);
			}
		}

		public string CSV
		{
			get
			{
				// The result is "angleFrom,angleTo" and adds two CSV fields.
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
		/// <summary>
		/// The absolute value, so the result does not depend on whether min is less than max. For
		/// example, min 5 and max 2 give 3.
		/// </summary>
		public float Diff
		{
			get
			{
				return Mathf.Abs(this.max - this.min);
			}
		}

		public string CSV
		{
			get
			{
				// The result is "min,max" and adds two CSV fields.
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
