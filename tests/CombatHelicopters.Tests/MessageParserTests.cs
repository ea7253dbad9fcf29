using UnityEngine;
using Xunit;

public class MessageParserTests
{
    [Fact]
    public void Vector3RoundTripsThroughProtobuf()
    {
        // 1.5, -2 and 3.25 are exact in binary, so plain float equality holds after the round
        // trip.
        var bytes = MessageParser.Serialize<PBVector3>(new Vector3(1.5f, -2f, 3.25f));
        Vector3 back = MessageParser.Deserialize<PBVector3>(bytes);
        Assert.Equal(new Vector3(1.5f, -2f, 3.25f), back);
    }

    [Fact]
    public void MalformedBytesGiveNullInsteadOfThrowing()
    {
        Assert.Null(MessageParser.Deserialize<PBVector3>(new byte[] { 0xFF, 0xFF, 0xFF }));
    }
}
