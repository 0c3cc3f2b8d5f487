/*
 * Plugin that builds RadioSHARK1Tuner objects for a device path, wrapped in
 * SingleResourceRadioTuner through a factory. It is constructed with the same product, vendor and
 * version IDs the tuner uses.
 */
using System;
using System.Runtime.InteropServices;

namespace radika
{
	[Guid("7B423CC2-DC24-4349-A387-98EFAE223853")]
	public class RadioSHARK1TunerPlugin : HIDRadioTunerPlugin
	{
		public override string Title
		{
			get { return "RadioSHARK1"; }
		}

		public override string Description
		{
			get { return "RadioSHARK1を操作可能にします。"; }
		}

		public override IRadioTuner Create(string path)
		{
            return new SingleResourceRadioTuner<RadioSHARK1Tuner>(() => { return new RadioSHARK1Tuner(path); });
		}

		public RadioSHARK1TunerPlugin()
			: base(BaseRadioSHARKTuner.RADIOSHARK_PID, BaseRadioSHARKTuner.RADIOSHARK_VID, BaseRadioSHARKTuner.RADIOSHARK1_VERSION)
		{
		}
	}
}
