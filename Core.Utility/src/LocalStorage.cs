/*
 * Static front for device key and value storage: each call looks up the ILocalStorage registered
 * with ServiceLocator and forwards to it, so the platform decides how values are kept. Save and
 * Remove run under ThreadResourceManager.LocalStorageLocker, while reads and Commit do not take
 * it. When no service is registered every write is dropped and reads return null, false or 0.
 * GetValueFromPreviousStorage bypasses the service and reads Application.Current.Properties
 * directly.
 */
using System.Collections.Generic;
using Core.Utility.Services;
using Xamarin.Forms;

namespace Core.Utility
{
    /// <summary>
    /// Save in the application internal memory
    /// </summary>
    public class LocalStorage
    {
        #region Public Methods

        /// <summary>
        /// Saves the specified key and value in the storage.
        /// </summary>
        /// <param name="key">Key.</param>
        /// <param name="myValue">My value.</param>
        public static void Save(string key, object myValue)
        {
            // The shared lock serialises writes with each other and with LocalStorageMock's reads,
            // which take the same object.
            lock (ThreadResourceManager.LocalStorageLocker)
            {
                var service = ServiceLocator.GetService<ILocalStorage>();
                // With no registered service the write is skipped silently rather than failing.
                if (service == null)
                    return;

                service.Save(key, myValue);
            }
        }

        /// <summary>
        /// Removes the specified key.
        /// </summary>
        /// <param name="key">Key.</param>
        public static void Remove(string key)
        {
            lock (ThreadResourceManager.LocalStorageLocker)
            {
                var service = ServiceLocator.GetService<ILocalStorage>();
                if (service == null)
                    return;
                
                service.Remove(key);
            }
        }

        /// <summary>
        /// Commit
        /// </summary>
        public static void Commit()
        {
            // Commit is a separate step from Save and Remove, and the service decides when a write
            // reaches storage; the mock treats Commit as a no-op.
            var service = ServiceLocator.GetService<ILocalStorage>();

            service?.Commit();
        }

        /// <summary>
        /// Gets the string.
        /// </summary>
        /// <returns>The string.</returns>
        /// <param name="key">Key.</param>
        public static string GetString(string key)
        {
            var service = ServiceLocator.GetService<ILocalStorage>();

            return service?.GetString(key);
        }

        /// <summary>
        /// Gets the bool.
        /// </summary>
        /// <returns>The bool.</returns>
        /// <param name="key">Key.</param>
        public static bool GetBool(string key)
        {
            var service = ServiceLocator.GetService<ILocalStorage>();

            // A missing service yields false, the same value the mock gives for an absent key.
            return service?.GetBool(key) ?? false;
        }

        /// <summary>
        /// Gets the int.
        /// </summary>
        /// <returns>The int.</returns>
        /// <param name="key">Key.</param>
        public static int GetInt(string key)
        {
            var service = ServiceLocator.GetService<ILocalStorage>();

            // A missing service yields 0, so a stored 0 and absent storage look the same to the
            // caller.
            return service?.GetInt(key) ?? 0;
        }

        /// <summary>
        /// Gets the value from previous storage. For this method to work, the key used must be the same from the previous storage.
        /// </summary>
        /// <returns>The value from previous storage.</returns>
        /// <param name="key">The Key used in the previous storage.</param>
        public static object GetValueFromPreviousStorage(string key)
        {
            // Looks the key up in the Xamarin.Forms application properties. An absent key returns
            // null, and Application.Current must already exist.
            if (Application.Current.Properties.ContainsKey(key))
            {
                var value = Application.Current.Properties[key];
                return value;
            }
            return null;
        }
        #endregion
    }
}
