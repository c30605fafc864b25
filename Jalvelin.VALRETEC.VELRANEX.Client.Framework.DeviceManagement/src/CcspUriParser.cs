using System;
using System.Collections.Generic;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement
{
    /// <summary>
    /// Splits a device URI into the part up to and including the first ']' and the part after it.
    /// </summary>
    public static class CcspUriParser
    {
        /// <summary>
        /// Convert a HCS URL string into an array which contains prefix and suffix of HCS URL.
        /// The suffix is only added when it is not empty. E.g.
        /// <value>Jalvelin-Corporation:Transmitter:1[center]:Exciter:RF1</value>
        /// will generate an array:
        /// <code>{"Jalvelin-Corporation:Transmitter:1[center]","Exciter:RF1"}</code>
        /// </summary>
        /// <param name="uri">HCS URL string</param>
        /// <returns>
        /// Array of URL elements, or null if uri is empty.
        /// </returns>
        public static string[] ToArray(string uri)
        {
            // Returns one element when there is no suffix and two when there is one.
            if (string.IsNullOrEmpty(uri)) return null;

            Tuple<string, string> t = ToElements(uri);

            List<string> list = new List<string>();
            list.Add(t.Item1);
            if (!string.IsNullOrEmpty(t.Item2))
            {
                list.Add(t.Item2);
            }

            return list.ToArray();
        }

        /// <summary>
        /// Convert a HCS URL string into tuple which contains prefix and suffix of HCS URL.
        /// The splitter is the 'colon' following the first ']'. E.g.
        /// <value>Jalvelin-Corporation:Transmitter:1[center]:Exciter:RF1</value>
        /// will generate a tuple:
        /// <code>{"Jalvelin-Corporation:Transmitter:1[center]","Exciter:RF1"}</code>
        /// </summary>
        /// <param name="uri">HCS URL string</param>
        /// <returns>
        /// Tuple which contains prefix and suffix of HCS URL
        /// </returns>
        public static Tuple<string, string> ToElements(string uri)
        {
            // Empty input gives two empty strings instead of null.
            string prefix = string.Empty;
            string suffix = string.Empty;

            if (string.IsNullOrEmpty(uri))
            {
                return new Tuple<string,string>(prefix, suffix);
            }

            if (!uri.Contains("]"))
            {
                // Without a ']', the result is split on ':'. A suffix is kept only when there are
                // exactly two parts, so "a:b:c" gives prefix "a" and an empty suffix.
                string[] values = uri.Split(':');
                prefix = values[0];

                if (values.Length == 2)
                {
                    suffix = values[1];
                }
            }
            else
            {
                // Only the first ']' counts. Any later ']' stays in the suffix.
                int splitIndex = uri.IndexOf(']');
                prefix = uri.Substring(0, splitIndex + 1);

                if (uri.Length > prefix.Length)
                {
                    // Skips the ']' and the character after it, which is taken to be the ':'
                    // separator. Example: "X:1[c]:Ex:RF1" gives "X:1[c]" and "Ex:RF1". A URI that
                    // ends with a single character after ']' makes Substring throw.
                    suffix = uri.Substring(splitIndex + 2);
                }
            }

            return new Tuple<string, string>(prefix, suffix);
        }
    }
}
