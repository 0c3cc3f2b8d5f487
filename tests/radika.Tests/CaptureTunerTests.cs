using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using DorteRa.Core;
using DorteRa.Sound;
using Xunit;

namespace radika.Tests
{
	/// <summary>
	/// Sound-card capture tuned by a HID radio tuner, against the DirectSound and HID stand-ins.
	/// </summary>
	public class CaptureTunerTests
	{
		// The HID stand-in writes each report it is sent here: "path feature|output" and the bytes in hex.
		static readonly string Log = Path.GetTempFileName();

		static CaptureTunerTests()
		{
			Environment.SetEnvironmentVariable("RADIKA_HID_LOG", Log);
		}

		static byte[] LastReport(string path, int length)
		{
			var line = File.ReadAllLines(Log).Last(l => l.StartsWith(path + " "));
			return line.Split(' ').Skip(2).Take(length).Select(b => Convert.ToByte(b, 16)).ToArray();
		}

		[Fact]
		public void CaptureTuner_TunesTheHidTunerAndDeliversPcmPackets()
		{
			var p = new NameValueCollection();
			p.Add("StationID", CSVText.ArrayToCSVText(new[] { "TEST FM", "True,FM,80000000" }, true));
			p.Add("device", DSoundInputStream.DeviceItems[0].ID);
			p.Add("RadioTunerPluginID", typeof(RadioSHARK2TunerPlugin).GUID.ToString());
			ITunerDevicePlugin plugin = BaseTunerDevicePlugin.CreatePlugin(
				typeof(AudioCaptureTunerDevicePlugin).GUID, PluginSetting.ParamToParamText("TunerSetting", p));

			using (var tuner = plugin.CreateTunerDevice("TEST FM"))
			using (var reader = tuner.CreateReader(0))
			{
				var packet = reader.ReadPacket();
				Assert.Equal(AMFHeader.RTMPPacketType.Audio, packet.Header.PacketType);
				Assert.Equal(BaseMultiThreadPCMReader.PCMFormat, packet.Body[0] >> 4);
				Assert.True(packet.Body.Length > 1);
				// 80 MHz in RadioSHARK2's FM encoding: 800 * 2 - 3 = 0x063D
				Assert.Equal(new byte[] { 0x00, 0x81, 0x06, 0x3D }, LastReport(new RadioSHARK2TunerPlugin().Devices[0], 4));
			}
		}

		/// <summary>
		/// Tunes a fresh tuner of the plug-in and returns the last report it sent.
		/// </summary>
		static byte[] Tune(HIDRadioTunerPlugin plugin, TunerModeType mode, int hz, int length)
		{
			using (var tuner = plugin.Create())
			{
				tuner.TunerMode = mode;
				tuner.Channel = hz;
				if (plugin is ThankoUSBSWFAMTunerPlugin)
				{
					// Thanko sends the frequency with its status request.
					var s = tuner.SignalStrength;
				}
				// (RadioSHARK turns its light off on Dispose: read before.)
				return LastReport(plugin.Devices[0], length);
			}
		}

		[Fact]
		public void HidTuners_EncodeBandAndFrequencyInTheirReports()
		{
			Assert.Equal(new byte[] { 0, 0xC0, 0x02, 0x1F, 0x78, 0, 0 }, Tune(new RadioSHARK1TunerPlugin(), TunerModeType.FM, 90000000, 7));
			Assert.Equal(new byte[] { 0, 0xC0, 0x12, 0x05, 0xAA, 0, 0 }, Tune(new RadioSHARK1TunerPlugin(), TunerModeType.AM, 1000000, 7));
			Assert.Equal(new byte[] { 0, 0x81, 0x06, 0x3D, 0x33, 0x04, 0x00, 0x28 }, Tune(new RadioSHARK2TunerPlugin(), TunerModeType.FM, 80000000, 8));
			Assert.Equal(new byte[] { 0, 0x81, 0x4F, 0x4C, 0xF3, 0x36, 0x00, 0x24 }, Tune(new RadioSHARK2TunerPlugin(), TunerModeType.AM, 1000000, 8));
			Assert.Equal(new byte[] { 0x02, 0x1F, 0x40, 0 }, Tune(new RDPC_101TunerPlugin(), TunerModeType.FM, 80000000, 4));
			Assert.Equal(new byte[] { 0x02, 0x03, 0xBA, 0 }, Tune(new RDPC_101TunerPlugin(), TunerModeType.AM, 954000, 4));
			Assert.Equal(new byte[] { 0xF0, 0x20, 0x00, 0x1F, 0x40 }, Tune(new PCA_RCU2TunerPlugin(), TunerModeType.FM, 80000000, 5));
			Assert.Equal(new byte[] { 0xF0, 0x40, 0x00, 0x03, 0xBA }, Tune(new PCA_RCU2TunerPlugin(), TunerModeType.AM, 954000, 5));
			Assert.Equal(new byte[] { 0x08, 0x1F, 0x40, 0 }, Tune(new ThankoUSBSWFAMTunerPlugin(), TunerModeType.FM, 80000000, 4));
			Assert.Equal(new byte[] { 0x09, 0x27, 0x10, 0 }, Tune(new ThankoUSBSWFAMTunerPlugin(), TunerModeType.SW, 10000000, 4));

			// A channel outside the band is refused before anything is sent.
			using (var tuner = new RadioSHARK2TunerPlugin().Create())
			{
				tuner.TunerMode = TunerModeType.FM;
				Assert.Throws<ArgumentOutOfRangeException>(() => tuner.Channel = 120000000);
			}
		}
	}
}
