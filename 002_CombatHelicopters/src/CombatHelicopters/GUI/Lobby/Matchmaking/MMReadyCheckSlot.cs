/*
 * Represents one ready-check entry, where SetReadyState toggles only the ready image and leaves
 * UserID unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CombatHelicopters.GUI.Lobby.Matchmaking
{
    public sealed class MMReadyCheckSlot : MonoBehaviour
    {
        public Image ReadyImage;

        public string UserID;

        public void SetReadyState(bool activeState)
        {
            ReadyImage.enabled = activeState;
        }
    }
}
