// Stand-in for the game's Photon server (stubs/PhotonServer): party matchmaking. The client sends its requests as
// operations under the matchmaking event codes, and the server answers with events under the same codes, keyed as the
// game's Matchmaking reads them (ByteParameterCode). A party has an owner and up to five members and a chat; its owner
// queues it; once the queued parties hold a match's players (the first map of MatchMaps, by its maximum size), they get a
// ready check, and when all accept, the match's map, mode and room name. Each member gets each member's slot (PartyIdentity).
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.LoadBalancing.GameCommon.DataClasses;
using ServerCommon.Events;

namespace GameServer
{
    public sealed class Party
    {
        public Party(int id, ServerPeer owner)
        {
            Id = id;
            Owner = owner;
            Members.Add(owner);
        }

        public int Id { get; }

        public ServerPeer Owner { get; set; }

        public List<ServerPeer> Members { get; } = new List<ServerPeer>();
    }

    public sealed partial class PhotonServer
    {
        public const int PartySize = 5;

        /// <summary>The ready check's time-out sent to the clients, in milliseconds.</summary>
        public const int ReadyCheckTimeout = 15000;

        private const byte Error = (byte)ByteParameterCode.PartyIdentity, Text = (byte)ByteParameterCode.String, UserId = (byte)ByteParameterCode.OwnerId;

        private int lastPartyId, lastMatch;

        public List<Party> Parties { get; } = new List<Party>();

        /// <summary>The queued parties, in the order they entered.</summary>
        public List<Party> Queue { get; } = new List<Party>();

        /// <summary>The matches the queue plays, as pregame listings (map, mode, generation, maximum size, PvP or co-op settings).</summary>
        public List<Hashtable> MatchMaps { get; } = new List<Hashtable>();

        /// <summary>The players of the ready check under way and whether each accepted (null: no answer yet).</summary>
        public Dictionary<ServerPeer, bool?> ReadyCheck { get; } = new Dictionary<ServerPeer, bool?>();

        public Party PartyOf(ServerPeer peer)
        {
            return Parties.FirstOrDefault(p => p.Members.Contains(peer));
        }

        [Operation((byte)EventCode.MatchMakingCreateParty)]
        private OperationResponse CreateParty(ServerPeer peer, Dictionary<byte, object> parameters)
        {
            if (PartyOf(peer) != null) return PartyEvent(peer, EventCode.MatchMakingCreateParty, Error, (byte)1);
            var party = new Party(++lastPartyId, peer);
            Parties.Add(party);
            PartyEvent(peer, EventCode.MatchMakingCreateParty, Error, (byte)0);
            SendParty(peer, party);
            peer.Send((byte)EventCode.MatchMakingPartyPlayerReceived, new Dictionary<byte, object> { { UserId, peer.Account.Identity }, { Error, 0 }, { Text, true } });
            return Ok();
        }

        /// <summary>Joins the party (PartyIdentity): the joiner gets the party and its members, itself included, the members the joiner.</summary>
        [Operation((byte)EventCode.MatchMakingJoinParty)]
        private OperationResponse JoinParty(ServerPeer peer, Dictionary<byte, object> parameters)
        {
            var party = Parties.FirstOrDefault(p => p.Id == (int)parameters[Error]);
            if (party == null || party.Members.Count >= PartySize || PartyOf(peer) != null || Queue.Contains(party))
                return PartyEvent(peer, EventCode.MatchMakingJoinParty, Error, (byte)1);
            party.Members.Add(peer);
            PartyEvent(peer, EventCode.MatchMakingJoinParty, Error, (byte)0);
            SendParty(peer, party);
            for (int slot = 0; slot < party.Members.Count; slot++)
            {
                var member = party.Members[slot];
                var about = new Dictionary<byte, object> { { UserId, member.Account.Identity }, { Error, slot }, { Text, true } };
                if (member == peer) foreach (var other in party.Members) other.Send((byte)EventCode.MatchMakingPartyPlayerReceived, about);
                else peer.Send((byte)EventCode.MatchMakingPartyPlayerReceived, about);
            }
            return Ok();
        }

        [Operation((byte)EventCode.MatchMakingLeaveParty)]
        private OperationResponse LeaveParty(ServerPeer peer, Dictionary<byte, object> parameters)
        {
            if (PartyOf(peer) == null) return PartyEvent(peer, EventCode.MatchMakingLeaveParty, Error, (byte)1);
            PartyEvent(peer, EventCode.MatchMakingLeaveParty, Error, (byte)0);
            LeaveParty(peer);
            return Ok();
        }

        [Operation((byte)EventCode.MatchMakingPartyChatMessage)]
        private OperationResponse PartyChat(ServerPeer peer, Dictionary<byte, object> parameters)
        {
            var party = PartyOf(peer);
            if (party == null) return Refuse("Not in a party.");
            foreach (var member in party.Members) member.Send((byte)EventCode.MatchMakingPartyChatMessage, new Dictionary<byte, object> { { Text, parameters[Text] } });
            return Ok();
        }

        /// <summary>The owner queues the party; a match is looked for.</summary>
        [Operation((byte)EventCode.MatchMakingEnqueue)]
        private OperationResponse Enqueue(ServerPeer peer, Dictionary<byte, object> parameters)
        {
            var party = PartyOf(peer);
            if (party == null || party.Owner != peer || Queue.Contains(party)) return Refuse("Only a party's owner queues it, once.");
            Queue.Add(party);
            foreach (var member in party.Members) member.Send((byte)EventCode.MatchMakingEnqueue, new Dictionary<byte, object>());
            TryMatch();
            return Ok();
        }

        [Operation((byte)EventCode.MatchMakingDequeue)]
        private OperationResponse Dequeue(ServerPeer peer, Dictionary<byte, object> parameters)
        {
            var party = PartyOf(peer);
            if (party == null || !Queue.Contains(party)) return Refuse("Not queued.");
            Dequeue(party);
            return Ok();
        }

        /// <summary>A player of the ready check answers (String: accepted); every player of the check learns it.</summary>
        [Operation((byte)EventCode.MatchMakingReadyCheckPeerAction)]
        private OperationResponse ReadyCheckResponse(ServerPeer peer, Dictionary<byte, object> parameters)
        {
            if (!ReadyCheck.ContainsKey(peer)) return Refuse("No ready check.");
            var accepted = (bool)parameters[Text];
            ReadyCheck[peer] = accepted;
            foreach (var player in ReadyCheck.Keys.ToList())
                player.Send((byte)EventCode.MatchMakingReadyCheckPeerAction, new Dictionary<byte, object> { { UserId, peer.Account.Identity }, { Error, accepted } });
            if (!accepted) EndReadyCheck(false);
            else if (ReadyCheck.Values.All(a => a == true)) EndReadyCheck(true);
            return Ok();
        }

        /// <summary>Once the queue holds the first match's players, they get a ready check (PartyIdentity 0: on, String: time-out).</summary>
        private void TryMatch()
        {
            if (ReadyCheck.Count > 0 || MatchMaps.Count == 0) return;
            var size = (int)MatchMaps[0][(short)PregamePublicField.MAX_SIZE];
            if (Queue.Sum(p => p.Members.Count) < size) return;
            foreach (var player in Queue.SelectMany(p => p.Members).Take(size))
            {
                ReadyCheck.Add(player, null);
                player.Send((byte)EventCode.MatchMakingReadyCheck, new Dictionary<byte, object> { { Error, 0 }, { Text, ReadyCheckTimeout } });
            }
        }

        /// <summary>
        /// All accepted: the players get the match's map and mode, then its room (GameID not 0, Response its name, and the
        /// match's pregame keys), and their parties leave the queue. A refusal ends the check (PartyIdentity 1) and the
        /// refusing player's party leaves the queue.
        /// </summary>
        private void EndReadyCheck(bool accepted)
        {
            var players = ReadyCheck.Keys.ToList();
            var refusing = ReadyCheck.Where(a => a.Value == false).Select(a => PartyOf(a.Key)).ToList();
            ReadyCheck.Clear();
            if (!accepted)
            {
                foreach (var player in players) player.Send((byte)EventCode.MatchMakingReadyCheck, new Dictionary<byte, object> { { Error, 1 } });
                foreach (var party in refusing) Dequeue(party);
                return;
            }
            var match = MatchMaps[0];
            var room = "MM" + ++lastMatch;
            var begin = new Dictionary<byte, object>
            {
                { (byte)ByteParameterCode.Map, match[(short)PregamePublicField.MAP] },
                { (byte)ByteParameterCode.Mode, match[(short)PregamePublicField.MODE] },
                { (byte)ByteParameterCode.GameID, 0 }
            };
            var end = new Dictionary<byte, object> { { (byte)ByteParameterCode.GameID, lastMatch }, { (byte)ByteParameterCode.Response, room } };
            foreach (var entry in match) end[(byte)(short)entry.Key] = entry.Value;
            foreach (var party in Queue.Where(p => p.Members.Any(players.Contains)).ToList()) Queue.Remove(party);
            foreach (var player in players)
            {
                player.Send((byte)EventCode.MatchMakingReadyBegin, begin);
                player.Send((byte)EventCode.MatchMakingReadyEnd, end);
            }
        }

        private void Dequeue(Party party)
        {
            Queue.Remove(party);
            foreach (var member in party.Members) member.Send((byte)EventCode.MatchMakingDequeue, new Dictionary<byte, object>());
        }

        /// <summary>The peer leaves its party: the others learn it; the next member owns the party, and an empty one ends.</summary>
        private void LeaveParty(ServerPeer peer)
        {
            var party = PartyOf(peer);
            if (party == null) return;
            if (Queue.Contains(party)) Dequeue(party);
            party.Members.Remove(peer);
            foreach (var member in party.Members) member.Send((byte)EventCode.MatchMakingPartyPlayerLost, new Dictionary<byte, object> { { UserId, peer.Account.Identity } });
            if (party.Members.Count == 0) Parties.Remove(party);
            else if (party.Owner == peer) party.Owner = party.Members[0];
        }

        /// <summary>The party as its members get it: the owner and whether the owner is connected.</summary>
        private void SendParty(ServerPeer peer, Party party)
        {
            peer.Send((byte)EventCode.MatchMakingReceiveParty, new Dictionary<byte, object> { { UserId, party.Owner.Account.Identity }, { Text, Peers.Contains(party.Owner) } });
        }

        private static OperationResponse PartyEvent(ServerPeer peer, EventCode code, byte key, object value)
        {
            peer.Send((byte)code, new Dictionary<byte, object> { { key, value } });
            return Ok();
        }
    }
}
