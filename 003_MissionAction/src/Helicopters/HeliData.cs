/*
 * Network payloads for helicopters. PhotonInitialData round-trips spawn settings through a Photon
 * Hashtable keyed by small byte constants. HeliData is a protobuf contract carrying a position and
 * a control block. HeliControl keeps the full input state but serializes only a compact set of
 * packed fields. The plain input fields are not protobuf members, so they reach the other side
 * only if CodeControls runs before serialization and DecodeControls runs after deserialization.
 */
using UnityEngine;
using System;
using System.Collections;
using ProtoBuf;

namespace Helicopters
{
    /// <summary>
    /// Class for exchanging Hashtables over network
    /// on initialization. Everytime Photon networking creates a player-specific object.
    /// PhotonView.instantiationData is used for that.
    /// </summary>
    public class PhotonInitialData
    {
		/// <summary>
		/// Hashtable keys. ToHashtable and the Hashtable constructor must use the same constant for
		/// each field, and every peer must agree on these values.
		/// </summary>
		private const byte B_MODELNAME = 1;
		private const byte B_POSITION = 2;
		private const byte B_TEAM = 3;
		private const byte B_ARMAMENT = 4;
		private const byte B_NAME = 5;
		private const byte B_YDIRECTION = 6;
		private const byte B_GUNNERS = 7;
		private const byte B_FLARES = 8;
		private const byte B_CAMO = 9;

        public string modelname;
        public Vector3 position;
        public int team;
        public int armament = 1;
        
        public string playerName;
        public float yDirection;
        public int gunners;
        public bool flares;
        public int camo;


		/// <summary>
		/// Leaves playerName unset; call SetName before ToHashtable when a name should be sent.
		/// </summary>
		public PhotonInitialData(string name, Vector3 pos, float yDir, int tm, int arm, int gun, bool fla, int cam) {
			modelname = name;
			position = pos;
			team = tm;
			armament = arm;
            yDirection = yDir;
			gunners = gun;
			flares = fla;
			camo = cam;

		}

		/// <summary>
		/// Every key except B_NAME must be present. A missing int, float, bool or Vector3 entry
		/// unboxes from null and throws, and an entry stored with another type fails its cast.
		/// </summary>
		public PhotonInitialData(ExitGames.Client.Photon.Hashtable ht) {
			modelname = (string) ht[B_MODELNAME];
			position = (Vector3) ht[B_POSITION];
			team = (int) ht[B_TEAM];
			armament = (int) ht[B_ARMAMENT];
			yDirection = (float) ht[B_YDIRECTION];
			if (ht.ContainsKey (B_NAME)) {
				playerName = (string) ht[B_NAME];
			}
			gunners = (int) ht[B_GUNNERS];
			flares = (bool) ht[B_FLARES];
			camo = (int) ht[B_CAMO];
		}

		public void SetName(string name) {
			playerName = name;
		}

		public ExitGames.Client.Photon.Hashtable ToHashtable() {
			ExitGames.Client.Photon.Hashtable ht = new ExitGames.Client.Photon.Hashtable();
			ht[B_MODELNAME] = modelname;
			ht[B_POSITION] = position;
			ht[B_TEAM] = team;
			ht[B_ARMAMENT] = armament;
			ht[B_YDIRECTION] = yDirection;
			// The name key is written only when the name is not the empty string. The reading
			// constructor checks ContainsKey, so this field is optional on the wire.
			if (playerName != string.Empty) {
				ht[B_NAME] = playerName;
			}
			ht[B_GUNNERS] = gunners;
			ht[B_FLARES] = flares;
			ht[B_CAMO] = camo;

			return ht;
		}
    }

    [ProtoContract]
    public class HeliData : BigData {

        [ProtoMember(1)]
        public HeliPosition position = new HeliPosition();

        [ProtoMember(2)]
        public HeliControl control = new HeliControl();

        /// <summary>
        /// Pair with FromNetwork: run position.ToFloat on the sender before serialization and
        /// position.FromFloat on the receiver after it.
        /// </summary>
        public void ToNetwork() {
            position.ToFloat();
        }

        public void FromNetwork() {
            position.FromFloat();
        }
    }

    [Serializable]
    [ProtoContract]
    public class HeliControl: SmallData {

        /// <summary>
        /// Digital direction flags for simple mode, which CodeControls packs into bits of
        /// simpleControl.
        /// </summary>
        public bool up = false;
        public bool down = false;
        public bool left = false;
        public bool right = false;
        public bool forward = false;
        public bool backward = false;

        /// <summary>
        /// Analog simple-mode axes. They travel through PackFloat, so they are limited to -1..1 at
        /// hundredth precision.
        /// </summary>
        public float simpleMove = 0f;
        public float simpleStrafe = 0f;
        public float simpleClimb = 0f;
        public bool advanced = false;
        /// <summary>
        /// Only DecodeControls sets processed, and only in the advanced branch. Neither Clear
        /// method resets it.
        /// </summary>
        public bool processed = false;
        /// <summary>
        /// Advanced-mode axes. They are packed with PackFloat, so they are also limited to -1..1.
        /// </summary>
        public float cyclicForward = 0f;
        public float cyclicLateral = 0f;
        public float collective = 0f;
        public float torque = 0f;
        /// <summary>
        /// The tangage and direction feedback values travel in courseControl, and only in advanced
        /// mode. feedbackStrafeTilt is never packed and stays local.
        /// </summary>
        public float feedbackCurrentTangage = 0f;
        public float feedbackStrafeTilt = 0f;
        public float feedbackCurrentDirection = 0;
        public float desiredX = 0f;
        public float desiredY = 0f;
        /// <summary>
        /// shots is the only protobuf member copied as is. The other protobuf members are built by
        /// CodeControls from the plain fields.
        /// </summary>
        [ProtoMember(1)]
        public byte[] shots = null;
        public float specialX = 0f;
        public float specialY = 0f;
        [ProtoMember(2)]
        public byte simpleControl = 0;
        [ProtoMember(3)]
        public float[] courseControl = null;
        [ProtoMember(4)]
        public float[] additionnalControl = null;
        [ProtoMember(5)]
        public byte[] simpleByte = null;
        [ProtoMember(6)]
        public byte[] advancedByte = null;

        public float actualX = 0f;
        public float actualY = 0f;

        /// <summary>
        /// The flags use bits 1 to 6 (values 2 to 64), and bit 0 stays clear. Example: up and
        /// forward give 2|32 = 34.
        /// </summary>
        private const byte upMask = (byte)(0x0001<<1);
        private const byte downMask = (byte)(0x0001<<2);
        private const byte leftMask = (byte)(0x0001<<3);
        private const byte rightMask = (byte)(0x0001<<4);
        private const byte forwardMask = (byte)(0x0001<<5);
        private const byte backwardMask = (byte)(0x0001<<6);
        
        public HeliControl() { }

        /// <summary>
        /// True when either the digital flag is set or the analog move value is positive.
        /// </summary>
        public bool SimpleForward {
            get { return forward || simpleMove > 0; }
        }
        public bool SimpleBackward {
            get { return backward || simpleMove < 0; }
        }
        /// <summary>
        /// Also resets the desired and special targets, which ClearMovementAndShots keeps. The
        /// advanced and processed flags are left unchanged.
        /// </summary>
        public void Clear() {
            ClearMovementAndShots();

            desiredX = 0f;
            desiredY = 0f;
            specialX = 0f;
            specialY = 0f;
        }

        public void ClearMovementAndShots() {
            up = false;
            down = false;
            left = false;
            right = false;
            forward = false;
            backward = false;
            simpleMove = 0f;
            simpleStrafe = 0f;
            simpleClimb = 0f;
            cyclicForward = 0f;
            cyclicLateral = 0f;
            torque = 0f;
            collective = 0f;
            shots = null;
           
        }

        /// <summary>
        /// Either advancedByte or simpleByte is filled depending on mode; advancedByte is cleared in
        /// simple mode.
        /// </summary>
        public void CodeControls() {
            // Reset on each call so flags from an earlier frame do not carry over; in advanced
            // mode it stays 0.
            simpleControl = 0;
                       
            if (advanced) {
                // The receiver detects this mode by advancedByte being non-null. It then reads
                // courseControl indices 2 and 3 as feedback.
                advancedByte = new byte[] {
                            PackFloat(cyclicForward),
                            PackFloat(cyclicLateral),
                            PackFloat(collective),
                            PackFloat(torque),
                };
                courseControl = new float[] {
                    desiredX,
                    desiredY,
                    feedbackCurrentTangage,
                    feedbackCurrentDirection,
                };
            }
            else {
                if (up)
                    simpleControl |= upMask;
                if (down)
                    simpleControl |= downMask;
                if (left)
                    simpleControl |= leftMask;
                if (right)
                    simpleControl |= rightMask;
                if (forward)
                    simpleControl |= forwardMask;
                if (backward)
                    simpleControl |= backwardMask;
                // Only the two desired values are sent in simple mode, so indices 2 and 3 exist
                // only when advancedByte is set.
                courseControl = new float[] {
                    desiredX,
                    desiredY,
                };
                // Setting advancedByte to null is what sends DecodeControls into its simple
                // branch.
                advancedByte = null;
                simpleByte = new byte[] {
                            PackFloat(simpleMove),
                            PackFloat(simpleStrafe),
                            PackFloat(simpleClimb),
                };
            }
            // Sent only when both values are non-zero; otherwise additionnalControl is cleared.
            if (specialX != 0 && specialY != 0) {
                 additionnalControl = new float[] {
                        specialX,
                        specialY,
                };
            }
            else {
                additionnalControl = null;
            }
        }
        public void DecodeControls() {
            // courseControl must be non-null with at least two entries, and four when advancedByte
            // is set. A message not built by CodeControls can fail here.
            desiredX = courseControl[0];
            desiredY = courseControl[1];
            // Without additionnalControl, the previous special values are kept rather than zeroed.
            if (additionnalControl != null) {
                specialX = additionnalControl[0];
                specialY = additionnalControl[1];
            }
            // The mode comes from which byte array arrived, not from the advanced flag, which is
            // not serialized.
            if (advancedByte != null) {
                advanced = true;
                processed = true;
                cyclicForward = UnpackByte(advancedByte[0]);
                cyclicLateral = UnpackByte(advancedByte[1]);
                collective = UnpackByte(advancedByte[2]);
                torque = UnpackByte(advancedByte[3]);
                feedbackCurrentTangage = courseControl[2];
                feedbackCurrentDirection = courseControl[3];
            }
            else {
                advanced = false;
                // Each flag is the matching bit of simpleControl; for example, 34 decodes to up
                // and forward.
                up = ((simpleControl & upMask) != 0);
                down = ((simpleControl & downMask) != 0);
                left = ((simpleControl & leftMask) != 0);
                right = ((simpleControl & rightMask) != 0);
                forward = ((simpleControl & forwardMask) != 0);
                backward = ((simpleControl & backwardMask) != 0);
                // simpleByte must be present in this branch. It holds move, strafe and climb in
                // that order.
                simpleMove = UnpackByte(simpleByte[0]);
                simpleStrafe = UnpackByte(simpleByte[1]);
                simpleClimb = UnpackByte(simpleByte[2]);
            }
        }

        /// <summary>
        /// Значение -1..1 пакуется в байт: модуль в сотых,
        /// для отрицательных значений прибавляется 100.
        /// </summary>
        private byte PackFloat(float val) {
            // The magnitude is truncated to hundredths, and negatives are offset by 100. Examples:
            // -0.37 packs to 137, 0.257 to 25, and anything under 0.01 in magnitude packs to 0.
            byte x = val >= 0 ? (byte)0 : (byte)100;
            byte v = (byte)(Mathf.Abs(val)*100);
            return v == 0 ? (byte)0 : (byte)(x+v);
        }

        private float UnpackByte(byte val) {
            // Bytes above 100 decode as negative: 137 unpacks to -0.37. Byte 100 itself means
            // +1.0, and 200 means -1.0.
            float x = val > 100 ? -1 : 1;
            byte v = val > 100 ? (byte)(val - 100) : val;
            return x*(v/100f);
        }

        private int PackFloatAngle(float ang) {
            if (ang < 0) ang += 360;
            return (int)(ang * 100);
        }

        private float UnpackFloatAngle(int ang) {
            float val = ang/100f;
            if (val > 180f) val = -(360f - val);
            return val;
        }

        public float DesiredMoveForward { get { return 100f; } }
        public float DesiredMoveBackward { get { return 100f; } }
    }
}
