/*
 * Wraps a string-keyed object store with typed reads, adding, update-if-present and a readable
 * dump for logs. The store is either private or, through the second constructor, the caller's own
 * dictionary, so writes on either side show in both. TryGetValue is the type-checked way to read,
 * and Get hands back the live store itself.
 */
using System.Collections.Generic;
using System.Text;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement
{
    /// <summary>
    /// Named property values held by a dictionary.
    /// </summary>
    public class PropertyDictionary
    {
        private IDictionary<string, object> _properties;

        public PropertyDictionary()
        {
            _properties = new Dictionary<string, object>();
        }

        /// <summary>
        /// Uses the given dictionary as property store.
        /// </summary>
        /// <param name="attachTo">dictionary to use, a new one if null.</param>
        public PropertyDictionary(IDictionary<string, object> attachTo)
        {
            // Passing null falls back to a fresh empty store instead of failing, so later calls
            // never meet a null store.
            if (attachTo == null)
            {
                _properties = new Dictionary<string, object>();
            }
            else
            {
                // The given dictionary is kept by reference, not copied.
                _properties = attachTo;
            }
        }

        /// <summary>
        /// Adds a property.
        /// </summary>
        public void Add(string key, object value)
        {
            // With a Dictionary store, a key that already exists throws ArgumentException, so use
            // Update to change a value.
            _properties.Add(key, value);
        }

        /// <summary>
        /// Updates an existing property.
        /// </summary>
        public void Update(string key, object value)
        {
            // A missing key is ignored silently, so Update never adds entries.
            if (_properties.ContainsKey(key))
            {
                _properties[key] = value;
            }
        }

        /// <summary>
        /// Gets the property value if it exists and is of type T.
        /// </summary>
        public bool TryGetValue<T>(string key, out T value)
        {
            object obj;
            // The is check fails for a stored null and for a value of another type, and both cases
            // return false with default(T). For example, a stored 5 read as string gives false and
            // null.
            if (_properties.TryGetValue(key, out obj) && obj is T)
            {
                value = (T)obj;
                return true;
            }

            value = default(T);
            return false;
        }

        /// <summary>
        /// Tests if property exists.
        /// </summary>
        public bool ContainsKey(string key)
        {
            return _properties.ContainsKey(key);
        }

        /// <summary>
        /// Removes all properties.
        /// </summary>
        public void Clear()
        {
            _properties.Clear();
        }

        /// <summary>
        /// Returns the property store.
        /// </summary>
        public IDictionary<string, object> Get()
        {
            // Returns the store itself, so changes made through the result affect this object.
            return _properties;
        }

        /// <summary>
        /// Return string
        /// </summary>
        /// <returns>string</returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(2048);
            sb.AppendFormat("\tProperties Count ({0}).",
                _properties != null ? _properties.Count.ToString() : "Empty");

            if (_properties == null)
                return sb.ToString();

            foreach (KeyValuePair<string, object> pair in _properties)
            {
                if (pair.Value is string[])
                {
                    sb.AppendFormat("\n\t\t\t{0}:", pair.Key);
                    foreach (string s in (string[])pair.Value)
                    {
                        sb.AppendFormat("\n\t\t\t\t{0}", s);
                    }
                }
                else if (pair.Value is byte[][])
                {
                    sb.AppendFormat("\n\t\t\t{0}:", pair.Key);
                    foreach (byte[] bytes in (byte[][])pair.Value)
                    {
                        if (bytes == null)
                        {
                            sb.Append("\n\t\t\t\tNull");
                            continue;
                        }

                        // Only the first ten bytes are printed. A 12-byte array appears as
                        // "Length(12): " followed by ten values and then "...".
                        sb.AppendFormat("\n\t\t\t\tLength({0}): ", bytes.Length);
                        int shown = 0;
                        foreach (byte b in bytes)
                        {
                            sb.AppendFormat("{0} ", b);
                            shown++;
                            if (shown == 10)
                                break;
                        }
                        if (bytes.Length > 10)
                        {
                            sb.Append("...");
                        }
                    }
                }
                else if (pair.Value is int[])
                {
                    sb.AppendFormat("\n\t\t\t{0}:\t", pair.Key);
                    foreach (int i in (int[])pair.Value)
                    {
                        // Each value is followed by a comma, so {1, 2} prints as 1,2, with a
                        // trailing comma.
                        sb.AppendFormat("{0},", i);
                    }
                }
                else
                {
                    // Any other value, including a null one, goes through this branch, and null
                    // prints as Null.
                    string text = pair.Value == null ? "Null" : pair.Value.ToString();
                    sb.AppendFormat("\n\t\t\t{0}: {1}", pair.Key, text);
                }
            }

            return sb.ToString();
        }
    }
}
