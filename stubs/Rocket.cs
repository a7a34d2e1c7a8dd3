// Stand-in for the plug-in framework (Rocket.API, Rocket.Core, Rocket.Core.Utils): the player
// interface, a permission store filled by the caller, and a main thread of its own for queued work.
using Rocket.API;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Rocket.API
{
    public interface IRocketPlayer
    {
        string Id { get; }
        string DisplayName { get; }
        bool IsAdmin { get; }
    }
}

namespace Rocket.Core
{
    public static class R
    {
        public static PermissionStore Permissions { get; } = new PermissionStore();
    }

    public sealed class PermissionStore
    {
        /// <summary>
        /// The permissions granted to each player, by the player's Id.
        /// </summary>
        public Dictionary<string, List<string>> Granted { get; } = new Dictionary<string, List<string>>();

        public bool HasPermission(IRocketPlayer player, string permission) => HasPermission(player, new List<string> { permission });

        /// <summary>
        /// True when the player holds any of the permissions.
        /// </summary>
        public bool HasPermission(IRocketPlayer player, List<string> permissions) =>
            Granted.TryGetValue(player.Id, out List<string> granted) && permissions.Any(granted.Contains);
    }
}

namespace Rocket.Core.Utils
{
    public static class TaskDispatcher
    {
        private static readonly BlockingCollection<Action> m_Queue = new BlockingCollection<Action>();

        /// <summary>
        /// The game's main thread: runs the queued actions one at a time, in order.
        /// </summary>
        static TaskDispatcher()
        {
            new Thread(() =>
            {
                foreach (Action action in m_Queue.GetConsumingEnumerable())
                {
                    action();
                }
            }) { IsBackground = true }.Start();
        }

        public static void QueueOnMainThread(Action action) => m_Queue.Add(action);
    }
}
