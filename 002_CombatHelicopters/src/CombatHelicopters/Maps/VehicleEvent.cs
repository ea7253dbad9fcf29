/*
 * Handler signature that takes a vehicle, annotated as never null.
 */
using JetBrains.Annotations;

namespace CombatHelicopters.Maps
{
    public delegate void VehicleEvent([NotNull] Vehicle vehicle);
}
