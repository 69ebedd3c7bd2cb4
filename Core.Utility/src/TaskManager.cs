/*
 * Runs async work with optional auto-cancellation and an optional loading dialog. StartTask awaits
 * the action on the calling context, and StartBackgroundTask runs it on the thread pool.
 * StartNetworkBackgroundTask first checks server reachability and then hands off to
 * StartBackgroundTask. An autoCanTimeSpan of 999999 means no CancellationTokenSource is created,
 * so the action receives a null token.
 */
using Core.Utility.DialogUtil;
using Core.Utility.Exceptions;
using Core.Utility.Messages;
using Core.Utility.Properties;
using Core.Utility.Services;
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Core.Utility
{
    public static class TaskManager
    {
        /// <summary>
        /// autoCanTimeSpan is in seconds; for example, 30 cancels the token 30 seconds after start.
        /// With a title and outside mockup mode, exceptions are logged and null is returned;
        /// otherwise they propagate to the caller.
        /// </summary>
        public static async Task<object> StartTask(Func<CancellationToken?, Task<object>> foreAction, string title = null, long autoCanTimeSpan = 999999)
        {
            CancellationTokenSource cancelSrc = null;
            if (autoCanTimeSpan != 999999)
            {
                cancelSrc = new CancellationTokenSource();
            }
            cancelSrc?.CancelAfter(TimeSpan.FromSeconds((double)autoCanTimeSpan));
            // A using statement on null is legal in C#, so this works when no timeout was set.
            using (cancelSrc)
            if (title != null && !GlobleValues.IsMockup)
            {
                try
                {
                    // The dialog also receives the source and is disposed when the block exits,
                    // whether the action finishes or throws.
                    using (Dialog.ShowLoadingMessage(title, cancelSrc))
                    {
                        var result = await foreAction(cancelSrc?.Token);
                        return result;
                    }
                }
                catch (Exception e)
                {
                    Logger.Debug(e);
                    return null;
                }
            }
            else
            {
                var result = await foreAction(cancelSrc?.Token);
                return result;
            }
        }

        /// <summary>
        /// Results flow out through the captured result variable. Exceptions that implement
        /// IException are returned as the result object and all others yield null, so callers must
        /// check the type of what comes back.
        /// </summary>
        public static async Task<object> StartBackgroundTask(Func<CancellationToken?, Task<object>> backAction, string title = null, long autoCanTimeSpan = 999999)
        {
            CancellationTokenSource cancelSrc = null;
            if (autoCanTimeSpan != 999999)
            {
                cancelSrc = new CancellationTokenSource();
            }
            cancelSrc?.CancelAfter(TimeSpan.FromSeconds((double)autoCanTimeSpan));
            object result = null;
            using (cancelSrc)
            try
            {
                if (title != null && !GlobleValues.IsMockup)
                {
                    using (Dialog.ShowLoadingMessage(title, cancelSrc))
                    {
                        await Task.Run(async () =>
                        {
                            var res = await backAction(cancelSrc?.Token);
                            result = res;
                        });
                    }
                    return result;
                }
                // In mockup mode the action runs inline, without Task.Run or a dialog.
                if (GlobleValues.IsMockup)
                {
                    var res = await backAction(cancelSrc?.Token);
                    result = res;
                    return result;
                }
                else
                {
                    await Task.Run(async () =>
                    {
                        var res = await backAction(cancelSrc?.Token);
                        result = res;
                    });
                }
            }
            catch (Exception e)
            {
                Logger.Debug(e);
                if (e is IException)
                {
                    result = e;
                }
                else
                {
                    result = null;
                }
            }
            return result;
        }
        public static async Task<object> StartNetworkBackgroundTask(Func<CancellationToken?, Task<object>> backAction, string title = null, long autoCanTimeSpan = 999999)
        {
            // The server check is skipped in the Local environment and when the app status is
            // Simulated.
            var isServerReachable = Core.Utility.Properties.AppProperties.Instance().Environment != "Local"
                && GlobleValues.AppStatus != AppStatus.Simulated;
            if (isServerReachable)
            {
                // After this line the flag is true only when the server probe failed. In that case
                // a warning message is sent and a network-error result is returned instead of
                // running the action.
                isServerReachable = !(await Core.Utility.Reachability.IsServerReachableAndRunning());
            }
            if (isServerReachable)
            {
                MessagingCenter.Send<object, Message>("TaskManager", "message", new Message()
                {
                    Text = StringService.GetLocalizedString("all_errortitle_internetconnection"),
                    Code = MessageCode.NoInternet,
                    Type = MessageType.Warning,
                });
                return GTException.NetWorkError();
            }
            return await StartBackgroundTask(backAction, title, autoCanTimeSpan);
        }
    }
}
