/*
 * Holds Inspector references for one friend row: four buttons, three texts, an avatar and an
 * update time.
 */
using UnityEngine;
using UnityEngine.UI;

public class SteamFriendEntryGUI : MonoBehaviour
{
	public Button actionButton;
	public Button inviteButton;
	public Button declineButton;
	public Button hiddenButton;

	public Text actionText;
	public Text nameText;
	public Text statusText;

	public Image avatarImage;
	public float lastTimeUpdated;
}
