using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using DorteRa.Sound;
using RtmpServer;
using WebSites;
using Xunit;

namespace radika.Tests
{
	/// <summary>
	/// Radiko through RadikoTunerDevice against the stand-ins: the web stand-in answers the sign-in
	/// and serves the stream URL list, which names the in-process RTMP stand-in (stubs/RtmpServer).
	/// Then the RTMP chunk rule and the connection-sharing rules of AMFAudioSharedClient.
	/// </summary>
	public class RadikoTests
	{
		static readonly RtmpStandIn Rtmp = StartServers();

		static RtmpStandIn StartServers()
		{
			// A small window, so the client must acknowledge within the first seconds.
			var rtmp = new RtmpStandIn { WindowAckSize = 8192 };
			WebSitesServer.RtmpUrl = "rtmp://127.0.0.1:" + rtmp.Start();
			WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", WebSitesServer.Start());
			return rtmp;
		}

		static RadikaApp App()
		{
			RadikoTunerDevicePlugin.App = RadikoTunerDevicePlugin.App ?? new RadikaApp
			{
				RecordingPluginID = BaseAMFWriterPlugin.DefaultPlugin,
				TimeoutSeconds = 10,
			};
			if (RadikoTunerDevicePlugin.App.RecordingPluginID == Guid.Empty)
			{
				RadikoTunerDevicePlugin.App.RecordingPluginID = BaseAMFWriterPlugin.DefaultPlugin;
			}
			return RadikoTunerDevicePlugin.App;
		}

		static string Probe(string file)
		{
			var psi = new ProcessStartInfo("ffprobe", "-v error -show_entries stream=codec_name:format=duration -of default=nw=1 \"" + file + "\"")
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
			};
			using (Process p = Process.Start(psi))
			{
				string text = p.StandardOutput.ReadToEnd();
				p.WaitForExit();
				return text;
			}
		}

		[Fact]
		public void Radiko_RecordsAStationOverRtmp()
		{
			string file = Path.Combine(Path.GetTempPath(), "radiko-" + Guid.NewGuid().ToString("N"));
			int acks = Rtmp.Acknowledgements;
			IAMFReader reader;
			IAMFWriterPlugin writerPlugin;
			var packets = new List<AMFPacket>();
			using (var device = new RadikoTunerDevice(false, "TBS", App()))
			{
				device.Create(0, null, out reader, out writerPlugin);
				IAMFWriter writer = writerPlugin.Create(ref file, 2, new AudioTag());
				using (reader)
				using (writer)
				{
					var clock = Stopwatch.StartNew();
					while (clock.Elapsed.TotalSeconds < 30
						&& (packets.Count < 2 || packets.Last().NormalaizedHeader.TimeStamp < 3000))
					{
						AMFPacket p = reader.ReadPacket();
						Assert.NotNull(p);
						packets.Add(p);
						writer.Write(p);
					}
				}
			}
			// The AAC sequence header first, then raw frames; the sign-in token reached connect.
			Assert.Equal(new byte[] { 0xAF, 0 }, packets[0].Body.Take(2).ToArray());
			Assert.All(packets.Skip(1), p => Assert.Equal(1, p.Body[1]));
			Assert.True(packets[0].InitializePacket);
			Assert.False(string.IsNullOrEmpty(Rtmp.ConnectArgs.LastOrDefault()));
			// More than half a window received: at least one acknowledgement went back.
			Assert.True(Rtmp.Acknowledgements > acks);
			try
			{
				string probe = Probe(file);
				Assert.Contains("codec_name=aac", probe);
				string line = probe.Split('\n').First(x => x.StartsWith("duration="));
				Assert.InRange(double.Parse(line.Substring(9), System.Globalization.CultureInfo.InvariantCulture), 2.5, 30);
			}
			finally
			{
				File.Delete(file);
			}
		}

		[Fact]
		public void StationUpdate_ReadsTheAreaThenItsStationList()
		{
			Assert.NotNull(Rtmp);
			var list = new List<RadikoStation>();
			int area = 0;
			// The dialog's worker reports to the window's thread, as in the program (xunit's own context would run it elsewhere).
			using (new ThreadSynchronizationContext())
				Assert.Equal(System.Windows.Forms.DialogResult.OK, RadikaForm.ShowStationUpdateDialog(null, list, false, ref area));
			Assert.Equal(13, area);
			Assert.Equal(WebSitesServer.RadikoAreas["JP13"].Select(x => x[0] + " " + x[1]), list.Select(x => x.ID + " " + x.Name));
			Assert.All(list, x => Assert.EndsWith("/logo_large.png", x.ImageURL));
		}

		[Fact]
		public void Rtmpt_PlaysOverHttpRequests()
		{
			using (var client = new RTMPTClient(WebSitesServer.RtmpUrl.Replace("rtmp:", "rtmpt:") + "/TBS/_definst_", null, null, "simul-stream.stream", new string[0], 10000))
			{
				Assert.Equal(new byte[] { 0xAF, 0 }, client.ReadPacket().Body.Take(2).ToArray());
				for (int i = 0; i < 20; i++)
				{
					AMFPacket p = client.ReadPacket();
					Assert.Equal(AMFHeader.RTMPPacketType.Audio, p.NormalaizedHeader.PacketType);
					Assert.Equal(1, p.Body[1]);
				}
			}
		}

		/// <summary>A connection that only waits, as a stream that has not sent yet.</summary>
		class IdleReader : BaseMultiThreadReader
		{
			public IdleReader() { StartThread(); }
			protected override void PlayThreadCore() { Stop.WaitOne(); }
		}

		static PriorityMode CanceledWith(IAMFReader reader)
		{
			var e = Assert.Throws<AMFReaderMaxConnectionException>(() => reader.ReadPacket());
			return e.PriorityMode;
		}

		[Fact]
		public void SharedClient_SecondListenerShares_PastTheLimitPriorityModeDecides()
		{
			var share = new AMFAudioSharedClient { MaxConnectionCount = 1 };
			int created = 0;
			Func<IAMFReader_ConnectionControllable> make = () => { created++; return new IdleReader(); };

			IAMFReader a1 = share.Create("A", make, 0, true, PriorityMode.SubsequentPriority);
			IAMFReader a2 = share.Create("A", make, 0, true, PriorityMode.SubsequentPriority);
			Assert.Equal(1, created);
			Assert.Equal(1, share.ConnectionCount);

			// LeadingPriority: an equal newcomer gives way; a higher one cancels the leading connection.
			Assert.Throws<AMFReaderMaxConnectionException>(() => share.Create("B", make, 0, true, PriorityMode.LeadingPriority));
			IAMFReader b = share.Create("B", make, 1, true, PriorityMode.LeadingPriority);
			Assert.Equal(PriorityMode.LeadingPriority, CanceledWith(a1));
			Assert.Equal(PriorityMode.LeadingPriority, CanceledWith(a2));

			// SubsequentPriority: an equal newcomer cancels the leading connection.
			IAMFReader c = share.Create("C", make, 1, true, PriorityMode.SubsequentPriority);
			Assert.Equal(PriorityMode.SubsequentPriority, CanceledWith(b));
			Assert.Equal(1, share.ConnectionCount);
			Assert.Equal(3, created);
			foreach (var r in new[] { a1, a2, b, c }) r.Dispose();
			Assert.Equal(0, share.ConnectionCount);
		}
	}
}
