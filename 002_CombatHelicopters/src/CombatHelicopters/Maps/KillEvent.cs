/*
 * Handler signature that takes the victim's identity number and the killer's data.
 */
using JetBrains.Annotations;

namespace CombatHelicopters.Maps
{
    public delegate void KillEvent(int victimIdentity, [NotNull] KillerData killerData);
}
