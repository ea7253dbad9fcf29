/*
 * Holds one client-to-server update, a control state plus optional shots, and converts it to and
 * from protobuf bytes. Encode adds a length prefix to the bytes it produces.
 */
using UnityEngine;
using System;
using System.Linq;
using System.IO;
using Helicopters;
using ProtoBuf;

namespace Helicopters
{
    /// <summary> Message from Client (Local Player) to Server  </summary>
    [ProtoContract]
    public class ClientMessage
    {
        /// <summary>
        /// Gates the verbose encode and decode logging.
        /// </summary>
        private static bool DEBUG = false;
        /// <summary>
        /// The ProtoMember numbers are the field tags on the wire. Whoever decodes these messages
        /// must use the same numbers.
        /// </summary>
        [ProtoMember(1)]
        public string sessionId { get; set; }
        [ProtoMember(2)]
        public HeliControl control;
        [ProtoMember(3)]
        public MakeShot[] makeShot;

        /// <summary>
        /// The output is the four-byte length written by BinaryWriter, followed by the protobuf
        /// bytes. Any exception is logged and yields null.
        /// </summary>
        public static byte[] Encode(ClientMessage message)
        {
            byte[] resultArray = null;
            try
            {
                if (DEBUG) Debug.Log("ClientMessage trying to encode");
                MemoryStream resultStream = new MemoryStream();
                BinaryWriter resultWriter = new BinaryWriter(resultStream);

                byte[] dataBytes = null;

                MemoryStream protoStream = new MemoryStream();
                Serializer.Serialize(protoStream, message);
                dataBytes = protoStream.ToArray();

                if (DEBUG) Debug.Log("data bytes = " + dataBytes.Length);
                resultWriter.Write(dataBytes.Length);
                resultWriter.Write(dataBytes);
                resultArray = resultStream.ToArray();
                if (DEBUG) Debug.Log("ClientMessage encoded");
            }
            catch (Exception error)
            {
                Debug.Log(error.ToString());
                Debug.Log("Encoding failed");
                return null;
            }

            return resultArray;
        }

        /// <summary>
        /// Reads the whole array as one protobuf message and reads no length prefix. The four bytes
        /// Encode writes in front must not be passed in. Failures are logged and return null.
        /// </summary>
        public static ClientMessage Decode(byte[] bytes)
        {
            ClientMessage clientMessage = null;
            try
            {
                if (DEBUG) Debug.Log("ClientMessage trying to decode");

                clientMessage = Serializer.Deserialize<ClientMessage>(new MemoryStream(bytes));

                if (DEBUG) Debug.Log("ClientMessage decoded");
            }
            catch (Exception error)
            {
                Debug.Log(error.ToString());
                Debug.Log("Decoding failed");
                return null;
            }

            return clientMessage;
        }

        public static ClientMessage PackControl(HeliControl control)
        {
            return PackControl(control, null);
        }

        /// <summary>
        /// Each element must be a MakeShot, or the cast throws. A null or empty array leaves
        /// makeShot null, and protobuf-net writes nothing for that field.
        /// </summary>
        public static ClientMessage PackControl(HeliControl control, object[] shot)
        {
            var message = new ClientMessage();
            message.control = control;
            if (shot != null && shot.Length > 0)
            {
                Debug.Log("Client packing shots: " + shot.Length);

                message.makeShot = new MakeShot[shot.Length];
                for (int i = 0; i < shot.Length; i++)
                {
                    message.makeShot[i] = (MakeShot)shot[i];
                }
            }

            return message;
        }
    }
}
