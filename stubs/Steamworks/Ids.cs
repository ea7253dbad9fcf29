// Stands in for Steamworks.NET's id and handle types: plain held values.
namespace Steamworks
{
    public struct CSteamID
    {
        public ulong m_SteamID;
        public CSteamID(ulong id) { m_SteamID = id; }
        public AccountID_t GetAccountID() => new AccountID_t((uint)m_SteamID);
        public override string ToString() => m_SteamID.ToString();
        public override bool Equals(object other) => other is CSteamID id && id.m_SteamID == m_SteamID;
        public override int GetHashCode() => m_SteamID.GetHashCode();
        public static bool operator ==(CSteamID a, CSteamID b) => a.m_SteamID == b.m_SteamID;
        public static bool operator !=(CSteamID a, CSteamID b) => a.m_SteamID != b.m_SteamID;
    }

    public struct AccountID_t
    {
        public uint m_AccountID;
        public AccountID_t(uint value) { m_AccountID = value; }
        public override string ToString() => m_AccountID.ToString();
    }

    public struct AppId_t
    {
        public static readonly AppId_t Invalid = new AppId_t(0);
        public uint m_AppId;
        public AppId_t(uint value) { m_AppId = value; }
        public override string ToString() => m_AppId.ToString();
    }

    public struct CGameID
    {
        public ulong m_GameID;
        public CGameID(AppId_t appId) { m_GameID = appId.m_AppId; }
        public static explicit operator ulong(CGameID id) => id.m_GameID;
        public override string ToString() => m_GameID.ToString();
    }

    public struct PublishedFileId_t
    {
        public ulong m_PublishedFileId;
        public override string ToString() => m_PublishedFileId.ToString();
    }

    /// <summary>
    /// These handles hold no value in this stub, so any two compare equal; in Steamworks.NET each
    /// wraps a number.
    /// </summary>
    public struct HAuthTicket { }

    public struct SteamAPICall_t { }

    public struct UGCQueryHandle_t { }

    public struct UGCUpdateHandle_t { }

    public struct SteamInventoryResult_t
    {
        public static readonly SteamInventoryResult_t Invalid = new SteamInventoryResult_t(-1);
        public int m_SteamInventoryResult;
        public SteamInventoryResult_t(int value) { m_SteamInventoryResult = value; }
        public static bool operator ==(SteamInventoryResult_t a, SteamInventoryResult_t b) => a.m_SteamInventoryResult == b.m_SteamInventoryResult;
        public static bool operator !=(SteamInventoryResult_t a, SteamInventoryResult_t b) => !(a == b);
        public override bool Equals(object other) => other is SteamInventoryResult_t r && r == this;
        public override int GetHashCode() => m_SteamInventoryResult;
        public override string ToString() => m_SteamInventoryResult.ToString();
    }

    public struct SteamItemDef_t
    {
        public int m_SteamItemDef;
        public SteamItemDef_t(int value) { m_SteamItemDef = value; }
        public override string ToString() => m_SteamItemDef.ToString();
    }

    public struct SteamItemDetails_t
    {
        public ulong m_itemId;
        public SteamItemDef_t m_iDefinition;
        public ushort m_unQuantity;
        public ushort m_unFlags;
    }

    public struct SteamUGCDetails_t { }
}
