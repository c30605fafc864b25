/*
 * Pairs an integer key with display text and bases ordering, equality and hashing on the text
 * alone. Two instances with different keys but equal text therefore compare equal and share a
 * hash. ToString returns the text, so string conversion shows only the text.
 */
using System;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.Ccsp.Parameters
{
    public class KeyedString : IComparable<KeyedString>, IEquatable<KeyedString>, IParameterKeyedString
    {
        public KeyedString(int key, string str)
        {
            Key = key;
            Str = str;
        }

        public int Key { get; private set; }
        public string Str { get; private set; }

        public override string ToString()
        {
            return Str;
        }

        #region IComparable<KeyedString> Members
        /// <summary>
        /// Anything that is not a KeyedString, null included, throws ArgumentException before the
        /// typed comparison runs.
        /// </summary>
        public int CompareTo(object obj)
        {
            var value = obj as KeyedString;
            if (value == null) throw new ArgumentException("Invalid Type");
            return CompareTo(value);
        }

        public int CompareTo(KeyedString other)
        {
            // Orders by the text with String.CompareTo, which is culture-sensitive, and ignores
            // Key, so (1, "b") sorts after (2, "a").
            if (other != null) return Str.CompareTo(other.Str);
            return 0;
        }
        #endregion

        #region IEquatable<KeyedString> Members
        public bool Equals(KeyedString other)
        {
            if (ReferenceEquals(other, this)) return true;
            if (ReferenceEquals(other, null)) return false;
            // String.Equals here is ordinal and case-sensitive, so "A" and "a" differ, and keys
            // are never compared.
            return other.Str.Equals(Str);
        }
        #endregion

        #region overrides
        public override bool Equals(object obj)
        {
            var value = obj as KeyedString;
            // Non-KeyedString objects fall back to reference equality. GetHashCode follows Str,
            // so hash-based collections follow this text equality.
            if (value == null) return base.Equals(obj);
            return Equals(value);
        }

        public override int GetHashCode()
        {
            // Null text hashes to 0; hashing only the text keeps instances that Equals calls equal
            // on the same hash.
            return Str == null ? 0 : Str.GetHashCode();
        }
        #endregion
    }
}
