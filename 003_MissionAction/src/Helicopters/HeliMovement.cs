/*
 * Wraps helicopter network state for protobuf encoding: HeliMovement bundles an id with a
 * HeliControl and an optional HeliPosition, PBVector3 lets a Unity Vector3 travel as three float
 * fields, and PhotonSerializer turns positions and controls into byte arrays and back. Control
 * values pass through CodeControls before encoding and DecodeControls after decoding, so both ends
 * must use these two methods as a pair. Each encode or decode catches any exception, logs it and
 * returns null, so callers must check for null.
 */
using UnityEngine;
using System.IO;
using System;
using ProtoBuf;

namespace Helicopters
{
    [ProtoContract]
    public class HeliMovement
    {
        [ProtoMember(1)]
        public int id;

        [ProtoMember(2)]
        public HeliControl control;

        [ProtoMember(3, IsRequired=false)]
        public HeliPosition position;
        
        /// <summary>
        /// Parameterless constructor used by protobuf-net when it builds an instance during
        /// deserialization.
        /// </summary>
        public HeliMovement()
        {
        }
        
        public HeliMovement(int id, HeliControl control)
        {
            this.id = id;
            this.control = control;
        }

        public HeliMovement(int id, HeliControl control, HeliPosition position)
        {
            this.id = id;
            this.control = control;
            this.position = position;
        }
    }
}

[ProtoContract]
public class PBVector3
{
    [ProtoIgnore]
    public Vector3 vector3 = default(Vector3);

    public PBVector3() {}

    public PBVector3(Vector3 source)
    {
        this.vector3 = source;
    }

    [ProtoMember(1, Name="x")]
    public float X
    {
        get { return vector3.x; }
        set { vector3.x = value; }
    }
    [ProtoMember(2, Name="y")]
    public float Y
    {
        get { return vector3.y; }
        set { vector3.y = value; }
    }
    [ProtoMember(3, Name="z")]
    public float Z
    {
        get { return vector3.z; }
        set { vector3.z = value; }
    }

    /// <summary>
    /// Conversions in both directions let code assign a PBVector3 where a Vector3 is expected and
    /// the reverse; converting from a Vector3 allocates a new wrapper.
    /// </summary>
    public static implicit operator Vector3(PBVector3 i)
    {
        return i.vector3;
    }

    public static implicit operator PBVector3(Vector3 i)
    {
        return new PBVector3(i);
    }
}

namespace Helicopters
{
    public class PhotonSerializer
    {
        public static byte[] EncodePosition(HeliPosition pos)
        {
            byte[] buffer = null;
            try
            {
                MemoryStream stream = new MemoryStream();
                ProtoBuf.Serializer.Serialize(stream, pos);
                buffer = stream.ToArray();
            }
            catch (Exception e) {
                Debug.Log(e.ToString());
                return null;
            }
            return buffer;
        }
        
        public static byte[] EncodeControl(HeliControl control)
        {
            byte[] buffer = null;
            try
            {
                // Packs the control values before serializing; DecodeControl runs the matching
                // DecodeControls after reading.
                control.CodeControls();
                MemoryStream stream = new MemoryStream();
                ProtoBuf.Serializer.Serialize(stream, control);
                buffer = stream.ToArray();
            }
            catch (Exception e) {
                Debug.Log(e.ToString());
                return null;
            }
            return buffer;
        }
        
        public static HeliPosition DecodePosition(byte[] source)
        {
            HeliPosition pos = null;
            try
            {
                // Reads the whole array as one message; a malformed array lands in the catch and
                // yields null.
                pos = ProtoBuf.Serializer.Deserialize<HeliPosition>(new MemoryStream(source));
            }
            catch (Exception e) {
                Debug.Log(e.ToString());
                return null;
            }
            return pos;
        }
        
        public static HeliControl DecodeControl(byte[] source)
        {
            HeliControl control = null;
            try
            {
                control = ProtoBuf.Serializer.Deserialize<HeliControl>(new MemoryStream(source));
                control.DecodeControls();
            }
            catch (Exception e) {
                Debug.Log(e.ToString());
                return null;
            }
            return control;
        }
    }

}
