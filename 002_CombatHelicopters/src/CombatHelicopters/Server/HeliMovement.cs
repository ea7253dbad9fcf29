/*
 * Protobuf message pairing a helicopter id with its control input and, in the three-argument
 * constructor, its position. ProtoMember numbers 1 to 3 fix the wire layout, and the empty
 * constructor lets the serializer create instances.
 */
using CombatHelicopters.Common;
using ProtoBuf;

namespace CombatHelicopters.Server
{
    [ProtoContract]
    public class HeliMovement
    {
        [ProtoMember(1)]public int id;
        [ProtoMember(2)]public HeliControl control;
        [ProtoMember(3)]public HeliPosition position;

        public HeliMovement() { }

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
