/*
 * Contract for presence and joining. The Update methods publish the local player's server, battle,
 * state, helicopter with armament, and map, and the GetFriend methods read the same values back
 * for a friend identity. Invites and join requests go to an IPlatformFriend, and a connection can
 * be made by lobby identity or by secret.
 */
namespace CombatHelicopters.Enhanced.Platform
{
    public interface IPlatformRPCResolver : IPlatformSubSystem
    {
        void SendInviteToFriend(in IPlatformFriend friend);
        void RequestJoinToPlayer(in IPlatformFriend friend);
        string ResolveConnectSecret();
        void ConnectViaIdentity(in string lobbyIdentity);
        void ConnectViaSecret(in string secret);
        void UpdateServer(in string masterName);
        void UpdateBattle(in string battleName);
        void UpdateState(in string stateValue);
        /// <summary>
        /// The model name and the armament number are sent together in one update.
        /// </summary>
        void UpdateHelicopter(in string helicopterModelName, in int armamentNum);
        void UpdateMap(in string mapName);
        string GetFriendServer(in string friendIdentity);
        string GetFriendState(in string friendIdentity);
        string GetFriendHelicopterName(in string friendIdentity);
        int GetFriendHelicopterArmament(in string friendIdentity);
        string GetFriendMapName(in string friendIdentity);
        string GetFriendBattle(in string friendIdentity);
    }
}
