/*
 * Brings demo data, projects and mixes into the local store. The demo import is guarded by a
 * per-environment flag kept in LocalStorage, so it runs until one load succeeds and is then
 * skipped. ImportProject and ImportMix first look up the record through a Production DAL service.
 * A record found there is undeleted and committed without touching the network. Only a missing
 * record is fetched through a cloud sync run by TaskManager.
 */
using System.Threading.Tasks;
using Core.DAL.APICloudServices;
using Core.DAL.DBServices;
using Core.Utility;
using Core.Utility.Properties;

namespace Core.UI.SyncTasks
{
    public static class ImportTaskManager
    {
        // Keys to get information regarding Demo Project, for each environment.
        private const string KeyProductionDemoDataImported = "Core.UI.SyncTasks.ImportTaskManager.KeyProductionSmartRockDemoProjectImported";
        /// <summary>
        /// This staging key is the one read and written when the environment is Development, as the
        /// property below shows.
        /// </summary>
        private const string KeyStagingDemoDataImported = "Core.UI.SyncTasks.ImportTaskManager.KeyStagingSmartRockDemoProjectImported";
        private const string KeyTestingDemoDataImported = "Core.UI.SyncTasks.ImportTaskManager.KeyTestingSmartRockDemoProjectImported";

        /// <summary>
        /// Async void, so callers cannot await it or observe its exceptions. The flag is set only
        /// after the cloud load reports true, so a failed or false load is tried again on the next
        /// call.
        /// </summary>
        public static async void ImportDemoData()
        {
            if (IsDemoDataImported) return;
            var IsAdded = await CloudServiceManager.Current.LoadDemoDataFromCloudAsync();
            if (!IsAdded) return;
            IsDemoDataImported = true;
        }

        // Flag for whether or not Demo Project has been imported, and Setter for saving the Flag in local storage.
        public static bool IsDemoDataImported
        {
            // Environments other than the three listed fall back to the production key, which
            // matches the setter's default branch, so reads and writes stay paired.
            get
            {
                switch (AppProperties.Instance().Environment)
                {
                    case "Production":
                        return LocalStorage.GetBool(KeyProductionDemoDataImported);

                    case "Testing":
                        return LocalStorage.GetBool(KeyTestingDemoDataImported);

                    case "Development":
                        return LocalStorage.GetBool(KeyStagingDemoDataImported);

                    default:
                        return LocalStorage.GetBool(KeyProductionDemoDataImported);
                }
            }
            set
            {
                switch (AppProperties.Instance().Environment)
                {
                    case "Production":
                    default:
                        LocalStorage.Save(KeyProductionDemoDataImported, value);
                        break;

                    case "Testing":
                        LocalStorage.Save(KeyTestingDemoDataImported, value);
                        break;

                    case "Development":
                        LocalStorage.Save(KeyStagingDemoDataImported, value);
                        break;
                }
                LocalStorage.Commit();
            }
        }

        /// <summary>
        /// Returns true when a local copy was committed or the cloud sync produced a boxed true.
        /// The `is true` test turns any other background result, including null or a returned
        /// exception, into false.
        /// </summary>
        public static async Task<bool>  ImportProject(string projectUUID)
        {
            var dalService = new DALServiceManager("Production");
            var project = dalService.GetProjectByUUID(projectUUID);
            if (project != null)
            {
                dalService.Update(project, false);
                project.IsDeleted = false;
                return dalService.CommitTransaction();
            }
            
            // The token is nullable: when the task runner supplies none, the overload without a
            // cancellation token is used.
            return await TaskManager.StartNetworkBackgroundTask(async token => 
                token == null ? await CloudServiceManager.Current.SyncWithProjectUUIDAsync(projectUUID) : await CloudServiceManager.Current.SyncWithProjectUUIDAsync(projectUUID, null, token.Value), "Importing", 45) is true;
        }

        /// <summary>
        /// Same local-first flow as ImportProject, applied to mixes looked up by UUID.
        /// </summary>
        public static async Task<bool> ImportMix(string mixUUID)
        {
            var dalService = new DALServiceManager("Production");
            var mix = dalService.GetMixByUUID(mixUUID);
            if (mix != null)
            {
                dalService.Update(mix, false);
                mix.IsDeleted = false;
                return dalService.CommitTransaction();
            }

            return await TaskManager.StartNetworkBackgroundTask(async token =>
            {
                var result = token == null
                    ? await CloudServiceManager.Current.SyncWithMixUUIDAsync(mixUUID)
                    : await CloudServiceManager.Current.SyncWithMixUUIDAsync(mixUUID, null, token.Value);
                if (result)
                {
                    return true;
                }
                return false;
            }, "Importing", 45) is true;
        }
    }
}
