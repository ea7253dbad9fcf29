/*
 * Declares the LockingHUD component with a public DrawLocking method that takes no arguments.
 */
using CombatHelicopters.Common;
using JEM.Unity.Common;
using UnityEngine;

namespace CombatHelicopters.HUD
{
    
    public class LockingHUD : MonoBehaviour
    {
        public void DrawLocking()
        {

        }
    }
}
