/*
 * Holds the friend list panel, the per-friend row references, an invite/join mode flag, and a
 * static handle to the active component. GetFlippedTexture passes an image index to
 * GetSteamImageAsTexture2D and flips the result with FlipTexture, passing null through.
 */
#region

using CombatHelicopters.HUD;
using JetBrains.Annotations;
using Steamworks;
using System;
using UnityEngine;
using UnityEngine.UI;

#endregion

namespace CombatHelicopters.GUI.Lobby.SteamFriends
{
    /// <summary>
    /// Field holder for one friend row in the list.
    /// </summary>
    [DisallowMultipleComponent]
    public class SteamFriendEntryGUI : MonoBehaviour
    {
        public Button actionButton, inviteButton, declineButton, hiddenButton;
        public Text actionText, nameText, statusText;
        public Image avatarImage;
        public float lastTimeUpdated;
    }

    [DisallowMultipleComponent]
    public class SteamFriendsGUI : MonoBehaviour
    {
        public GameObject contentRoot;
        public Transform friendListRoot;
        public GameObject friendPrefab;
        private const int HELIBORNE_ID = 480;
        public string colorHexIngame = "94B732";

        public string colorHexElsewhere = "5FA3C1";
        private float updateCooldown = 3;
        /// <summary>
        /// Toggled only by SwitchToInviteMode and SwitchToJoinMode.
        /// </summary>
        private bool inviteMode;
        /// <summary>
        /// Set in Awake and set to null in any instance's OnDestroy.
        /// </summary>
        public static SteamFriendsGUI Instance;

        public void Show()
        {
            contentRoot.SetActive(true);
        }

        public void Hide()
        {
            contentRoot.SetActive(false);
        }

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            Instance = null;
        }

        /// <summary>
        /// Removes any child rows already under friendListRoot when the component starts.
        /// </summary>
        private void Start()
        {
            for (int i = friendListRoot.childCount - 1; i >= 0; i--)
                Destroy(friendListRoot.GetChild(i).gameObject);
        }

        public void SwitchToInviteMode()
        {
            inviteMode = true;
        }

        public void SwitchToJoinMode()
        {
            inviteMode = false;
        }

        /// <summary>
        /// Returns null for any index, so GetFlippedTexture does too.
        /// </summary>
        [CanBeNull]
        public static Texture2D GetSteamImageAsTexture2D(int iImage)
        {
            return null;
        }

        /// <summary>
        /// Writes pixel (i, j) to (i, height - 1 - j), so with height 4, row 0 moves to row 3 while
        /// columns keep their place. Apply then uploads the pixels. A null argument throws
        /// ArgumentNullException.
        /// </summary>
        [CanBeNull]
        public static Texture2D FlipTexture([NotNull] Texture2D original)
        {
            if (original == null)
                throw new ArgumentNullException(nameof(original));

            Texture2D flipped = new Texture2D(original.width, original.height);

            int xN = original.width;
            int yN = original.height;

            for (int i = 0; i < xN; i++)
            {
                for (int j = 0; j < yN; j++)
                {
                    flipped.SetPixel(i, yN - j - 1, original.GetPixel(i, j));
                }
            }
            flipped.Apply();

            return flipped;
        }

        [CanBeNull]
        public static Texture2D GetFlippedTexture(int iImage)
        {
            Texture2D image = GetSteamImageAsTexture2D(iImage);
            return image == null ? null : FlipTexture(image);
        }
    }
}
