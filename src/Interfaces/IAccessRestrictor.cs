/*
 * Defines one asynchronous check that returns an access grant or a denial for a queued player.
 */
using LorroLor.Moderation2.API.Models;
using System.Threading;
using System.Threading.Tasks;

namespace LorroLor.Moderation2.API.Interfaces
{
    public interface IAccessRestrictor
    {
        Task<AccessGrant> Verify(QueuePlayer queuePlayer, CancellationToken cancellationToken);
    }
}
