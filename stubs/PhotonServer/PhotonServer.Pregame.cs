// Stand-in for the game's Photon server (stubs/PhotonServer): pregames. A peer creates one (becoming its boss) or joins
// one on a side with a free slot (joining again changes side), leaves it, and the boss configures, kicks and starts it;
// members choose helicopters. The lobby gets each pregame's listing, the members its details and their changes.
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using Photon.LoadBalancing.GameCommon.DataClasses;
using ServerCommon.Operations;
using GameEventCode = ServerCommon.Events.EventCode;

namespace GameServer
{
    public sealed partial class PhotonServer
    {
        /// <summary>The pregame keys of the pregame events: the pregame's name, its details, a member's identity and profile.</summary>
        private const byte PregameName = 196, PregameData = 197, MemberId = 195, MemberProfile = 194;

        /// <summary>The pregames by name.</summary>
        public Dictionary<string, Pregame> Pregames { get; } = new Dictionary<string, Pregame>();

        public Pregame PregameOf(ServerPeer peer)
        {
            return Pregames.Values.FirstOrDefault(p => p.Members.Contains(peer));
        }

        /// <summary>Creates the pregame (1 name, 2 settings, 3 side, 4 nickname) with the peer as its boss; answers with its name.</summary>
        [Operation(OperationCode.CreatePregame)]
        private OperationResponse CreatePregame(ServerPeer peer, Dictionary<byte, object> parameters)
        {
            var name = (string)parameters[1];
            if (Pregames.ContainsKey(name)) return Refuse("A pregame " + name + " exists.");
            LeavePregame(peer);
            var pregame = new Pregame(name, (Hashtable)parameters[2], peer.Account.Identity);
            Pregames.Add(name, pregame);
            (((int)parameters[3]) == 1 ? pregame.Team1 : pregame.Team2).Add(peer);
            Answer(peer, OperationCode.CreatePregame, Ok(new Dictionary<byte, object> { { 1, name } }));
            PregameChanged(pregame);
            return null;
        }

        /// <summary>Joins the pregame (1 name, 2 side, 3 nickname) if the side has a slot and the peer was not kicked; a member changes side.</summary>
        [Operation(OperationCode.JoinPregame)]
        private OperationResponse JoinPregame(ServerPeer peer, Dictionary<byte, object> parameters)
        {
            var name = (string)parameters[1];
            var side = (int)parameters[2];
            if (!Pregames.TryGetValue(name, out var pregame)) return Refuse("No pregame " + name + ".");
            if (pregame.KickList.Any(ending => peer.Account.Identity.EndsWith(ending.ToString()))) return Refuse("Kicked from " + name + ".");
            if (!pregame.HasSlot(side, peer)) return Refuse("No slot on side " + side + ".");
            if (PregameOf(peer) != pregame) LeavePregame(peer);
            pregame.Team1.Remove(peer);
            pregame.Team2.Remove(peer);
            (side == 1 ? pregame.Team1 : pregame.Team2).Add(peer);
            Answer(peer, OperationCode.JoinPregame, Ok(new Dictionary<byte, object> { { 1, name } }));
            PregameChanged(pregame);
            return null;
        }

        [Operation(OperationCode.LeavePregame)]
        private OperationResponse LeavePregameOperation(ServerPeer peer, Dictionary<byte, object> parameters)
        {
            LeavePregame(peer);
            return Ok();
        }

        /// <summary>A member's action (1 the action's table): the boss kicks, starts or configures; any member chooses helicopters.</summary>
        [Operation(OperationCode.PregameAction)]
        private OperationResponse PregameAction(ServerPeer peer, Dictionary<byte, object> parameters)
        {
            var pregame = PregameOf(peer);
            if (pregame == null) return Refuse("Not in a pregame.");
            var action = (Hashtable)parameters[1];
            var code = (PregameOperationCode)(short)action[(short)PregameMutatedSetting.OperationCode];
            var isBoss = pregame.BossId == peer.Account.Identity;
            switch (code)
            {
                case PregameOperationCode.UpdateHelicopters:
                    pregame.Helicopters[peer] = (string[])action[(short)PregameMutatedSetting.HelicoptersList];
                    SendToPregame(pregame, GameEventCode.PregameDetailsProfileUpdate,
                        new Dictionary<byte, object> { { PregameName, pregame.Name }, { MemberId, peer.Account.Identity }, { MemberProfile, pregame.Profile(peer) } });
                    return Ok();
                case PregameOperationCode.UpdateSettings when isBoss:
                    pregame.Settings = (Hashtable)action[(short)PregameMutatedSetting.WholeSettings];
                    PregameChanged(pregame);
                    return Ok();
                case PregameOperationCode.PlayerKick when isBoss:
                {
                    var kicked = pregame.Members.FirstOrDefault(p => p.Account.Identity == (string)action[(short)PregameMutatedSetting.PlayerId]);
                    if (kicked == null || kicked == peer) return Refuse("No such member to kick.");
                    SendToPregame(pregame, GameEventCode.PregameKick, new Dictionary<byte, object> { { PregameName, pregame.Name }, { MemberId, kicked.Account.Identity } });
                    pregame.KickList.Add((int)(ulong.Parse(kicked.Account.Identity) % 1000000000));
                    LeavePregame(kicked);
                    return Ok();
                }
                case PregameOperationCode.StartGame when isBoss:
                    SendToPregame(pregame, GameEventCode.PregameStart, new Dictionary<byte, object> { { PregameName, pregame.Name } });
                    RemovePregame(pregame);
                    return Ok();
            }
            return Refuse("Only the boss may " + code + ".");
        }

        /// <summary>The peer leaves its pregame, if any; the next member becomes boss, and an empty pregame ends.</summary>
        private void LeavePregame(ServerPeer peer)
        {
            var pregame = PregameOf(peer);
            if (pregame == null) return;
            pregame.Team1.Remove(peer);
            pregame.Team2.Remove(peer);
            pregame.Helicopters.Remove(peer);
            if (!pregame.Members.Any())
            {
                RemovePregame(pregame);
                return;
            }
            if (pregame.BossId == peer.Account.Identity) pregame.BossId = pregame.Members.First().Account.Identity;
            PregameChanged(pregame);
        }

        private void RemovePregame(Pregame pregame)
        {
            Pregames.Remove(pregame.Name);
            Lobby.Pregames.Remove(pregame.Name);
            SendToLobby(GameEventCode.PregameListUpdate, new Dictionary<byte, object>
            {
                { ParameterCode.GameList, new Hashtable { [pregame.Name] = new Hashtable { [(short)PregamePublicField.REMOVED] = true } } }
            });
        }

        /// <summary>The members get the pregame's details, then the lobby its new listing.</summary>
        private void PregameChanged(Pregame pregame)
        {
            SendToPregame(pregame, GameEventCode.PregameDetails, new Dictionary<byte, object> { { PregameName, pregame.Name }, { PregameData, pregame.Details() } });
            Lobby.Pregames[pregame.Name] = pregame.Listing();
            SendToLobby(GameEventCode.PregameListUpdate, new Dictionary<byte, object> { { ParameterCode.GameList, new Hashtable { [pregame.Name] = pregame.Listing() } } });
        }

        private static void SendToPregame(Pregame pregame, GameEventCode code, Dictionary<byte, object> parameters)
        {
            foreach (var member in pregame.Members.ToList()) member.Send((byte)code, parameters);
        }

        private void SendToLobby(GameEventCode code, Dictionary<byte, object> parameters)
        {
            foreach (var member in Lobby.Members) member.Send((byte)code, parameters);
        }

        /// <summary>Sends an answer ahead of the events that follow it.</summary>
        private static void Answer(ServerPeer peer, OperationCode code, OperationResponse response)
        {
            response.OperationCode = (byte)code;
            peer.Send(response);
        }
    }
}
