/*
 * Shows at most one of three class icons for a helicopter's combat class by first turning off
 * every assigned icon and then turning on the one that matches.
 */
using System;
using CombatHelicopters.HUD;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace CombatHelicopters.Enhanced.GUI
{
    public sealed class GUIInfoProviderHelicopterType : MonoBehaviour
    {
        [FormerlySerializedAs("ImageRecon")]
        public Image imageRecon;

        [FormerlySerializedAs("ImageAttack")]
        public Image imageAttack;

        [FormerlySerializedAs("ImageTransport")]
        public Image imageTransport;

        /// <summary>
        /// Unassigned images are skipped, so a missing icon just leaves nothing visible. None
        /// leaves all three hidden, and Transport uses the transport image, for example.
        /// </summary>
        public void SetType(in EnhancedHelicopterCombatClass helicopterType)
        {
            if (imageRecon != null)
            {
                imageRecon.enabled = false;
            }

            if (imageAttack != null)
            {
                imageAttack.enabled = false;
            }

            if (imageTransport != null)
            {
                imageTransport.enabled = false;
            }

            switch (helicopterType)
            {
                case EnhancedHelicopterCombatClass.None:
                    break;

                case EnhancedHelicopterCombatClass.Reconnaissance:
                    if (imageRecon != null)
                    {
                        imageRecon.enabled = true;
                    }
                    break;

                case EnhancedHelicopterCombatClass.Transport:
                    if (imageTransport != null)
                    {
                        imageTransport.enabled = true;
                    }
                    break;

                case EnhancedHelicopterCombatClass.Attack:
                    if (imageAttack != null)
                    {
                        imageAttack.enabled = true;
                    }
                    break;

                // A value outside the four listed classes throws, after all the icons have already
                // been hidden.
                default:
                    throw new ArgumentOutOfRangeException(nameof(helicopterType), helicopterType, null);
            }
        }
    }
}
