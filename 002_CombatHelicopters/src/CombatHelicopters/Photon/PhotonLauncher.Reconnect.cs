using System.Collections;
using CombatHelicopters.Enhanced;
using CombatHelicopters.Enhanced.Platform;
using UnityEngine;

namespace CombatHelicopters.Photon
{
    public sealed partial class PhotonLauncher
    {
        /// <summary>
        /// Weapon codes under the names shot handling uses; the values are Constants' WEAPON_ codes.
        /// </summary>
        public const int WEAPON_NONE = Constants.WEAPON_NONE;
        public const int WEAPON_ATGM_LAUNCHER = Constants.WEAPON_MISSILE;
        public const int WEAPON_HEATSEEKER = Constants.WEAPON_IR_MISSILE;
        public const int WEAPON_MORTAR = Constants.WEAPON_MORTAR;
        public const int WEAPON_DOOR_GUNNERS = Constants.WEAPON_GUNNERS;

        /// <summary>
        /// Joins a friend's game on another master server: from the lobby or from no connection
        /// it connects to that server with the platform's certificate, waits up to 20 seconds for
        /// its lobby, and then joins the game as ExternalJoinGame does.
        /// </summary>
        public IEnumerator ReconnectToAnotherServerAndJoinGame(string serverName, string state, string battle)
        {
            var waitPeriod = new WaitForSeconds(0.2f);
            if (MasterName != serverName || !IsLobbyJoined)
            {
                if (!EnhancedServerList.GetInstance().GetServer(serverName, out string serverAddress))
                {
                    Debug.LogErrorFormat("ReconnectToAnotherServerAndJoinGame cant proceed, serverName {0} is unknown", serverName);
                    yield break;
                }
                if (!EnhancedPlatform.GetInstance().IsAuthorized)
                {
                    Debug.LogError("ReconnectToAnotherServerAndJoinGame cant proceed, the platform is not authorized");
                    yield break;
                }
                if (IsLobbyJoined)
                {
                    Disconnect(false);
                    yield return waitPeriod;
                }
                else if (!IsDisconnected)
                {
                    Debug.LogErrorFormat("ReconnectToAnotherServerAndJoinGame cant proceed, we are not in proceedable state = {0}", State);
                    yield break;
                }

                SetServerAddress(serverAddress, serverName);
                var certificate = EnhancedPlatform.GetInstance().AuthorizationCertificate;
                Starter.PhotonConnectThroughSteam(certificate.Identity, certificate.Ticket);
            }

            float maximumWait = Time.time + 20f;
            while (!IsLobbyJoined)
            {
                if (Time.time >= maximumWait)
                {
                    Debug.LogError("ReconnectToAnotherServerAndJoinGame cant finish, we waited and couldnt connect to server");
                    yield break;
                }
                yield return waitPeriod;
            }
            yield return waitPeriod;
            ExternalJoinGame(state, battle);
        }
    }
}
