/*
 * Handler signature that takes a Unity Transform, annotated as never null.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace CombatHelicopters.Maps
{
    public delegate void TransformEvent([NotNull] Transform t);
}
