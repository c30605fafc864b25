/*
 * A composite key of three values for hash-based collections. Both equality and hashing treat a
 * null Key3 as a two-part key.
 */
using System;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement
{
    public class MultiKey<TKey1, TKey2, TKey3>
    {
        public MultiKey(TKey1 key1, TKey2 key2, TKey3 key3)
        {
            Key1 = key1;
            Key2 = key2;
            Key3 = key3;
        }
        public TKey1 Key1 { get; set; }
        public TKey2 Key2 { get; set; }
        public TKey3 Key3 { get; set; }

        /// <summary>
        /// Combines the component hashes with XOR. When Key3 is null only Key1 and Key2 count,
        /// which matches Equals, so keys that Equals accepts hash alike as long as each component
        /// type keeps its own hash consistent with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            if (Key3 == null)
            {
                return Key1.GetHashCode() ^ Key2.GetHashCode();
            }
            else
            {
                return Key1.GetHashCode() ^ Key2.GetHashCode() ^ Key3.GetHashCode();
            }
        }

        public override bool Equals(object obj)
        {
            // The as cast gives null for a null argument or for any other type, and both of those
            // return false.
            MultiKey<TKey1, TKey2, TKey3> mk = obj as MultiKey<TKey1, TKey2, TKey3>;
            if (mk == null)
            {
                return false;
            }

            // When this Key3 is null, the other key's Key3 must also be null, and then only Key1
            // and Key2 are compared.
            if (Key3 == null)
            {
                if (mk.Key3 != null) 
                { 
                    return false;
                }
                else
                {
                    return Key1.Equals(mk.Key1) && Key2.Equals(mk.Key2);
                }
            }
            else
            {
                return (Key1.Equals(mk.Key1)) && (Key2.Equals(mk.Key2)) && (Key3.Equals(mk.Key3)); 
            }
        }
    }
}
