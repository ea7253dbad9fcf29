/*
 * Empty MonoBehaviour component with no fields or behavior of its own.
 */
using CombatHelicopters;
using UnityEngine;
public class AudioListenerController : MonoBehaviour
{
}
