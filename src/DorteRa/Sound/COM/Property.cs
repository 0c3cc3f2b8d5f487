/*
 * Static helpers read and write typed values in an IPropertyStore by PROPERTYKEY. Each getter
 * calls GetValue and returns the caller's default on any nonzero status. Otherwise it reads one
 * member of the returned PROPVARIANT without checking its type tag. Each setter builds a zeroed
 * PROPVARIANT, sets the type tag that matches the member it fills, calls SetValue and hands the
 * status to ThrowComException.
 */
using System.Runtime.InteropServices;

namespace DorteRa.Sound.COM
{
    /// <summary>
    /// What type is right to propkey ?
    /// <see cref="http://msdn.microsoft.com/en-us/library/windows/desktop/dd370812.aspx"/>
    /// </summary>
    public class Property
    {
        public static string GetString(IPropertyStore ips,
            PROPERTYKEY propkey, string def = null)
        {
            PROPVARIANT v;
            int r = ips.GetValue(ref propkey, out v);
            // Any nonzero result, including a positive success code, yields def.
            if (r != 0)
            {
                return def;
            }
            else
            {
                // The ptr member is read as a string whatever type tag the store set.
                return Marshal.PtrToStringAuto(v.ptr);
            }
        }

        public static int GetInt32(IPropertyStore ips,
            PROPERTYKEY propkey, int def = 0)
        {
            PROPVARIANT v;
            int r = ips.GetValue(ref propkey, out v);
            if (r != 0)
            {
                return def;
            }
            else
            {
                // Returns the lVal member as stored; the result is only meaningful when the store
                // holds a 4-byte signed value.
                return v.lVal;
            }
        }

        public static uint GetUInt32(IPropertyStore ips,
            PROPERTYKEY propkey, uint def = 0)
        {
            PROPVARIANT v;
            int r = ips.GetValue(ref propkey, out v);
            if (r != 0)
            {
                return def;
            }
            else
            {
                return v.ulVal;
            }
        }

        public static bool GetBool(IPropertyStore ips,
            PROPERTYKEY propkey, bool def = false)
        {
            PROPVARIANT v;
            int r = ips.GetValue(ref propkey, out v);
            if (r != 0)
            {
                return def;
            }
            else
            {
                return v.boolVal;
            }
        }

        public static void SetInt32(IPropertyStore ips,
            PROPERTYKEY propkey, int value)
        {
            // Constructing with new zeroes every member, so the bytes the value does not cover are
            // zero.
            PROPVARIANT v = new PROPVARIANT();
            // The type tag tells the store which union member holds the value, so it must match
            // the field set next.
            v.vt = (int)PROPVARIANT_FLAG.VT_I4;
            v.lVal = value;

            ips.SetValue(ref propkey, ref v).ThrowComException("ips.SetValue");
        }

        public static void SetUInt32(IPropertyStore ips,
            PROPERTYKEY propkey, uint value)
        {
            PROPVARIANT v = new PROPVARIANT();
            v.vt = (int)PROPVARIANT_FLAG.VT_UI4;
            v.ulVal = value;

            ips.SetValue(ref propkey, ref v).ThrowComException("ips.SetValue");
        }

        public static void SetBool(IPropertyStore ips,
            PROPERTYKEY propkey, bool value)
        {
            PROPVARIANT v = new PROPVARIANT();
            v.vt = (int)PROPVARIANT_FLAG.VT_BOOL;
            // A VT_BOOL tag is paired with the boolVal member.
            v.boolVal = value;

            ips.SetValue(ref propkey, ref v).ThrowComException("ips.SetValue");
        }
    }
}
