/*
 * Drives the UI of one matchmaking party slot. SetPlayer fills in the avatar, name and id, and
 * Clear resets the slot to an empty one with id 0. Both then call RefreshButtons, so the invite,
 * kick and owner-panel visibility follow the new PlayerId and the matchmaking singleton's
 * party-owner state. Register records the slot's position, and Awake wires the buttons to their
 * handlers.
 */
using System;
using JetBrains.Annotations;
using JEM.Unity.Common;
using UnityEngine;
using UnityEngine.UI;

namespace CombatHelicopters.GUI.Lobby.Matchmaking
{
    public sealed class MMPlayerSlot : MonoBehaviour
    {
        public int SlotIndex
        {
            get;
            private set;
        }

        public ulong PlayerId
        {
            get;
            private set;
        }

        public Image AvatarImage;
        public Text NameText;
        public GameObject OwnerPanel;
        public Button InviteButton;
        public Button KickButton;
        public GameObject GhostAnimation;

        private void Awake()
        {
            InviteButton.onClick.AddListener(InvitePlayer);
            KickButton.onClick.AddListener(KickPlayer);
        }

        public void Register(int slotIndex)
        {
            SlotIndex = slotIndex;
        }

        public bool IsPartyOwner()
        {
            // Compares the decimal string of the numeric id against the owner id string held by
            // the matchmaking singleton.
            return PlayerId.ToString() == Photon.Matchmaking.Instance.PartyOwnerId;
        }

        public void SetPlayer([NotNull] Sprite image, [NotNull] string playerName, ulong playerId, bool ghost)
        {
            // Only the name is checked, and this throws before any field or widget changes.
            if (playerName == null) throw new ArgumentNullException(nameof(playerName));
            AvatarImage.sprite = image;
            NameText.text = playerName;
            PlayerId = playerId;
            RefreshButtons();
            if (GhostAnimation != null)
                GhostAnimation.SetActive(ghost);
        }

        public void Clear()
        {
            AvatarImage.sprite = null;
            NameText.text = "EMPTY";
            PlayerId = 0;
            RefreshButtons();
        }

        private void RefreshButtons()
        {
            // The invite and kick buttons appear only when the viewer owns the party and this
            // slot's id differs from the string returned by GetSteamIdString.
            if (Photon.Matchmaking.Instance.IsPartyOwner && PlayerId.ToString() != Photon.PhotonLauncher.GetSteamIdString())
            {
                // Id 0 marks an empty slot. For example, id 0 shows Invite and hides Kick, while
                // any other id shows Kick instead.
                bool isOccupied = PlayerId != 0;

                InviteButton.gameObject.SetActive(!isOccupied);
                KickButton.gameObject.SetActive(isOccupied);
            }
            else
            {
                InviteButton.gameObject.SetActive(false);
                KickButton.gameObject.SetActive(false);
            }

            // Runs in both branches, so the owner marker is shown to every viewer.
            OwnerPanel.SetActive(IsPartyOwner());
        }

        private void KickPlayer()
        {
        }

        private void InvitePlayer()
        {
        }
    }
}
