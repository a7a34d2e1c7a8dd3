// Plays the plug-in that decides on each join: it fills the stand-ins' lists, registers one check of
// its own and runs every registered check for each waiting player.
using LorroLor.Moderation2.API.Interfaces;
using LorroLor.Moderation2.API.Models;
using Rocket.Core;
using SDG.Unturned;
using Steamworks;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

// Alice is given the permission that VipOnly asks for, Bob is made an admin without it, and Carol
// has neither. With VipOnly as the only check registered here, only Alice is accepted.
var players = new (ulong SteamID, string Name)[] { (76561198000000001, "Alice"), (76561198000000002, "Bob"), (76561198000000003, "Carol") };
foreach (var (steamID, name) in players)
{
    // QueuePlayer finds a player's waiting entry in Provider.pending by Steam ID, and its
    // DisplayName comes from that entry's characterName.
    Provider.pending.Add(new SteamPending { playerID = new SteamPlayerID { steamID = new CSteamID(steamID), characterName = name } });
}
// Permissions are keyed by the player's Id, which is the Steam ID written in decimal.
R.Permissions.Granted["76561198000000001"] = new List<string> { VipOnly.Permission };
SteamAdminlist.admins.Add(new CSteamID(76561198000000002));
// Being registered as transient, VipOnly needs a parameterless constructor, and a new instance is
// built for each check run.
AccessRestrictions.RegisterTransient<VipOnly>();

foreach (var (steamID, _) in players)
{
    QueuePlayer player = QueuePlayer.FromCallback(new ValidateAuthTicketResponse_t { m_SteamID = new CSteamID(steamID) });
    string verdict = "accepted";
    // The first check that denies stops the loop, and its message becomes the verdict. For
    // example, Bob, though admin, prints "Bob does not hold join.vip".
    foreach (IAccessRestrictor check in AccessRestrictions.CreateRestrictions())
    {
        AccessGrant grant = await check.Verify(player, CancellationToken.None);
        if (!grant.Valid)
        {
            verdict = grant.DenyMessage;
            break;
        }
    }
    Console.WriteLine($"{player.DisplayName} ({player.Id}), admin: {player.IsAdmin}: {verdict}");
}

class VipOnly : IAccessRestrictor
{
    public const string Permission = "join.vip";

    /// <summary>
    /// The permission is looked up in R.Permissions by player Id, so admin status plays no part in
    /// this check.
    /// </summary>
    public async Task<AccessGrant> Verify(QueuePlayer queuePlayer, CancellationToken cancellationToken) =>
        await queuePlayer.CheckPermissionAsync(Permission)
            ? AccessGrant.Accept()
            : AccessGrant.Deny(queuePlayer.DisplayName + " does not hold " + Permission);
}
