// Stand-in plumbing, not a part of the library: the servers listening in this process (the server stand-in,
// stubs/PhotonServer), by address, and the copy a message becomes on its way, as the wire makes it.
using System;
using System.Collections;
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    /// <summary>A server listening in this process: it takes each peer that connects to its address.</summary>
    internal interface IInProcessServer
    {
        /// <summary>A peer connected; the connection returned takes its operations and its leaving.</summary>
        IInProcessConnection Accept(PhotonPeer peer);
    }

    /// <summary>The server's end of one peer's connection.</summary>
    internal interface IInProcessConnection
    {
        void Receive(byte operationCode, Dictionary<byte, object> parameters);

        /// <summary>The peer disconnected.</summary>
        void Closed();
    }

    internal static class InProcess
    {
        internal static readonly Dictionary<string, IInProcessServer> Servers = new Dictionary<string, IInProcessServer>();

        /// <summary>
        /// What arrives at the other end: values and strings as they are, an enum as its number, arrays, tables and
        /// dictionaries copied entry by entry, a registered custom type through its serialize and deserialize methods.
        /// Anything else cannot be sent.
        /// </summary>
        internal static object Copy(object value)
        {
            switch (value)
            {
                case null:
                case string _:
                    return value;
                case Enum e:
                    return Convert.ChangeType(e, Enum.GetUnderlyingType(e.GetType()));
                case Array array:
                {
                    var copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++) copy.SetValue(Copy(array.GetValue(i)), i);
                    return copy;
                }
                case Hashtable table:
                {
                    var copy = new Hashtable();
                    foreach (var entry in table) copy[Copy(entry.Key)] = Copy(entry.Value);
                    return copy;
                }
                case IDictionary dictionary:
                {
                    var copy = (IDictionary)Activator.CreateInstance(value.GetType());
                    foreach (DictionaryEntry entry in dictionary) copy[Copy(entry.Key)] = Copy(entry.Value);
                    return copy;
                }
            }
            var type = value.GetType();
            if (type.IsPrimitive) return value;
            lock (PhotonPeer.CustomTypes)
            {
                if (PhotonPeer.CustomTypes.TryGetValue(type, out var custom)) return custom.Deserialize(custom.Serialize(value));
            }
            throw new ArgumentException("Cannot send a value of type " + type + ": it is no Photon type and was not registered.");
        }
    }
}
