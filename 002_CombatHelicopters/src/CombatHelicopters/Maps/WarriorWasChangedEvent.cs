/*
 * Handler signature that takes the warrior controller that changed, annotated as not null.
 */
using JetBrains.Annotations;

namespace CombatHelicopters.Maps
{
    public delegate void WarriorWasChangedEvent([NotNull] WarriorController warrior);
}
