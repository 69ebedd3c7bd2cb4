/*
 * The cloud sync of the app, on top of the sign-in manager. Projects (with their sections and sensors) and thresholds
 * go through the two-phase sync: the request names every entity with its edited_at and the hashes of its children, the
 * server answers per entity PULL (its copy, merged here into the database), PUSH / PUSH_ALL (sent back in the response)
 * or ALREADY_SYNC, and the rounds repeat while it says there is more. Producers with their plants, mixes and logo come
 * through the three producer endpoints. A project import is a sync that also names the project with edited_at 0, a mix
 * import a producer request naming the mix; the demo project is imported like a project.
 */
namespace Core.DAL.APICloudServices
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Core.Authentication.CloudAuthenticationServices;
    using Core.Authentication.Model;
    using Core.DAL.DBModel;
    using Core.DAL.DBServices;
    using Core.DAL.JsonModel;
    using Core.Utility;
    using Refit;

    public class CloudServiceManager : CloudAuthenticationServiceManager
    {
        public enum SyncProducerScope
        {
            All,
            Logo,
            MixOnly
        }

        private static CloudServiceManager _current;

        public static CloudServiceManager Current
        {
            get
            {
                if (_current == null)
                {
                    _current = new CloudServiceManager(AccountType.Current);
                    _current.UpdateHttpClientServices();
                }
                return _current;
            }
        }

        private readonly AccountType _accountType;

        public CloudServiceManager(AccountType accountType) : base(accountType)
        {
            _accountType = accountType;
        }

        public ISyncApi SyncApiService { get; private set; }

        public override void UpdateHttpClientServices()
        {
            base.UpdateHttpClientServices();
            SyncApiService = RestService.For<ISyncApi>(HttpClient, Settings);
        }

        /// <summary>
        /// Besides the sign-out, removes the company's projects, mixes and thresholds from this device.
        /// </summary>
        public override void LogoutSmartRockAsync()
        {
            base.LogoutSmartRockAsync();
            DALServiceManager.UISingleton().CleanDBAsyncAtLogout();
        }

        /// <summary>
        /// Syncs the projects and thresholds of the account (null: the account of this manager).
        /// </summary>
        public async Task<bool> SyncProjectsAsync(Account account, CancellationToken cancellationToken)
        {
            await SyncAsync(account, null, cancellationToken);
            return true;
        }

        /// <summary>
        /// Syncs as SyncProjectsAsync, naming besides the project of the uuid; true when it is in the database then.
        /// </summary>
        public async Task<bool> SyncWithProjectUUIDAsync(string projectUUID, Account account = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            await SyncAsync(account, projectUUID, cancellationToken);
            return new DALServiceManager().GetProjectByUUID(projectUUID) != null;
        }

        public Task<bool> LoadDemoDataFromCloudAsync()
        {
            return SyncWithProjectUUIDAsync(Constants.DemoProjectUUID);
        }

        /// <summary>
        /// Asks for the mix of the uuid under the given producer (or an unknown one) and stores it with its plant and
        /// producer; true when it is in the database then.
        /// </summary>
        public async Task<bool> SyncWithMixUUIDAsync(string mixUUID, Producer producer = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            var named = new Producer { UUID = producer?.UUID ?? Guid.NewGuid().ToString() };
            var plant = new Plant();
            plant.Mixes.Add(new ConcreteMix { UUID = mixUUID });
            named.Plants.Add(plant);
            var result = await SyncApiService.SendSyncProducerMixesRequest(new SyncProducerRequest(new List<Producer> { named }), cancellationToken);
            MergeProducers(result?.ProducersDiff, SyncProducerScope.MixOnly);
            return new DALServiceManager().GetMixByUUID(mixUUID) != null;
        }

        /// <summary>
        /// Syncs the given producer (or every active one): All merges producers and plants, then their mixes, then
        /// the logos still missing; MixOnly only the mixes; Logo only the missing logos.
        /// </summary>
        public async Task<bool> SyncProducerAsync(Producer producer, SyncProducerScope scope)
        {
            if (scope == SyncProducerScope.All)
            {
                var result = await SyncApiService.SendSyncProducersRequest(new SyncProducerRequest(Producers(producer)));
                MergeProducers(result?.ProducersDiff, SyncProducerScope.All);
            }

            if (scope != SyncProducerScope.Logo)
            {
                var result = await SyncApiService.SendSyncProducerMixesRequest(new SyncProducerRequest(Producers(producer)));
                MergeProducers(result?.ProducersDiff, SyncProducerScope.MixOnly);
            }

            if (scope != SyncProducerScope.MixOnly)
            {
                var dal = new DALServiceManager();
                var withoutLogo = Producers(producer).Where(p => string.IsNullOrEmpty(dal.GetProducerByUUID(p.UUID)?.Logo))
                    .Select(p => new Producer { UUID = p.UUID }).ToList();
                if (withoutLogo.Count > 0)
                {
                    var result = await SyncApiService.SendSyncProducerLogoRequest(new SyncProducerRequest(withoutLogo));
                    MergeProducers(result?.ProducersDiff, SyncProducerScope.Logo);
                }
            }
            return true;
        }

        private Account SyncAccount()
        {
            return _accountType == AccountType.Current ? Account.Current : new Account(_accountType);
        }

        private static IList<Producer> Producers(Producer producer)
        {
            return producer != null ? new List<Producer> { producer } : new DALServiceManager().GetActiveProducers()?.ToList() ?? new List<Producer>();
        }

        private async Task SyncAsync(Account account, string projectUUID, CancellationToken cancellationToken)
        {
            account = account ?? SyncAccount();
            SyncRequestResult result;
            do
            {
                var dal = new DALServiceManager();
                var projects = dal.GetSyncProjects(account)?.ToList() ?? new List<Project>();
                var thresholds = dal.GetSyncThresholds(account)?.ToList() ?? new List<ParameterThreshold>();
                ResetSyncStatus(projects, thresholds);
                var request = new SyncRequest(projects, thresholds);
                if (projectUUID != null && projects.All(p => p.UUID != projectUUID))
                {
                    request.Projects.Add(new SyncRequestProject(new Project { UUID = projectUUID }));
                }

                result = await SyncApiService.SendSyncSCRequest(request, cancellationToken);
                MergeProjects(request.Projects.Select(p => p.UUID).ToList(), result.ProjectsDiff, result.ThresholdsDiff);

                var response = new SyncResponse(projects, thresholds);
                if (response.Projects.Count > 0 || response.Thresholds.Count > 0)
                {
                    await SyncApiService.SendSyncSCResponse(response, cancellationToken);
                }
            }
            while (result.HasMore);
        }

        // The sync statuses are not stored, and the objects of the database keep them between rounds.
        private static void ResetSyncStatus(IList<Project> projects, IList<ParameterThreshold> thresholds)
        {
            foreach (var project in projects)
            {
                project.SyncStatus = SyncStatusType.ALREADY_SYNC;
                foreach (var section in project.Sections)
                {
                    section.SyncStatus = SyncStatusType.ALREADY_SYNC;
                    foreach (var sensor in section.Sensors)
                    {
                        sensor.Sync_status = null;
                    }
                }
            }

            foreach (var threshold in thresholds)
            {
                threshold.SyncStatus = SyncStatusType.ALREADY_SYNC;
            }
        }

        private static void InTransaction(Action<DALServiceManager> merge)
        {
            var dal = new DALServiceManager();
            lock (ThreadResourceManager.DBLocker)
            {
                dal.StartTransaction();
                try
                {
                    merge(dal);
                    dal.CommitTransaction();
                }
                catch
                {
                    dal.CancelTransaction();
                    throw;
                }
            }
        }

        // PULL: the server's copy goes into the database (new entities whole, known ones field by field); PUSH and
        // PUSH_ALL are kept on the entity for the response. A known project the request left out is not touched.
        private static void MergeProjects(IList<string> requested, IList<Project> projects, IList<ParameterThreshold> thresholds)
        {
            InTransaction(dal =>
            {
                foreach (var diff in thresholds ?? new List<ParameterThreshold>())
                {
                    var local = dal.GetThresholdByUUID(diff.UUID);
                    if (local == null && diff.SyncStatus == SyncStatusType.PULL)
                        dal.realm.Add(diff, true);
                    else if (local != null && diff.SyncStatus == SyncStatusType.PULL)
                        VersusTool<ParameterThreshold, ParameterThreshold>.CopyPrimitiveFields(diff, local);
                    else if (local != null)
                        local.SyncStatus = diff.SyncStatus;
                }

                foreach (var diff in projects ?? new List<Project>())
                {
                    var local = dal.GetProjectByUUID(diff.UUID);
                    if (local == null)
                    {
                        if (diff.SyncStatus == SyncStatusType.PULL)
                        {
                            diff.Sections.SelectMany(s => s.Sensors).ToList().ForEach(s => Link(dal, s));
                            dal.realm.Add(diff, true);
                        }
                        continue;
                    }

                    if (!requested.Contains(diff.UUID))
                        continue;
                    if (diff.SyncStatus == SyncStatusType.PULL)
                        VersusTool<Project, Project>.CopyPrimitiveFields(diff, local);
                    else
                        local.SyncStatus = diff.SyncStatus;

                    foreach (var section in diff.Sections)
                    {
                        MergeSection(dal, local, section);
                    }
                }
            });
        }

        private static void MergeSection(DALServiceManager dal, Project project, Section diff)
        {
            var local = dal.GetSectionByUUID(diff.UUID);
            if (local == null)
            {
                if (diff.SyncStatus == SyncStatusType.PULL)
                {
                    diff.Sensors.ToList().ForEach(s => Link(dal, s));
                    project.Sections.Add(dal.realm.Add(diff, true));
                }
                return;
            }

            if (diff.SyncStatus == SyncStatusType.PULL)
                VersusTool<Section, Section>.CopyPrimitiveFields(diff, local);
            else
                local.SyncStatus = diff.SyncStatus;

            foreach (var sensor in diff.Sensors)
            {
                MergeSensor(dal, local, sensor);
            }
        }

        // A sensor's edit (its fields) and data (its readings) have a status each.
        private static void MergeSensor(DALServiceManager dal, Section section, Sensor diff)
        {
            var local = dal.GetSensorByUUID(diff.UUID);
            if (local == null)
            {
                if (diff.SyncEditStatus == SyncStatusType.PULL)
                {
                    Link(dal, diff);
                    section.Sensors.Add(dal.realm.Add(diff, true));
                }
                return;
            }

            if (diff.SyncEditStatus == SyncStatusType.PULL)
            {
                var dataUpdatedAt = local.DataUpdatedAt;
                VersusTool<Sensor, Sensor>.CopyPrimitiveFields(diff, local);
                local.DataUpdatedAt = dataUpdatedAt;
                Link(dal, local);
            }

            if (diff.SyncDataStatus == SyncStatusType.PULL)
            {
                local.SetTemperatures(diff.TemperaturesData);
                local.SetHumidities(diff.HumiditiesData);
                local.DataUpdatedAt = diff.DataUpdatedAt;
            }
            local.Sync_status = diff.Sync_status;
        }

        private static void Link(DALServiceManager dal, Sensor sensor)
        {
            sensor.Threshold = sensor.ThresholdUUID == null ? null : dal.GetThresholdByUUID(sensor.ThresholdUUID);
            sensor.Mix = sensor.MixUUID == null ? null : dal.GetMixByUUID(sensor.MixUUID);
        }

        // New producers, plants and mixes are stored whole. Of known ones, All takes the fields of producers (but an
        // absent logo) and plants, Logo the logo, and every scope the mixes.
        private static void MergeProducers(IList<Producer> producers, SyncProducerScope scope)
        {
            InTransaction(dal =>
            {
                foreach (var diff in producers ?? new List<Producer>())
                {
                    var local = dal.GetProducerByUUID(diff.UUID);
                    if (local == null)
                    {
                        if (diff.SyncStatus == SyncStatusType.PULL)
                            dal.realm.Add(diff, true);
                        continue;
                    }

                    if (diff.SyncStatus == SyncStatusType.PULL && scope == SyncProducerScope.All)
                    {
                        var logo = local.Logo;
                        VersusTool<Producer, Producer>.CopyPrimitiveFields(diff, local);
                        local.Logo = diff.Logo ?? logo;
                    }
                    else if (diff.SyncStatus == SyncStatusType.PULL && scope == SyncProducerScope.Logo)
                    {
                        local.Logo = diff.Logo ?? local.Logo;
                    }

                    foreach (var plantDiff in diff.Plants)
                    {
                        var plant = dal.GetPlantByUUID(plantDiff.UUID);
                        if (plant == null)
                        {
                            if (plantDiff.SyncStatus == SyncStatusType.PULL)
                                local.Plants.Add(dal.realm.Add(plantDiff, true));
                            continue;
                        }

                        if (plantDiff.SyncStatus == SyncStatusType.PULL && scope == SyncProducerScope.All)
                            VersusTool<Plant, Plant>.CopyPrimitiveFields(plantDiff, plant);
                        foreach (var mixDiff in plantDiff.Mixes.Where(m => m.SyncStatus == SyncStatusType.PULL))
                        {
                            var mix = dal.GetMixByUUID(mixDiff.UUID);
                            if (mix == null)
                                plant.Mixes.Add(dal.realm.Add(mixDiff, true));
                            else
                                VersusTool<ConcreteMix, ConcreteMix>.CopyPrimitiveFields(mixDiff, mix);
                        }
                    }
                }
            });
        }
    }
}
