/*
 * Declares an NHK simulcast tuner plugin under a fixed COM GUID; it uses the smartphone connection
 * type and adds only a title and description.
 */
using System;
using System.Runtime.InteropServices;

namespace radika
{
    [Guid("D72400A5-555E-42CB-8320-B2FD83366A97")]
    public class NHKTunerSmartFonDevicePlugin : BaseNHKTunerDevicePlugin
    {

        public override string Title
        {
            get
            {
                return "NHKサイマル(SmartPhone)";
            }
        }

        public override string Description
        {
            get
            {
                return "NHKサイマル放送の聴取録音をSmartPhone用接続によってサポートします。";
            }
        }

        public NHKTunerSmartFonDevicePlugin()
            : base(NHKTunerType.SmartFon)
        {

        }
    }
}
