/*
 * Names a property by a format GUID plus an integer id, building the GUID from its separate
 * components passed as wider integer types.
 */
using System;

namespace DorteRa.Sound.COM
{
    public struct PROPERTYKEY
    {
        public Guid fmtid;
        /// <summary>
        /// Though private, pid is still marshaled after fmtid, so the struct keeps the two-field
        /// native layout.
        /// </summary>
        uint pid;

        public PROPERTYKEY(
            long l,
            int w1, int w2,
            int b1, int b2,
            int b3, int b4, int b5, int b6, int b7, int b8,
            uint pid)
        {
            // Each part is cast down to its Guid field width, so out-of-range values are truncated
            // rather than rejected.
            fmtid = new Guid((int)l, (short)w1, (short)w2,
                (byte)b1, (byte)b2,
                (byte)b3, (byte)b4, (byte)b5, (byte)b6, (byte)b7, (byte)b8);
            this.pid = pid;
        }

        public override string ToString()
        {
            return fmtid+" "+pid;
        }
    }
}
