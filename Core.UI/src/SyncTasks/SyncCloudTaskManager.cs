/*
 * Schedules and runs cloud synchronization of projects and producers. A 60-second repeating timer
 * started by InitialPeriodicSync calls StartTimerForSync, which runs SyncProjects and then holds a
 * 5-second window. Requests that arrive during that window are only counted, then collapsed into
 * one follow-up run. Shared static flags steer this: a generation counter retires old periodic
 * timers, and _pausedSync makes SyncProjects report success without syncing. Both sync methods
 * treat a returned IException as failure.
 */
using System.Threading;
using System.Threading.Tasks;
using Core.Authentication.CloudAuthenticationServices;
using Core.Authentication.Model;
using Core.DAL.APICloudServices;
using Core.DAL.DBModel;
using Core.Utility;
using Core.Utility.Exceptions;
using Core.Utility.Messages;
using Core.Utility.Services;
using Xamarin.Forms;

namespace Core.UI.SyncTasks
{
    public static class SyncCloudTaskManager
    {
        private static bool _isInitialedPeriodicSync = false;
        private static int _periodicSyncGeneration = 0;
        public static bool IsStartTimerForSyncExisting = false;
        private static int _countTryToStartedTimerForSync;

        public static void InitialPeriodicSync()
        {
            if (_isInitialedPeriodicSync)
            {
                return;
            }
            _isInitialedPeriodicSync = true;
            // Each start gets a new generation. For example, after a start at generation 1, a stop
            // and a new start at generation 2, the old timer sees 1 != 2 on its next tick and
            // returns false, so only one periodic timer keeps running.
            int generation = ++_periodicSyncGeneration;
            Device.StartTimer(System.TimeSpan.FromSeconds(60), () =>
            {
                if (!_isInitialedPeriodicSync || generation != _periodicSyncGeneration) return false;
                StartTimerForSync();
                return true;
            });
        }

        public static void StopPeriodicSync()
        {
            _isInitialedPeriodicSync = false;
        }

        public static void StartTimerForSync()
        {
            // Calls made while the 5-second window is open are counted, not run. If three arrive,
            // the timer callback clears the count and starts exactly one more sync.
            if (IsStartTimerForSyncExisting)
            {
                _countTryToStartedTimerForSync++;
                return;
            }
            IsStartTimerForSyncExisting = true;
            // Not awaited: the window starts right away and does not wait for the sync to finish.
            SyncProjects();
            Device.StartTimer(System.TimeSpan.FromSeconds(5), () =>
            {
                IsStartTimerForSyncExisting = false;
                if (_countTryToStartedTimerForSync > 0)
                {
                    _countTryToStartedTimerForSync = 0;
                    StartTimerForSync();
                }
                return false;
            });
        }

        public static async Task<bool> SyncProjects(bool byUser = false, AccountType accountType = AccountType.SmartRock, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (_pausedSync)
            {
                return true;
            }
            var cloudServiceManager = default(CloudServiceManager);
            if (accountType == AccountType.SmartRock)
            {
                cloudServiceManager = CloudServiceManager.Current;
            }
            else
            {
                // Other account types get their own manager, whose HTTP client services are
                // updated before the sync request.
                cloudServiceManager = new CloudServiceManager(accountType);
                ((CloudAuthenticationServiceManager) cloudServiceManager).UpdateHttpClientServices();
            }
           
                var result = await TaskManager.StartNetworkBackgroundTask(async token =>
                    {
                        // Links the task runner's token, or none when it is null, with the
                        // caller's token so that either can cancel the sync.
                        using (var linkedSource = CancellationTokenSource.CreateLinkedTokenSource(token.GetValueOrDefault(), cancellationToken))
                        {
                            return await cloudServiceManager.SyncProjectsAsync(null, linkedSource.Token);
                        }
                    },
                    null, byUser ? 15 : 30);
            if (result != null && result is IException)
            {
                return false;
            }
            // Anything that is not a bool, null included, counts as success; only a boxed false
            // gives false.
            return !(result is bool) || (bool) result;
        }

        public static async Task<bool> SyncProducers(bool byUser = false, Producer producer = default(Producer), CloudServiceManager.SyncProducerScope isFor = CloudServiceManager.SyncProducerScope.All)
        {
            var result = default(object);
            Producer simpleProducer = default(Producer);

            if (producer != default(Producer))
            {
                // Only the UUID is passed, with EditedAt set to 0, rather than the caller's
                // producer object. With no producer, null is passed.
                simpleProducer = new Producer {UUID = producer.UUID, EditedAt = 0};
            }


            if (byUser)
            {
                result = await TaskManager.StartNetworkBackgroundTask(async token =>
                    await CloudServiceManager.Current.SyncProducerAsync(simpleProducer, isFor), null, 15);
                }
            else
            {
                // In this background path the sync's own result is discarded and true is returned,
                // so only a returned exception yields false.
                result = await TaskManager.StartNetworkBackgroundTask(async token =>
                {
                  await CloudServiceManager.Current.SyncProducerAsync(simpleProducer, isFor);
                  return true;
                }, null, 30);
            }

            if (result != null && result is IException)
            {
                return false;
            }
            return !(result is bool) || (bool)result;
        }

        public static bool _pausedSync = false;

        public static void PauseSync()
        {
            _pausedSync = true;
        }

        public static void ResumeSync()
        {
            _pausedSync = false;
        }
    }
}
