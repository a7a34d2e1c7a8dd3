/*
 * Lets async code queue work on the game's main thread and await it, and uses this to check Rocket
 * permissions for a player. Each helper queues a delegate with Rocket's TaskDispatcher and
 * completes a TaskCompletionSource when the delegate finishes. Any exception the delegate caught
 * is rethrown after the awaiting code resumes.
 */
using Rocket.API;
using Rocket.Core;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace LorroLor.Moderation2.API.Models
{
    public static class RestrictorUtils
    {
        public static async Task RunOnGameThreadAsync(Action action)
        {
            TaskCompletionSource<object> tcs = new TaskCompletionSource<object>();
            // Errors are passed out through this variable rather than SetException, so the task
            // always completes normally and the error is thrown after the await.
            Exception exception = null;
            Rocket.Core.Utils.TaskDispatcher.QueueOnMainThread(() =>
            {
                try
                {
                    action.Invoke();
                }
                catch (Exception ex)
                {
                    exception = ex;
                }
                finally
                {
                    tcs.SetResult(null);
                }
            });
            await tcs.Task;
            if (exception != null)
            {
                // Rethrowing the captured object this way resets its stack trace to this point.
                throw exception;
            }
        }

        public static async Task<T> RunOnGameThreadAsync<T>(Func<T> action)
        {
            TaskCompletionSource<T> tcs = new TaskCompletionSource<T>();
            Exception exception = null;
            Rocket.Core.Utils.TaskDispatcher.QueueOnMainThread(() =>
            {
                try
                {
                    tcs.SetResult(action.Invoke());
                }
                catch (Exception ex)
                {
                    exception = ex;
                    // Completing with a default value keeps the awaiting code from waiting
                    // forever; that value is discarded because the exception is thrown below.
                    tcs.SetResult(default(T));
                }
            });
            var result = await tcs.Task;

            if (exception != null)
            {
                throw exception;
            }

            return result;
        }

        public static async Task<bool> CheckPlayerPermissionAsync(IRocketPlayer player, string permission)
        {
            return await RunOnGameThreadAsync(() =>
            {
                return R.Permissions.HasPermission(player, permission);
            });
        }

        public static async Task<bool> CheckPlayerPermissionsAsync(IRocketPlayer player, params string[] permissions)
        {
            return await RunOnGameThreadAsync(() =>
            {
                return R.Permissions.HasPermission(player, permissions.ToList());
            });
        }
    }
}
