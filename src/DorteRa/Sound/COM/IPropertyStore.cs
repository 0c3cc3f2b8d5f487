/*
 * Declares a COM interface for counting, reading, writing and committing keyed property values,
 * which the Property helpers call.
 */
using System.Runtime.InteropServices;

namespace DorteRa.Sound.COM
{
    [Guid( "886d8eeb-8cf2-4446-8d02-cdba1dbdcf99")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComConversionLoss]
    public interface IPropertyStore
    {
        /// <summary>
        /// PreserveSig keeps each method returning the raw HRESULT as an int instead of throwing,
        /// and declaration order must match the native vtable order.
        /// </summary>
        [PreserveSig]
        int GetCount(out uint cProps);
        [PreserveSig]
        int GetAt(uint iProp, out PROPERTYKEY pkey);
        [PreserveSig]
        int GetValue(ref PROPERTYKEY key, out PROPVARIANT pv);
        [PreserveSig]
        int SetValue(ref PROPERTYKEY key, ref PROPVARIANT pv);
        [PreserveSig]
        int Commit();
    }
}
