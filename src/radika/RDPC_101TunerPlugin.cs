/*
 * Registers this tuner type with the plugin host, giving a title, a description and the device's
 * PID, VID and VERSION to the base class. Create wraps a factory lambda in
 * SingleResourceRadioTuner, so the tuner for the path is built by that wrapper rather than here.
 */
using System;
using System.Runtime.InteropServices;

namespace radika
{
    [Guid("564A3C50-A6CA-41DC-AF79-2098BFB216CE")]
    public class RDPC_101TunerPlugin : HIDRadioTunerPlugin
    {
        public override string Title
        {
            get { return "RDPC-101,URA-0803"; }
        }

        public override string Description
        {
            get { return "RDPC-101、URA-0803を操作可能にします。"; }
        }

        public override IRadioTuner Create(string path)
        {
            return new SingleResourceRadioTuner<RDPC_101Tuner>(() =>
            {
                return new RDPC_101Tuner(path);
            });
        }

        public RDPC_101TunerPlugin() : base(RDPC_101Tuner.PID, RDPC_101Tuner.VID, RDPC_101Tuner.VERSION)
        {
        }
    }
}
