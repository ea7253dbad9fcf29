/*
 * Handler signature that takes the cargo that changed, annotated as not null.
 */
using JetBrains.Annotations;

namespace CombatHelicopters.Maps
{
    public delegate void CargoChangedEvent([NotNull] CargoBehaviour cargo);
}
