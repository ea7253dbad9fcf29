/*
 * Handler signature that takes the turret that changed, annotated as not null.
 */
using JetBrains.Annotations;

namespace CombatHelicopters.Maps
{
    public delegate void TurretWasChangedEvent([NotNull] DynamicTurret turret);
}
