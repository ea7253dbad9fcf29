/*
 * Handler signature that takes the local Photon helicopter, annotated as not null.
 */
using JetBrains.Annotations;

namespace CombatHelicopters.Maps
{
    public delegate void PhotonLocalHelicopterEvent([NotNull] PhotonLocalHelicopter localHelicopter);
}
