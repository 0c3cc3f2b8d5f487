/*
 * Exposes the tuner as a plugin under a fixed GUID with a display title and description, creating
 * a ThankoUSBSWFAMTuner for each device path and passing the base the same three numbers the tuner
 * defines as constants.
 */
using System;
using System.Runtime.InteropServices;

namespace radika
{
	[Guid("87181E4A-200F-4fff-BB01-74E6D8E50D0F")]
	public class ThankoUSBSWFAMTunerPlugin : HIDRadioTunerPlugin
	{

		/// <summary>
		/// プラグイン名を返す
		/// </summary>
		public override string Title
		{
			get { return "サンコー USB短波FMAMラジオ"; }
		}

		/// <summary>
		/// プラグインの説明を返す
		/// </summary>
		public override string Description
		{
			get { return "サンコー USB短波FMAMラジオを操作可能にします。"; }
		}


		public override IRadioTuner Create(string path)
		{
			return new ThankoUSBSWFAMTuner(path);
		}

		public ThankoUSBSWFAMTunerPlugin()
			: base(0x818a, 0x10c4, 0x0100)
		{}
	}
}
