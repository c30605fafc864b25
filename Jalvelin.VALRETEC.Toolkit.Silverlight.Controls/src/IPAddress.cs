/*
 * Holds an IPv4-style address as four octet strings, with an empty string marking an octet that is
 * not filled in. The string constructor splits on dots, requires exactly four parts and rewrites
 * each non-empty part in its parsed numeric form, so "010" is stored as "10". Equality compares
 * the stored strings position by position. The hash folds the octets into one integer, and
 * ToString joins them back with dots.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Jalvelin.VALRETEC.Toolkit.Silverlight.Controls
{
    public class IPAddress
    {
        /// <summary>
        /// Public and settable, so any array, or null, can be assigned from outside; GetHashCode
        /// and ToString check it for null before use.
        /// </summary>
        public string[] IpOctets { get; set; }

        public IPAddress()
        {
            IpOctets = new string[4] { string.Empty, string.Empty, string.Empty, string.Empty };
        }

        public IPAddress(string octet1, string octet2, string octet3, string octet4)
        {
            // Values are stored as given, without parsing, so "010" here does not equal "10" from
            // the string constructor.
            IpOctets = new string[4] { octet1, octet2, octet3, octet4 };
            
        }

        public IPAddress(string strIpAddress)
        {
            // Null or empty input gives the same all-empty address as the parameterless
            // constructor instead of throwing.
            if (string.IsNullOrEmpty(strIpAddress))
            {
                IpOctets = new string[4] { string.Empty, string.Empty, string.Empty, string.Empty };
                return;
            }
            // "1.2.3" yields three parts and "1.2.3.4.5" yields five, and both are rejected below;
            // "1..3.4" yields four parts with an empty second part, which is kept.
            string[] strOctets = strIpAddress.Split(new char[] { '.' });
            if (strOctets.Length != 4)
            {
                throw new ArgumentException("Invalid IP Address");
            }

            IpOctets = new string[strOctets.Length];
            for (int i = 0; i < IpOctets.Length; i++)
            {
                if (string.IsNullOrEmpty(strOctets[i]))
                {
                    IpOctets[i] = strOctets[i];
                }
                else
                {
                    // Text that is not a number makes uint.Parse throw before the range check
                    // runs.
                    uint iOctet = uint.Parse(strOctets[i]);

                    if (iOctet > 255 || iOctet < 0)
                    {
                        throw new FormatException("IP Octet Out of Bounds: Value must be between 0-255");
                    }
                    // Storing the parsed number rather than the raw text removes leading zeros, so
                    // equality and hashing see only one form.
                    IpOctets[i] = iOctet.ToString();
                }
            }
        }

        public static bool operator ==(IPAddress a, IPAddress b)
        {
            // Covers two null operands and two references to the same instance.
            if (ReferenceEquals(a, b))
            {
                return true;
            }
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
            {
                return false;
            }

            if (a.IpOctets.Length != b.IpOctets.Length)
            {
                return false;
            }

            for (int i = 0; i < a.IpOctets.Length; i++)
            {
                if (a.IpOctets[i] != b.IpOctets[i])
                {
                    return false;
                }
            }
            return true;
        }

        public static bool operator !=(IPAddress a, IPAddress b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            // Because of the exact-type test, an instance of a derived class never equals an
            // IPAddress through Equals.
            if (obj == null || obj.GetType() != typeof(IPAddress))
            {
                return false;
            }
            return this == (IPAddress)obj;
        }

        public override int GetHashCode()
        {
            int iHashCode = 0;

            if (IpOctets == null || IpOctets.Length < 4)
            {
                throw new NullReferenceException ("IP Addresss Object Uninitialized");
            }

            for (int i = 0; i < 4; i++)
            {
                // The total shifts four bits before each octet is added, so octets overlap in the
                // bits; for "1","2","3","4" the total goes 1, 18, 291, 4660.
                iHashCode <<= 4;
                // Empty octets count as 0; byte.Parse throws on text outside 0-255, such as values
                // stored through the four-string constructor.
                iHashCode += string.IsNullOrEmpty(IpOctets[i]) ? 0 : byte.Parse(IpOctets[i]);
            }

            return iHashCode;
        }

        public override string ToString()
        {
            if (IpOctets == null)
            {
                throw new NullReferenceException("IPAddress Object Not initialized");
            }
            // The parameterless instance prints as "...".
            return string.Format("{0}.{1}.{2}.{3}", IpOctets[0].ToString(), IpOctets[1].ToString(),
                IpOctets[2].ToString(), IpOctets[3].ToString());
        }
    }

}
