/*
 * In-memory ILocalStorage for tests: values live in one static dictionary, so every instance
 * shares them for the life of the process, and Commit does nothing.
 */
using System.Collections.Generic;
using Core.Utility.Services;
using Xamarin.Forms;

namespace Core.Utility
{
    /// <summary>
    /// Local storage Mock
    /// </summary>
    public class LocalStorageMock : ILocalStorage
    {
        private static Dictionary<string, object> _mockApplicationProperties = new Dictionary<string, object>();

        /// <summary>
        /// Commit this instance.
        /// </summary>
        public void Commit() { }

        public bool GetBool(string key)
        {
            // Absent keys give false; a stored value that is not a boxed bool throws on the cast.
            return Get(key) != null && (bool)Get(key);
        }

        public int GetInt(string key)
        {
            // Unboxing needs an exact int, so a saved long such as 5L throws instead of returning
            // 5.
            return Get(key) != null ? (int)Get(key) : 0;
        }

        private static object Get(string key)
        {
            lock (ThreadResourceManager.LocalStorageLocker)
            {
                // Reads take LocalStorageLocker themselves; Save and Remove rely on LocalStorage
                // holding that lock around them.
                return _mockApplicationProperties.ContainsKey(key) ? _mockApplicationProperties[key] : null;
            }
        }

        public string GetString(string key)
        {
            return Get(key) as string;
        }

        public void Remove(string key)
        {
            _mockApplicationProperties.Remove(key);
        }

        public void Save(string key, object myValue)
        {
            _mockApplicationProperties[key] = myValue;
        }
    }
}
