// Stand-in for the Silverlight plug-in host's IsolatedStorageSettings, which WPF lacks: the
// application's settings, a dictionary of simple values (numbers, strings) that Save writes to the
// user's isolated storage and that the next start reads back.
using System.Collections.Generic;
using System.Globalization;

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings
    {
        private const string FileName = "ApplicationSettings.txt";
        private static IsolatedStorageSettings _applicationSettings;
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        private IsolatedStorageSettings()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForAssembly())
            {
                if (!store.FileExists(FileName))
                {
                    return;
                }
                using (StreamReader reader = new StreamReader(store.OpenFile(FileName, FileMode.Open, FileAccess.Read)))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        // key, type and value, tab-separated
                        string[] parts = line.Split('\t');
                        _values[parts[0]] = Convert.ChangeType(parts[2], Type.GetType(parts[1]), CultureInfo.InvariantCulture);
                    }
                }
            }
        }

        public static IsolatedStorageSettings ApplicationSettings
        {
            get { return _applicationSettings ?? (_applicationSettings = new IsolatedStorageSettings()); }
        }

        /// <summary>
        /// Setter only, unlike Silverlight, whose indexer also reads a value; reading here goes
        /// through TryGetValue.
        /// </summary>
        public object this[string key]
        {
            set { _values[key] = value; }
        }

        public bool Contains(string key)
        {
            return _values.ContainsKey(key);
        }

        public void Add(string key, object value)
        {
            _values.Add(key, value);
        }

        public bool TryGetValue<T>(string key, out T value)
        {
            object stored;
            if (_values.TryGetValue(key, out stored) && stored is T)
            {
                value = (T)stored;
                return true;
            }
            value = default(T);
            return false;
        }

        /// <summary>
        /// The file is written only here, unlike Silverlight, which also saves the settings when
        /// the application exits.
        /// </summary>
        public void Save()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForAssembly())
            using (StreamWriter writer = new StreamWriter(store.CreateFile(FileName)))
            {
                foreach (KeyValuePair<string, object> entry in _values)
                {
                    writer.WriteLine("{0}\t{1}\t{2}", entry.Key, entry.Value.GetType().FullName, Convert.ToString(entry.Value, CultureInfo.InvariantCulture));
                }
            }
        }
    }
}
