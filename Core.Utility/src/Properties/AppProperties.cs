/*
 * Keeps app-wide flags and paths in LocalStorage under separate keys for each server environment,
 * so Production, Testing, Development and Local never share this state. There is one shared
 * instance, obtained from Instance(). Its constructor saves Production as the environment when
 * none is stored yet. Every per-environment property reads Environment from storage on each access
 * and picks the matching key, falling back to the Production key for any value it does not
 * recognise. Setters save and then call LocalStorage.Commit. MigrateToNewStorage copies the
 * Production keys from the previous storage once; until it runs, those properties read the new
 * storage without the copied data.
 */
using System;
using System.Collections.Generic;

namespace Core.Utility.Properties
{
    public class AppProperties
    {
        /// <summary>
        /// Keys are grouped by environment. The Production group is the one MigrateToNewStorage
        /// copies and the one every property falls back to.
        /// </summary>
        const string KeyProductionIsTermAndConditionAccepted = "Core.Utility.AppProperties.KeyProductionIsTermAndConditionAccepted";
        const string KeyProductionIsTutorialViewed = "Core.Utility.AppProperties.KeyProductionIsTutorialViewed";
        const string KeyProductionIsLoginTransferred = "Core.Utility.AppProperties.KeyProductionIsLoginTransferred";
        const string KeyProductionNeedDBMigrationV1ToV2 = "Core.Utility.AppProperties.KeyProductionNeedDBMigrationV1ToV2";
        const string KeyProductionBackupRealmPathV1ToV2 = "Core.Utility.AppProperties.KeyProductionBackupRealmPathV1ToV2";

        /// <summary>
        /// Flag key for the one-time migration. It has only a Production form, so all environments
        /// share one migration state.
        /// </summary>
        const string KeyProductionIsMigratedStorage = "Core.Utility.AppProperties.KeyProductionIsMigratedStorage";

        /// <summary>
        /// The Development environment uses these Staging keys; no other environment name selects
        /// them.
        /// </summary>
        const string KeyStagingIsTermAndConditionAccepted = "Core.Utility.AppProperties.KeyStagingIsTermAndConditionAccepted";
        const string KeyStagingIsTutorialViewed = "Core.Utility.AppProperties.KeyStagingIsTutorialViewed";
        const string KeyStagingIsLoginTransferred = "Core.Utility.AppProperties.KeyStagingIsLoginTransferred";
        const string KeyStagingNeedDBMigrationV1ToV2 = "Core.Utility.AppProperties.KeyStagingNeedDBMigrationV1ToV2";
        const string KeyStagingBackupRealmPathV1ToV2 = "Core.Utility.AppProperties.KeyStagingBackupRealmPathV1ToV2";

        /// <summary>
        /// Selected when Environment is exactly Testing.
        /// </summary>
        const string KeyTestingIsTermAndConditionAccepted = "Core.Utility.AppProperties.KeyTestingIsTermAndConditionAccepted";
        const string KeyTestingIsTutorialViewed = "Core.Utility.AppProperties.KeyTestingIsTutorialViewed";
        const string KeyTestingIsLoginTransferred = "Core.Utility.AppProperties.KeyTestingIsLoginTransferred";
        const string KeyTestingNeedDBMigrationV1ToV2 = "Core.Utility.AppProperties.KeyTestingNeedDBMigrationV1ToV2";
        const string KeyTestingBackupRealmPathV1ToV2 = "Core.Utility.AppProperties.KeyTestingBackupRealmPathV1ToV2";

        /// <summary>
        /// Local has no migration or backup-path keys, so when Environment is Local
        /// NeedDBMigrationV1ToV2 and BackupRealmPathV1ToV2 read and write the Production keys.
        /// </summary>
        const string KeyLocalIsTermAndConditionAccepted = "Core.Utility.AppProperties.KeyLocalIsTermAndConditionAccepted";
        const string KeyLocalIsTutorialViewed = "Core.Utility.AppProperties.KeyLocalIsTutorialViewed";
        const string KeyLocalIsLoginTransferred = "Core.Utility.AppProperties.KeyLocalIsLoginTransferred";
        /// <summary>
        /// Host used to build the server URL in the Local environment; stored once, not per
        /// environment.
        /// </summary>
        const string KeyLocalApiBaseUrl = "Core.Utility.AppProperties.KeyLocalApiBaseUrl";

        /// <summary>
        /// Holds the environment name itself. The property switches below compare it
        /// case-sensitively against Production, Testing, Development and Local, and any other value
        /// gets the Production keys.
        /// </summary>
        const string KeyEnvironment = "Core.Utility.AppProperties.KeyEnvironment";

        private static readonly object _lockObj = new object();
        /// <summary>
        /// Volatile, so a thread that sees a non-null value in the unlocked check in Instance()
        /// also sees a fully constructed object.
        /// </summary>
        static volatile AppProperties _instance;

        /// <summary>
        /// Private flag that records the previous storage has already been copied. It is saved and
        /// committed as soon as it is set.
        /// </summary>
        bool IsMigratedStorage
        {
            get
            {
                return LocalStorage.GetBool(KeyProductionIsMigratedStorage);
            }
            set
            {
                LocalStorage.Save(KeyProductionIsMigratedStorage, value);
                LocalStorage.Commit();
            }
        }

        /// <summary>
        /// Copies the five Production keys from the previous storage into LocalStorage, at most
        /// once.
        /// </summary>
        public void MigrateToNewStorage()
        {
            // When the previous storage has no terms-accepted value, the method returns without
            // setting the flag, so a later call checks again.
            if (LocalStorage.GetValueFromPreviousStorage(KeyProductionIsTermAndConditionAccepted) == null)
                return;
            
            // Stops a second copy, which would overwrite values saved since the first migration
            // with the old ones.
            if (IsMigratedStorage)
                return;

            // Only Production keys are copied; Testing, Development and Local values are not
            // carried over.
            var keys = new List<string>();       
            keys.Add(KeyProductionIsTermAndConditionAccepted);
            keys.Add(KeyProductionIsTutorialViewed);
            keys.Add(KeyProductionIsLoginTransferred);
            keys.Add(KeyProductionNeedDBMigrationV1ToV2);
            keys.Add(KeyProductionBackupRealmPathV1ToV2);
                
            foreach (var key in keys)
            {
                var data = LocalStorage.GetValueFromPreviousStorage(key);

                // Keys missing from the previous storage are skipped, leaving whatever the new
                // storage already holds.
                if (data != null)
                {
                    // No Commit follows each Save; the only Commit in this method is the one
                    // inside the IsMigratedStorage setter at the end.
                    LocalStorage.Save(key, data);
                }
            }
            // Set only after the loop, so an exception while copying leaves the flag false and the
            // copy runs again on the next call.
            IsMigratedStorage = true;
        }

        /// <summary>
        /// Private, so instances come only from Instance(). On first creation with no stored
        /// environment it saves Production, and that setter also commits.
        /// </summary>
        AppProperties()
        {
            if (string.IsNullOrEmpty(Environment))
            {
                Environment = "Production";
            }
        }

        /// <summary>
        /// The inner null check, made under the lock, stops two threads that both passed the outer
        /// check from each creating an instance.
        /// </summary>
        public static AppProperties Instance()
        {
            // for safety
            if (_instance == null)
            {
                // for safety in MultiThreading processing
                lock (_lockObj)
                {
                    if (_instance == null)
                    {
                        _instance = new AppProperties();
                    }
                }
            }
            return _instance;
        }

        /// <summary>
        /// Password-reset page for the current environment. Local and unrecognised values get the
        /// Production page.
        /// </summary>
        public string ForgotPasswordLink
        {
            get
            {
                // Goes through Instance() rather than this; with a single instance both read the
                // same stored Environment.
                switch (AppProperties.Instance().Environment)
                {
                    case "Production":
                        return "https://cloud.vendor.example/auth/forget_password";
                    case "Testing":
                        return "https://test-cloud.vendor.example/auth/forget_password";
                    case "Development":
                        return "https://dev-cloud.vendor.example/auth/forget_password";
                }

                return "https://cloud.vendor.example/auth/forget_password";
            }
        }


        /// <summary>
        /// Environment is looked up in storage on every access, so a change to Environment takes
        /// effect on the next read without any reset.
        /// </summary>
        public bool IsTutorialViewed {
            get
            {
                switch (AppProperties.Instance().Environment)
                {
                    case "Production":
                        return LocalStorage.GetBool(KeyProductionIsTutorialViewed);
                    case "Testing":
                        return LocalStorage.GetBool(KeyTestingIsTutorialViewed);
                    case "Development":
                        // Development maps to the Staging keys.
                        return LocalStorage.GetBool(KeyStagingIsTutorialViewed);
                    case "Local":
                        return LocalStorage.GetBool(KeyLocalIsTutorialViewed);
                }

                // Reached for any environment string not listed above, including null, a
                // misspelled name or one with different casing.
                return LocalStorage.GetBool(KeyProductionIsTutorialViewed);
            }
            set
            {
                switch (AppProperties.Instance().Environment)
                {
                    case "Production":
                        LocalStorage.Save(KeyProductionIsTutorialViewed, value);
                        break;
                    case "Testing":
                        LocalStorage.Save(KeyTestingIsTutorialViewed, value);
                        break;
                    case "Development":
                        LocalStorage.Save(KeyStagingIsTutorialViewed, value);
                        break;
                    case "Local":
                        LocalStorage.Save(KeyLocalIsTutorialViewed, value);
                        break;
                }
                // Commit runs after the switch whether or not a case matched.
                LocalStorage.Commit();
            }
        }

        /// <summary>
        /// Same per-environment lookup and Production fallback as IsTutorialViewed, with its own
        /// set of keys.
        /// </summary>
        public bool IsTermAndConditionAccepted {
            get
            {
                switch (AppProperties.Instance().Environment)
                {
                    case "Production":
                        return LocalStorage.GetBool(KeyProductionIsTermAndConditionAccepted);
                    case "Testing":
                        return LocalStorage.GetBool(KeyTestingIsTermAndConditionAccepted);
                    case "Development":
                        return LocalStorage.GetBool(KeyStagingIsTermAndConditionAccepted);
                    case "Local":
                        return LocalStorage.GetBool(KeyLocalIsTermAndConditionAccepted);
                }

                return LocalStorage.GetBool(KeyProductionIsTermAndConditionAccepted);
            }
            set
            {
                switch (AppProperties.Instance().Environment)
                {
                    case "Production":
                        LocalStorage.Save(KeyProductionIsTermAndConditionAccepted, value);
                        break;
                    case "Testing":
                        LocalStorage.Save(KeyTestingIsTermAndConditionAccepted, value);
                        break;
                    case "Development":
                        LocalStorage.Save(KeyStagingIsTermAndConditionAccepted, value);
                        break;
                    case "Local":
                        LocalStorage.Save(KeyLocalIsTermAndConditionAccepted, value);
                        break;
                }
                LocalStorage.Commit();
            }
        }

        /// <summary>
        /// Same per-environment lookup and fallback as the properties above, over the
        /// login-transferred keys.
        /// </summary>
        public bool IsLoginTransferred
        {
            get
            {
                switch (AppProperties.Instance().Environment)
                {
                    case "Production":
                        return LocalStorage.GetBool(KeyProductionIsLoginTransferred);
                    case "Testing":
                        return LocalStorage.GetBool(KeyTestingIsLoginTransferred);
                    case "Development":
                        return LocalStorage.GetBool(KeyStagingIsLoginTransferred);
                    case "Local":
                        return LocalStorage.GetBool(KeyLocalIsLoginTransferred);
                }

                return LocalStorage.GetBool(KeyProductionIsLoginTransferred);
            }
            set
            {
                switch (AppProperties.Instance().Environment)
                {
                    case "Production":
                        LocalStorage.Save(KeyProductionIsLoginTransferred, value);
                        break;
                    case "Testing":
                        LocalStorage.Save(KeyTestingIsLoginTransferred, value);
                        break;
                    case "Development":
                        LocalStorage.Save(KeyStagingIsLoginTransferred, value);
                        break;
                    case "Local":
                        LocalStorage.Save(KeyLocalIsLoginTransferred, value);
                        break;
                }
                LocalStorage.Commit();
            }
        }

        /*
            - Need DB migration is used to detect weather
              there is a need for DB migration between Version 1 to Version 2
            - Backup Realm Path is used to store path of backup Realm file
              This is needed because backup of Version 1 migrate to two databases
                - old Realm file
                - new SQLite file
         */
        public bool NeedDBMigrationV1ToV2
        {
            // There is no Local case here, so under Local this reads the Production key like any
            // unrecognised value.
            get
            {
                switch (AppProperties.Instance().Environment)
                {
                    case "Production":
                        return LocalStorage.GetBool(KeyProductionNeedDBMigrationV1ToV2);
                    case "Testing":
                        return LocalStorage.GetBool(KeyTestingNeedDBMigrationV1ToV2);
                    case "Development":
                        return LocalStorage.GetBool(KeyStagingNeedDBMigrationV1ToV2);
                }

                return LocalStorage.GetBool(KeyProductionNeedDBMigrationV1ToV2);
            }
            set
            {
                switch (AppProperties.Instance().Environment)
                {
                    case "Production":
                    default:
                        LocalStorage.Save(KeyProductionNeedDBMigrationV1ToV2, value);
                        break;
                    case "Testing":
                        LocalStorage.Save(KeyTestingNeedDBMigrationV1ToV2, value);
                        break;
                    case "Development":
                        LocalStorage.Save(KeyStagingNeedDBMigrationV1ToV2, value);
                        break;
                }
                LocalStorage.Commit();
            }
        }

        /// <summary>
        /// Kept as a string and selected by the same environment cases as NeedDBMigrationV1ToV2, so
        /// the flag and the path stay paired per environment.
        /// </summary>
        public string BackupRealmPathV1ToV2
        {
            get
            {
                switch (AppProperties.Instance().Environment)
                {
                    case "Production":
                        return LocalStorage.GetString(KeyProductionBackupRealmPathV1ToV2);
                    case "Testing":
                        return LocalStorage.GetString(KeyTestingBackupRealmPathV1ToV2);
                    case "Development":
                        return LocalStorage.GetString(KeyStagingBackupRealmPathV1ToV2);
                }

                return LocalStorage.GetString(KeyProductionBackupRealmPathV1ToV2);
            }
            set
            {
                switch (AppProperties.Instance().Environment)
                {
                    case "Production":
                    default:
                        LocalStorage.Save(KeyProductionBackupRealmPathV1ToV2, value);
                        break;
                    case "Testing":
                        LocalStorage.Save(KeyTestingBackupRealmPathV1ToV2, value);
                        break;
                    case "Development":
                        LocalStorage.Save(KeyStagingBackupRealmPathV1ToV2, value);
                        break;
                }
                LocalStorage.Commit();
            }
        }

        /// <summary>
        /// Read from storage on every access, not cached. It can still be set to null or empty
        /// after construction, and then every property takes its Production fallback.
        /// </summary>
        public string Environment
        {
            get
            {
                return LocalStorage.GetString(KeyEnvironment);
            }
            set
            {
                LocalStorage.Save(KeyEnvironment, value);
                LocalStorage.Commit();
            }
        }

        /// <summary>
        /// Used only when Environment is Local, where it becomes the host of the server URL.
        /// </summary>
        public string LocalApiBaseUrl
        {
            get
            {
                return LocalStorage.GetString(KeyLocalApiBaseUrl);
            }
            set
            {
                LocalStorage.Save(KeyLocalApiBaseUrl, value);
                LocalStorage.Commit();
            }
        }
    }
}
