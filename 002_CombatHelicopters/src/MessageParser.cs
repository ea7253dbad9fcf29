/*
 * Converts messages to and from protobuf byte arrays using protobuf-net. Any exception is logged,
 * and null or the type's default is returned instead of throwing. PBVector3 is a protobuf contract
 * that wraps a Unity Vector3, with implicit conversions in both directions so it can stand in for
 * Vector3.
 */
using ProtoBuf;
using System;
using System.IO;
using UnityEngine;

public static class MessageParser
{
    public static byte[] Serialize<T>(T message)
    {
        byte[] data = null;
        try
        {
            var ms = new MemoryStream();
            Serializer.Serialize(ms, message);
            data = ms.ToArray();
        }
        catch (Exception e)
        {
            Debug.LogError($"Serialization of {typeof(T).Name} error: {e.ToString()}");
            return null;
        }
        return data;
    }

    public static T Deserialize<T>(byte[] data)
    {
        T message = default(T);
        try
        {
            // A null data array makes the MemoryStream constructor throw, which lands in the catch
            // block and yields default(T).
            message = Serializer.Deserialize<T>(new MemoryStream(data));
        }
        catch (Exception e)
        {
            Debug.LogError($"Deserialization of {typeof(T).Name} error: {e.ToString()}");
            return default(T);
        }
        return message;
    }
}

[ProtoContract]
public class PBVector3
{
    /// <summary>
    /// This field is left off the wire. Only X, Y and Z are written, as fields 1 to 3, and each one
    /// reads and writes this vector.
    /// </summary>
    [ProtoIgnore]
    public Vector3 vector3;

    /// <summary>
    /// The parameterless constructor lets protobuf-net create the object before it assigns X, Y and
    /// Z.
    /// </summary>
    public PBVector3() { }
    public PBVector3(Vector3 source)
    {
        this.vector3 = source;
    }

    [ProtoMember(1, Name = "x")]
    public float X { get { return vector3.x; } set { vector3.x = value; } }

    [ProtoMember(2, Name = "y")]
    public float Y { get { return vector3.y; } set { vector3.y = value; } }

    [ProtoMember(3, Name = "z")]
    public float Z { get { return vector3.z; } set { vector3.z = value; } }

    //implicit converters for easy use with other library
    public static implicit operator Vector3(PBVector3 source)
    {
        return source.vector3;
    }
    public static implicit operator PBVector3(Vector3 source)
    {
        return new PBVector3(source);
    }
}
