// Stand-in for ExitGames.Client.Photon.LoadBalancing.Player: an actor, its name and its custom properties.
namespace ExitGames.Client.Photon.LoadBalancing
{
    public class Player
    {
        internal Player(string name, int actorId)
        {
            Name = name;
            ID = actorId;
        }

        /// <summary>The actor number in the room; -1 until a room is joined.</summary>
        public int ID { get; internal set; }

        /// <summary>The client, while the local player is in a room: it sends the property changes to the server.</summary>
        internal LoadBalancingClient Client;

        public string Name { get; set; }

        /// <summary>The same name as Name.</summary>
        public string NickName
        {
            get { return Name; }
            set { Name = value; }
        }

        public Hashtable CustomProperties { get; } = new Hashtable();

        /// <summary>Merges the given properties into CustomProperties; a null value removes its key. In a room
        /// they go to the server, which passes them on to the others.</summary>
        public void SetCustomProperties(Hashtable propertiesToSet)
        {
            Merge(CustomProperties, propertiesToSet);
            Client?.OpSetProperties(ID, propertiesToSet);
        }

        /// <summary>Merges the changes into the properties; a null value removes its key.</summary>
        internal static void Merge(Hashtable properties, Hashtable changes)
        {
            if (changes == null) return;
            foreach (var entry in changes)
            {
                if (entry.Value == null) properties.Remove(entry.Key);
                else properties[entry.Key] = entry.Value;
            }
        }
    }
}
