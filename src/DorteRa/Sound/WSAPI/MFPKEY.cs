/*
 * Defines static PROPERTYKEY values that share one format GUID and differ only in property ID,
 * each an offset from PID_FIRST_USABLE.
 */
using System;


namespace DorteRa.Sound.WSAPI
{
    public class MFPKEY
    {
        /// <summary>
        /// The base ID. Keys use 2 and then 4 through 12, so offset 1 (ID 3) is not defined here.
        /// </summary>
        private const Int32 PID_FIRST_USABLE = 2;
        /// <summary>
        /// Uses the base ID 2 with no offset.
        /// </summary>
        public static COM.PROPERTYKEY WMAAECMA_SYSTEM_MODE =
            new COM.PROPERTYKEY((UInt32)0x6f52c567, 0x0360, 0x4bd2, 0x96, 0x17, 0xcc, 0xbf, 0x14, 0x21, 0xc9, 0x39, PID_FIRST_USABLE);

        public static COM.PROPERTYKEY WMAAECMA_DEVICE_INDEXES =
            new COM.PROPERTYKEY((UInt32)0x6f52c567, 0x0360, 0x4bd2, 0x96, 0x17, 0xcc, 0xbf, 0x14, 0x21, 0xc9, 0x39, (UInt32)(PID_FIRST_USABLE + 2));

        public static COM.PROPERTYKEY WMAAECMA_FEATURE_MODE =
            new COM.PROPERTYKEY((UInt32)0x6f52c567, 0x0360, 0x4bd2, 0x96, 0x17, 0xcc, 0xbf, 0x14, 0x21, 0xc9, 0x39, (UInt32)(PID_FIRST_USABLE + 3));

        public static COM.PROPERTYKEY WMAAECMA_FEATR_FRAME_SIZE =
            new COM.PROPERTYKEY((UInt32)0x6f52c567, 0x0360, 0x4bd2, 0x96, 0x17, 0xcc, 0xbf, 0x14, 0x21, 0xc9, 0x39, (UInt32)(PID_FIRST_USABLE + 4));

        public static COM.PROPERTYKEY WMAAECMA_FEATR_ECHO_LENGTH =
            new COM.PROPERTYKEY((UInt32)0x6f52c567, 0x0360, 0x4bd2, 0x96, 0x17, 0xcc, 0xbf, 0x14, 0x21, 0xc9, 0x39, (UInt32)(PID_FIRST_USABLE + 5));

        public static COM.PROPERTYKEY WMAAECMA_FEATR_NS =
            new COM.PROPERTYKEY((UInt32)0x6f52c567, 0x0360, 0x4bd2, 0x96, 0x17, 0xcc, 0xbf, 0x14, 0x21, 0xc9, 0x39, (UInt32)(PID_FIRST_USABLE + 6));

        public static COM.PROPERTYKEY WMAAECMA_FEATR_AGC =
            new COM.PROPERTYKEY((UInt32)0x6f52c567, 0x0360, 0x4bd2, 0x96, 0x17, 0xcc, 0xbf, 0x14, 0x21, 0xc9, 0x39, (UInt32)(PID_FIRST_USABLE + 7));

        public static COM.PROPERTYKEY WMAAECMA_FEATR_AES =
            new COM.PROPERTYKEY((UInt32)0x6f52c567, 0x0360, 0x4bd2, 0x96, 0x17, 0xcc, 0xbf, 0x14, 0x21, 0xc9, 0x39, (UInt32)(PID_FIRST_USABLE + 8));

        public static COM.PROPERTYKEY WMAAECMA_FEATR_VAD =
            new COM.PROPERTYKEY((UInt32)0x6f52c567, 0x0360, 0x4bd2, 0x96, 0x17, 0xcc, 0xbf, 0x14, 0x21, 0xc9, 0x39, (UInt32)(PID_FIRST_USABLE + 9));

        /// <summary>
        /// The highest ID here is 2 + 10 = 12.
        /// </summary>
        public static COM.PROPERTYKEY WMAAECMA_FEATR_CENTER_CLIP =
            new COM.PROPERTYKEY((UInt32)0x6f52c567, 0x0360, 0x4bd2, 0x96, 0x17, 0xcc, 0xbf, 0x14, 0x21, 0xc9, 0x39, (UInt32)(PID_FIRST_USABLE + 10));
    }
}
