/*
 * Holds the scene references for one participant row in the team results: avatar, name, rank
 * badge, per-helicopter slot lists indexed together, and Steam action buttons.
 */
using System.Collections.Generic;
using Steamworks;
using UnityEngine;
using UnityEngine.UI;

public class BattleParticipantGUI : MonoBehaviour
{
    public Image avatar;
    public Text name;
    public AwardView rank;
    public List<GameObject> helicopters;
    public List<Image> helicopterImages;
    public List<Text> helicopterSorties;
    public List<Tooltip> helicopterTooltips;
    public Button steamFriendButton;
    public Button steamProfileButton;
    public Button steamMessageButton;
    public Button hiddenButton;
}
