/*
 * A lobby slot that holds a hidden button and a parameterless callback for choosing the opposing
 * side.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CombatHelicopters.GUI.Lobby.Pregame
{
    public class LobbyEmptySlot : MonoBehaviour
    {
        public delegate void CallbackWithNothing();

        public Button hiddenButton;
        public CallbackWithNothing OnChooseOpposingSide;
    }
}
