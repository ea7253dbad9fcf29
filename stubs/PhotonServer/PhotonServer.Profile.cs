// Stand-in for the game's Photon server (stubs/PhotonServer): the lobby's profile operations (the player's profile,
// research, favourite awards, helmets) and the player data and match results a room's players send.
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using ServerCommon.DataClasses;
using ServerCommon.Operations;
using GameEventCode = ServerCommon.Events.EventCode;

namespace GameServer
{
    public sealed partial class PhotonServer
    {
        /// <summary>A profile (parameter 0): the own one for "", another known identity's otherwise.</summary>
        [Operation(OperationCode.LobbyGetUserProfile)]
        private OperationResponse GetUserProfile(ServerPeer peer, Dictionary<byte, object> parameters)
        {
            var identity = parameters.TryGetValue(0, out var asked) ? asked as string : "";
            var account = string.IsNullOrEmpty(identity) ? peer.Account : Accounts.GetValueOrDefault(identity);
            return account == null ? Refuse("No profile for " + identity + ".") : Ok(new Dictionary<byte, object> { { 0, account.ProfileJson() } });
        }

        /// <summary>The tech tree the server sells from (parameter 0, as JSON).</summary>
        [Operation(OperationCode.LobbyGetProgressItemsTree)]
        private OperationResponse GetProgressItemsTree(ServerPeer peer, Dictionary<byte, object> parameters)
        {
            return Ok(new Dictionary<byte, object> { { 0, techTreeJson } });
        }

        /// <summary>
        /// Research of a tech tree item (parameter 0): one not yet owned, not blocked, whose conditions are met and whose
        /// cost the points cover is bought, its cost taken from the points. A paint of a DLC is not sold, as the DLC's
        /// ownership cannot be checked here. The answer holds the profile (parameter 0) either way.
        /// </summary>
        [Operation(OperationCode.LobbyBuyProgressItem)]
        private OperationResponse BuyProgressItem(ServerPeer peer, Dictionary<byte, object> parameters)
        {
            var account = peer.Account;
            var id = (int)parameters[0];
            var item = FindItem(id);
            string refusal = null;
            if (item == null) refusal = "No item " + id + " in the tech tree.";
            else if (item.Cost == 0 || account.ProgressItems.Contains(id)) refusal = "Item " + id + " is owned already.";
            else if (item is TechTreePaintScheme paint && paint.DLC != 0) refusal = "Paint " + id + " comes with a DLC.";
            else if (!TechTree.IsResearchable(item, account.Points, account.ProgressItems)) refusal = "Item " + id + " cannot be researched: it costs " + item.Cost + ", " + account.Points + " points held, or its conditions are not met.";
            if (refusal == null)
            {
                account.Points -= item.Cost;
                account.ProgressItems.Add(id);
            }
            var profile = new Dictionary<byte, object> { { 0, account.ProfileJson() } };
            return refusal == null ? Ok(profile) : Refuse(refusal, profile);
        }

        /// <summary>The favourite awards (parameter 0, their ids), all of them awards the player holds; answered with the profile.</summary>
        [Operation(OperationCode.LobbyFavouriteAwards)]
        private OperationResponse FavouriteAwards(ServerPeer peer, Dictionary<byte, object> parameters)
        {
            var account = peer.Account;
            var ids = (int[])parameters[0];
            var missing = ids.Where(id => account.Awards.All(a => a.Id != id)).ToList();
            if (missing.Count == 0) account.FavouriteAwards = ids.Distinct().ToList();
            var profile = new Dictionary<byte, object> { { 0, account.ProfileJson() } };
            return missing.Count == 0 ? Ok(profile) : Refuse("Awards not held: " + string.Join(", ", missing), profile);
        }

        /// <summary>
        /// Equips the helmets (parameter 0, JSON of one per team slot). Models and patches are Steam items whose ownership
        /// cannot be checked here, so a helmet naming one has that part refused and left off; flags are kept. Answered
        /// with the profile (0) and each slot's result (1).
        /// </summary>
        [Operation(OperationCode.LobbyEquipHelmets)]
        private OperationResponse EquipHelmets(ServerPeer peer, Dictionary<byte, object> parameters)
        {
            var results = new List<HelmetEquipResult>();
            var equipped = new List<DatabaseHelmet>();
            foreach (var helmet in DatabaseHelmet.FromJsonList((string)parameters[0]))
            {
                var result = new HelmetEquipResult { Team = helmet.Team, ModelIsWrong = !string.IsNullOrEmpty(helmet.ModelID), PatchIsWrong = !string.IsNullOrEmpty(helmet.PatchID) };
                results.Add(result);
                equipped.Add(new DatabaseHelmet { Team = helmet.Team, ModelID = "", PatchID = "", FlagID = helmet.FlagID ?? "" });
            }
            peer.Account.Helmets = equipped;
            return Ok(new Dictionary<byte, object> { { 0, peer.Account.ProfileJson() }, { 1, HelmetEquipResult.GetJson(results) } });
        }

        /// <summary>
        /// A player's data (parameter 245: "s" its steam id, "t" its team), kept on its peer; the players of its room (or
        /// it alone) are sent their profiles, by actor number (GameProfilesUpdate).
        /// </summary>
        [Operation((byte)LobbyOperationCode.GetPlayersProfiles)]
        private OperationResponse GetPlayersProfiles(ServerPeer peer, Dictionary<byte, object> parameters)
        {
            foreach (var entry in (Hashtable)parameters[ParameterCode.Data]) peer.Properties[entry.Key] = entry.Value;
            var players = RoomPlayers(peer);
            var profiles = new Hashtable();
            foreach (var player in players) profiles[player.ActorNr] = player.Account.ProfileJson();
            foreach (var player in players) player.Send((byte)GameEventCode.GameProfilesUpdate, new Dictionary<byte, object> { { 0, profiles } });
            return Ok();
        }

        /// <summary>A match's results (parameter 245): every player of the sender's room (or the sender alone) played a game, won if its team won.</summary>
        [Operation((byte)LobbyOperationCode.MatchFinishedResults)]
        private OperationResponse MatchFinishedResults(ServerPeer peer, Dictionary<byte, object> parameters)
        {
            var results = MatchResults.FromHashtable((Hashtable)parameters[ParameterCode.Data]);
            foreach (var player in RoomPlayers(peer))
            {
                player.Account.GamesPlayed++;
                if (player.Properties["t"] is int team && team == (int)results.WinnerTeam) player.Account.GamesWon++;
            }
            return Ok();
        }

        /// <summary>The signed-in players of the peer's room, or the peer alone outside rooms.</summary>
        private List<ServerPeer> RoomPlayers(ServerPeer peer)
        {
            var room = Lobby.Rooms.Values.FirstOrDefault(r => r.Players.Contains(peer));
            return room == null ? new List<ServerPeer> { peer } : room.Players.Where(p => p.Account != null).ToList();
        }

        /// <summary>A tech tree item by id (helicopter, variant, flares, door gunner or paint), or null.</summary>
        private TechTreePiece FindItem(int id)
        {
            foreach (var helicopter in TechTree.Tree.NationalTrees.SelectMany(t => t.TechTree))
            {
                var parts = new TechTreePiece[] { helicopter, helicopter.Flares }
                    .Concat(helicopter.Variants ?? new List<TechTreeHelicopterVariant>())
                    .Concat(helicopter.Gunners ?? new List<TechTreeDoorgunnerVariant>())
                    .Concat(helicopter.PaintOptions ?? new List<TechTreePaintScheme>());
                var item = parts.FirstOrDefault(p => p != null && p.Id == id);
                if (item != null) return item;
            }
            return null;
        }
    }
}
