/*
 * Plays the default toggle click through EnhancedAudio on every pointer click on this object; the
 * EnhancedAudio instance comes from GetInstance.
 */
#region

using JEM.Unity.Common;
using CombatHelicopters.HUD;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

#endregion

namespace CombatHelicopters.Enhanced.Audio
{
    [DisallowMultipleComponent]
    public sealed class EnhancedAudioToggle : MonoBehaviour, IPointerClickHandler
    {
        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            EnhancedAudio.PlayUI(JEMSingletonBehaviour<EnhancedAudio>.GetInstance().UIToggleClickDefault);
        }
    }
}
