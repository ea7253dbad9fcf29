/*
 * Serializable server list in which each entry gives a region, a name and an address, and Servers
 * keeps the entries in order.
 */
using System.Collections.Generic;

namespace CombatHelicopters.Enhanced
{
    [System.Serializable]
    public struct EnhancedServerReference
    {
        public string Region;

        public string Name;

        public string Address;
    }

    [System.Serializable]
    public struct EnhancedServerListCollection
    {
        public List<EnhancedServerReference> Servers;
    }
}
