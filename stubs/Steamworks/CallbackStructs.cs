// Stands in for Steamworks.NET's callback and call-result structs: the fields the game reads.
namespace Steamworks
{
    public struct UserStatsReceived_t { public ulong m_nGameID; public EResult m_eResult; }

    public struct UserStatsStored_t { public ulong m_nGameID; public EResult m_eResult; }

    public struct UserAchievementStored_t
    {
        public ulong m_nGameID;
        public string m_rgchAchievementName;
        public uint m_nCurProgress;
        public uint m_nMaxProgress;
    }

    public struct LobbyEnter_t { public ulong m_ulSteamIDLobby; }

    public struct LobbyInvite_t { public ulong m_ulSteamIDUser; public ulong m_ulSteamIDLobby; public ulong m_ulGameID; }

    public struct LobbyDataUpdate_t { public ulong m_ulSteamIDLobby; public byte m_bSuccess; }

    public struct GameLobbyJoinRequested_t { public CSteamID m_steamIDLobby; public CSteamID m_steamIDFriend; }

    public struct GameRichPresenceJoinRequested_t { public CSteamID m_steamIDFriend; public string m_rgchConnect; }

    public struct PersonaStateChange_t { public ulong m_ulSteamID; }

    public struct NumberOfCurrentPlayers_t { public byte m_bSuccess; public int m_cPlayers; }

    public struct GetAuthSessionTicketResponse_t { public HAuthTicket m_hAuthTicket; }

    public struct GameOverlayActivated_t { public byte m_bActive; }

    public struct SteamUGCQueryCompleted_t { public UGCQueryHandle_t m_handle; public uint m_unNumResultsReturned; }

    public struct CreateItemResult_t
    {
        public EResult m_eResult;
        public PublishedFileId_t m_nPublishedFileId;
        public bool m_bUserNeedsToAcceptWorkshopLegalAgreement;
    }

    public struct SubmitItemUpdateResult_t { public EResult m_eResult; public bool m_bUserNeedsToAcceptWorkshopLegalAgreement; }

    public struct SteamInventoryResultReady_t
    {
        /// <summary>
        /// Callback ids are 1 to 3 in this stub; in Steamworks.NET these inventory callbacks are
        /// 4700 to 4702.
        /// </summary>
        public const int k_iCallback = 1;
        public SteamInventoryResult_t m_handle;
        public EResult m_result;
    }

    public struct SteamInventoryFullUpdate_t
    {
        public const int k_iCallback = 2;
        public SteamInventoryResult_t m_handle;
    }

    public struct SteamInventoryDefinitionUpdate_t
    {
        public const int k_iCallback = 3;
    }

    public struct FriendGameInfo_t
    {
        public CGameID m_gameID;
    }
}
