/*
 * Opens the app's Realm databases and upgrades their stored data when the schema version rises. A
 * static constructor builds one RealmConfiguration per environment; every configuration shares the
 * schema version and one migration callback. Realm runs that callback when it opens a file whose
 * stored version is below the current one. The callback calls the per-type Migrate methods, which
 * pair old and new records by index and rewrite fields, links and flags. Those methods share the
 * static V1-to-V2 flag, which the callback publishes to AppProperties. The async methods make and
 * later find a one-time copy of the current environment's database file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Core.Authentication.Model;
using Core.DAL.DBModel;
using Core.Utility;
using Core.Utility.Extentions;
using Core.Utility.Properties;
using Plugin.DeviceInfo;
using Plugin.DeviceInfo.Abstractions;
using Realms;
using Xamarin.Forms;

namespace Core.DAL
{
    public class DBResourceManager
    {
        /// <summary>
        /// Shared by all four configurations. Raising it makes Realm run the migration callback the
        /// next time it opens any file stored with a lower version.
        /// </summary>
        private static ulong _schemeVersion = 12;
        private static string _productionRealmFilename;
        private static string _testingRealmFilename;
        private static string _stagingRealmFilename;
        private static string _localRealmFilename;

        private static RealmConfiguration _productionConfig;
        private static RealmConfiguration _testingConfig;
        private static RealmConfiguration _stagingConfig;
        private static RealmConfiguration _localConfig;

        /// <summary>
        /// Set to true by the Migrate methods during the callback and never reset to false in this
        /// class. It is static, so it keeps its value for the rest of the process once set.
        /// </summary>
        private static Boolean _needDBMigrationV1ToV2 = false;

        /// <summary>
        /// Realm supplies the old schema version. Sensors are migrated before sections and
        /// projects, so section and project DataUpdatedAt values pushed up from sensors are already
        /// in place when those later steps run. On Android, all Producer and Plant objects are then
        /// removed from the new realm. The flag is copied to AppProperties last, after every step
        /// has had the chance to set it.
        /// </summary>
        private static RealmConfiguration.MigrationCallbackDelegate _migrationCallback = (migration, oldSchemaVersion) =>
        {
            MigrateSensors(migration, oldSchemaVersion);
            MigrateSections(migration, oldSchemaVersion);
            MigrateProjects(migration, oldSchemaVersion);
            MigrateMixes(migration, oldSchemaVersion);
            MigrateThresholds(migration, oldSchemaVersion);

            if (Device.RuntimePlatform == Device.Android)
            {
                migration.NewRealm.RemoveAll<Producer>();
                migration.NewRealm.RemoveAll<Plant>();
            }
            AppProperties.Instance().NeedDBMigrationV1ToV2 = _needDBMigrationV1ToV2;
        };

        /// <summary>
        /// File names differ between Android and other platforms, while the local file is named the
        /// same everywhere. Each configuration points at its own file, so every environment
        /// migrates on its own.
        /// </summary>
        static DBResourceManager()
        {
            if (CrossDeviceInfo.Current.Platform == Plugin.DeviceInfo.Abstractions.Platform.Android)
            {
                _productionRealmFilename = "productionrealm.realm";
                _testingRealmFilename = "testingrealm.realm";
                _stagingRealmFilename = "stagingrealm.realm";
            }
            else 
            {
                _productionRealmFilename = "production.realm";
                _testingRealmFilename = "testing.realm";
                _stagingRealmFilename = "staging.realm";
            }
            _localRealmFilename = "local.realm";

            _testingConfig = new RealmConfiguration(_testingRealmFilename)
            {
                SchemaVersion = _schemeVersion,
                MigrationCallback = _migrationCallback
            };

            _stagingConfig = new RealmConfiguration(_stagingRealmFilename)
            {
                SchemaVersion = _schemeVersion,
                MigrationCallback = _migrationCallback
            };
            _productionConfig = new RealmConfiguration(_productionRealmFilename)
            {
                SchemaVersion = _schemeVersion,
                MigrationCallback = _migrationCallback
            };
            _localConfig = new RealmConfiguration(_localRealmFilename)
            {
                SchemaVersion = _schemeVersion,
                MigrationCallback = _migrationCallback
            };
        }

        /// <summary>
        /// An argument of "Production", whether passed or taken from the default, is swapped for
        /// the environment stored in AppProperties before the switch. A caller therefore cannot
        /// force the production file while another environment is stored. "Development" opens the
        /// staging file, and any unknown name falls back to production.
        /// </summary>
        public static Realm GetRealmInstance(String environment = "Production")
        {
            if ("Production".Equals(environment))
            {
                environment = AppProperties.Instance().Environment;
            }
            switch (environment)
            {
                case "Production":
                    return Realm.GetInstance(_productionConfig);
                case "Testing":
                    return Realm.GetInstance(_testingConfig);
                case "Development":
                    return Realm.GetInstance(_stagingConfig);                   
                case "Local":
                    return Realm.GetInstance(_localConfig);
                default:
                    return Realm.GetInstance(_productionConfig);
            }
        }

        /// <summary>
        /// Resolves the environment exactly as GetRealmInstance does, so the name it returns always
        /// matches the file that GetRealmInstance would open for the same argument.
        /// </summary>
        public static String GetRealmName(String environment = "Production")
        {
            if ("Production".Equals(environment))
            {
                environment = AppProperties.Instance().Environment;
            }
            switch (environment)
            {
                case "Production":
                    return _productionRealmFilename;
                case "Testing":
                    return _testingRealmFilename;
                case "Development":
                    return _stagingRealmFilename;                   
                case "Local":
                    return _localRealmFilename;
                default:
                    return _productionRealmFilename;
            }
        }

        /// <summary>
        /// Works in version bands. Example: from version 11, every project gets IsRead = true and
        /// the method returns at the version check. From version 9 or 10, nothing changes. From
        /// version 8 or lower, the EditedAt rule below is applied.
        /// </summary>
        private static void MigrateProjects(Migration migration, ulong oldSchemaVersion)
        {
            var realm = migration.NewRealm;
            var newProject = realm.All<Project>();

            if (oldSchemaVersion > 10)
            {
                for (int i = 0; i < newProject.Count(); i++)
                {
                    newProject.ElementAt(i).IsRead = true;
                }
            }

            // Anything above 8 stops here, so the EditedAt reset only reaches files from version 8
            // or earlier.
            if (oldSchemaVersion > 8) { return; }

            var _ = Account.Current;
            for (int i = 0; i < newProject.Count(); i++)
            {
                var p = newProject.ElementAt(i);
                // Projects qualify only when PlatformUserUUIDs is empty and CompanyUUID is set but
                // differs from the listed UUID, compared without regard to case. Each qualifying
                // project gets EditedAt = 0.
                if (string.IsNullOrEmpty(p.PlatformUserUUIDs) && !string.IsNullOrEmpty(p.CompanyUUID) && !p.CompanyUUID.Equals("d06fd794-3cca-4385-947e-9dd30e3638b1", StringComparison.OrdinalIgnoreCase))
                {
                    p.EditedAt = 0;
                }
            }
        }

        /// <summary>
        /// Pairs the i-th old section with the i-th new section, so it relies on both queries
        /// listing objects in the same order. Files from version 2 through 10 pass through
        /// unchanged.
        /// </summary>
        private static void MigrateSections(Migration migration, ulong oldSchemaVersion)
        {
            var realm = migration.NewRealm;
            var newSection = realm.All<Section>();
            var oldSection = migration.OldRealm.All("Section");

            var realmProject = realm.All<Project>();
            try
            {
                if (newSection.Any())
                {
                    for (int i = 0; i < newSection.Count(); i++)
                    {
                        var oSection = oldSection.ElementAt(i);
                        var nSection = newSection.ElementAt(i);

                        if (oldSchemaVersion < 2)
                        {
                            // On Android the old file's dynamic section still holds its project
                            // reference. The new section is added to the Sections list of the
                            // project with that UUID. If the old section has no project, or no
                            // project has that UUID, no link is made.
                            if (CrossDeviceInfo.Current.Platform == Plugin.DeviceInfo.Abstractions.Platform.Android)
                            {                                
                                string projectId = oSection.project?.uuid;
                                var project = realmProject.Where(p => p.UUID == projectId).FirstOrDefault();
                                project?.Sections?.Add(nSection);
                            }
                            var imageLink = nSection.ImageLink;
                            // The flag is raised once any section image link is non-empty and does
                            // not end in ".png", ignoring case. The first check stops further
                            // tests after that.
                            if (!_needDBMigrationV1ToV2 && !string.IsNullOrEmpty(imageLink) && !imageLink.EndsWith(".png", StringComparison.CurrentCultureIgnoreCase))
                            {
                                _needDBMigrationV1ToV2 = true;
                            }
                        }
                        else if (oldSchemaVersion > 10)
                        {
                            nSection.IsRead = true;
                        }
                    }
                }
            }
            catch(Exception e) { Logger.Debug(e); }
        }

        /// <summary>
        /// Pairs old and new sensors by index, the same way sections are paired. A sensor from
        /// version 0 or 1 goes through both the version-below-2 and the version-below-10 blocks in
        /// one pass.
        /// </summary>
        private static void MigrateSensors(Migration migration, ulong oldSchemaVersion)
        {
            var realm = migration.NewRealm;
            var newSensor = realm.All<Sensor>();
            var oldSensor = migration.OldRealm.All("Sensor");

            var realmSection = realm.All<Section>();
            var realmConcreteMix = realm.All<ConcreteMix>();
            var realmParameterThreshold = realm.All<ParameterThreshold>();
            var realmProject = realm.All<Project>();

            try
            {
                if (newSensor.Any())
                {
                    for (int i = 0; i < newSensor.Count(); i++)
                    {
                        var oSensor = oldSensor.ElementAt(i);
                        var nSensor = newSensor.ElementAt(i);

                        if (oldSchemaVersion < 2)
                        {
                            // The Android path pushes the sensor's DataUpdatedAt up to its
                            // section, and then the section's value up to the project. Each value
                            // only rises. Example: sensor 500, section 300, project 400 gives
                            // section 500 and project 500. The sensor is then added to the
                            // section's Sensors list.
                            if (CrossDeviceInfo.Current.Platform == Plugin.DeviceInfo.Abstractions.Platform.Android)
                            {                                
                                string sectionId = oSensor.section?.uuid;
                                string projectUUID = oSensor.section?.project?.uuid ;
                                var section = realmSection.Where(s => s.UUID == sectionId).FirstOrDefault();
                                if (section != null)
                                {
                                    if (section.DataUpdatedAt < nSensor.DataUpdatedAt)
                                    {
                                        section.DataUpdatedAt = nSensor.DataUpdatedAt;
                                    }
                                    var project = realmProject.Where(p => p.UUID == projectUUID).FirstOrDefault();
                                    if (project != null && project.DataUpdatedAt < section.DataUpdatedAt) 
                                    {
                                        project.DataUpdatedAt = section.DataUpdatedAt;
                                    }
                                    section.Sensors?.Add(nSensor);
                                }
                                nSensor.FirmwareVersion = oSensor.firmware_version;
                                nSensor.HardwareVersion = oSensor.hardware_version;
                                nSensor.ModelNumber = oSensor.model_number;
                                if (!string.IsNullOrEmpty(nSensor.Temperatures))
                                {
                                    // Keeps only what is inside square brackets, such as "[1.5,
                                    // 2]" becoming "1.5, 2". Text with characters other than
                                    // digits, dots, commas and whitespace between the brackets, a
                                    // minus sign for example, does not match and is left as it is.
                                    // This runs before the version-below-10 conversion in the same
                                    // pass.
                                    var match = Regex.Match(nSensor.Temperatures, @"\[([\d.,\s]*)\]");
                                    if (match.Success)
                                    {
                                        nSensor.Temperatures = match.Groups[1].Value;
                                    }
                                }
                            }
                            // The iOS path reads the sensor's existing Section link rather than
                            // the old file's fields. It takes the old dataUpdatedAt as a long. The
                            // project can only be raised inside the branch where the section was
                            // raised.
                            if (CrossDeviceInfo.Current.Platform == Plugin.DeviceInfo.Abstractions.Platform.iOS)
                            {
                                string sectionId = nSensor.Section?.UUID;
                                string projectUUID = nSensor.Section?.Project?.UUID;
                                var section = realmSection.Where(s => s.UUID == sectionId).FirstOrDefault();
                                if (section != null)
                                {
                                    var sDataUpdatedAt = (long)oSensor.dataUpdatedAt;
                                    var nDataUpdatedAt = nSensor.DataUpdatedAt;
                                    if (section.DataUpdatedAt < sDataUpdatedAt)
                                    {
                                        section.DataUpdatedAt = sDataUpdatedAt;

                                        var project = realmProject.Where(p => p.UUID == projectUUID).FirstOrDefault();
                                        if (project != null && project.DataUpdatedAt < sDataUpdatedAt) 
                                        {
                                            project.DataUpdatedAt = sDataUpdatedAt;
                                        }
                                    }
                                }

                                // The mix and threshold are linked by UUID from the old record,
                                // and only when a matching object exists in the new realm.
                                // Otherwise the current link is left alone.
                                var mixUUID = (string)oSensor.mix_uuid;
                                if (!string.IsNullOrEmpty(mixUUID)) 
                                {
                                    var mix = realmConcreteMix.Where(m => m.UUID == mixUUID).FirstOrDefault();
                                    if (mix != null) 
                                    {
                                        nSensor.Mix = mix;
                                    }
                                }
                                
                                var thresholdUUID = (string)oSensor.threshold_uuid;
                                if (!string.IsNullOrEmpty(thresholdUUID))
                                {
                                    var threshold = realmParameterThreshold.Where(t => t.UUID == thresholdUUID).FirstOrDefault();
                                    if (threshold != null) 
                                    {
                                        nSensor.Threshold = threshold;
                                    }
                                }
                                // Runs only on iOS, after the old timestamp has been copied to the
                                // section and project.
                                nSensor.DataUpdatedAt = 0;
                            }

                            // Applies on every platform to sensors from version 0 or 1, and each
                            // such sensor raises the flag.
                            nSensor.LogInterval = 30;

                            _needDBMigrationV1ToV2 = true;
                        }

                        // Converts the string lists to floats using ToFloatList and stores them
                        // with the setters. The string fields are then set to null, so data lives
                        // only in the new form. Empty or null strings are skipped.
                        if (oldSchemaVersion < 10)
                        {
                            if (!string.IsNullOrEmpty(nSensor.Temperatures))
                            {
                                var temperatures = nSensor.Temperatures.ToFloatList();
                                nSensor.SetTemperatures(temperatures);
                                nSensor.Temperatures = null;
                            }
                            if (!string.IsNullOrEmpty(nSensor.Humidities))
                            {
                                var humidities = nSensor.Humidities.ToFloatList();
                                nSensor.SetHumidities(humidities);
                                nSensor.Humidities = null;
                            }
                        }

                        if (oldSchemaVersion > 10)
                        {
                            nSensor.IsRead = true;
                        }
                    }
                }
            }
            catch(Exception e) { Logger.Debug(e); }
        }

        /// <summary>
        /// Returns at once when there are no mixes. Old records are paired by index but are only
        /// read through the variable here.
        /// </summary>
        private static void MigrateMixes(Migration migration, ulong oldSchemaVersion)
        {
            var realm = migration.NewRealm;
            var nConcreteMixs = realm.All<ConcreteMix>();
            var oConcreteMixs = migration.OldRealm.All("ConcreteMix");
            if (nConcreteMixs == null || nConcreteMixs.Count() == 0) { return; }
            for (int i = 0; i < nConcreteMixs.Count(); i++)
            {
                var oConcreteMix = oConcreteMixs.ElementAt(i);
                var nConcreteMix = nConcreteMixs.ElementAt(i);
                if (oldSchemaVersion < 2)
                {
                    // Only iOS clears EditedAt for files from version 0 or 1. Both iOS and Android
                    // raise the flag.
                    switch (Device.RuntimePlatform)
                    {
                        case Device.iOS:
                            nConcreteMix.EditedAt = 0L;
                            break;

                        case Device.Android:                            
                            break;

                        default:
                            break;
                    }
                    _needDBMigrationV1ToV2 = true;
                }

                var a = nConcreteMix.A;
                var b = nConcreteMix.B;
                var d = nConcreteMix.Datum;
                var t = nConcreteMix.T;
                var q = nConcreteMix.Q;
                // Runs for every old version. Any of A, B, T and Q exactly equal to 999.999
                // becomes null. These properties accept null, and a null value boxes to null, so
                // Equals returns false and null stays null. Datum is read but never changed.
                if (999.999.Equals(a)) { nConcreteMix.A = null; }
                if (999.999.Equals(b)) { nConcreteMix.B = null; }
                if (999.999.Equals(t)) { nConcreteMix.T = null; }
                if (999.999.Equals(q)) { nConcreteMix.Q = null; }
            }
        }

        /// <summary>
        /// Follows the same pattern as MigrateMixes, but works on the three limits of each
        /// threshold.
        /// </summary>
        private static void MigrateThresholds(Migration migration, ulong oldSchemaVersion)
        {
            var realm = migration.NewRealm;
            var nThresholds = realm.All<ParameterThreshold>();
            var oThresholds = migration.OldRealm.All("ParameterThreshold");
            if (nThresholds == null || nThresholds.Count() == 0) { return; }

            for (int i = 0; i < nThresholds.Count(); i++)
            {
                var oThresholds1 = oThresholds.ElementAt(i);
                var nThresholds1 = nThresholds.ElementAt(i);
                if (oldSchemaVersion < 2)
                {
                    var lowerLimit = nThresholds1.TempLimitLower;
                    var upperLimit = nThresholds1.TempLimitUpper;
                    var strengthLimit = nThresholds1.StrengthLimit;
                    double errorVal = -12345;
                    // These are lifted nullable comparisons: a null limit never equals -12345, so
                    // it stays null. Only exact matches are cleared.
                    if (lowerLimit == errorVal) { nThresholds1.TempLimitLower = null; }
                    if (upperLimit == errorVal) { nThresholds1.TempLimitUpper = null; }
                    if (strengthLimit == errorVal) { nThresholds1.StrengthLimit = null; }
                    _needDBMigrationV1ToV2 = true;
                }

                var ol = nThresholds1.TempLimitLower;
                var ou = nThresholds1.TempLimitUpper;
                var os = nThresholds1.StrengthLimit;
                // This runs after the version-below-2 step and for every old version, so a limit
                // can be cleared by either check.
                if (999.999.Equals(ol)) { nThresholds1.TempLimitLower = null; }
                if (999.999.Equals(ou)) { nThresholds1.TempLimitUpper = null; }
                if (999.999.Equals(os)) { nThresholds1.StrengthLimit = null; }
            }
        }

        /// <summary>
        /// Links each new mix to the Plant whose UUID the i-th old mix referenced, using the
        /// dictionary that MigratePlantsAndroid built. Mixes whose plant UUID is not in the
        /// dictionary stay unlinked.
        /// </summary>
        private static void MigrateMixesAndroid(Migration migration, Dictionary<string, Plant> plantDictionary)
        {
            var nConcreteMixs = migration.NewRealm.All<ConcreteMix>();
            var oConcreteMixs = migration.OldRealm.All("ConcreteMix");
            if (nConcreteMixs == null || nConcreteMixs.Count() == 0) { return; }

            for (int i = 0; i < nConcreteMixs.Count(); i++)
            {
                var oConcreteMix = oConcreteMixs.ElementAt(i);
                var nConcreteMix = nConcreteMixs.ElementAt(i);
                var plantId = (string)oConcreteMix.plant?.uuid;

                // Manual Link of Mix to Plant
                Plant plant;
                if (plantDictionary.TryGetValue(plantId, out plant))
                {
                    plant.Mixes.Add(nConcreteMix);
                }
            }
        }

        /// <summary>
        /// Records each new plant by UUID and adds it to its Producer's Plants list, using the
        /// producer UUID from the old record at the same index. Mixes are linked only after every
        /// plant is in the dictionary. Dictionary.Add throws if two plants share a UUID.
        /// </summary>
        private static void MigratePlantsAndroid(Migration migration, Dictionary<string, Producer> producerDictionary)
        {
            Dictionary<string, Plant> plantDictionary = new Dictionary<string, Plant>();
            var nPlants = migration.NewRealm.All<Plant>();
            var oPlants = migration.OldRealm.All("Plant");
            if (nPlants == null || nPlants.Count() == 0) { return; }

            for (int i = 0; i < nPlants.Count(); i++)
            {
                var oPlan = oPlants.ElementAt(i);
                var nPlant = nPlants.ElementAt(i);
                plantDictionary.Add(nPlant.UUID, nPlant);
                var producerId = (string)oPlan.producer.uuid;

                // Manual Link of Plant to Producer
                Producer producer;
                if (producerDictionary.TryGetValue(producerId, out producer))
                {
                    producer.Plants.Add(nPlant);
                }
            }

            MigrateMixesAndroid(migration, plantDictionary);
        }
        
        /// <summary>
        /// Only files from version 0 or 1 that hold producers continue. The chain runs producers,
        /// then plants, then mixes, and each step needs the dictionary built by the one before it.
        /// A duplicate producer UUID makes Dictionary.Add throw.
        /// </summary>
        private static void MigrateProducersAndroid(Migration migration, ulong oldSchemaVersion)
        {
            var nProducers = migration.NewRealm.All<Producer>();
            if (nProducers == null || nProducers.Count() == 0 || oldSchemaVersion > 1) { return; }

            Dictionary<string, Producer> producerDictionary = new Dictionary<string, Producer>();
            for (int i = 0; i < nProducers.Count(); i++)
            {
                var nProducer = nProducers.ElementAt(i);

                // OLD DATA MIGRATION
                producerDictionary.Add(nProducer.UUID, nProducer);
            }

            MigratePlantsAndroid(migration, producerDictionary);
        }

        /// <summary>
        /// Runs at most once. Any stored path, including "Never", makes it return true at once. The
        /// path comes from a configuration built for the current environment's file name, so it
        /// matches GetRealmName.
        /// </summary>
        public static async Task<Boolean> BackupRealmAsync()
        {
            var backupPath = AppProperties.Instance().BackupRealmPathV1ToV2;
            if (!string.IsNullOrEmpty(backupPath)) { return true; }

            var realmFilePath = new RealmConfiguration(GetRealmName()).DatabasePath;
            var realmFile = await PCLStorage.FileSystem.Current.GetFileFromPathAsync(realmFilePath).ConfigureAwait(false);
            // If no file exists, "Never" is stored so later calls stop here, and true is returned
            // because there is nothing to copy.
            if (realmFile == null)
            {
                AppProperties.Instance().BackupRealmPathV1ToV2 = "Never";
                return true;
            }
            // The copy's path is stored only when the copy succeeds. The result is false only when
            // FileManager.Duplicate returns null, and in that case no path is stored, so a later
            // call tries again.
            var file = await FileManager.Duplicate(realmFile).ConfigureAwait(false);
            if (file != null)
            {
                var backupRealmUrl = file.Path;
                AppProperties.Instance().BackupRealmPathV1ToV2 = backupRealmUrl;
            }

            return (file != null);
        }

        /// <summary>
        /// Returns null when no backup was ever recorded or BackupRealmAsync stored "Never".
        /// Otherwise it looks up the stored path, and the result can be null if that file is no
        /// longer there.
        /// </summary>
        public static async Task<PCLStorage.IFile> GetBackupRealmFileAsync()
        {
            var backupRealmPath = AppProperties.Instance().BackupRealmPathV1ToV2;
            if (backupRealmPath == null || "Never".Equals(backupRealmPath)) { return null; }
            var backupRealmFile = await PCLStorage.FileSystem.Current.GetFileFromPathAsync(backupRealmPath).ConfigureAwait(false);
            return backupRealmFile;
        }
    }
}
