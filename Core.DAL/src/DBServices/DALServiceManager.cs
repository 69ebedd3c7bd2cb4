/*
 * Serves as the data-access facade for projects, sections, sensors, images, thresholds, concrete
 * mixes, producers and plants. It sends each call to a per-entity repository that the constructor
 * binds either to a Realm database or to in-memory mock repositories, chosen by
 * GlobleValues.IsMockup. Writes share one Realm write held in _transaction. Most mutators first
 * call Update(x, false) or a repository StartTransaction to open or join that write, then change
 * tracked objects, then end with CommitTransaction or CancelTransaction. Because of this, calls
 * with commit false can be chained inside a larger operation such as TransferProjects. Read
 * methods drop soft-deleted rows and most apply a company filter based on Account.Current;
 * UISingleton caches one instance per configured environment.
 */
using Core.Authentication.Model;
using Core.DAL.DBModel;
using Core.DAL.DBServices.Mock;
using Core.Utility;
using Core.Utility.Extentions;
using PCLStorage;
using Realms;
using Realms.Sync;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Utility.Extentions;

namespace Core.DAL.DBServices
{
    /// <summary>
    /// Holds one repository per entity type plus one shared write transaction. An instance should
    /// only be used where its write state is not interleaved with another caller's writes, since
    /// _transaction is a single field.
    /// </summary>
    public class DALServiceManager
    {
        /// <summary>
        /// Repositories are all Realm-backed or all mock, never mixed, because the constructor
        /// assigns the whole set in one branch or the other.
        /// </summary>
        private IRepository<Project> _projectDAO;
        private IRepository<Section> _sectionDAO;
        private IRepository<Sensor> _sensorDAO;
        private IRepository<LocalImage> _imageDAO;
        private IRepository<ConcreteMix> _mixDAO;
        private IRepository<Producer> _producerDAO;
        private IRepository<Plant> _plantDAO;
        private IRepository<ParameterThreshold> _thresholdDAO;

        /// <summary>
        /// Remembers which environment the Realm was opened for, so UISingleton can tell when the
        /// configured environment has changed and the cached instance is stale.
        /// </summary>
        private string EnvironmentOfRealm = "Production";

        /// <summary>
        /// Stays null in mock mode, which makes StartTransaction return false there.
        /// </summary>
        public Realm realm { get; private set; }

        /// <summary>
        /// The default argument and an explicit "Production" are treated the same way: both are
        /// replaced by the environment from AppProperties. Only a caller passing some other string
        /// pins the instance to that environment.
        /// </summary>
        public DALServiceManager(string environment = "Production")
        {
            EnvironmentOfRealm = "Production";

            if ("Production".Equals(environment))
            {
                // After this, "Production" means "whatever the app is configured for", not
                // literally the production database.
                environment = Utility.Properties.AppProperties.Instance().Environment;
            }

            EnvironmentOfRealm = environment;

            if (!GlobleValues.IsMockup)
            {
                // The Realm instance is opened once here and handed to every Realm repository, so
                // all of them read and write through the same Realm and the same write
                // transaction.
                realm = DBResourceManager.GetRealmInstance(EnvironmentOfRealm);

                _projectDAO = new ImpProjectRepository(realm);
                _sectionDAO = new ImpSectionRepository(realm);
                _sensorDAO = new ImpSensorRepository(realm);
                _imageDAO = new ImpLocalImageRepository(realm);
                _thresholdDAO = new ImpParameterThresholdRepository(realm);
                _mixDAO = new ImpConcreteMixRepository(realm);
                _producerDAO = new ImpProducerRepository(realm);
                _plantDAO = new ImpPlantRepository(realm);
            }
            else
            {
                // Mock repositories get no Realm, so realm stays null and transaction helpers that
                // need it return false instead of opening a write.
                _imageDAO = new ImpLocalImageMockRepository();
                _projectDAO = new ImpProjectMockRepository();
                _sectionDAO = new ImpSectionMockRepository();
                _sensorDAO = new ImpSensorMockRepository();
                _thresholdDAO = new ImpParameterThresholdMockRepository();
                _mixDAO = new ImpConcreteMixMockRepository();
                _producerDAO = new ImpProducerMockRepository();
                _plantDAO = new ImpPlantMockRepository();
            }
        }

        /// <summary>
        /// Turns a thread-safe reference, created on another thread, into a live LocalImage on the
        /// calling thread. In mock mode the cast yields null, so the method returns null.
        /// </summary>
        public LocalImage ResolveReference(ThreadSafeReference.Object<LocalImage> imageReference)
        {
            return (_imageDAO as ImpLocalImageRepository)?.ResolveReference(imageReference);
        }

        /// <summary>
        /// Volatile so that a thread reading the cached instance sees the latest assignment.
        /// Creation itself is not guarded by a lock.
        /// </summary>
        private static volatile DALServiceManager _instance;

        /// <summary>
        /// Returns the cached manager, rebuilding it when the configured environment differs from
        /// the one the cached instance was opened for.
        /// </summary>
        public static DALServiceManager UISingleton()
        {
            // An environment switch discards the old instance. Objects already obtained from the
            // old instance's Realm are not refreshed by this.
            if (_instance != null
                && !_instance.EnvironmentOfRealm.Equals(Utility.Properties.AppProperties.Instance().Environment))
            {
                _instance = null;
            }

            if (_instance == null && _instance == null)
            {
                // The current environment is passed explicitly. A value other than "Production" is
                // kept as is by the constructor, and "Production" is re-read from AppProperties,
                // which yields the same value.
                _instance =
                    new DALServiceManager(Utility.Properties.AppProperties.Instance().Environment);
            }

            return _instance;
        }

        /// <summary>
        /// The one write transaction shared by all write helpers of this instance. While it is
        /// non-null, further StartTransaction or repository StartTransaction calls join it instead
        /// of opening a new one.
        /// </summary>
        private Realms.Transaction _transaction;
        
        /// <summary>
        /// Opens a write, or reports that one is already held. It returns true when a write is held
        /// by this instance after the call. It returns false in mock mode (no realm), and also when
        /// the Realm is already in a transaction that this instance does not own, because then
        /// BeginWrite is skipped and _transaction stays null.
        /// </summary>
        public bool StartTransaction()
        {
            // Re-entrant: a second call while a write is open simply reports success, so nested
            // helpers can call this freely.
            if (_transaction != null)
                return true;
            if (realm == null)
                return false;

            // BeginWrite is only called when the Realm has no open write, since a Realm allows
            // just one write transaction at a time.
            if (!realm.IsInTransaction)
            {
                _transaction = realm.BeginWrite();
            }

            return _transaction != null;
        }
        
        /// <summary>
        /// Ends the shared write. It returns false if no write is held. If the Realm still has an
        /// open, non-closed transaction, it commits; a failed commit is logged and rolled back, and
        /// the method returns false. Otherwise it just clears the field and returns true.
        /// </summary>
        public bool CommitTransaction()
        {
            if (_transaction == null)
                return false;

            if (realm.IsInTransaction && !realm.IsClosed)
            {
                try
                {
                    // Commit can throw, for example when the Realm rejects the written objects.
                    // The catch turns that into a rollback and a false result instead of an
                    // exception.
                    _transaction.Commit();
                }
                catch (Exception e)
                {
                    Logger.Debug(e);
                    // CancelTransaction also clears _transaction, so the next StartTransaction
                    // opens a fresh write.
                    CancelTransaction();
                    return false;
                }
            }

            // Clearing the field is what lets the next StartTransaction begin a new write. If it
            // stayed set, later calls would believe a write is still open.
            _transaction = null;
            return true;
        }

        /// <summary>
        /// Rolls back the shared write: disposing an uncommitted Realm transaction discards its
        /// changes. It returns false when there is nothing to cancel, and true otherwise.
        /// </summary>
        public bool CancelTransaction()
        {
            if (_transaction == null)
                return false;

            // Dispose is skipped when the Realm is no longer in a transaction, such as after a
            // successful commit. The field is cleared in both cases.
            if (realm.IsInTransaction)
            {
                _transaction.Dispose();
            }

            _transaction = null;
            return true;
        }

        /// <summary>
        /// Starts a background cleanup that hard-deletes every project, mix and threshold with a
        /// non-empty CompanyUUID. Records with a null or empty CompanyUUID are kept. It returns
        /// right away without waiting for the deletions.
        /// </summary>
        public void CleanDBAsyncAtLogout()
        {
            // Runs synchronously on the caller's thread, before the background task is queued, and
            // changes the configuration object of the default Realm instance.
            Realm.GetInstance().Config.EncryptionKey = new byte[64];

            // The deletions run on a thread-pool thread, so this method cannot report whether they
            // succeeded. Exceptions stay inside the returned task, which is not observed.
            Task.Run(() =>
            {
                IRepository<Project> projectDAO;
                IRepository<ConcreteMix> mixDAO;
                IRepository<ParameterThreshold> thresholdDAO;
                // The task builds its own repositories instead of reusing this instance's fields.
                // On the background thread it needs Realm instances opened on that thread.
                if (GlobleValues.IsMockup)
                {
                    projectDAO = new ImpProjectMockRepository();
                    thresholdDAO = new ImpParameterThresholdMockRepository();
                    mixDAO = new ImpConcreteMixMockRepository();
                }
                else
                {
                    // Always targets the "Production" environment name, whatever
                    // EnvironmentOfRealm this instance holds. Each repository gets its own
                    // GetRealmInstance call.
                    projectDAO = new ImpProjectRepository(
                        DBResourceManager.GetRealmInstance("Production")
                    );
                    mixDAO = new ImpConcreteMixRepository(
                        DBResourceManager.GetRealmInstance("Production")
                    );
                    thresholdDAO = new ImpParameterThresholdRepository(
                        DBResourceManager.GetRealmInstance("Production")
                    );
                }

                // commit: true makes each Delete finish its own write. The three deletions are
                // therefore independent, and a failure in a later one does not undo an earlier
                // one.
                projectDAO.Delete(
                    (project) =>
                        project.CompanyUUID != null
                        && project.CompanyUUID != string.Empty,
                    commit: true
                );

                mixDAO.Delete(
                    (mix) =>
                        mix.CompanyUUID != null
                        && mix.CompanyUUID != string.Empty,
                    commit: true
                );
                thresholdDAO.Delete(
                    (threshold) =>
                        threshold.CompanyUUID != null
                        && threshold.CompanyUUID != string.Empty,
                    commit: true
                );
            });
        }

        /// <summary>
        /// Version-1 sections kept their picture as a file referenced by an ImageLink ending in
        /// ".section". This step loads those bytes into a LocalImage stored with the section.
        /// Example: ImageLink "abc.section" reads the image named "abc", attaches its bytes and
        /// rewrites ImageLink to "abc". The changes are made on live objects, so the caller must
        /// already hold the write that MigrateDBV1ToV2 opens.
        /// </summary>
        private async Task MigrateSectionDBV1ToV2()
        {
            var sections = _sectionDAO.Get(
                section => section.IsDeleted == false
                    && section.ImageLink != null
                    && section.ImageLink != string.Empty
                    && section.ImageLink.EndsWith(".section", StringComparison.OrdinalIgnoreCase),
                query => query.OrderByDescending(sensor => sensor.EditedAt)
                );
            // An empty result is not an error: nothing to migrate means the failure count stays
            // unchanged.
            if (sections == null || sections.Count() == 0) return;
            foreach (var section in sections)
            {
                // Strips both the directory and the extension, so only the bare name is passed to
                // the image lookup.
                var imageName = Path.GetFileNameWithoutExtension(section.ImageLink);
                byte[] imageByte = await FileManager.GetImageByteFromSmartRockAsync(imageName);
                if (imageByte != null)
                {
                    section.Image = new LocalImage
                    {
                        ImageBytes = imageByte
                    };
                    // Rewriting the link means the section no longer matches the ".section"
                    // filter, so a later migration run skips it.
                    section.ImageLink = imageName;
                }
                else
                {
                    // A missing image leaves the section untouched and counts a failure. This
                    // keeps the migration flag set so the whole migration runs again later.
                    failureCountOnMigrationDBV1ToV2++;
                }
            }
        }

        /// <summary>
        /// Same as the section step for sensors whose ImageLink ends in ".sensor", with one
        /// difference: the link is left unchanged. A sensor already migrated therefore still
        /// matches the filter and is re-read on a later run.
        /// </summary>
        private async Task MigrateSensorDBV1ToV2()
        {
            var sensors = _sensorDAO.Get(
                    sensor => sensor.IsDeleted == false
                        && sensor.ImageLink != null
                        && sensor.ImageLink != string.Empty
                        && sensor.ImageLink.EndsWith(".sensor", StringComparison.OrdinalIgnoreCase),
                    query => query.OrderByDescending(sensor => sensor.EditedAt)
                );
            if (sensors == null || sensors.Count() == 0) return;
            foreach (var sensor in sensors)
            {
                // The image is looked up by the link's bare file name, for example "xyz.sensor"
                // gives "xyz".
                byte[] imageByte = await FileManager.GetImageByteFromSmartRockAsync(Path.GetFileNameWithoutExtension(sensor.ImageLink));
                if (imageByte != null)
                {
                    sensor.Image = new LocalImage
                    {
                        ImageBytes = imageByte
                    };
                    //No need to modify ImageLink.
                }
                else
                {
                    failureCountOnMigrationDBV1ToV2++;
                }
            }
        }

        /// <summary>
        /// Counts problems during one MigrateDBV1ToV2 run. Any non-zero value keeps the
        /// NeedDBMigrationV1ToV2 property set.
        /// </summary>
        private int failureCountOnMigrationDBV1ToV2 = 0;

        /// <summary>
        /// Runs both migration steps inside one shared write and commits once, so section and
        /// sensor changes are saved together or not at all.
        /// </summary>
        public async Task MigrateDBV1ToV2()
        {
            // Reset first, because the helper steps only ever add to this counter.
            failureCountOnMigrationDBV1ToV2 = 0;

            // In mock mode StartTransaction returns false, so the else branch counts a failure and
            // the flag is never cleared there.
            if (StartTransaction())
            {
                try
                {
                    await MigrateSectionDBV1ToV2();
                    await MigrateSensorDBV1ToV2();

                    // A failed commit is already rolled back inside CommitTransaction. Counting it
                    // here keeps the flag set.
                    bool isTransactionCommitSuccess = CommitTransaction();
                    if (!isTransactionCommitSuccess)
                    {
                        failureCountOnMigrationDBV1ToV2++;
                    }
                }
                catch
                {
                    // Any exception from either step, including a failed image read, discards all
                    // changes made so far in this run.
                    CancelTransaction();
                    failureCountOnMigrationDBV1ToV2++;
                }
            }
            else
            {
                failureCountOnMigrationDBV1ToV2++;
            }

            // On a failure the flag stays set, so the next start of the migration tries again.
            if (failureCountOnMigrationDBV1ToV2 == 0)
            {
                Utility.Properties.AppProperties.Instance().NeedDBMigrationV1ToV2 = false;
            }
        }

        #region CRUD for project

        /// <summary>
        /// Stamps the project with the user's company (or an empty string when there is no user)
        /// and adds it through the shared write. With commit false, the write stays open for the
        /// caller to finish.
        /// </summary>
        public bool Add(Project project, bool commit = true, Account user = null)
        {
            if (user == null)
            {
                // A null user falls back to the signed-in account. If that is also null,
                // CompanyUUID becomes an empty string.
                user = Account.Current;
            }

            project.CompanyUUID = user?.CompanyUUID ?? string.Empty;
            
            if (commit)
            {
                // Owner assignment only happens on a committing add. With commit false, whatever
                // PlatformUserUUIDs the caller set is kept, as TransferProjects relies on.
                project.PlatformUserUUIDs = user.UUID;
                //add user
            }

            // Passes the shared transaction field by reference, so the repository can set or reuse
            // the same write that CommitTransaction and CancelTransaction later use.
            _projectDAO.StartTransaction(ref _transaction);

            //General conditions
            return _projectDAO.Add(project, commit);
        }

        /// <summary>
        /// Copies the editable fields of a detached entity onto its stored counterpart inside one
        /// write and stamps EditedAt. It returns the commit result, or false after a rollback if
        /// copying throws.
        /// </summary>
        public bool Update(Project entity, Project dbEntity)
        {
            // Opens or joins the write before any field of dbEntity changes, because Realm rejects
            // changes to a managed object outside a write.
            Update(dbEntity, false);

            try
            {
                VersusTool<Project, Project>.CopyPrimitiveFields(entity, dbEntity);
                dbEntity.EditedAt = DateTimeTool.GetUTCDateTimeStampInSecond();

                return CommitTransaction();
            }
            catch
            {
                CancelTransaction();
                return false;
            }
        }

        /// <summary>
        /// Joins or opens the shared write and passes commit through. Callers passing false use
        /// this only to get a write open before changing the object themselves.
        /// </summary>
        public bool Update(Project project, bool commit = true)
        {
            _projectDAO.StartTransaction(ref _transaction);
            return _projectDAO.Update(project, commit);
        }

        /// <summary>
        /// Mark project, section, sensor as deleted
        /// image will be deleted at merge
        /// </summary>
        /// <param name="project"></param>
        public bool MarkDeleted(Project project, bool commit = true)
        {
            // Delegates the soft delete to the repository, which handles the transaction on its
            // own. The shared _transaction is not passed here.
            return _projectDAO.MarkDeleted(project, commit);
        }
        
        /// <summary>
        /// This method will be called when we enter project details
        /// </summary>
        /// <param name="project"></param>
        /// <returns></returns>
        public bool MarkRead(Project project, bool commit = true)
        {
            // Already-read projects return at once without opening a write, so this cheap check
            // avoids a transaction each time details are shown.
            if (project.IsRead)
            {
                return true;
            }
            // The DB lock keeps other threads that use the same lock from running their writes
            // between opening and committing this one.
            lock (ThreadResourceManager.DBLocker)
            {
                try
                {
                    _projectDAO.StartTransaction(ref _transaction);

                    _projectDAO.Update(project, false);
                    project.IsRead = true;

                    // Read state cascades downward: opening a project marks all of its sections
                    // and their sensors read too. A null Sections or Sensors collection is
                    // skipped.
                    project.Sections?.ForEach(section =>
                    {
                        section.IsRead = true;
                        section.Sensors?.ForEach(sensor =>
                        {
                            sensor.IsRead = true;
                        });
                    });

                    // With commit false, the flags are changed but the write stays open in
                    // _transaction for the caller to commit or cancel.
                    if (commit)
                    {
                        CommitTransaction();
                    }
                    return true;
                }
                catch(Exception e)
                {
                    Logger.Debug(e);
                    CancelTransaction();
                    return false;
                }
            }
        }

        /// <summary>
        /// Looks up by UUID with no filter, so deleted or archived projects are returned too.
        /// </summary>
        public Project GetProjectByUUID(string uuid)
        {
            return _projectDAO.FindByUUID(uuid);
        }

        /// <summary>
        /// This method will return all project does not have a project it's created by an user
        /// </summary>
        /// <returns></returns>
        public IEnumerable<Project> GetActiveProjects()
        {
            // Reads UUID right away, so Account.Current must not be null when this is called.
            Account user = Account.Current;
            string userUUID = user.UUID;
            //If internet disconnected
            //If internet connection is good, we can use permission as filter
            if (user.IsAnonymous || user.CompanyUUID == null)
            {
                return _projectDAO.Get(
                    project => project.IsDeleted == false
                        && project.IsArchived == false
                        && (
                            string.IsNullOrEmpty(project.CompanyUUID)
                            ||
                            project.CompanyUUID.Equals(
                                        "d06fd794-3cca-4385-947e-9dd30e3638b1",
                                        StringComparison.OrdinalIgnoreCase
                            )
                        ),
                    query => query.OrderByDescending(project => project.CreatedAt)
                );
            }

            // A company user without a UUID sees all live projects of their company, with no
            // per-user filter.
            if (userUUID == null)
            {
                return _projectDAO.Get(
                    project => project.IsDeleted == false
                        && project.IsArchived == false
                        && project.CompanyUUID.Equals(
                            user.CompanyUUID,
                            StringComparison.OrdinalIgnoreCase
                    ),
                    query => query.OrderByDescending(project => project.CreatedAt)
                );
            }

            // Otherwise a project must belong to the user's company and list the user in
            // PlatformUserUUIDs. The list check is a case-insensitive substring test on that
            // string, so any PlatformUserUUIDs value containing the user's UUID matches.
            return _projectDAO.Get(
                project => project.IsDeleted == false
                    && project.IsArchived == false
                    && project.CompanyUUID.Equals(
                        user.CompanyUUID,
                        StringComparison.OrdinalIgnoreCase
                    )
                    && project.PlatformUserUUIDs.Contains(
                            userUUID,
                            StringComparison.OrdinalIgnoreCase
                    ),
                query => query.OrderByDescending(project => project.CreatedAt)
            );
        }

        /// <summary>
        /// Same three-way filter as GetActiveProjects, but it returns the repository's IQueryable.
        /// The per-user branch also requires PlatformUserUUIDs to be non-empty before the substring
        /// test.
        /// </summary>
        public IQueryable<Project> GetActiveProjectsResult()
        {
            Account user = Account.Current;
            string userUUID = user.UUID;
            //If internet disconnected
            //If internet connection is good, we can use permission as filter
            if (user.IsAnonymous || user.CompanyUUID == null)
            {
                return _projectDAO.GetQueryResult(
                    project => project.IsDeleted == false
                        && project.IsArchived == false
                        && (
                            string.IsNullOrEmpty(project.CompanyUUID)
                            ||
                            project.CompanyUUID.Equals(
                                        "d06fd794-3cca-4385-947e-9dd30e3638b1",
                                        StringComparison.OrdinalIgnoreCase
                            )
                        ),
                    query => query.OrderByDescending(project => project.CreatedAt)
                );
            }

            if (userUUID == null)
            {
                return _projectDAO.GetQueryResult(
                    project => project.IsDeleted == false
                        && project.IsArchived == false
                        && project.CompanyUUID.Equals(
                            user.CompanyUUID,
                            StringComparison.OrdinalIgnoreCase
                    ),
                    query => query.OrderByDescending(project => project.CreatedAt)
                );
            }

            return _projectDAO.GetQueryResult(
                project => project.IsDeleted == false
                    && project.IsArchived == false
                    && project.CompanyUUID.Equals(
                        user.CompanyUUID,
                        StringComparison.OrdinalIgnoreCase
                    )
                    && !string.IsNullOrEmpty(project.PlatformUserUUIDs)
                    && project.PlatformUserUUIDs.Contains(
                            userUUID,
                            StringComparison.OrdinalIgnoreCase
                    ),
                query => query.OrderByDescending(project => project.CreatedAt)
            );
        }

        /// <summary>
        /// Archived projects are not filtered by company or user. They are ordered by most recently
        /// archived first.
        /// </summary>
        public IEnumerable<Project> GetArchivedProjects()
        {
            return _projectDAO.Get(
                project => project.IsDeleted == false && project.IsArchived == true,
                query => query.OrderByDescending(project => project.ArchivedAt)
            );
        }

        public IQueryable<Project> GetArchivedProjectsResult()
        {
            return _projectDAO.GetQueryResult(
                project => project.IsDeleted == false && project.IsArchived == true,
                query => query.OrderByDescending(project => project.ArchivedAt)
            );
        }

        /// <summary>
        /// Opens the write, sets the archive flag and the archive time in UTC seconds, then
        /// commits. The returned bool is the commit result.
        /// </summary>
        public bool Archive(Project project)
        {
            Update(project, false);

            project.IsArchived = true;
            project.ArchivedAt = DateTimeTool.GetUTCDateTimeStampInSecond();

            return CommitTransaction();
        }

        /// <summary>
        /// Only clears IsArchived. ArchivedAt keeps its old value, so it still holds the last
        /// archive time.
        /// </summary>
        public bool Rearchive(Project project)
        {
            Update(project, false);

            project.IsArchived = false;

            return CommitTransaction();
        }

        /// <summary>
        /// This method will return all project for sync
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public IEnumerable<Project> GetSyncProjects(Account user = null)
        {
            //If internet disconnected
            //If internet connection is good, we can use permission as filter
            if (user == null || user.IsAnonymous || user.CompanyUUID == null)
            {
                return _projectDAO.Get(
                    project => project.IsDeleted == false
                        && project.IsArchived == false
                        && project.IsDemo == false
                        &&
                        (
                            string.IsNullOrEmpty(project.CompanyUUID)
                            ||
                            project.CompanyUUID.Equals(
                                    "d06fd794-3cca-4385-947e-9dd30e3638b1",
                                    StringComparison.OrdinalIgnoreCase
                            )
                        ),
                    query => query.OrderByDescending(project => project.CreatedAt)
                );
            }

            // With a company, sync takes every non-demo project of that company, including deleted
            // and archived ones. This lets deletions and archive changes be sent as well.
            return _projectDAO.Get(
                project => project.IsDemo == false
                    && project.CompanyUUID.Equals(
                        user.CompanyUUID,
                        StringComparison.OrdinalIgnoreCase
                    ),
                query => query.OrderByDescending(project => project.CreatedAt)
            );
        }

        /// <summary>
        /// Lists the projects that can be moved to a company: not deleted, not demo, and either
        /// without a company or stamped with the fixed UUID. Archived projects are included.
        /// </summary>
        public IQueryable<Project> GetTransferProjectsResult()
        {
            return _projectDAO.GetQueryResult(
               project => project.IsDeleted == false
                   && project.IsDemo == false
                   &&
                   (
                       string.IsNullOrEmpty(project.CompanyUUID)
                       ||
                       project.CompanyUUID.Equals(
                               "d06fd794-3cca-4385-947e-9dd30e3638b1",
                               StringComparison.OrdinalIgnoreCase
                       )
                   ),
               query => query.OrderByDescending(project => project.CreatedAt)
           );
        }

        //We need to transfer section, sensor and parameter as well
        //Special for platform transfer
        //Assume download project's mix and parameter is complete (site settings)
        public bool TransferProjects(IList<Project> projectsToTransfer, string companyUUID)
        {
            // One timestamp is taken before the loop, so every source project gets the same
            // EditedAt.
            var UTCTimeStampInSecond = DateTimeTool.GetUTCDateTimeStampInSecond();
            if (projectsToTransfer != null && projectsToTransfer.Count > 0)
            {
                lock (ThreadResourceManager.DBLocker)
                {
                    _projectDAO.StartTransaction(ref _transaction);
                    try
                    {
                        // These maps are keyed by the source UUID, so a mix or threshold shared by
                        // several sensors is copied only once. Example: sensors S1 and S2 both use
                        // mix M. S1 creates the copy M2 and stores it under M's UUID, and S2 finds
                        // M2 and links to it.
                        Dictionary<string, ConcreteMix> newMixDict = new Dictionary<string, ConcreteMix>();
                        Dictionary<string, ParameterThreshold> newThresholdDict = new Dictionary<string, ParameterThreshold>();

                        foreach (var projectToTransfer in projectsToTransfer)
                        {
                            // The object returned by Copy() gets a fresh UUID, so the new project
                            // is stored as a separate record next to the source one.
                            Project project = projectToTransfer.Copy();

                            project.UUID = Guid.NewGuid().ToString();
                            project.CompanyUUID = companyUUID;
                            project.IsArchived = false;
                            project.ArchivedAt = 0;
                            project.IsDemo = false;
                            project.PlatformUserUUIDs = Account.Current.UUID;
                            // commit false keeps the write open, and skips the owner overwrite in
                            // Add, so the PlatformUserUUIDs set just above stays.
                            Add(project, false);

                            // The source project stays in the database, flagged read-only and with
                            // a new EditedAt, so the change can be seen and synced.
                            projectToTransfer.IsReadOnly = true;
                            projectToTransfer.EditedAt = UTCTimeStampInSecond;

                            var sections = projectToTransfer.Sections;
                            if (sections != null && sections.Count > 0)
                            {
                                foreach (var sectionToTransfer in sections)
                                {
                                    Section section = sectionToTransfer.Copy();

                                    section.UUID = Guid.NewGuid().ToString();
                                    // Added with commit false, so the copied section keeps the
                                    // CreatedAt and EditedAt it carried over instead of getting
                                    // the current time.
                                    AddSectionToProject(section, project, false);

                                    var sensors = sectionToTransfer.Sensors;
                                    if (sensors != null && sensors.Count > 0)
                                    {
                                        foreach (var sensorToTransfer in sensors)
                                        {
                                            Sensor sensor = sensorToTransfer.Copy();

                                            sensor.UUID = Guid.NewGuid().ToString();
                                            //remove existing mix and threshold
                                            sensor.Mix = null;
                                            sensor.Threshold = null;
                                            // commit false makes AddSensorToSection compare
                                            // same-MAC sensors against this copy's carried-over
                                            // CreatedAt instead of the current time.
                                            AddSensorToSection(sensor, section, false);

                                            //now we will need to copy this mix and threshold
                                            if (sensorToTransfer.Mix != null)
                                            {
                                                //search in dict first
                                                ConcreteMix newMix;
                                                bool hasTransferedMix = newMixDict.TryGetValue(
                                                    sensorToTransfer.Mix.UUID,
                                                    out newMix
                                                );
                                                if (!hasTransferedMix)
                                                {
                                                    newMix = sensorToTransfer.Mix.Copy();
                                                    newMix.UUID = Guid.NewGuid().ToString();
                                                    newMix.IsDemo = false;
                                                    newMix.CompanyUUID = companyUUID;
                                                    Add(newMix, false);
                                                    newMixDict.Add(sensorToTransfer.Mix.UUID, newMix);
                                                }
                                                // The new sensor is linked to the copied mix, never
                                                // to the source mix, so the transferred project has
                                                // no references into the old company's data.
                                                LinkConcreteMixToSensor(newMix, sensor, false);
                                            }

                                            if (sensorToTransfer.Threshold != null)
                                            {
                                                //search in dict first
                                                ParameterThreshold newThreashold;
                                                bool hasTransferedThreshold = newThresholdDict.TryGetValue(
                                                    sensorToTransfer.Threshold.UUID,
                                                    out newThreashold
                                                );
                                                if (!hasTransferedThreshold)
                                                {
                                                    newThreashold = sensorToTransfer.Threshold.Copy();
                                                    newThreashold.UUID = Guid.NewGuid().ToString();
                                                    newThreashold.IsDemo = false;
                                                    newThreashold.CompanyUUID = companyUUID;
                                                    Add(newThreashold, false);
                                                    newThresholdDict.Add(sensorToTransfer.Threshold.UUID, newThreashold);
                                                }
                                                LinkThresholdToSensor(newThreashold, sensor, false);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // Nothing written during the loop is saved until this single commit.
                        return CommitTransaction();
                    }
                    catch (Exception e)
                    {
                        Logger.Debug(e);
                        CancelTransaction();
                        return false;
                    }
                }
            }
            return true;
        }
        #endregion

        #region CRUD for section

        /// <summary>
        /// Adding section into project
        /// This function will not add new section into DB, but update an existing project
        /// that already tracked by DB
        /// </summary>
        /// <param name="section"></param>
        /// <param name="project"></param>
        public bool AddSectionToProject(Section section, Project project, bool commit = true)
        {
            // Opens or joins the write through the project, since adding to project.Sections
            // changes a managed object.
            Update(project, false);

            try
            {
                _sectionDAO.Add(section, false);
                // Adding to the parent's list ties the section to the project. Callers such as
                // GetActiveSections find sections through this list.
                project.Sections.Add(section);

                // Mock repositories have no automatic back link, so the parent reference is set by
                // hand.
                if (GlobleValues.IsMockup)
                {
                    //not realm only
                    section.Project = project;
                }

                if (commit)
                {
                    var UTCTimeStampInSecond = DateTimeTool.GetUTCDateTimeStampInSecond();
                    //UI will use server time from preference to override local time of entity
                    //do not need to worry about exact but rough is good enough
                    section.CreatedAt = UTCTimeStampInSecond;
                    section.EditedAt = UTCTimeStampInSecond;

                    return CommitTransaction();
                }
            }
            catch (Exception e)
            {
                Logger.Debug(e);
                CancelTransaction();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Like the project version, but the Image reference is also assigned, apart from the
        /// primitive-field copy.
        /// </summary>
        public bool Update(Section entity, Section dbEntity)
        {
            Update(dbEntity, false);

            try
            {
                VersusTool<Section, Section>.CopyPrimitiveFields(entity, dbEntity);
                dbEntity.Image = entity.Image;
                dbEntity.EditedAt = DateTimeTool.GetUTCDateTimeStampInSecond();

                return CommitTransaction();
            }
            catch
            {
                CancelTransaction();
                return false;
            }
        }

        /// <summary>
        /// Joins or opens the shared write through the section repository and passes commit
        /// through.
        /// </summary>
        public bool Update(Section section, bool commit = true)
        {
            _sectionDAO.StartTransaction(ref _transaction);
            return _sectionDAO.Update(section, commit);
        }

        /// <summary>
        /// Mark section, and all sensor as deleted
        /// image will be deleted at merge
        /// </summary>
        /// <param name="section"></param>
        public bool MarkDeleted(Section section, bool commit = true)
        {
            // Delegates the soft delete to the section repository, which handles its own
            // transaction.
            return _sectionDAO.MarkDeleted(section, commit);
        }

        /// <summary>
        /// This method will be called when we enter section details
        /// </summary>
        /// <param name="section"></param>
        /// <returns></returns>
        public bool MarkRead(Section section, bool commit = true)
        {
            // Skips the write entirely when the section is already read.
            if (section.IsRead)
            {
                return true;
            }
            lock (ThreadResourceManager.DBLocker)
            {
                try
                {
                    _sectionDAO.StartTransaction(ref _transaction);

                    _sectionDAO.Update(section, false);
                    section.IsRead = true;

                    // Cascades the read flag to the section's sensors but not up to the project.
                    section.Sensors?.ForEach(sensor =>
                    {
                        sensor.IsRead = true;
                    });

                    if (commit)
                    {
                        CommitTransaction();
                    }
                    return true;
                }
                catch (Exception e)
                {
                    Logger.Debug(e);
                    CancelTransaction();
                    return false;
                }
            }
        }

        /// <summary>
        /// Looks up by UUID without filtering deleted sections.
        /// </summary>
        public Section GetSectionByUUID(string uuid)
        {
            return _sectionDAO.FindByUUID(uuid);
        }

        /// <summary>
        /// Get all section from project which is active
        /// </summary>
        /// <returns></returns>
        public IEnumerable<Section> GetActiveSections()
        {
            var projects = this.GetActiveProjects();
            if (projects == null || !projects.Any())
            {
                return null;
            }
            var sections = new List<Section>();
            foreach (var project in projects)
            {
                var activeSectionFromProject = project.Sections.Where(section => !section.IsDeleted);
                sections.AddRange(activeSectionFromProject);
            }
            return sections.OrderByDescending(section => section.CreatedAt);
        }

        /// <summary>
        /// Get all section from project which is active, by project UUID
        /// </summary>
        /// <returns></returns>
        public IEnumerable<Section> GetActiveSectionsByProjectUUID(string projectUUID)
        {
            var project = _projectDAO.FindByUUID(projectUUID);
            if (project == null)
            {
                return null;
            }
            var sections = project.Sections;
            if (sections == null)
                return null;

            var activeSection = sections.Where(section => !section.IsDeleted);
            if (activeSection == null)
                return null;

            return activeSection.OrderByDescending(section => section.CreatedAt);
        }

        /// <summary>
        /// Same as the UUID variant, but for a project already loaded. A null project gives null.
        /// </summary>
        public IEnumerable<Section> GetActiveSectionsByProject(Project projectInDB)
        {
            if (projectInDB == null)
            {
                return null;
            }

            var sections = projectInDB.Sections;
            if (sections == null)
                return null;

            var activeSection = sections.Where(section => !section.IsDeleted);
            if (activeSection == null)
                return null;

            return activeSection.OrderByDescending(section => section.CreatedAt);
        }
        #endregion

        #region CRUD for Sensor

        /// <summary>
        /// Adds a sensor to a stored section within the shared write. Another live sensor in the
        /// same project with the same MAC address is resolved first: whichever was created earlier
        /// is marked deleted. With commit true it sets the new sensor's timestamps to now and
        /// commits; with commit false it returns true and leaves the write open. An exception is
        /// logged, the write is cancelled, and the method returns false.
        /// </summary>
        public bool AddSensorToSection(Sensor sensor, Section section, bool commit = true)
        {
            try
            {
                // Opens or joins the write first, because the MAC resolution below changes stored
                // sensors.
                Update(section, false);
                var project = section.Project;
                //find all this sensor with the same mac address, and mark them as deleted
                var sensorsWithSameMac = GetAllActiveSensorsByMac(sensor.MacAddress, section.Project);
                if (sensorsWithSameMac != null && sensorsWithSameMac.Any())
                {
                    foreach (var deviceWithSameMac in sensorsWithSameMac)
                    {
                        // A new sensor gets its CreatedAt (now) only below, so compare with that.
                        if (deviceWithSameMac.CreatedAt < (commit ? DateTimeTool.GetUTCDateTimeStampInSecond() : sensor.CreatedAt))
                        {
                            // Example with commit false: the new sensor has CreatedAt 200, and an
                            // existing same-MAC sensor has 100, so the existing one is marked
                            // deleted. If the existing one had 300, the new sensor would be marked
                            // deleted instead.
                            deviceWithSameMac.IsDeleted = true;
                        }
                        else
                        {
                            sensor.IsDeleted = true;
                        }
                    }
                }

                if (commit)
                {
                    var UTCTimeStampInSecond = DateTimeTool.GetUTCDateTimeStampInSecond();
                    //UI will use server time from preference to override local time of entity
                    //do not need to worry about exact but rough is good enough
                    sensor.CreatedAt = UTCTimeStampInSecond;
                    sensor.EditedAt = UTCTimeStampInSecond;
                }

                //section is an object tracked by DB.
                //if the object can not find this sensor in realm
                //while creating this sensor entity
                //this entity will become hidden to all other
                //until another update operation happened on an parent entity 
                //in this case, section will refer to this sensor, and all other sensor will be visible.
                _sensorDAO.Add(sensor, false);
                section.Sensors.Add(sensor);

                if (GlobleValues.IsMockup)
                {
                    //not realm only
                    sensor.Section = section;
                }

                if (commit)
                {
                    return CommitTransaction();
                }
                return true;
            }
            catch (Exception e)
            {
                Logger.Debug(e);
                CancelTransaction();
            }
            return false;
        }

        /// <summary>
        /// Besides the primitive-field copy, the Mix, Threshold and Image references are assigned,
        /// so the stored sensor takes the incoming entity's links, including null ones.
        /// </summary>
        public bool Update(Sensor entity, Sensor dbEntity)
        {
            Update(dbEntity, false);

            try
            {
                VersusTool<Sensor, Sensor>.CopyPrimitiveFields(entity, dbEntity);
                dbEntity.Mix = entity.Mix;
                dbEntity.Threshold = entity.Threshold;
                dbEntity.Image = entity.Image;
                dbEntity.EditedAt = DateTimeTool.GetUTCDateTimeStampInSecond();

                return CommitTransaction();
            }
            catch
            {
                CancelTransaction();
                return false;
            }
        }

        /// <summary>
        /// Joins or opens the shared write through the sensor repository and passes commit through.
        /// </summary>
        public bool Update(Sensor sensor, bool commit = true)
        {
            _sensorDAO.StartTransaction(ref _transaction);
            return _sensorDAO.Update(sensor, commit);
        }

        /// <summary>
        /// Delegates the soft delete to the sensor repository, which handles its own transaction.
        /// </summary>
        public bool MarkDeleted(Sensor sensor, bool commit = true)
        {
            return _sensorDAO.MarkDeleted(sensor, commit);
        }

        /// <summary>
        /// This method will be called when we enter sensor details
        /// </summary>
        /// <param name="sensor"></param>
        /// <returns></returns>
        public bool MarkRead(Sensor sensor, bool commit = true)
        {
            if (sensor.IsRead)
            {
                return true;
            }
            lock (ThreadResourceManager.DBLocker)
            {
                try
                {
                    _sensorDAO.StartTransaction(ref _transaction);

                    _sensorDAO.Update(sensor, false);
                    sensor.IsRead = true;

                    if (commit)
                    {
                        CommitTransaction();
                    }
                    return true;
                }
                catch (Exception e)
                {
                    Logger.Debug(e);
                    CancelTransaction();
                    return false;
                }
            }
        }

        /// <summary>
        /// Looks up by UUID without filtering deleted sensors.
        /// </summary>
        public Sensor GetSensorByUUID(string uuid)
        {
            return _sensorDAO.FindByUUID(uuid);
        }

        /// <summary>
        /// Get all sensors from project which is active
        /// </summary>
        /// <returns></returns>
        public IEnumerable<Sensor> GetAllActiveSensors(Project project = null)
        {
            var filteredSensors = new List<Sensor>();
            if (project != null)
            {
                if (project.IsDeleted || project.IsArchived)
                {
                    return null;
                }
                var sections = project.Sections?.Where(section => !section.IsDeleted);

                if (sections == null || !sections.Any())
                {
                    return null;
                }
                foreach (var section in sections)
                {
                    var sensorsInSection = section.Sensors.Where(sensor => !sensor.IsDeleted);
                    filteredSensors.AddRange(sensorsInSection);
                }
                // Sections that exist but hold no live sensors give an empty sequence here, not
                // null.
                return filteredSensors.OrderByDescending(section => section.CreatedAt);
            }

            var activeProjects = this.GetActiveProjects();
            if (activeProjects == null || !activeProjects.Any())
            {
                return null;
            }

            foreach (var activeProject in activeProjects)
            {
                var activeSectionsOfProject = activeProject.Sections.Where(section => !section.IsDeleted);

                foreach (var activeSection in activeSectionsOfProject)
                {
                    var activeSensorsOfSection = activeSection.Sensors.Where(sensor => !sensor.IsDeleted);
                    filteredSensors.AddRange(activeSensorsOfSection);
                }
            }
            return filteredSensors;
        }

        /// <summary>
        /// Get all sensors from project which is active using the given mac address
        /// </summary>
        /// <returns></returns>
        public IEnumerable<Sensor> GetAllActiveSensorsByMac(string mac, Project project = null)
        {
            var filteredSensors = new List<Sensor>();
            if (project != null)
            {
                if (project.IsDeleted || project.IsArchived)
                {
                    return null;
                }
                var sections = project.Sections?.Where(section => !section.IsDeleted);

                if (sections == null || !sections.Any())
                {
                    return null;
                }
                foreach (var section in sections)
                {
                    var sensorsInSection = section.Sensors.Where(
                            sensor => !sensor.IsDeleted && sensor.MacAddress.Equals(mac, StringComparison.OrdinalIgnoreCase)
                    );
                    filteredSensors.AddRange(sensorsInSection);
                }
                return filteredSensors.OrderByDescending(section => section.CreatedAt);
            }

            // The repository query has no ordering, so the results in this branch come back in
            // repository order.
            var sensorsRes = _sensorDAO.Get(
                sensor => sensor.IsDeleted == false && sensor.MacAddress.Equals(mac, StringComparison.OrdinalIgnoreCase),
                null
            );
            if (sensorsRes == null || !sensorsRes.Any())
                return null;

            foreach (var sensor in sensorsRes)
            {
                var activeSection = sensor.Section;
                var activeProject = activeSection?.Project;
                // Archived projects are not excluded in this branch, unlike the branch for a given
                // project.
                if (
                        activeSection != null
                        && !activeSection.IsDeleted
                        && activeProject != null
                        && !activeProject.IsDeleted
                   )
                {
                    var user = Account.Current;
                    // Signed-out users and users without a company get every matching sensor.
                    // Company users get only those whose project belongs to their company.
                    if (user.IsAnonymous || user.CompanyUUID == null)
                    {
                        filteredSensors.Add(sensor);
                    }
                    else
                    {
                        if (activeProject.CompanyUUID.Equals(
                                    user.CompanyUUID,
                                    StringComparison.OrdinalIgnoreCase
                            ))
                        {
                            filteredSensors.Add(sensor);
                        }
                    }
                }
            }

            return filteredSensors;
        }

        /// <summary>
        /// Get all sensors from project which is active using the given mix
        /// </summary>
        /// <returns></returns>
        public IEnumerable<Sensor> GetAllActiveSensorsUsingMix(ConcreteMix mix)
        {
            var result = _sensorDAO.Get(
                sensor => sensor.IsDeleted == false && sensor.Mix == mix,
                null
            );

            if (result == null || !result.Any()) return null;

            IList<Sensor> sensors = new List<Sensor>();

            foreach (var sensor in result)
            {
                var activeSection = sensor.Section;
                var activeProject = activeSection?.Project;
                if (
                        activeSection != null
                        && !activeSection.IsDeleted
                        && activeProject != null
                        && !activeProject.IsDeleted
                   )
                {
                    sensors.Add(sensor);
                }
            }
            return sensors.AsEnumerable();
        }

        /// <summary>
        /// Returns all non-deleted sensors, newest first, as a query. Parent section and project
        /// state are not checked.
        /// </summary>
        public IQueryable<Sensor> GetAllActiveSensorsResult()
        {
            return _sensorDAO.GetQueryResult(
                sensor => sensor.IsDeleted == false,
                query => query.OrderByDescending(sensor => sensor.CreatedAt)
            );
        }

        /// <summary>
        /// Checks that the project exists, is not deleted and is not archived. Its sensors are then
        /// taken from GetAllActiveSensors, so the project must also pass the current user's project
        /// filter. The in-memory list is wrapped with AsQueryable, and null is returned when no
        /// sensor matches.
        /// </summary>
        public IQueryable<Sensor> GetActiveSensorsResultByProjectUUID(string projectUUID)
        {
            var project = this.GetProjectByUUID(projectUUID);
            if (project == null || project.IsDeleted || project.IsArchived)
            {
                return null;
            }
            var sensors = this.GetAllActiveSensors()?.Where(sensor => sensor.Section?.Project?.UUID == projectUUID);
            if (sensors == null || !sensors.Any())
            {
                return null;
            }

            return sensors.AsQueryable();
        }

        /// <summary>
        /// Returns the section's non-deleted sensors, newest first, or null when the section or its
        /// Sensors list is missing. The section's own deleted state is not checked.
        /// </summary>
        public IEnumerable<Sensor> GetSensorsBySectionUUID(string sectionUUID)
        {
            var section = _sectionDAO.FindByUUID(sectionUUID);

            if (section == null)
            {
                return null;
            }

            var sensors = section.Sensors;
            if (sensors == null)
                return null;

            var activeSensor = sensors.Where(sensor => !sensor.IsDeleted);
            if (activeSensor == null)
                return null;

            return activeSensor.OrderByDescending(sensor => sensor.CreatedAt);
        }

        /// <summary>
        /// Same as the UUID variant, for a section already loaded. A null section gives null.
        /// </summary>
        public IEnumerable<Sensor> GetSensorsBySection(Section sectionInDB)
        {
            if (sectionInDB == null)
            {
                return null;
            }

            var sensors = sectionInDB.Sensors;
            if (sensors == null)
                return null;

            var activeSensor = sensors.Where(sensor => !sensor.IsDeleted);
            if (activeSensor == null)
                return null;

            return activeSensor.OrderByDescending(sensor => sensor.CreatedAt);
        }
        #endregion

        #region Relationship

        /// <summary>
        /// Sets the sensor's threshold within the shared write. Only a committing call stamps
        /// EditedAt, so chained calls with commit false leave the timestamp to the caller.
        /// </summary>
        public bool LinkThresholdToSensor(ParameterThreshold threshold, Sensor sensor, bool commit = true)
        {
            Update(sensor, false);

            sensor.Threshold = threshold;

            if (commit)
            {
                sensor.EditedAt = DateTimeTool.GetUTCDateTimeStampInSecond();

                return CommitTransaction();
            }
            return true;
        }

        /// <summary>
        /// Sets the sensor's mix in the same way as LinkThresholdToSensor: the write opens through
        /// Update, and EditedAt is stamped only when committing.
        /// </summary>
        public bool LinkConcreteMixToSensor(ConcreteMix mix, Sensor sensor, bool commit = true)
        {
            Update(sensor, false);

            sensor.Mix = mix;

            if (commit)
            {
                sensor.EditedAt = DateTimeTool.GetUTCDateTimeStampInSecond();

                return CommitTransaction();
            }
            return true;
        }

        #endregion

        #region CRUD for image

        /// <summary>
        /// Returns every stored image, with no filter.
        /// </summary>
        public IEnumerable<LocalImage> GetAllImages()
        {
            return _imageDAO.Get();
        }

        //No need to update image. so we leave the update interface as  is

        /// <summary>
        /// Remove/Delete image object in entity will remove image completely from Database.
        /// so Image deletion at merge will be do record, but will do actual Database remove. 
        /// </summary>
        /// <param name="image"></param>
        /// <returns></returns>
        public bool Delete(LocalImage image)
        {
            return _imageDAO.Delete(image, true);
        }
        #endregion

        #region CRUD for threshold

        
        /// <summary>
        /// Stamps the threshold with the user's company (empty when there is none) and adds it
        /// through the shared write. Unlike the project version, it does not set any owner.
        /// </summary>
        public bool Add(ParameterThreshold threshold, bool commit = true, Account user = null)
        {
            if (user == null)
            {
                user = Account.Current;
            }

            threshold.CompanyUUID = user?.CompanyUUID ?? string.Empty;

            _thresholdDAO.StartTransaction(ref _transaction);

            //General conditions
            return _thresholdDAO.Add(threshold, commit);
        }

        /// <summary>
        /// Copies the editable fields of a detached threshold onto the stored one in one write and
        /// stamps EditedAt. It returns the commit result, or false after a rollback if copying
        /// throws.
        /// </summary>
        public bool Update(ParameterThreshold entity, ParameterThreshold dbEntity)
        {
            //Prepare for permission changes
            var user = Account.Current;
            // The incoming entity's CompanyUUID is set from the current account before the copy,
            // which changes the caller's object as well.
            entity.CompanyUUID = user?.CompanyUUID ?? string.Empty;

            Update(dbEntity, false);

            try
            {
                VersusTool<ParameterThreshold, ParameterThreshold>.CopyPrimitiveFields(entity, dbEntity);
                dbEntity.EditedAt = DateTimeTool.GetUTCDateTimeStampInSecond();

                return CommitTransaction();
            }
            catch
            {
                CancelTransaction();
                return false;
            }
        }

        /// <summary>
        /// Joins or opens the shared write through the threshold repository and passes commit
        /// through.
        /// </summary>
        public bool Update(ParameterThreshold threshold, bool commit = true)
        {
            _thresholdDAO.StartTransaction(ref _transaction);
            return _thresholdDAO.Update(threshold, commit);
        }

        /// <summary>
        /// Delegates the soft delete to the threshold repository, which handles its own
        /// transaction.
        /// </summary>
        public bool MarkDeleted(ParameterThreshold threshold, bool commit = true)
        {
            return _thresholdDAO.MarkDeleted(threshold, commit);
        }

        public ParameterThreshold GetThresholdByUUID(string uuid)
        {
            return _thresholdDAO.FindByUUID(uuid);
        }

        /// <summary>
        /// This method will return all threshold does not have a thresholdcut/threshold it's created by an user
        /// </summary>
        /// <returns></returns>
        public IEnumerable<ParameterThreshold> GetActiveThresholds()
        {
            Account user = Account.Current;
            //If internet disconnected
            //If internet connection is good, we can use permission as filter
            if (user.IsAnonymous || user.CompanyUUID == null)
            {
                return _thresholdDAO.Get(
                    threshold => threshold.IsDeleted == false
                        && (
                            string.IsNullOrEmpty(threshold.CompanyUUID)
                            ||
                            threshold.CompanyUUID.Equals(
                                        "d06fd794-3cca-4385-947e-9dd30e3638b1",
                                        StringComparison.OrdinalIgnoreCase
                            )
                        ),
                    query => query.OrderByDescending(threshold => threshold.CreatedAt)
                );
            }

            return _thresholdDAO.Get(
                threshold => threshold.IsDeleted == false
                    && threshold.CompanyUUID.Equals(
                        user.CompanyUUID,
                        StringComparison.OrdinalIgnoreCase
                    ),
                query => query.OrderByDescending(threshold => threshold.CreatedAt)
            );
        }

        /// <summary>
        /// Same filter as GetActiveThresholds, returned as the repository's query result.
        /// </summary>
        public IQueryable<ParameterThreshold> GetActiveThresholdsResult()
        {
            Account user = Account.Current;
            //If internet disconnected
            //If internet connection is good, we can use permission as filter
            if (user.IsAnonymous || user.CompanyUUID == null)
            {
                return _thresholdDAO.GetQueryResult(
                    threshold => threshold.IsDeleted == false
                        && (
                            string.IsNullOrEmpty(threshold.CompanyUUID)
                            ||
                            threshold.CompanyUUID.Equals(
                                        "d06fd794-3cca-4385-947e-9dd30e3638b1",
                                        StringComparison.OrdinalIgnoreCase
                            )
                        ),
                    query => query.OrderByDescending(threshold => threshold.CreatedAt)
                );
            }

            return _thresholdDAO.GetQueryResult(
                threshold => threshold.IsDeleted == false
                    && threshold.CompanyUUID.Equals(
                        user.CompanyUUID,
                        StringComparison.OrdinalIgnoreCase
                    ),
                query => query.OrderByDescending(threshold => threshold.CreatedAt)
            );
        }

        /// <summary>
        /// This method will return all threshold for sync
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public IEnumerable<ParameterThreshold> GetSyncThresholds(Account user = null)
        {
            //If internet disconnected
            //If internet connection is good, we can use permission as filter
            if (user == null || user.IsAnonymous || user.CompanyUUID == null)
            {
                return _thresholdDAO.Get(
                    threshold => threshold.IsDeleted == false
                        && threshold.IsDemo == false
                        &&
                        (
                            string.IsNullOrEmpty(threshold.CompanyUUID)
                            ||
                            threshold.CompanyUUID.Equals(
                                    "d06fd794-3cca-4385-947e-9dd30e3638b1",
                                    StringComparison.OrdinalIgnoreCase
                            )
                        ),
                    query => query.OrderByDescending(threshold => threshold.CreatedAt)
                );
            }

            return _thresholdDAO.Get(
                threshold => threshold.IsDemo == false
                    && threshold.CompanyUUID.Equals(
                        user.CompanyUUID,
                        StringComparison.OrdinalIgnoreCase
                    ),
                query => query.OrderByDescending(threshold => threshold.CreatedAt)
            );
        }

        #endregion

        #region CRUD for mix

        //Add Mix to plant transaction
        public bool AddMixToPlant(ConcreteMix mix, Plant plant, bool commit = true)
        {
            // Opens or joins the write through the plant, since adding to plant.Mixes changes a
            // managed object.
            Update(plant, false);

            try
            {
                _mixDAO.Add(mix, false);
                plant.Mixes.Add(mix);

                if (commit)
                {
                    var UTCTimeStampInSecond = DateTimeTool.GetUTCDateTimeStampInSecond();
                    //UI will use server time from preference to override local time of entity
                    //do not need to worry about exact but rough is good enough
                    mix.CreatedAt = UTCTimeStampInSecond;
                    mix.EditedAt = UTCTimeStampInSecond;
                    return CommitTransaction();
                }
            }
            catch (Exception e)
            {
                Logger.Debug(e);
                CancelTransaction();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Collects the active mixes of each listed plant by filtering GetActiveMixesResult on the
        /// mix's plant UUID. If any listed plant is missing or deleted, the whole call returns
        /// null, even when earlier plants had mixes. Example: for plants p1 and p2 where p2 is
        /// deleted, the result is null. An all-empty result is also null.
        /// </summary>
        public IQueryable<ConcreteMix> GetActiveMixesByPlantUUID(List<string> plantUUIDs)
        {
            List<ConcreteMix> results = new List<ConcreteMix>();

            foreach(var plantUUID in plantUUIDs)
            {
                var plant = GetPlantByUUID(plantUUID);
                if (plant == null || plant.IsDeleted)
                {
                    return null;
                }

                results.AddRange(
                    GetActiveMixesResult()?.Where(mix => mix.Plant.UUID == plantUUID)
                );
            }

            if (results == null || !results.Any())
            {
                return null;
            }

            // The result is an in-memory list wrapped with AsQueryable, so later query operators
            // run on the list rather than in the database.
            return results.AsQueryable();
        }
        

        /// <summary>
        /// This method will return all mix of plants, ordered by plant name
        /// </summary>
        /// <returns></returns>
        public IQueryable<ConcreteMix> GetActiveMixesResultByPlants()
        {
            Account user = Account.Current;
            //If internet disconnected
            //If internet connection is good, we can use permission as filter
            if (user.IsAnonymous || user.CompanyUUID == null)
            {
                return _mixDAO.GetQueryResult(
                    mix => mix.IsDeleted == false
                        && (
                            string.IsNullOrEmpty(mix.CompanyUUID)
                            ||
                            mix.CompanyUUID.Equals(
                                        "d06fd794-3cca-4385-947e-9dd30e3638b1",
                                        StringComparison.OrdinalIgnoreCase
                            )
                        ),
                    query => query.OrderBy(mix => mix.Plant.Name)
                );
            }

            return _mixDAO.GetQueryResult(
                mix => mix.IsDeleted == false
                    && mix.CompanyUUID.Equals(
                        user.CompanyUUID,
                        StringComparison.OrdinalIgnoreCase
                    ),
                query => query.OrderBy(mix => mix.Plant.Name)
            );
        }

        /// <summary>
        /// Stamps the mix with the user's company (empty when there is none) and adds it through
        /// the shared write. With commit false, as in TransferProjects, the write stays open.
        /// </summary>
        public bool Add(ConcreteMix mix, bool commit = true, Account user = null)
        {
            if (user == null)
            {
                user = Account.Current;
            }

            mix.CompanyUUID = user?.CompanyUUID ?? string.Empty;

            _mixDAO.StartTransaction(ref _transaction);

            //General conditions
            return _mixDAO.Add(mix, commit);
        }

        /// <summary>
        /// Copies the editable fields of a detached mix onto the stored one in one write and stamps
        /// EditedAt. It returns the commit result, or false after a rollback if copying throws.
        /// </summary>
        public bool Update(ConcreteMix entity, ConcreteMix dbEntity)
        {
            Update(dbEntity, false);

            try
            {
                VersusTool<ConcreteMix, ConcreteMix>.CopyPrimitiveFields(entity, dbEntity);
                dbEntity.EditedAt = DateTimeTool.GetUTCDateTimeStampInSecond();

                return CommitTransaction();
            }
            catch
            {
                CancelTransaction();
                return false;
            }
        }

        /// <summary>
        /// Joins or opens the shared write through the mix repository and passes commit through.
        /// </summary>
        public bool Update(ConcreteMix mix, bool commit = true)
        {
            _mixDAO.StartTransaction(ref _transaction);
            return _mixDAO.Update(mix, commit);
        }

        /// <summary>
        /// Delegates the soft delete to the mix repository, which handles its own transaction.
        /// </summary>
        public bool MarkDeleted(ConcreteMix mix, bool commit = true)
        {
            return _mixDAO.MarkDeleted(mix, commit);
        }

        /// <summary>
        /// Looks up by UUID without filtering deleted mixes.
        /// </summary>
        public ConcreteMix GetMixByUUID(string uuid)
        {
            return _mixDAO.FindByUUID(uuid);
        }

        /// <summary>
        /// This method will return all mix does not have a mixcut/mix it's created by an user
        /// </summary>
        /// <returns></returns>
        public IEnumerable<ConcreteMix> GetActiveMixes()
        {
            Account user = Account.Current;
            //If internet disconnected
            //If internet connection is good, we can use permission as filter
            if (user.IsAnonymous || user.CompanyUUID == null)
            {
                return _mixDAO.Get(
                    mix => mix.IsDeleted == false
                            &&
                            (
                                string.IsNullOrEmpty(mix.CompanyUUID)
                                ||
                                mix.CompanyUUID.Equals(
                                    "d06fd794-3cca-4385-947e-9dd30e3638b1",
                                    StringComparison.OrdinalIgnoreCase
                                )
                            ),
                    query => query.OrderByDescending(mix => mix.CreatedAt)
                );
            }

            return _mixDAO.GetQueryResult(
                mix => mix.IsDeleted == false
                        && mix.CompanyUUID.Equals(
                        user.CompanyUUID,
                        StringComparison.OrdinalIgnoreCase
                    ),
                query => query.OrderByDescending(mix => mix.CreatedAt)
            );
        }

        /// <summary>
        /// Same company filter as GetActiveMixes, returned as the repository's query result.
        /// GetActiveMixesByPlantUUID builds on it.
        /// </summary>
        public IQueryable<ConcreteMix> GetActiveMixesResult()
        {

            Account user = Account.Current;
            //If internet disconnected
            //If internet connection is good, we can use permission as filter
            if (user.IsAnonymous || user.CompanyUUID == null)
            {
                return _mixDAO.GetQueryResult(
                    mix => mix.IsDeleted == false
                            &&
                            (
                                string.IsNullOrEmpty(mix.CompanyUUID)
                                ||
                                mix.CompanyUUID.Equals(
                                    "d06fd794-3cca-4385-947e-9dd30e3638b1",
                                    StringComparison.OrdinalIgnoreCase
                                )
                            ),
                    query => query.OrderByDescending(mix => mix.CreatedAt)
                );
            }

            return _mixDAO.GetQueryResult(
                mix => mix.IsDeleted == false
                        && mix.CompanyUUID.Equals(
                        user.CompanyUUID,
                        StringComparison.OrdinalIgnoreCase
                    ),
                query => query.OrderByDescending(mix => mix.CreatedAt)
            );
        }
        #endregion

        #region CRUD for producer

        /// <summary>
        /// Producers get no company stamp; the entity is added as given through the shared write.
        /// </summary>
        public bool Add(Producer entity, bool commit = true)
        {
            _producerDAO.StartTransaction(ref _transaction);
            return _producerDAO.Add(entity, commit);
        }

        /// <summary>
        /// Copies the editable fields of a detached producer onto the stored one in one write and
        /// stamps EditedAt. It returns the commit result, or false after a rollback if copying
        /// throws.
        /// </summary>
        public bool Update(Producer entity, Producer dbEntity)
        {
            Update(dbEntity, false);

            try
            {
                VersusTool<Producer, Producer>.CopyPrimitiveFields(entity, dbEntity);
                dbEntity.EditedAt = DateTimeTool.GetUTCDateTimeStampInSecond();

                return CommitTransaction();
            }
            catch
            {
                CancelTransaction();
                return false;
            }
        }

        /// <summary>
        /// Joins or opens the shared write through the producer repository and passes commit
        /// through.
        /// </summary>
        public bool Update(Producer entity, bool commit = true)
        {
            _producerDAO.StartTransaction(ref _transaction);
            return _producerDAO.Update(entity, commit);
        }

        public Producer GetProducerByUUID(string uuid)
        {
            return _producerDAO.FindByUUID(uuid);
        }

        /// <summary>
        /// Producers are not filtered by company. This list is newest first, while
        /// GetActiveProducersResult orders by name.
        /// </summary>
        public IEnumerable<Producer> GetActiveProducers()
        {
            return _producerDAO.Get(
                producer => producer.IsDeleted == false,
                query => query.OrderByDescending(producer => producer.CreatedAt)
            );
        }
 
        public IQueryable<Producer> GetActiveProducersResult()
        {
            return _producerDAO.GetQueryResult(
                producer => producer.IsDeleted == false,
                query => query.OrderBy(producer => producer.Name)
            );
        }
        
        #endregion
        #region CRUD for plants

        /// <summary>
        /// Adding plant into producer
        /// This function will not add new plant into DB, but update an existing producer
        /// that already tracked by DB
        /// </summary>
        /// <param name="plant"></param>
        /// <param name="producer"></param>
        public bool AddPlantToProducer(Plant plant, Producer producer, bool commit = true)
        {
            Update(producer, false);

            try
            {
                _plantDAO.Add(plant, false);
                producer.Plants.Add(plant);

                if (commit)
                {
                    var UTCTimeStampInSecond = DateTimeTool.GetUTCDateTimeStampInSecond();
                    //UI will use server time from preference to override local time of entity
                    //do not need to worry about exact but rough is good enough
                    plant.CreatedAt = UTCTimeStampInSecond;
                    plant.EditedAt = UTCTimeStampInSecond;

                    return CommitTransaction();
                }
            }
            catch (Exception e)
            {
                Logger.Debug(e);
                CancelTransaction();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Plants get no company stamp. With commit false the shared write stays open for the
        /// caller.
        /// </summary>
        public bool Add(Plant entity, bool commit = true)
        {
            _plantDAO.StartTransaction(ref _transaction);
            return _plantDAO.Add(entity, commit);
        }

        /// <summary>
        /// Copies the editable fields of a detached plant onto the stored one in one write and
        /// stamps EditedAt. It returns the commit result, or false after a rollback if copying
        /// throws.
        /// </summary>
        public bool Update(Plant entity, Plant dbEntity)
        {
            Update(dbEntity, false);

            try
            {
                VersusTool<Plant, Plant>.CopyPrimitiveFields(entity, dbEntity);
                dbEntity.EditedAt = DateTimeTool.GetUTCDateTimeStampInSecond();

                return CommitTransaction();
            }
            catch
            {
                CancelTransaction();
                return false;
            }
        }

        /// <summary>
        /// Joins or opens the shared write through the plant repository and passes commit through.
        /// </summary>
        public bool Update(Plant entity, bool commit = true)
        {
            _plantDAO.StartTransaction(ref _transaction);
            return _plantDAO.Update(entity, commit);
        }

        /// <summary>
        /// Get all plants, optionally filtered by the given plant UUIDs
        /// </summary>
        /// <returns></returns>
        public IEnumerable<Plant> GetPlants(HashSet<string> selectedPlantUUIDList)
        {
            var plants =  _plantDAO.Get();

            Expression<Func<Plant, bool>> predicate = null;

            if (selectedPlantUUIDList != null && selectedPlantUUIDList.Any())
            {
                foreach (var plantUUID in selectedPlantUUIDList)
                {
                    // Each fragment keeps its own UUID, because a C# foreach variable is a new
                    // variable on each pass. Example: for the set {a, b}, the combined predicate
                    // is UUID equals a OR UUID equals b.
                    Expression<Func<Plant, bool>> predicateFragment
                        = (p) => p.UUID.Equals(plantUUID, StringComparison.OrdinalIgnoreCase);

                    if (predicate == null)
                        predicate = predicateFragment;
                    else
                        predicate = predicate.Or(predicateFragment);
                }
            }

            if (predicate != null)
            {
                // The combined expression is compiled and run in memory over the fetched plants,
                // not turned into a database query.
                return plants.Where(predicate.Compile())
                                .OrderByDescending(plant => plant.CreatedAt);
            }

            return plants.OrderByDescending(plant => plant.CreatedAt);
        }

        /// <summary>
        /// Same UUID filtering as GetPlants, but starting from non-deleted plants only.
        /// </summary>
        public IEnumerable<Plant> GetActivePlants(HashSet<string> selectedPlantUUIDList = null)
        {
            var plants = _plantDAO.Get(
                plant => plant.IsDeleted == false,
                query => query.OrderByDescending(plant => plant.CreatedAt)
            );

            Expression<Func<Plant, bool>> predicate = null;

            if (selectedPlantUUIDList != null && selectedPlantUUIDList.Any())
            {
                foreach (var plantUUID in selectedPlantUUIDList)
                {
                    Expression<Func<Plant, bool>> predicateFragment
                        = (p) => p.UUID.Equals(plantUUID, StringComparison.OrdinalIgnoreCase);

                    if (predicate == null)
                        predicate = predicateFragment;
                    else
                        predicate = predicate.Or(predicateFragment);
                }
            }

            if (predicate != null)
            {
                return plants.Where(predicate.Compile())
                                .OrderByDescending(plant => plant.CreatedAt);
            }

            return plants.OrderByDescending(plant => plant.CreatedAt);
        }

        /// <summary>
        /// Get active plant query result
        /// </summary>
        /// <returns></returns>
        public IQueryable<Plant> GetActivePlantsResult()
        {
            return _plantDAO.GetQueryResult(
                plant => plant.IsDeleted == false,
                query => query.OrderByDescending(plant => plant.CreatedAt)
            );
        }


        /// <summary>
        /// Looks up by UUID without filtering deleted plants. GetActiveMixesByPlantUUID checks
        /// IsDeleted itself.
        /// </summary>
        public Plant GetPlantByUUID(string plantUUID)
        {
            return _plantDAO.FindByUUID(plantUUID);
        }
        #endregion
        #region Clean DB for mockup
        /// <summary>
        /// Empties every mock repository. It is only meant for mock mode: a direct cast throws
        /// InvalidCastException when a field holds a Realm repository, so the null-conditional call
        /// does not prevent that.
        /// </summary>
        public void CleanMockDB()
        {
            ((ImpProjectMockRepository)_projectDAO)?.CleanDB();
            ((ImpSectionMockRepository)_sectionDAO)?.CleanDB();
            ((ImpSensorMockRepository)_sensorDAO)?.CleanDB();
            ((ImpParameterThresholdMockRepository)_thresholdDAO)?.CleanDB();
            ((ImpConcreteMixMockRepository)_mixDAO)?.CleanDB();
            ((ImpLocalImageMockRepository)_imageDAO)?.CleanDB();
            ((ImpPlantMockRepository)_plantDAO)?.CleanDB();
            ((ImpProducerMockRepository)_producerDAO)?.CleanDB();
        }
        #endregion

        #region Dommy data generate

        public void CreateDommyDataAsync()
        {
        }
        #endregion
    }

}
