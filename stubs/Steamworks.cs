// Stand-in for the Steam binding (Steamworks): only the Steam ID and the auth-ticket callback that src/ uses.
namespace Steamworks
{
    public struct CSteamID
    {
        public ulong m_SteamID;

        public CSteamID(ulong steamID)
        {
            m_SteamID = steamID;
        }

        public override bool Equals(object obj) => obj is CSteamID other && other.m_SteamID == m_SteamID;
        public override int GetHashCode() => m_SteamID.GetHashCode();
        public static bool operator ==(CSteamID a, CSteamID b) => a.m_SteamID == b.m_SteamID;
        public static bool operator !=(CSteamID a, CSteamID b) => a.m_SteamID != b.m_SteamID;
    }

    public struct ValidateAuthTicketResponse_t
    {
        public CSteamID m_SteamID;
    }
}
