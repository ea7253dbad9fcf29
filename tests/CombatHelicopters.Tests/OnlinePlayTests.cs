using CombatHelicopters.Enhanced.Platform;
using Xunit;

/// <summary>Online play against the server stand-in: rooms, pregames, parties, friends, chat and battles.</summary>
[Collection("Engine")]
public class OnlinePlayTests
{
    [Fact]
    public void AJoinSecretCarriesTheServerNameTheStateAndTheBattleOnlyWhenThereIsOne()
    {
        Assert.True(SteamRPCHelper.BuildConnectString("Local", "lobby", "PG1_2", out var secret));
        Assert.True(SteamRPCHelper.DecodeConnectSecret(secret, out var server, out var state, out var battle));
        Assert.Equal(("Local", "lobby", "PG1_2"), (server, state, battle));

        Assert.True(SteamRPCHelper.BuildConnectString("Local", "hangar", "", out secret));
        Assert.Equal("Local:hangar", SteamRPCHelper.Base64Decode(secret));
        Assert.False(SteamRPCHelper.BuildConnectString("", "lobby", "PG1_2", out secret));
        // A name holding the address's ':' splits into too many parts.
        Assert.False(SteamRPCHelper.DecodeConnectSecret(SteamRPCHelper.Base64Encode("127.0.0.1:5055:lobby:PG1_2"), out server, out _, out _));
    }
}
