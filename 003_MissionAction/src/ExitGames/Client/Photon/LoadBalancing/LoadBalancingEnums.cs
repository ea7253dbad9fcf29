/*
 * Enums for the load-balancing client: authentication type, join mode and kind, lobby type,
 * matchmaking mode, property scope and event receivers. Each is byte-backed except JoinType, and
 * explicit numbers let them be cast to and from raw bytes.
 */
using System;

namespace ExitGames.Client.Photon.LoadBalancing
{
    public enum CustomAuthenticationType : byte
    {
        Custom = 0,
        Steam = 1,
        Facebook = 2,
        None = 255
    }

    public enum JoinMode : byte
    {
        Default = 0,
        CreateIfNotExists = 1,
        JoinOrRejoin = 2,
        RejoinOnly = 3
    }

    public enum JoinType
    {
        CreateRoom,
        JoinRoom,
        JoinRandomRoom,
        JoinOrCreateRoom
    }

    public enum LobbyType : byte
    {
        Default = 0,
        SqlLobby = 2,
        AsyncRandomLobby = 3
    }

    public enum MatchmakingMode : byte
    {
        FillRoom = 0,
        SerialMatching = 1,
        RandomMatching = 2
    }

    [Flags]
    public enum PropertyTypeFlag : byte
    {
        None = 0x00,
        Game = 0x01,
        Actor = 0x02,
        /// <summary>
        /// Its value is 0x03, so HasFlag tests for both Game and Actor succeed on it.
        /// </summary>
        GameAndActor = Game | Actor
    }

    public enum ReceiverGroup : byte
    {
        Others = 0,
        All = 1,
        MasterClient = 2
    }
}
