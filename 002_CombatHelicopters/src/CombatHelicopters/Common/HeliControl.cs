/*
 * Holds one helicopter's control input in two forms: plain fields that the game reads and writes,
 * and compact protobuf members that carry them. CodeControls packs the plain fields into those
 * members, picking the simple or advanced layout from the advanced flag. DecodeControls rebuilds
 * the plain fields and picks the layout by whether advancedByte is null. Analog axes travel as one
 * byte of hundredths, where values above 100 mean negative.
 */
using Helicopters;
using ProtoBuf;
using UnityEngine;

namespace CombatHelicopters.Common
{
  [ProtoContract]
  [System.Serializable]
  public class HeliControl : SmallData
  {
    /// <summary>
    /// Only fields marked ProtoMember go through protobuf; these plain fields reach the other side
    /// only by way of CodeControls and DecodeControls.
    /// </summary>
    public bool up = false;
    public bool down = false;
    public bool left = false;
    public bool right = false;
    public bool forward = false;
    public bool backward = false;
    public float simpleMove = 0.0f;
    public float simpleStrafe = 0.0f;
    public float simpleClimb = 0.0f;
    public bool advanced = false;
    /// <summary>
    /// Only DecodeControls sets this, and only when an advanced packet arrives; nothing here clears
    /// it.
    /// </summary>
    public bool processed = false;
    public float cyclicForward = 0.0f;
    public float cyclicLateral = 0.0f;
    public float collective = 0.0f;
    public float torque = 0.0f;
    /// <summary>
    /// Of the feedback values, only tangage and direction are packed, and only in advanced mode;
    /// feedbackStrafeTilt is not carried.
    /// </summary>
    public float feedbackCurrentTangage = 0.0f;
    public float feedbackStrafeTilt = 0.0f;
    public float feedbackCurrentDirection = 0.0f;
    public float desiredX = 0.0f;
    public float desiredY = 0.0f;
    [ProtoMember(1)]
    public byte[] shots = null;
    public float specialX = 0.0f;
    public float specialY = 0.0f;
    [ProtoMember(2)]
    public byte simpleControl = 0;
    [ProtoMember(3)]
    public float[] courseControl = null;
    [ProtoMember(4)]
    public float[] additionnalControl;
    [ProtoMember(5)]
    public byte[] simpleByte;
    [ProtoMember(6)]
    public byte[] advancedByte;
    public float actualX = 0.0f;
    public float actualY = 0.0f;
    /// <summary>
    /// Flag bits of simpleControl, used by CodeControls and DecodeControls. Bit 1 is never set.
    /// </summary>
    private const byte UpMask = 2;
    private const byte DownMask = 4;
    private const byte LeftMask = 8;
    private const byte RightMask = 16;
    private const byte ForwardMask = 32;
    private const byte BackwardMask = 64;

    /// <summary>
    /// Either a digital forward press or a positive analog move counts as forward.
    /// </summary>
    public bool SimpleForward => this.forward || this.simpleMove > 0f;

    public bool SimpleBackward => this.backward || this.simpleMove < 0f;

    /// <summary>
    /// Also zeroes the desired and special targets; advanced, processed and the feedback values are
    /// left as they are.
    /// </summary>
    public void Clear()
    {
      this.ClearMovementAndShots();
      this.desiredX = 0.0f;
      this.desiredY = 0.0f;
      this.specialX = 0.0f;
      this.specialY = 0.0f;
    }

    public void ClearMovementAndShots()
    {
      this.up = false;
      this.down = false;
      this.left = false;
      this.right = false;
      this.forward = false;
      this.backward = false;
      this.simpleMove = 0.0f;
      this.simpleStrafe = 0.0f;
      this.simpleClimb = 0.0f;
      this.cyclicForward = 0.0f;
      this.cyclicLateral = 0.0f;
      this.torque = 0.0f;
      this.collective = 0.0f;
      this.shots = null;
    }

    public void CodeControls()
    {
      // Reset first so flags from an earlier call don't linger; in advanced mode it stays 0, and
      // DecodeControls ignores it there.
      this.simpleControl = 0;
      if (this.advanced)
      {
        this.advancedByte = new byte[4]
        {
          this.PackFloat(this.cyclicForward),
          this.PackFloat(this.cyclicLateral),
          this.PackFloat(this.collective),
          this.PackFloat(this.torque)
        };
        // Four entries, because DecodeControls reads indexes 2 and 3 whenever advancedByte is
        // non-null.
        this.courseControl = new float[4]
        {
          this.desiredX,
          this.desiredY,
          this.feedbackCurrentTangage,
          this.feedbackCurrentDirection
        };
      }
      else
      {
        // A null advancedByte is what sends DecodeControls down the simple branch.
        this.advancedByte = null;
        if (this.up)
          this.simpleControl |= UpMask;
        if (this.down)
          this.simpleControl |= DownMask;
        if (this.left)
          this.simpleControl |= LeftMask;
        if (this.right)
          this.simpleControl |= RightMask;
        if (this.forward)
          this.simpleControl |= ForwardMask;
        if (this.backward)
          this.simpleControl |= BackwardMask;
        this.courseControl = new float[2]
        {
          this.desiredX,
          this.desiredY
        };
        this.simpleByte = new byte[3]
        {
          this.PackFloat(this.simpleMove),
          this.PackFloat(this.simpleStrafe),
          this.PackFloat(this.simpleClimb)
        };
      }
      // float.Epsilon threshold: additionnalControl is written only when both specialX and
      // specialY are non-zero, and is cleared otherwise.
      this.additionnalControl = null;
      if (System.Math.Abs(this.specialX) <= float.Epsilon || System.Math.Abs(this.specialY) <= float.Epsilon)
        return;
      this.additionnalControl = new float[2]
      {
        this.specialX,
        this.specialY
      };
    }

    public void DecodeControls()
    {
      // Needs courseControl with at least two entries, and in simple mode simpleByte with three; a
      // null or shorter array throws.
      this.desiredX = this.courseControl[0];
      this.desiredY = this.courseControl[1];
      if (this.additionnalControl != null)
      {
        this.specialX = this.additionnalControl[0];
        this.specialY = this.additionnalControl[1];
      }
      if (this.advancedByte != null)
      {
        this.advanced = true;
        this.processed = true;
        this.cyclicForward = this.UnpackByte(this.advancedByte[0]);
        this.cyclicLateral = this.UnpackByte(this.advancedByte[1]);
        this.collective = this.UnpackByte(this.advancedByte[2]);
        this.torque = this.UnpackByte(this.advancedByte[3]);
        this.feedbackCurrentTangage = this.courseControl[2];
        this.feedbackCurrentDirection = this.courseControl[3];
      }
      else
      {
        this.advanced = false;
        this.up = (this.simpleControl & UpMask) != 0;
        this.down = (this.simpleControl & DownMask) != 0;
        this.left = (this.simpleControl & LeftMask) != 0;
        this.right = (this.simpleControl & RightMask) != 0;
        this.forward = (this.simpleControl & ForwardMask) != 0;
        this.backward = (this.simpleControl & BackwardMask) != 0;
        this.simpleMove = this.UnpackByte(this.simpleByte[0]);
        this.simpleStrafe = this.UnpackByte(this.simpleByte[1]);
        this.simpleClimb = this.UnpackByte(this.simpleByte[2]);
      }
    }

    private byte PackFloat(float val)
    {
      // Negative values add 100 to their hundredths, so -0.35 becomes 35 + 100 = 135. The zero
      // check keeps a tiny negative such as -0.004, whose hundredths truncate to 0, at byte 0
      // rather than 100, which UnpackByte would read as +1.0.
      int negativeOffset = val >= 0f || (byte) (Mathf.Abs(val) * 100f) == 0 ? 0 : 100;
      return (byte) ((byte) (Mathf.Abs(val) * 100f) + negativeOffset);
    }

    private float UnpackByte(byte val)
    {
      // Reverses PackFloat: 135 gives -0.35 and 35 gives 0.35. A byte of 100 stays +1.0, because
      // only values above 100 are negative. Digits past hundredths are lost, so 0.357 comes back
      // as 0.35.
      float sign = val > 100 ? -1f : 1f;
      byte hundredths = val > 100 ? (byte) (val - 100) : val;
      return sign * (hundredths / 100f);
    }

    private int PackFloatAngle(float ang)
    {
      // Negative angles get 360 added, then are stored in hundredths: -90 becomes 270, then 27000.
      if (ang < 0f)
        ang += 360f;
      return (int) (ang * 100f);
    }

    private float UnpackFloatAngle(int ang)
    {
      float degrees = ang / 100f;
      // Angles past 180 come back negative: 27000 becomes 270, then -90, undoing PackFloatAngle.
      if (degrees > 180f)
        degrees = -(360f - degrees);
      return degrees;
    }

    public float DesiredMoveForward => 100f;

    public float DesiredMoveBackward => 100f;
  }
}
