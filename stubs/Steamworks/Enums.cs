// Stands in for Steamworks.NET's enums: only the values the game's files name.
using System;

namespace Steamworks
{
    /// <summary>
    /// InvalidParam is 3 here; Steamworks.NET gives it 8.
    /// </summary>
    public enum EResult { k_EResultOK = 1, k_EResultFail, k_EResultInvalidParam }

    public enum EPersonaState { k_EPersonaStateOffline, k_EPersonaStateOnline, k_EPersonaStateAway, k_EPersonaStateSnooze }

    [Flags]
    public enum EFriendFlags { k_EFriendFlagImmediate = 4 }

    public enum ELobbyType { k_ELobbyTypePrivate }

    [Flags]
    public enum EItemState { k_EItemStateInstalled = 4 }

    public enum EWorkshopFileType { k_EWorkshopFileTypeCommunity }

    public enum ERemoteStoragePublishedFileVisibility { k_ERemoteStoragePublishedFileVisibilityPublic }

    public enum EUserUGCList { k_EUserUGCList_Subscribed }

    public enum EUGCMatchingUGCType { k_EUGCMatchingUGCType_UsableInGame }

    public enum EUserUGCListSortOrder { k_EUserUGCListSortOrder_CreationOrderAsc }
}
