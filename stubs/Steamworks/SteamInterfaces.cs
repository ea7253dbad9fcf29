// Stands in for Steamworks.NET's static interfaces: no Steam client is running, so every call fails or hands back nothing.
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamAPI
    {
        public static bool Init() => false;
        public static void Shutdown() { }
    }

    public static class SteamApps
    {
        public static string GetCurrentGameLanguage() => "";
    }

    public static class SteamUtils
    {
        public static AppId_t GetAppID() => AppId_t.Invalid;

        public static bool GetImageSize(int iImage, out uint pnWidth, out uint pnHeight)
        {
            pnWidth = 0;
            pnHeight = 0;
            return false;
        }

        public static bool GetImageRGBA(int iImage, byte[] pubDest, int nDestBufferSize) => false;
    }

    public static class SteamUser
    {
        public static CSteamID GetSteamID() => default;

        public static HAuthTicket GetAuthSessionTicket(byte[] pTicket, int cbMaxTicket, out uint pcbTicket)
        {
            pcbTicket = 0;
            return default;
        }

        public static void CancelAuthTicket(HAuthTicket hAuthTicket) { }
    }

    public static class SteamFriends
    {
        public static string GetPersonaName() => "";
        public static void SetPlayedWith(CSteamID steamIDUserPlayedWith) { }
        public static bool RequestUserInformation(CSteamID steamIDUser, bool bRequireNameOnly) => false;
        public static bool HasFriend(CSteamID steamIDFriend, EFriendFlags iFriendFlags) => false;
        public static void ActivateGameOverlayToUser(string pchDialog, CSteamID steamID) { }
        public static int GetSmallFriendAvatar(CSteamID steamIDFriend) => 0;
        public static int GetMediumFriendAvatar(CSteamID steamIDFriend) => 0;
        public static bool SetRichPresence(string pchKey, string pchValue) => false;
        public static string GetFriendRichPresence(CSteamID steamIDFriend, string pchKey) => "";
        public static int GetFriendCount(EFriendFlags iFriendFlags) => 0;
        public static CSteamID GetFriendByIndex(int iFriend, EFriendFlags iFriendFlags) => default;
        public static EPersonaState GetFriendPersonaState(CSteamID steamIDFriend) => EPersonaState.k_EPersonaStateOffline;
        public static string GetFriendPersonaName(CSteamID steamIDFriend) => "";

        public static bool GetFriendGamePlayed(CSteamID steamIDFriend, out FriendGameInfo_t pFriendGameInfo)
        {
            pFriendGameInfo = default;
            return false;
        }
    }

    public static class SteamMatchmaking
    {
        public static SteamAPICall_t CreateLobby(ELobbyType eLobbyType, int cMaxMembers) => default;
        public static bool InviteUserToLobby(CSteamID steamIDLobby, CSteamID steamIDInvitee) => false;
        public static void LeaveLobby(CSteamID steamIDLobby) { }
        public static bool RequestLobbyData(CSteamID steamIDLobby) => false;
        public static bool SetLobbyData(CSteamID steamIDLobby, string pchKey, string pchValue) => false;
        public static string GetLobbyData(CSteamID steamIDLobby, string pchKey) => "";
    }

    public static class SteamUserStats
    {
        public static bool RequestCurrentStats() => false;
        public static bool StoreStats() => false;
        public static bool ResetAllStats(bool bAchievementsToo) => false;

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            pbAchieved = false;
            return false;
        }

        public static string GetAchievementDisplayAttribute(string pchName, string pchKey) => "";
        public static bool SetAchievement(string pchName) => false;

        public static bool GetStat(string pchName, out int pData)
        {
            pData = 0;
            return false;
        }

        public static bool GetStat(string pchName, out float pData)
        {
            pData = 0f;
            return false;
        }

        public static bool SetStat(string pchName, int nData) => false;
        public static SteamAPICall_t GetNumberOfCurrentPlayers() => default;
    }

    public static class SteamInventory
    {
        public static bool LoadItemDefinitions() => false;

        public static bool GetAllItems(out SteamInventoryResult_t pResultHandle)
        {
            pResultHandle = SteamInventoryResult_t.Invalid;
            return false;
        }

        public static bool GrantPromoItems(out SteamInventoryResult_t pResultHandle)
        {
            pResultHandle = SteamInventoryResult_t.Invalid;
            return false;
        }

        public static bool GenerateItems(out SteamInventoryResult_t pResultHandle, SteamItemDef_t[] pArrayItemDefs, uint[] punArrayQuantity, uint unArrayLength)
        {
            pResultHandle = SteamInventoryResult_t.Invalid;
            return false;
        }

        public static EResult GetResultStatus(SteamInventoryResult_t resultHandle) => EResult.k_EResultFail;
        public static uint GetResultTimestamp(SteamInventoryResult_t resultHandle) => 0;
        public static bool CheckResultSteamID(SteamInventoryResult_t resultHandle, CSteamID steamIDExpected) => false;

        public static bool GetResultItems(SteamInventoryResult_t resultHandle, SteamItemDetails_t[] pOutItemsArray, ref uint punOutItemsArraySize)
        {
            punOutItemsArraySize = 0;
            return false;
        }

        public static void DestroyResult(SteamInventoryResult_t resultHandle) { }

        public static bool GetItemDefinitionIDs(SteamItemDef_t[] pItemDefIDs, out uint punItemDefIDsArraySize)
        {
            punItemDefIDsArraySize = 0;
            return false;
        }

        public static bool GetItemDefinitionProperty(SteamItemDef_t iDefinition, string pchPropertyName, out string pchValueBuffer, ref uint punValueBufferSize)
        {
            pchValueBuffer = "";
            punValueBufferSize = 0;
            return false;
        }
    }

    public static class SteamUGC
    {
        public static uint GetNumSubscribedItems() => 0;
        public static uint GetSubscribedItems(PublishedFileId_t[] pvecPublishedFileID, uint cMaxEntries) => 0;
        public static uint GetItemState(PublishedFileId_t nPublishedFileID) => 0;

        public static bool GetItemInstallInfo(PublishedFileId_t nPublishedFileID, out ulong punSizeOnDisk, out string pchFolder, uint cchFolderSize, out uint punTimeStamp)
        {
            punSizeOnDisk = 0;
            pchFolder = "";
            punTimeStamp = 0;
            return false;
        }

        public static UGCQueryHandle_t CreateQueryUserUGCRequest(AccountID_t unAccountID, EUserUGCList eListType, EUGCMatchingUGCType eMatchingUGCType,
            EUserUGCListSortOrder eSortOrder, AppId_t nCreatorAppID, AppId_t nConsumerAppID, uint unPage) => default;

        public static SteamAPICall_t SendQueryUGCRequest(UGCQueryHandle_t handle) => default;

        public static bool GetQueryUGCResult(UGCQueryHandle_t handle, uint index, out SteamUGCDetails_t pDetails)
        {
            pDetails = default;
            return false;
        }

        public static bool GetQueryUGCMetadata(UGCQueryHandle_t handle, uint index, out string pchMetadata, uint cchMetadatasize)
        {
            pchMetadata = "";
            return false;
        }

        public static SteamAPICall_t CreateItem(AppId_t nConsumerAppId, EWorkshopFileType eFileType) => default;
        public static UGCUpdateHandle_t StartItemUpdate(AppId_t nConsumerAppId, PublishedFileId_t nPublishedFileID) => default;
        public static bool SetItemTitle(UGCUpdateHandle_t handle, string pchTitle) => false;
        public static bool SetItemDescription(UGCUpdateHandle_t handle, string pchDescription) => false;
        public static bool SetItemMetadata(UGCUpdateHandle_t handle, string pchMetaData) => false;
        public static bool SetItemVisibility(UGCUpdateHandle_t handle, ERemoteStoragePublishedFileVisibility eVisibility) => false;
        public static bool SetItemTags(UGCUpdateHandle_t updateHandle, IList<string> pTags) => false;
        public static bool AddItemKeyValueTag(UGCUpdateHandle_t handle, string pchKey, string pchValue) => false;
        public static bool SetItemContent(UGCUpdateHandle_t handle, string pszContentFolder) => false;
        public static bool SetItemPreview(UGCUpdateHandle_t handle, string pszPreviewFile) => false;
        public static SteamAPICall_t SubmitItemUpdate(UGCUpdateHandle_t handle, string pchChangeNote) => default;

        /// <summary>
        /// This returns nothing here, while Steamworks.NET returns an EItemUpdateStatus for the
        /// handle.
        /// </summary>
        public static void GetItemUpdateProgress(UGCUpdateHandle_t handle, out ulong punBytesProcessed, out ulong punBytesTotal)
        {
            punBytesProcessed = 0;
            punBytesTotal = 0;
        }
    }
}
