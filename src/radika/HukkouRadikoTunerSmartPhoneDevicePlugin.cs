namespace radika
{
	using System.Runtime.InteropServices;

	/// <summary>
	/// チューナーデバイスプラグインのクラスです。
	/// </summary>
	[Guid("76E63737-60F1-4E15-8FFA-BD1D4766BDCA")]
	public class HukkouRadikoTunerSmartPhoneDevicePlugin : HukkouRadikoTunerDevicePlugin
	{
		/// <summary>
		/// プラグインの名称
		/// </summary>
		public override string Title
		{
			// Shown to the user as the plugin name, so it should stay distinct from the base
			// plugin's title.
			get { return "復興ラジコ(SmartPhone)"; }
		}

		/// <summary>
		/// プラグインの説明
		/// </summary>
		public override string Description
		{
			get { return "復興ラジコの聴取、録音をSmartPhone用接続によりサポートします。"; }
		}

		/// <summary>
		/// プラグインの初期処理を行います。
		/// </summary>
		public HukkouRadikoTunerSmartPhoneDevicePlugin()
		{
			// Selects the smartphone connection for this plugin; the rest of the behaviour comes
			// from the base tuner plugin class.
			this.StreamType = RadikoTunerDevice.StreamType.SmartPhone;
		}

		/// <summary>
		/// The stream this plug-in's devices read.
		/// </summary>
		private RadikoTunerDevice.StreamType StreamType;

		public override ITunerDevice CreateTunerDevice(string stationName)
		{
			return new HukkouRadikoTunerDevice(StreamType, GetStationID(stationName), RadikoTunerDevicePlugin.App);
		}
	}
}
