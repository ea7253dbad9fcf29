/*
 * Handler signature that takes a not-null helicopter and its team.
 */
using JetBrains.Annotations;

namespace CombatHelicopters.Maps
{
    public delegate void HelicopterEvent([NotNull] PhotonHelicopterBase helicopter,
        CombatHelicopters.Common.EnhancedNationTeam team);
}
