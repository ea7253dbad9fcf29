/*
 * Generic protobuf-net helpers that turn any contract type into a byte array and back through a
 * MemoryStream. On any exception they log the type name with the error and return null, or
 * default(T) when decoding, instead of throwing.
 */
using UnityEngine;
using System.IO;
using System;
using ProtoBuf;

public static class MessageParser {

    public static byte[] Serialize<T>(T obj)
    {
        byte[] buffer = null;
        try
        {
            MemoryStream m = new MemoryStream();
            Serializer.Serialize(m, obj);
            buffer = m.ToArray();
        }
        catch(Exception e)
        {
            Debug.LogError(string.Format("Serialization of {0} error: {1}", 
                                         typeof(T).Name, e.ToString()));
            return null;
        }
        return buffer;
    }
    
    public static T Deserialize<T>(byte[] data)
    {
        T newObj = default(T);
        try
        {
            newObj = Serializer.Deserialize<T>(new MemoryStream(data));
        }
        catch(Exception e)
        {
            Debug.LogError(string.Format("Deserialization of {0} error: {1}", 
                                         typeof(T).Name, e.ToString()));
            // For a class type such as PingData this is null.
            return default(T);
        }
        return newObj;
    }
}
