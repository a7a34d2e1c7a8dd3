// Stand-in for the game (SDG.Unturned): the list of players waiting to join and the admin list,
// both filled by the caller.
using Steamworks;
using System.Collections.Generic;

namespace SDG.Unturned
{
    public static class Provider
    {
        public static List<SteamPending> pending = new List<SteamPending>();
    }

    public class SteamPending
    {
        public SteamPlayerID playerID;
    }

    public class SteamPlayerID
    {
        public CSteamID steamID;
        public string characterName;
    }

    public static class SteamAdminlist
    {
        public static List<CSteamID> admins = new List<CSteamID>();

        public static bool checkAdmin(CSteamID steamID) => admins.Contains(steamID);
    }
}
