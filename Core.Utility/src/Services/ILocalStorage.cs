/*
 * Key-value storage in which Save takes any object, reads return a string, bool or int, and Commit
 * is a separate call from Save.
 */
namespace Core.Utility.Services
{
    public interface ILocalStorage
    {
        void Commit();

        void Remove(string key);

        void Save(string key, object myValue);

        string GetString(string key);

        bool GetBool(string key);

        int GetInt(string key);
    }
}
