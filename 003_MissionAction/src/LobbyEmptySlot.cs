/*
 * Exposes a button and a no-argument callback for an empty lobby slot.
 */
using UnityEngine;
using UnityEngine.UI;

public class LobbyEmptySlot : MonoBehaviour
{
    public Button hiddenButton;    
    public CallbackWithNothing OnChooseOpposingSide;
    
    public delegate void CallbackWithNothing();
}
