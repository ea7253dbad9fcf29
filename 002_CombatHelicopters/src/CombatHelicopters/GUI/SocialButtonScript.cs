/*
 * Hands buttonLink to EnhancedGUIOpenExternalURL.TryToAskToOpenURL whenever OpenLinkURL runs.
 */
using CombatHelicopters.Enhanced.GUI.Lobby;
using CombatHelicopters.GUI;
using UnityEngine;

namespace CombatHelicopters.GUI
{
public class SocialButtonScript : MonoBehaviour
{
  public string buttonLink;

  public void OpenLinkURL()
  {
    EnhancedGUIOpenExternalURL.TryToAskToOpenURL(buttonLink);
  }
}
}
