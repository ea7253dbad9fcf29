/*
 * Protobuf message carrying an array of weapon IDs; the empty constructor lets the serializer
 * create it.
 */
using ProtoBuf;

namespace CombatHelicopters.Common
{
    [ProtoContract]
    public sealed class MakeShot
    {
        [ProtoMember(1)] public int[] weapon;

        public MakeShot()
        {
        }

        public MakeShot(int[] weaponId)
        {
            weapon = weaponId;
        }
    }
}
