// Stand-in for ExitGames.Client.Photon.LoadBalancing.RoomOptions, RaiseEventOptions, TypedLobby and AuthenticationValues:
// the settings given along with an operation, held as set.
using System;

namespace ExitGames.Client.Photon.LoadBalancing
{
    public class RoomOptions
    {
        public bool IsVisible { get; set; } = true;
        public bool IsOpen { get; set; } = true;
        public byte MaxPlayers;
        public Hashtable CustomRoomProperties;
        public string[] CustomRoomPropertiesForLobby = Array.Empty<string>();
    }

    public class RaiseEventOptions
    {
        public EventCaching CachingOption;
        public ReceiverGroup Receivers;
        public int[] TargetActors;
    }

    /// <summary>The lobby a room is listed in; callers only pass null (the default lobby).</summary>
    public class TypedLobby
    {
    }

    public class AuthenticationValues
    {
        public AuthenticationValues(string userId)
        {
            UserId = userId;
        }

        /// <summary>The identity the client signs in as.</summary>
        public string UserId { get; }

        public CustomAuthenticationType AuthType { get; set; } = CustomAuthenticationType.None;

        public string AuthGetParameters { get; set; }
    }
}
