// Stand-in for Crestron's SIMPL# CrestronDataStore (the processor's non-volatile store): values kept in
// <dir>/DataStore.json (System.Text.Json), dir = env CRESTRON_NVRAM or <app folder>/NVRAM; read at
// InitCrestronDataStore, written on every change.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Crestron.SimplSharp.CrestronDataStore
{
    public class CrestronDataStore
    {
        public enum CDS_ERROR { CDS_SUCCESS, CDS_RECORD_NOT_FOUND, CDS_TYPE_MISMATCH }
    }

    public static class CrestronDataStoreStatic
    {
        private static readonly object _lock = new object();
        private static Dictionary<string, string> _values = new Dictionary<string, string>();

        private static string FilePath
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("CRESTRON_NVRAM") ?? Path.Combine(AppContext.BaseDirectory, "NVRAM");
                return Path.Combine(dir, "DataStore.json");
            }
        }

        public static CrestronDataStore.CDS_ERROR InitCrestronDataStore()
        {
            lock (_lock)
                if (File.Exists(FilePath))
                    _values = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath));
            return CrestronDataStore.CDS_ERROR.CDS_SUCCESS;
        }

        public static CrestronDataStore.CDS_ERROR GetLocalStringValue(string tag, out string value)
        {
            lock (_lock)
                return _values.TryGetValue(tag, out value) ? CrestronDataStore.CDS_ERROR.CDS_SUCCESS : CrestronDataStore.CDS_ERROR.CDS_RECORD_NOT_FOUND;
        }

        /// <summary>
        /// This stub keeps every value as text, so an int tag can be read as a string, and numeric
        /// text set as a string reads back as an int. CrestronDataStore keeps each value's type and
        /// answers CDS_TYPE_MISMATCH when a value is read as another type.
        /// </summary>
        public static CrestronDataStore.CDS_ERROR GetLocalIntValue(string tag, out int value)
        {
            string text;
            value = 0;
            if (GetLocalStringValue(tag, out text) != CrestronDataStore.CDS_ERROR.CDS_SUCCESS)
                return CrestronDataStore.CDS_ERROR.CDS_RECORD_NOT_FOUND;
            return int.TryParse(text, out value) ? CrestronDataStore.CDS_ERROR.CDS_SUCCESS : CrestronDataStore.CDS_ERROR.CDS_TYPE_MISMATCH;
        }

        public static CrestronDataStore.CDS_ERROR SetLocalStringValue(string tag, string value)
        {
            return Change(values => values[tag] = value);
        }

        public static CrestronDataStore.CDS_ERROR SetLocalIntValue(string tag, int value)
        {
            return SetLocalStringValue(tag, value.ToString());
        }

        public static CrestronDataStore.CDS_ERROR clearLocal(string tag)
        {
            return Change(values => values.Remove(tag));
        }

        private static CrestronDataStore.CDS_ERROR Change(Action<Dictionary<string, string>> change)
        {
            lock (_lock)
            {
                change(_values);
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, JsonSerializer.Serialize(_values));
            }
            return CrestronDataStore.CDS_ERROR.CDS_SUCCESS;
        }
    }
}
