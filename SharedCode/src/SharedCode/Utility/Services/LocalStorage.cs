/*
 * Wraps a private Android SharedPreferences file under a fixed name. Getters read it directly and
 * return false, 0 or null for missing keys. Save and Remove only stage changes in one shared
 * editor, and Commit applies them.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Core.Utility.Services;

namespace SharedCode.Utility.Services
{
    public class LocalStorage : ILocalStorage
    {

        private ISharedPreferences storage;
        /// <summary>
        /// One editor is created up front and reused, so staged edits from any caller pile up until
        /// the next Commit.
        /// </summary>
        private ISharedPreferencesEditor storageEditor;

        public LocalStorage()
        {
           storage = Android.App.Application.Context.GetSharedPreferences("Lannelor", FileCreationMode.Private);
            storageEditor = storage.Edit();
        }

        public void Commit()
        {
            // Apply updates the in-memory preferences at once, writes to disk in the background
            // and reports no result.
            storageEditor.Apply();
        }

        public bool GetBool(string key)
        {
            return storage.GetBoolean(key, false);
        }

        public int GetInt(string key)
        {
            return storage.GetInt(key, 0);
        }

        public string GetString(string key)
        {
            return storage.GetString(key, null);
        }

        public void Remove(string key)
        {
            storageEditor.Remove(key);
        }

        /// <summary>
        /// A null value removes the key. Only int, string and bool are stored; a value of any other
        /// type is dropped without an error.
        /// </summary>
        public void Save(string key, object myValue)
        {
            if (myValue == null)
            {
                Remove(key);
                return;
            }

            if (myValue is int)
            {
                storageEditor.PutInt(key, (int)myValue);
                return;
            }

            if (myValue is string)
            {
                storageEditor.PutString(key, (string)myValue);
                return;
            }

            if (myValue is bool)
            {
                storageEditor.PutBoolean(key, (bool)myValue);
            }
        }
    }
}
