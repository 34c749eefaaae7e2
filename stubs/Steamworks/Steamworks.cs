// Stand-in for Steamworks.NET (namespace Steamworks): the Steam sign-in/platform service, which
// this build never runs on. Every call answers as "Steam is not running": false, 0 or empty.
namespace Steamworks
{
    public struct CSteamID
    {
        public ulong m_SteamID;

        public CSteamID(ulong id) { m_SteamID = id; }
    }

    public struct GameOverlayActivated_t
    {
        public byte m_bActive;
    }

    public sealed class Callback<T>
    {
        public delegate void DispatchDelegate(T param);

        private DispatchDelegate _func;

        private Callback(DispatchDelegate func) { _func = func; }

        // Registered, but nothing is ever dispatched: Steam is not running.
        public static Callback<T> Create(DispatchDelegate func) { return new Callback<T>(func); }

        /// <summary>
        /// In Steamworks.NET, Unregister removes the callback from Steam's dispatcher; this stub
        /// only drops the stored delegate.
        /// </summary>
        public void Unregister() { _func = null; }
    }

    public static class SteamFriends
    {
        public static string GetPersonaName() { return ""; }
    }

    public static class SteamRemoteStorage
    {
        public static bool FileExists(string pchFile) { return false; }
        public static int FileRead(string pchFile, byte[] pvData, int cubDataToRead) { return 0; }
        public static bool FileWrite(string pchFile, byte[] pvData, int cubData) { return false; }
        public static int GetFileSize(string pchFile) { return 0; }

        public static bool GetQuota(out int pnTotalBytes, out int puAvailableBytes)
        {
            pnTotalBytes = 0;
            puAvailableBytes = 0;
            return false;
        }
    }

    public static class SteamUser
    {
        public static CSteamID GetSteamID() { return new CSteamID(0); }
    }

    public static class SteamUserStats
    {
        public static bool SetAchievement(string pchName) { return false; }
        public static bool SetStat(string pchName, float fData) { return false; }
        public static bool SetStat(string pchName, int nData) { return false; }
        public static bool StoreStats() { return false; }
    }
}
