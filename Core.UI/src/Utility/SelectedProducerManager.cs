/*
 * Keeps the chosen producer and the selected plant UUIDs in LocalStorage, and applies the chosen
 * producer's Style as the app theme. The producer is stored by UUID, loaded lazily from the
 * database and cached in _selectedProducer. The cached producer listens for Logo changes so that
 * UpdateLogoAsync can refresh the splash-screen logo bytes, syncing the logo from the cloud when
 * none is stored locally. Init applies the saved producer's theme.
 */
using System.Collections.Generic;
using System.Linq;
using Core.DAL.DBModel;
using Core.DAL.DBServices;
using Core.Utility;
using Core.Utility.Extentions;
using Realms;

namespace Core.UI.Utility
{
    public static class SelectedProducerManager
    {
        /// <summary>
        /// Changing these key strings would stop previously saved values from being found.
        /// </summary>
        private const string KeySelectedProducerUUID = "Core.UI.Utility.ThemeManager.SelectedProducerUUID";
        private const string KeySelectedPlantUUIDList = "Core.UI.Utility.ThemeManager.KeySelectedPlantUUIDList";

        private static HashSet<string> _selectedPlantUUIDList;

        public static void Init()
        {
            ApplyTheme();
        }

        private static void ApplyTheme()
        {
            ThemeManager.Current.Css = SelectedProducer?.Style;
            ThemeManager.ApplyTheme();
        }

        /// <summary>
        /// Every write commits at once, so the stored UUID persists beyond the current session.
        /// </summary>
        private static string SelectedProducerUUID
        {
            get { return LocalStorage.GetString(KeySelectedProducerUUID); }
            set
            {
                LocalStorage.Save(KeySelectedProducerUUID, value);
                LocalStorage.Commit();
            }
        }

        /// <summary>
        /// The getter returns the field only when it holds items. Otherwise it builds a fresh set
        /// from the stored string on every call, so changes to the returned set are not stored
        /// until the set is assigned back.
        /// </summary>
        public static HashSet<string> SelectedPlantUUIDList
        {
            get
            {
                if (_selectedPlantUUIDList != null && _selectedPlantUUIDList.Count > 0)
                {
                    return _selectedPlantUUIDList;
                }

                var plantUUIDList = LocalStorage.GetString(KeySelectedPlantUUIDList);
                if (string.IsNullOrEmpty(plantUUIDList))
                {
                    return new HashSet<string>();
                }
                else
                {
                    return new HashSet<string>(plantUUIDList.ToStringList());
                }
            }

            set
            {
                string value_string = null;
                // A null or empty set is saved as null rather than as an empty string.
                if (value != null && value.Count > 0)
                {
                    value_string = value.ToArray().Join();
                }

                LocalStorage.Save(KeySelectedPlantUUIDList, value_string);
                LocalStorage.Commit();
            }
        }

        /// <summary>
        /// Only Logo changes matter, and UpdateLogoAsync runs without being awaited.
        /// </summary>
        private static void OnProducerPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if ("Logo".Equals(e.PropertyName))
            {
                UpdateLogoAsync();
            }
        }

        private static Producer _selectedProducer;

        public static Producer SelectedProducer
        {
            get
            {
                if (_selectedProducer != null)
                {
                    return _selectedProducer;
                }

                if (string.IsNullOrEmpty(SelectedProducerUUID))
                {
                    return null;
                }

                // A null result is not cached, so a stored UUID that matches no producer causes a
                // database lookup on every get.
                _selectedProducer = new DALServiceManager().GetProducerByUUID(SelectedProducerUUID);
                if (_selectedProducer != null)
                {
                    _selectedProducer.PropertyChanged += OnProducerPropertyChanged;
                }
                return _selectedProducer;
            }

            set
            {
                // The same reference, or a cached producer with the same UUID, is a no-op, so the
                // theme is not reapplied.
                if (_selectedProducer == (value as Producer))
                {
                    return;
                }

                if (_selectedProducer != null && _selectedProducer.UUID.Equals(value?.UUID))
                {
                    return;
                }

                if (_selectedProducer != null)
                {
                    _selectedProducer.PropertyChanged -= OnProducerPropertyChanged;
                }

                _selectedProducer = value;
                if (_selectedProducer != null)
                {
                    // Removing before adding keeps a producer that was already subscribed from
                    // being notified twice.
                    _selectedProducer.PropertyChanged -= OnProducerPropertyChanged;
                    _selectedProducer.PropertyChanged += OnProducerPropertyChanged;
                }

                // Assigning null stores a null UUID, which makes IsProducerSelected false.
                SelectedProducerUUID = (value as Producer)?.UUID;

                ThemeManager.Current.Css = SelectedProducer?.Style;
                ThemeManager.ApplyTheme();
            }
        }

        public static bool IsProducerSelected
        {
            get { return !string.IsNullOrEmpty(SelectedProducerUUID); }
        }

        /// <summary>
        /// Because this is async void, callers cannot await it or catch its exceptions. An explicit
        /// producer takes priority over the selected one. For either, a missing logo triggers a
        /// cloud sync of the Logo scope and the bytes are read again, and they can still be null.
        /// </summary>
        public static async void UpdateLogoAsync(Producer producer = null)
        {
            if (producer == null && SelectedProducer == null)
            {
                return;
            }

            if (producer != null)
            {
                GlobleValues.SplashScreenLogoBytes = producer.Logo?.ToImageBytes();

                if (GlobleValues.SplashScreenLogoBytes == null)
                {
                    await SyncTasks.SyncCloudTaskManager.SyncProducers(false, producer, DAL.APICloudServices.CloudServiceManager.SyncProducerScope.Logo);
                }

                GlobleValues.SplashScreenLogoBytes = producer.Logo?.ToImageBytes();
            }
            else if (SelectedProducer != null)
            {
                GlobleValues.SplashScreenLogoBytes = SelectedProducer.Logo?.ToImageBytes();

                if (GlobleValues.SplashScreenLogoBytes == null)
                {
                    await SyncTasks.SyncCloudTaskManager.SyncProducers(false, SelectedProducer, DAL.APICloudServices.CloudServiceManager.SyncProducerScope.Logo);
                }

                GlobleValues.SplashScreenLogoBytes = SelectedProducer.Logo?.ToImageBytes();
            }
        }
    }
}
