/*
 * Tests the registry of access checks, the wrapping of a waiting player and the hand-off of work
 * to the main thread, all against static state. Each test removes in a finally block whatever it
 * registered or added, so the registry and lists are empty again for the next test. Allow,
 * SubAllow and Refuse are minimal checks. Allow can be built without arguments, SubAllow tests
 * matching by exact type, and Refuse cannot be built without a reason.
 */
using LorroLor.Moderation2.API.Interfaces;
using LorroLor.Moderation2.API.Models;
using Rocket.Core;
using SDG.Unturned;
using Steamworks;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

// The registry and the stand-ins are static, so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests
{
    public class Allow : IAccessRestrictor
    {
        public Task<AccessGrant> Verify(QueuePlayer queuePlayer, CancellationToken cancellationToken) => Task.FromResult(AccessGrant.Accept());
    }

    /// <summary>
    /// Derives from Allow so that a lookup for Allow can be shown not to match a subclass.
    /// </summary>
    public class SubAllow : Allow
    {
    }

    public class Refuse : IAccessRestrictor
    {
        private readonly string m_Reason;

        /// <summary>
        /// The only constructor takes an argument, so Refuse can be registered only as a singleton
        /// instance.
        /// </summary>
        public Refuse(string reason)
        {
            m_Reason = reason;
        }

        public Task<AccessGrant> Verify(QueuePlayer queuePlayer, CancellationToken cancellationToken) => Task.FromResult(AccessGrant.Deny(m_Reason));
    }

    public class SecurityTests
    {
        private static QueuePlayer Wrap(ulong steamID) =>
            QueuePlayer.FromCallback(new ValidateAuthTicketResponse_t { m_SteamID = new CSteamID(steamID) });

        [Fact]
        public void RegistersAndRemovesRestrictors()
        {
            // Two distinct instances of one type may both be singletons. The count 3 is Allow plus
            // these two. Registering the same type as transient twice, or the same instance twice,
            // throws.
            var first = new Refuse("a");
            var second = new Refuse("b");
            AccessRestrictions.RegisterTransient<Allow>();
            AccessRestrictions.RegisterSingleton(first);
            AccessRestrictions.RegisterSingleton(second);
            try
            {
                Assert.Equal(3, AccessRestrictions.CreateRestrictions().Count);
                Assert.Throws<RestrictorAlreadyRegisteredException>(() => AccessRestrictions.RegisterTransient<Allow>());
                Assert.Throws<RestrictorAlreadyRegisteredException>(() => AccessRestrictions.RegisterSingleton(first));
            }
            finally
            {
                // Removal sits in finally so that a failed assertion cannot leave entries behind
                // for later tests.
                AccessRestrictions.DeregisterTransient<Allow>();
                AccessRestrictions.DeregisterSingleton(first);
                AccessRestrictions.DeregisterSingleton(second);
            }
            Assert.Empty(AccessRestrictions.CreateRestrictions());
        }

        [Fact]
        public void RefusesBadRegistrationsAndIgnoresUnknownRemovals()
        {
            // The missing parameterless constructor is caught at registration, not when the check
            // run is built.
            Assert.Throws<NoParameterlessConstructorException>(() => AccessRestrictions.RegisterTransient<Refuse>());
            Assert.Throws<ArgumentNullException>(() => AccessRestrictions.RegisterSingleton(null));
            Assert.Throws<ArgumentNullException>(() => AccessRestrictions.DeregisterSingleton(null));
            // Removing a type or an instance that was never registered does nothing and does not
            // throw.
            AccessRestrictions.DeregisterTransient<Allow>();
            AccessRestrictions.DeregisterSingleton(new Allow());
            Assert.Empty(AccessRestrictions.CreateRestrictions());
        }

        [Fact]
        public void FindsFirstSingletonOfExactType()
        {
            var first = new Refuse("a");
            var second = new Refuse("b");
            var sub = new SubAllow();
            AccessRestrictions.RegisterSingleton(first);
            AccessRestrictions.RegisterSingleton(second);
            AccessRestrictions.RegisterSingleton(sub);
            try
            {
                // The first registered instance of the exact type is returned. SubAllow is not
                // found when asking for Allow.
                Assert.Same(first, AccessRestrictions.GetSingletonInstance<Refuse>());
                Assert.Throws<RestrictorNotFoundException>(() => AccessRestrictions.GetSingletonInstance<Allow>());
            }
            finally
            {
                AccessRestrictions.DeregisterSingleton(first);
                AccessRestrictions.DeregisterSingleton(second);
                AccessRestrictions.DeregisterSingleton(sub);
            }
        }

        [Fact]
        public async Task CheckRunGivesSingletonsFirstAndEachVerdict()
        {
            var refuse = new Refuse("Banned");
            AccessRestrictions.RegisterTransient<Allow>();
            AccessRestrictions.RegisterSingleton(refuse);
            try
            {
                List<IAccessRestrictor> run = AccessRestrictions.CreateRestrictions();
                // Singletons come before transients even though the transient was registered
                // first.
                Assert.Same(refuse, run[0]);
                Assert.IsType<Allow>(run[1]);
                // Each run builds a new transient instance, while the singleton is shared.
                Assert.NotSame(run[1], AccessRestrictions.CreateRestrictions()[1]);

                AccessGrant denied = await run[0].Verify(Wrap(1), CancellationToken.None);
                AccessGrant accepted = await run[1].Verify(Wrap(1), CancellationToken.None);
                Assert.False(denied.Valid);
                Assert.Equal("Banned", denied.DenyMessage);
                Assert.True(accepted.Valid);
                // An accepting grant carries an empty message, not null.
                Assert.Equal(string.Empty, accepted.DenyMessage);
            }
            finally
            {
                AccessRestrictions.DeregisterTransient<Allow>();
                AccessRestrictions.DeregisterSingleton(refuse);
            }
        }

        [Fact]
        public void WrapsWaitingPlayerFromCallback()
        {
            // Alice is added second, so finding her proves the lookup goes by Steam ID, not by
            // position.
            var alice = new SteamPending { playerID = new SteamPlayerID { steamID = new CSteamID(76561198000000002), characterName = "Alice" } };
            Provider.pending.Add(new SteamPending { playerID = new SteamPlayerID { steamID = new CSteamID(76561198000000001), characterName = "Bob" } });
            Provider.pending.Add(alice);
            SteamAdminlist.admins.Add(new CSteamID(76561198000000002));
            try
            {
                QueuePlayer player = Wrap(76561198000000002);
                Assert.Same(alice, player.Pending);
                Assert.Equal("76561198000000002", player.Id);
                Assert.Equal(new CSteamID(76561198000000002), player.CSteamID);
                Assert.Equal("Alice", player.DisplayName);
                Assert.True(player.IsAdmin);

                // An ID missing from the pending list gives a null Pending, and DisplayName then
                // throws.
                QueuePlayer stranger = Wrap(3);
                Assert.Null(stranger.Pending);
                Assert.Throws<NullReferenceException>(() => stranger.DisplayName);
            }
            finally
            {
                Provider.pending.Clear();
                SteamAdminlist.admins.Clear();
            }
        }

        [Fact]
        public async Task ChecksWaitingPlayerPermissions()
        {
            QueuePlayer player = Wrap(5);
            // Wrap(5) has no pending entry, yet permissions still work because the Id "5" comes
            // from the Steam ID alone.
            R.Permissions.Granted["5"] = new List<string> { "join.vip" };
            try
            {
                Assert.True(await player.CheckPermissionAsync("join.vip"));
                Assert.False(await player.CheckPermissionAsync("join.staff"));
                // True when any one of the named permissions is held.
                Assert.True(await player.CheckPermissionsAsync("join.staff", "join.vip"));
            }
            finally
            {
                R.Permissions.Granted.Remove("5");
            }
        }

        [Fact]
        public async Task RunsWorkOnMainThreadAndRethrows()
        {
            int caller = Environment.CurrentManagedThreadId;
            // Starting ran at the caller's thread makes the later check fail if the action never
            // ran.
            int ran = caller;
            await RestrictorUtils.RunOnGameThreadAsync(() => { ran = Environment.CurrentManagedThreadId; });
            int main = await RestrictorUtils.RunOnGameThreadAsync(() => Environment.CurrentManagedThreadId);
            // Both overloads run on the same single dispatcher thread, which differs from the
            // test's thread.
            Assert.NotEqual(caller, main);
            Assert.Equal(main, ran);

            // An exception thrown inside the work reaches the awaiting caller with its own type,
            // for the void and the valued overloads alike.
            await Assert.ThrowsAsync<InvalidOperationException>(() => RestrictorUtils.RunOnGameThreadAsync(() => throw new InvalidOperationException()));
            await Assert.ThrowsAsync<InvalidOperationException>(() => RestrictorUtils.RunOnGameThreadAsync<int>(() => throw new InvalidOperationException()));
        }
    }
}
