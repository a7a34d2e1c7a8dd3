/*
 * Represents a player whose Steam auth ticket has been validated but who is still pending, exposed
 * through Rocket's player interface so restrictors and permission checks can work with them before
 * they join. FromCallback builds one from the auth response and pairs it with the matching entry
 * in Provider.pending.
 */
using Rocket.API;
using Rocket.Core;
using Rocket.Core.Utils;
using SDG.Unturned;
using Steamworks;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace LorroLor.Moderation2.API.Models
{
    public class QueuePlayer : IRocketPlayer, IComparable
    {
        public CSteamID CSteamID => InitialConnection.m_SteamID;
        public ValidateAuthTicketResponse_t InitialConnection { get; set; }
        public SteamPending Pending { get; set; }
        public bool Rejected { get; set; } = false;
        public string IP { get; set; } = "0.0.0.0";
        public string HWID { get; set; }
        public string Id => CSteamID.m_SteamID.ToString();
        public string DisplayName => Pending.playerID.characterName;
        public bool IsAdmin => SteamAdminlist.checkAdmin(CSteamID);

        public static QueuePlayer FromCallback(ValidateAuthTicketResponse_t auth)
        {
            return new QueuePlayer
            {
                InitialConnection = auth,
                Rejected = false,
                Pending = Provider.pending.FirstOrDefault(x => x.playerID.steamID == auth.m_SteamID)
            };
        }

        /// <summary>
        /// Always returns 1, so every comparison reports this player as greater and no consistent
        /// ordering exists.
        /// </summary>
        public int CompareTo(object obj) => 1;

        /// <summary>
        /// Both checks run on the game thread through RestrictorUtils.
        /// </summary>
        public async Task<bool> CheckPermissionAsync(string permission) => await RestrictorUtils.CheckPlayerPermissionAsync(this, permission);
        public async Task<bool> CheckPermissionsAsync(params string[] permissions) => await RestrictorUtils.CheckPlayerPermissionsAsync(this, permissions);
    }
}
