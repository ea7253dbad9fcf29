/*
 * Declares a component with no fields or methods of its own.
 */
using Beebyte.Obfuscator;
using UnityEngine;

[SkipRename]
public class BoundsDrawer : MonoBehaviour
{
}
