using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using DorteRa.Sound;
using WebSites;
using Xunit;

namespace radika.Tests
{
	/// <summary>
	/// The NHK (HTTP Live Streaming of MPEG-TS) and simul-radio (Windows Media over RTSP) tuners, recording
	/// through their plug-ins' own devices and writers from the in-process stand-ins of the web sites
	/// (stubs/WebSites, reached through the proxy) and of the RTSP server (stubs/RTSPServer), whose address
	/// comes from the served station list; and the MPEG-TS parsing the NHK reader rests on.
	/// </summary>
	public class NhkSimulTests
	{
		static readonly int WebPort = StartSites();

		static int StartSites()
		{
			WebSitesServer.SimulRtspBase = "rtsp://127.0.0.1:" + RTSPServer.RtspServer.Start();
			int port = WebSitesServer.Start();
			WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", port);
			return port;
		}

		/// <summary>Reads packets for about the given seconds of audio (by timestamps) into the writer, then closes both.</summary>
		static List<AMFPacket> Record(IAMFReader reader, IAMFWriter writer, int milliSeconds)
		{
			var packets = new List<AMFPacket>();
			using (reader)
			using (writer)
			{
				int time = 0;
				var clock = Stopwatch.StartNew();
				while (time < milliSeconds && clock.Elapsed.TotalSeconds < 30)
				{
					AMFPacket p = reader.ReadPacket();
					Assert.NotNull(p);
					packets.Add(p);
					time += p.Header.TimeStamp;
					writer.Write(p);
				}
			}
			return packets;
		}

		static string Probe(string file)
		{
			var psi = new ProcessStartInfo("ffprobe", "-v error -count_frames -show_entries stream=codec_name,nb_read_frames:format=duration -of default=nw=1 \"" + file + "\"")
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

		static double Number(string probe, string key)
		{
			string line = probe.Split('\n').First(x => x.StartsWith(key + "="));
			return double.Parse(line.Substring(key.Length + 1), System.Globalization.CultureInfo.InvariantCulture);
		}

		static ITunerDevice Device(ITunerDevicePlugin plugin, string station)
		{
			RadikoTunerDevicePlugin.App = RadikoTunerDevicePlugin.App ?? new RadikaApp
			{
				RecordingPluginID = BaseAMFWriterPlugin.DefaultPlugin,
				TimeoutSeconds = 10,
			};
			return plugin.CreateTunerDevice(station);
		}

		[Fact]
		public void NHK_RecordsTheStationFromConfigPlaylistAndSegments()
		{
			Assert.True(WebPort > 0);
			var plugin = new NHKTunerSmartFonDevicePlugin();
			plugin.AddNewStation("NHKラジオ第1", "R1");
			string file = Path.Combine(Path.GetTempPath(), "nhksimul-nhk-" + Guid.NewGuid().ToString("N"));
			IAMFReader reader;
			IAMFWriterPlugin writerPlugin;
			using (ITunerDevice device = Device(plugin, "NHKラジオ第1"))
			{
				device.Create(0, null, out reader, out writerPlugin);
				IAMFWriter writer = writerPlugin.Create(ref file, 2, new AudioTag());
				List<AMFPacket> packets = Record(reader, writer, 3000);
				// The AAC sequence header first, then raw frames (FLV audio format 10).
				Assert.All(packets, p => Assert.Equal(10, p.Body[0] >> 4));
				Assert.Equal(new byte[] { 0, 1 }, packets.Select(p => p.Body[1]).Distinct().ToArray());
				Assert.Equal(0, packets[0].Body[1]);
			}
			try
			{
				string probe = Probe(file);
				Assert.Contains("codec_name=aac", probe);
				Assert.InRange(Number(probe, "duration"), 2.5, 30);
			}
			finally
			{
				File.Delete(file);
			}
		}

		/// <summary>The simul station list as the plug-in downloads it into its cache beside the program and reads it back.</summary>
		static List<RadioStation> ServedSimulStations()
		{
			string cache = Application.StartupPath + "\\simulradiostations.xml";
			File.Delete(cache);
			var list = new List<RadioStation>();
			// The dialog's worker reports to the window's thread, as in the program (xunit's own context would run it elsewhere).
			try
			{
				using (new ThreadSynchronizationContext())
					Assert.Equal(DialogResult.OK, SimulRadioTunerDevicePlugin.ShowStationUpdateDialog(null, list));
				Assert.True(File.Exists(cache));
			}
			finally
			{
				File.Delete(cache);
			}
			return list;
		}

		[Fact]
		public void Simul_RecordsTheStationOverRtspIntoWma()
		{
			Assert.True(WebPort > 0);
			RadioStation station = ServedSimulStations().First(s => s.Name == WebSitesServer.SimulStations[0][0]);
			var plugin = new SimulRadioTunerDevicePlugin();
			plugin.AddNewStation(station.Name, station.ID);
			string file = Path.Combine(Path.GetTempPath(), "nhksimul-simul-" + Guid.NewGuid().ToString("N"));
			IAMFReader reader;
			IAMFWriterPlugin writerPlugin;
			using (ITunerDevice device = Device(plugin, station.Name))
			{
				device.Create(0, null, out reader, out writerPlugin);
				IAMFWriter writer = writerPlugin.Create(ref file, 2, new AudioTag());
				List<AMFPacket> packets = Record(reader, writer, 3000);
				// The ASF header (0x00 and the header object's GUID), then data packets (0x01).
				Assert.All(packets, p => Assert.Equal(15, p.Body[0] >> 4));
				Assert.Equal(0, packets[0].Body[1]);
				Assert.Equal(new Guid("75B22630-668E-11CF-A6D9-00AA0062CE6C"), new Guid(packets[0].Body.Skip(2).Take(16).ToArray()));
				Assert.All(packets.Skip(1), p => Assert.Equal(1, p.Body[1]));
			}
			try
			{
				string probe = Probe(file);
				Assert.Contains("codec_name=wmav2", probe);
				Assert.InRange(Number(probe, "duration"), 2.5, 30);
				// The header's duration, the packets' Duration fields added up, matches the decoded audio (frames of
				// 2048 samples at 44.1 kHz) but for the last packet's, which the writer leaves out (about 0.37 s).
				double decoded = Number(probe, "nb_read_frames") * 2048 / 44100;
				Assert.InRange(Number(probe, "duration"), decoded - 0.5, decoded);
			}
			finally
			{
				File.Delete(file);
			}
		}

		/// <summary>
		/// Garbage before the first sync byte is skipped; the PAT names the PMT but not the network PID, the PMT the
		/// AAC PID; a PES packet that starts a unit loses its PES header and the rest pass whole, so the payloads join
		/// into whole ADTS frames; a short last packet ends the stream.
		/// </summary>
		[Fact]
		public void TS_PatPmtPesGiveTheAdtsStream()
		{
			byte[] segment = WebSitesServer.ToneSegments()[0];
			var input = new MemoryStream();
			input.Write(new byte[] { 1, 2, 3 }, 0, 3);
			// A PAT that lists the network PID (program 0, PID 0x10) beside the PMT; the segment's own PAT follows.
			byte[] networkPat = Enumerable.Repeat((byte)0xFF, 188).ToArray();
			new byte[] { 0x47, 0x40, 0x00, 0x10, 0, 0, 0xB0, 17, 0, 1, 0xC1, 0, 0, 0, 0, 0xE0, 0x10, 0, 1, 0xF0, 0x00, 0, 0, 0, 0 }.CopyTo(networkPat, 0);
			input.Write(networkPat, 0, 188);
			input.Write(segment, 0, segment.Length);
			input.Write(segment, 0, 100);
			input.Position = 0;
			var es = new MemoryStream();
			int count = 0;
			var pat = new List<Mpeg2TSReader.TS_PATObject>();
			var pmt = new List<Mpeg2TSReader.TS_PMTObject>();
			using (var reader = new Mpeg2TSReader(input))
			{
				Mpeg2TSReader.TSPacket p;
				while ((p = reader.Read()) != null)
				{
					count++;
					if (p.PayloadObject is Mpeg2TSReader.TS_PATObject) pat.Add((Mpeg2TSReader.TS_PATObject)p.PayloadObject);
					if (p.PayloadObject is Mpeg2TSReader.TS_PMTObject) pmt.Add((Mpeg2TSReader.TS_PMTObject)p.PayloadObject);
					var pes = p.PayloadObject as Mpeg2TSReader.TS_PESObject;
					if (pes != null)
					{
						Assert.Equal(Mpeg2TSReader.MPEG2StreamType.ISO_IEC_13818_7_AUDIO, pes.PIDData.StreamType);
						es.Write(pes.Payload, 0, pes.Payload.Length);
					}
				}
			}
			Assert.Equal(segment.Length / 188 + 1, count);
			Assert.Equal(new[] { 0x1000 }, pat[0].PMTTable);
			Assert.Equal(Mpeg2TSReader.MPEG2StreamType.ISO_IEC_13818_7_AUDIO, pmt[0].PIDTable[0x100]);
			byte[] data = es.ToArray();
			int pos = 0, frames = 0;
			while (pos < data.Length)
			{
				Assert.True(data[pos] == 0xFF && (data[pos + 1] & 0xF6) == 0xF0, "ADTS sync at " + pos);
				pos += ((data[pos + 3] & 0x03) << 11) | (data[pos + 4] << 3) | (data[pos + 5] >> 5);
				frames++;
			}
			Assert.Equal(data.Length, pos);
			Assert.InRange(frames, 80, 110); // 2 s of 48 kHz AAC: 1024 samples a frame
		}
	}
}
