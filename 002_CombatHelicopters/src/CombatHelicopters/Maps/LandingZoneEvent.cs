/*
 * Handler signature that takes a landing zone, annotated as never null.
 */
using JetBrains.Annotations;

namespace CombatHelicopters.Maps
{
    public delegate void LandingZoneEvent([NotNull] LandingZone landingZone);
}
