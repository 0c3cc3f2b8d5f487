/*
 * Plugin that builds RadioSHARK2Tuner objects for a device path, wrapped in
 * SingleResourceRadioTuner through a factory. It is constructed with the same product, vendor and
 * version IDs the tuner uses.
 */
using System;
using System.Runtime.InteropServices;

namespace radika
{
	[Guid("D6A859B6-81A3-4cdb-83F0-9F72D655A2A3")]
	public class RadioSHARK2TunerPlugin : HIDRadioTunerPlugin
	{
		public override string Title
		{
			get { return "RadioSHARK2"; }
		}

		public override string Description
		{
			get { return "RadioSHARK2を操作可能にします。"; }
		}

		public override IRadioTuner Create(string path)
		{
            return new SingleResourceRadioTuner<RadioSHARK2Tuner>(() => { return new RadioSHARK2Tuner(path); });
		}

		public RadioSHARK2TunerPlugin():base(BaseRadioSHARKTuner.RADIOSHARK_PID, BaseRadioSHARKTuner.RADIOSHARK_VID, BaseRadioSHARKTuner.RADIOSHARK2_VERSION)
		{
		}
	}
}
