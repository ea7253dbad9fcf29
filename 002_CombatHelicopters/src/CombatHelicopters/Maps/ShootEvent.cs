/*
 * Handler signature that takes the data for one shot, annotated as not null.
 */
using JetBrains.Annotations;

namespace CombatHelicopters.Maps
{
    public delegate void ShootEvent([NotNull] ShootingData shootingData);
}
