/*
 * Links the platform friends list to the Steamworks friends API, turning identity strings into
 * Steam IDs through SteamPlatformHelper for the played-with, info-request, friend-check and
 * overlay calls. A friend's status line is built from their persona state plus the rich-presence
 * keys that SteamRPC publishes and reads back (server, state, battle, helicopter, map). The same
 * keys decide whether the friend may be invited or joined. Avatars are read from Steam as raw RGBA
 * bytes into a texture, then copied into a vertically flipped texture, and the unflipped one is
 * destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CombatHelicopters.HUD;
using CombatHelicopters.Photon;
using CombatHelicopters.WorldCommon.Steamworks;
using JEM.Unity.Common;
using JetBrains.Annotations;
using Steamworks;
using UnityEngine;
using ClientState = ExitGames.Client.Photon.LoadBalancing.ClientState;

namespace CombatHelicopters.Enhanced.Platform
{
	public sealed partial class SteamFriends : IPlatformFriendsResolver
	{
		private const string ColorHexInHeliborne = "94B732";
		private const string ColorHexInGame = "627a1c";
		private const string ColorHexOnline = "5FA3C1";
		private const string ColorHexAwayOrBusy = "457185";

		void IPlatformSubSystem.OnCreate() {}

		void IPlatformSubSystem.OnDestroy() {}

		/// <summary>
		/// Yields a single null frame and then finishes, so a caller running this as a coroutine
		/// resumes on the next frame with nothing prepared.
		/// </summary>
		IEnumerator IPlatformFriendsResolver.Prepare(EnhancedPlatformFriends resolverBase)
		{
			yield return null;
		}

		void IPlatformFriendsResolver.SetFriendAsPlayedWith(in string friendIdentity)
		{
			Steamworks.SteamFriends.SetPlayedWith(SteamPlatformHelper.GetSteamID(friendIdentity));
		}

		bool IPlatformFriendsResolver.RequestFriendInformation(in string friendIdentity)
		{
			// Passing false asks Steam for the full profile, not just the name; the returned bool
			// is Steam's own answer about whether a fetch was started.
			return Steamworks.SteamFriends.RequestUserInformation(SteamPlatformHelper.GetSteamID(friendIdentity), false);
		}

		bool IPlatformFriendsResolver.HasFriend(in string friendIdentity)
		{
			// The immediate flag limits the check to actual friends, not pending requests or
			// blocked users.
			return Steamworks.SteamFriends.HasFriend(SteamPlatformHelper.GetSteamID(friendIdentity), EFriendFlags.k_EFriendFlagImmediate);
		}

		void IPlatformFriendsResolver.OpenPlatformChatForFriend(in string userId)
		{
			var convertedFriend = SteamPlatformHelper.GetSteamID(userId);
			Steamworks.SteamFriends.ActivateGameOverlayToUser("chat", convertedFriend);
		}

		void IPlatformFriendsResolver.OpenPlatformProfileForFriend(in string userId)
		{
			var convertedFriend = SteamPlatformHelper.GetSteamID(userId);
			Steamworks.SteamFriends.ActivateGameOverlayToUser("steamid", convertedFriend);
		}

		void IPlatformFriendsResolver.OpenPlatformFriendAddForTarget(in string userId)
		{
			var convertedFriend = SteamPlatformHelper.GetSteamID(userId);
			Steamworks.SteamFriends.ActivateGameOverlayToUser("friendadd", convertedFriend);
		}

		/// <summary>
		/// Snapshot of the Steam data needed to resolve one friend's status, passed by reference
		/// into the resolve helpers.
		/// </summary>
		private struct SteamFriendSample
		{
			public CSteamID Identity;
			public string Name;
			public EPersonaState Status;
			public bool InHeliborne;
			public bool InGame;
			public ulong GameId;
		}

		/// <summary>
		/// Only the online persona state can yield a joinable friend; away and snooze keep invite
		/// on but join off, and any other state turns both off. For an online friend in this game,
		/// the status depends on whether their h_server rich presence matches our Photon master
		/// name, and then on their h_state value.
		/// </summary>
		private static void ResolveSteamFriendStatus(in SteamFriendSample friend, out string status, out bool canBeInvited, out bool canBeJoined)
		{
			//Default state of invitiation grants us the ability to invite to battle
			canBeInvited = true;
			canBeJoined = false;
			string friendId = friend.Identity.ToString();
			switch (friend.Status)
			{
				case EPersonaState.k_EPersonaStateOnline:
				{
					if (friend.InHeliborne)
					{
						// The cast assumes the active RPC resolver is a SteamRPC, since the
						// friend's rich presence is read through its getters.
						var rpc = EnhancedPlatform.GetController().RPCResolver as SteamRPC;
						var server = rpc.GetFriendServer(friendId);

						if (!String.IsNullOrEmpty(server))
						{
							// Comparing the friend's published h_server with our own Photon master
							// name tells whether a join can happen without a server switch.
							if (server == PhotonLauncher.GetInstance().MasterName)
							{
								// - We're on the same server
								var friendState = rpc.GetFriendState(friendId);
								switch (friendState)
								{
									case "hangar":
										status = Localization.Get("Steam.Friends.State." + friendState);
										break;
									case "lobby":
										status = Localization.Get("Steam.Friends.State." + friendState);
										canBeJoined = true;
										// If the friend's published battle equals the one we last
										// published, both of us are in the same battle, so
										// inviting them is turned off.
										canBeInvited = rpc.GetFriendBattle(friendId) != SteamRPC.LastBattle; //We cannot invite player to play with us if he's already here
										break;
									default:
									{
										if (friendState == "pve" || friendState == "pvp")
										{
											canBeJoined = true;
											canBeInvited = rpc.GetFriendBattle(friendId) != SteamRPC.LastBattle; //We cannot invite player to play with us if he's already here
										}

										// An empty helicopter name means the friend's client
										// publishes no h_hname, so the generic in-game text is
										// used instead of the formatted one.
										var helicopter = rpc.GetFriendHelicopterName(friendId);
										if (helicopter != "")
										{
											//Make sense of the armament code.
											var armament = rpc.GetFriendHelicopterArmament(friendId);
											string heliName = GameData.GetHelicopterName(helicopter, armament);
											//Room map.
											string mapName = GameData.GetLocalizedMapName(rpc.GetFriendMapName(friendId));
											// The localized text for the state is used as a format
											// string, with the helicopter name as argument 0 and
											// the map name as argument 1.
											status = string.Format(Localization.Get("Steam.Friends.State." + friendState), heliName, mapName);
										}
										else
										{
											//Old behavior if we have no info (1.24 playerbase)
											status = Localization.Get("Steam.Friends.Ingame");
										}
										break;
									}
								}
							}
							else
							{
								//We are on a different server
								status = string.Format(Localization.Get("Steam.Friends.AnotherServer"), server);
							}
						}
						else
						{
							//Shown by old clients (1.24)
							status = Localization.Get("Steam.Friends.Ingame");
						}
					}
					else
					{
						//They either playing a game or idling on an external game
						if (friend.GameId != 0UL)
							status = Localization.Get("Steam.Friends.AnotherGame", Localization.Get("Steam.Friends.Online"));
						else
							status = Localization.Get("Steam.Friends.Online");
					}

					break;
				}
				case EPersonaState.k_EPersonaStateAway:
					status = Localization.Get("Steam.Friends.Away");
					break;
				case EPersonaState.k_EPersonaStateSnooze:
					status = Localization.Get("Steam.Friends.Snooze");
					break;
				default:
					status = "N/A";
					
					//If they can't exist on the server then forbid
					canBeInvited = false;
					canBeJoined = false;
					break;
			}
		}


		/// <summary>
		/// Returns false when Steam gave no avatar; otherwise the caller receives only the flipped
		/// copy, and the raw texture from Steam is destroyed here.
		/// </summary>
		private static bool ResolveSteamAvatarSprite(in SteamFriendSample friend, out Texture2D avatarTexture)
		{
			if (!ResolveSteamAvatarTexture(friend.Identity, out avatarTexture))
				return false;

			// The texture is flipped because Steam's RGBA rows run top-down, while Texture2D rows
			// run bottom-up. Only the flipped copy is kept.
			var steamTexture = avatarTexture;
			avatarTexture = FlipTexture(steamTexture);
			UnityEngine.Object.Destroy(steamTexture);
			return avatarTexture != null;
		}

		/// <summary>
		/// Reads the medium avatar handle and asks Steam for its size before copying pixels; if
		/// either call fails, the texture stays null and a warning is logged.
		/// </summary>
		internal static bool ResolveSteamAvatarTexture(CSteamID friendIdentity, out Texture2D avatarTexture)
		{
			avatarTexture = null;

			var avatarId = Steamworks.SteamFriends.GetMediumFriendAvatar(friendIdentity);
			if (SteamUtils.GetImageSize(avatarId, out var width, out var height))
			{
				// Four bytes per pixel for RGBA, so a 64×64 avatar needs 64 × 64 × 4 = 16384
				// bytes.
				var pixels = new byte[width * height * 4];
				if (SteamUtils.GetImageRGBA(avatarId, pixels, pixels.Length))
				{
					// The RGBA32 format matches the byte layout Steam returns, which lets
					// LoadRawTextureData copy the buffer as-is; mipmaps are off and the last
					// argument marks the texture as linear.
					avatarTexture = new Texture2D((int)width, (int)height, TextureFormat.RGBA32, false, true);
					avatarTexture.LoadRawTextureData(pixels);
					avatarTexture.Apply();
				}
				else
				{
					Debug.LogWarning($"Failed to get data of image of avatarId={avatarId}.");
				}
			}
			else
			{
				Debug.LogWarning($"Steam image of avatarId={avatarId} is not valid :/");
			}

			return avatarTexture != null;
		}

		/// <summary>
		/// Builds a new texture of the same size with each column reversed top to bottom, pixel by
		/// pixel, and uploads it once at the end; the original is left untouched.
		/// </summary>
		internal static Texture2D FlipTexture([NotNull] Texture2D original)
		{
			if (original == null)
				throw new ArgumentNullException(nameof(original));

			var flipped = new Texture2D(original.width, original.height);

			var w = original.width;
			var h = original.height;
			for (int x = 0; x < w; x++)
			{
				for (int y = 0; y < h; y++)
				{
					// Row y maps to row h − y − 1, so with h = 64, row 0 goes to 63 and row 63
					// goes to 0.
					flipped.SetPixel(x, h - y - 1, original.GetPixel(x, y));
				}
			}

			// Apply uploads the SetPixel changes to the GPU; without it the flipped texture would
			// render with stale data.
			flipped.Apply();
			return flipped;
		}
	}
}
