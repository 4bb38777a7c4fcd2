/*
 * CrestronDataStoreStatic is wrapped with a key prefix per store name. Reads report success as a
 * bool, while writes throw InvalidOperationException, naming the key and the result code, on any
 * result other than CDS_SUCCESS. The constructor initialises the Crestron data store each time an
 * instance is created.
 */
using System;
using Crestron.SimplSharp.CrestronDataStore;

namespace Janus.Persist
{
    /// <summary>
    /// String and int values by key in the processor's data store, kept across restarts. Keys are
    /// prefixed with the store's name, so stores of different names do not share values.
    /// </summary>
    public class DataStore : IDisposable
    {
        private readonly string _name;

        public DataStore(string name)
        {
            _name = name;
            CrestronDataStoreStatic.InitCrestronDataStore();
        }

        public bool GetString(string key, out string value)
        {
            // Any result other than CDS_SUCCESS gives false. The out value is then whatever the
            // data store call left in it.
            return CrestronDataStoreStatic.GetLocalStringValue(tag(key), out value) == CrestronDataStore.CDS_ERROR.CDS_SUCCESS;
        }

        public bool GetInt(string key, out int value)
        {
            return CrestronDataStoreStatic.GetLocalIntValue(tag(key), out value) == CrestronDataStore.CDS_ERROR.CDS_SUCCESS;
        }

        public void SetString(string key, string value)
        {
            check(CrestronDataStoreStatic.SetLocalStringValue(tag(key), value), key);
        }

        public void SetInt(string key, int value)
        {
            check(CrestronDataStoreStatic.SetLocalIntValue(tag(key), value), key);
        }

        public void DeleteValue(string key)
        {
            // Unlike the setters, this ignores the result of the clear, so no exception comes from
            // a delete.
            CrestronDataStoreStatic.clearLocal(tag(key));
        }

        public void Dispose()
        {
        }

        private string tag(string key)
        {
            // For example, store "lights" with key "level" gives the tag "lights.level".
            return _name + "." + key;
        }

        private static void check(CrestronDataStore.CDS_ERROR result, string key)
        {
            if (result != CrestronDataStore.CDS_ERROR.CDS_SUCCESS)
                throw new InvalidOperationException(string.Format("DataStore {0}: {1}", key, result));
        }
    }
}
