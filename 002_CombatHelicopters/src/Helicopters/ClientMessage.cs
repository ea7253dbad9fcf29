/*
 * Converts client-to-server messages to and from protobuf bytes; each message holds a session id,
 * the player's helicopter control input and any shots fired. PackControl builds a message from
 * control input and an untyped shot array. Encode serializes a message behind a length prefix, and
 * Decode parses a protobuf payload back into a message. Both codec methods log any exception and
 * return null.
 */
using CombatHelicopters.Common;
using ProtoBuf;
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using UnityEngine;
namespace Helicopters {
    [ProtoContract]
    public class ClientMessage 
    {

        /// <summary>
        /// Defaults to false; when true it turns on the progress logs, while the failure logs in
        /// the catch blocks print either way.
        /// </summary>
        private static bool DEBUG;

        [ProtoMember(1)]
        public string sessionId { get; set; }

        [ProtoMember(2)]
        public HeliControl control;

        [ProtoMember(3)]
        public MakeShot[] makeShot;

        public ClientMessage() { } // The empty constructor is used be protocol buffers.

        static public Byte[] Encode(ClientMessage message) {
            Byte[] encoded = null;

            try
            {
                if (DEBUG)
                {
                    Debug.Log("ClientMessage trying to encode");
                }

                // The output is the payload length as a 4-byte little-endian int from
                // BinaryWriter, followed by the protobuf payload; a 10-byte payload gives 14 bytes
                // starting 0A 00 00 00.
                MemoryStream inputArr = new MemoryStream();
                BinaryWriter writer = new BinaryWriter(inputArr);

                byte[] dataarr = null;

                MemoryStream msd = new MemoryStream();
                Serializer.Serialize(msd, message);
                dataarr = msd.ToArray();
                if (DEBUG)
                {
                    Debug.Log("data bytes = " + dataarr.Length);
                }

                writer.Write(dataarr.Length);
                writer.Write(dataarr);

                encoded = inputArr.ToArray();

            
                if (DEBUG)
                {
                    Debug.Log("ClientMessage encoded");
                }
            
            } catch (Exception e) {
            
                Debug.Log(e.ToString());
                Debug.Log("Encoding failed");
                return null;
            }

            return encoded;
        }

        static public ClientMessage Decode(Byte[] bytes) {
            ClientMessage message = null;

            try
            {
                if (DEBUG)
                {
                    Debug.Log("ClientMessage trying to decode");
                }
            
                // Parses the whole array as one protobuf message and does not skip a length
                // prefix, so the bytes must be a bare payload.
                message = Serializer.Deserialize<ClientMessage>(new MemoryStream(bytes));

                
                if (DEBUG)
                {
                    Debug.Log("ClientMessage decoded");
                }

            } catch (Exception e) {
                Debug.Log(e.ToString());
                Debug.Log("Decoding failed");
                return null;
            }
            

            return message;
        }

        /// <summary>
        /// Builds a message with no shots, which leaves makeShot null.
        /// </summary>
        static public ClientMessage PackControl(HeliControl control) {
           return PackControl(control, null);
        }

        static public ClientMessage PackControl(HeliControl control, object[] shot)
        {
            ClientMessage message = new ClientMessage();

            message.control = control;

            // A null or empty array leaves makeShot null rather than an empty array, and sessionId
            // is not set anywhere in this method.
            if (shot != null)
            {
                if (shot.Length > 0)
                {
                    // pack any shots this player has made...
                    Debug.Log("Client packing shots: " + shot.Length);
                
                    message.makeShot = new MakeShot[shot.Length];
                    for (int i = 0; i < shot.Length; ++i)
                    {
                        // Each element must be a MakeShot; otherwise the cast throws
                        // InvalidCastException, which this method does not catch.
                        message.makeShot[i] = (MakeShot) shot[i];
                    }
                }
            }

            return message;
        }

    }
}
