// Stand-in for ExitGames.Client.Photon.Protocol: writes and reads a float in a byte array (big-endian, 4 bytes).
using System;
using System.Buffers.Binary;

namespace ExitGames.Client.Photon
{
    public static class Protocol
    {
        public static void Serialize(float value, byte[] target, ref int targetOffset)
        {
            BinaryPrimitives.WriteSingleBigEndian(target.AsSpan(targetOffset, 4), value);
            targetOffset += 4;
        }

        public static void Deserialize(out float value, byte[] source, ref int offset)
        {
            value = BinaryPrimitives.ReadSingleBigEndian(source.AsSpan(offset, 4));
            offset += 4;
        }
    }
}
