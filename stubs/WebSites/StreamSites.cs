// The streaming sites of the stand-in: NHK's stream configuration (www5.nhk.or.jp config.xml), its
// HTTP Live Streaming playlists and MPEG-TS segments (an 8 s AAC tone made once with ffmpeg, cut into
// four segments that together last four 2 s slots, served looped as a live window that moves every
// 2 s), and the simul-radio station list (www.simulradio.jp), whose
// stream addresses point at the RTSP stand-in (stubs/RTSPServer) on this machine.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace WebSites
{
	public static partial class WebSitesServer
	{
		/// <summary>Base of the simul stations' stream URLs: the RTSP stand-in. Default: $SIMUL_RTSP_BASE or rtsp://127.0.0.1:8554.</summary>
		public static string SimulRtspBase = Environment.GetEnvironmentVariable("SIMUL_RTSP_BASE") ?? "rtsp://127.0.0.1:8554";

		/// <summary>The simul stations served: { name, path under SimulRtspBase, logo number }.</summary>
		public static readonly string[][] SimulStations =
		{
			new[] { "サイマルテストFM", "simul/testfm", "1" },
			new[] { "エフエムみなと", "simul/minato", "2" },
			new[] { "コミュニティ放送局", "simul/community", "3" },
		};

		public const string NHKStreamHost = "http://radiru-hls.nhk.or.jp";
		const int SegmentSeconds = 2;
		static readonly object _segmentsLock = new object();
		static byte[][] _segments;

		/// <summary>www5.nhk.or.jp/netradio/app/config.xml: the stream URLs of each channel (key url_stream_r1, _r2, _fm).</summary>
		static SiteReply NHKConfig(SiteRequest r)
		{
			var sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<radiru_config>\n");
			sb.Append("<config key=\"area\"><value text=\"tokyo\" /></config>\n");
			foreach (string ch in new[] { "r1", "r2", "fm" })
			{
				sb.AppendFormat("<config key=\"url_stream_{0}\">\n", ch);
				sb.AppendFormat("<value text=\"rtmpe://radiru-rtmp.nhk.or.jp/live/{0}\" />\n", ch);
				sb.AppendFormat("<value text=\"{0}/live/{1}/index.m3u8\" />\n", NHKStreamHost, ch);
				sb.Append("</config>\n");
			}
			sb.Append("</radiru_config>\n");
			return SiteReply.Text(sb.ToString(), XmlType);
		}

		/// <summary>The live playlist: the three newest segments, numbered by the 2-second slot of the clock.</summary>
		static SiteReply NHKPlayList(SiteRequest r)
		{
			long seq = (long)(DateTime.UtcNow - new DateTime(2000, 1, 1)).TotalSeconds / SegmentSeconds;
			var sb = new StringBuilder("#EXTM3U\n#EXT-X-VERSION:3\n");
			sb.AppendFormat("#EXT-X-TARGETDURATION:{0}\n#EXT-X-MEDIA-SEQUENCE:{1}\n", SegmentSeconds, seq - 2);
			for (long i = seq - 2; i <= seq; i++)
			{
				sb.AppendFormat("#EXTINF:{0}.0,\n{1}.ts\n", SegmentSeconds, i);
			}
			return SiteReply.Text(sb.ToString(), "application/vnd.apple.mpegurl");
		}

		/// <summary>Segment n of a channel: an MPEG-TS of AAC (ADTS) tone.</summary>
		static SiteReply NHKSegment(SiteRequest r)
		{
			byte[][] segments = ToneSegments();
			long n = long.Parse(r.Match.Groups[2].Value);
			return new SiteReply { ContentType = "video/MP2T", Body = segments[n % segments.Length] };
		}

		/// <summary>
		/// The TS segments of an 8-second AAC tone, made with ffmpeg on first use. ffmpeg cuts at the first
		/// frame from each 2 s mark: 94, 94, 94 and 93 frames of 1024 samples at 48 kHz, 8 s together. Segments
		/// 4 to 7 of a 17 s tone are kept: past the encoder's priming frame, they loop seamlessly (8 s of 660 Hz).
		/// </summary>
		public static byte[][] ToneSegments()
		{
			lock (_segmentsLock)
			{
				if (_segments != null) return _segments;
				string dir = Path.Combine(Path.GetTempPath(), "websites-standin-nhk-" + Process.GetCurrentProcess().Id);
				Directory.CreateDirectory(dir);
				var psi = new ProcessStartInfo("ffmpeg", "-hide_banner -loglevel error -y -f lavfi -i sine=frequency=660:duration=17 -ac 2 -ar 48000 -c:a aac -b:a 64k "
					+ "-f segment -segment_time " + SegmentSeconds + " -segment_format mpegts \"" + Path.Combine(dir, "seg%d.ts") + "\"")
				{
					UseShellExecute = false,
				};
				using (Process p = Process.Start(psi))
				{
					p.WaitForExit();
					if (p.ExitCode != 0) throw new InvalidOperationException("ffmpeg failed: " + p.ExitCode);
				}
				var list = new List<byte[]>();
				for (int i = 4; i < 8; i++)
				{
					list.Add(File.ReadAllBytes(Path.Combine(dir, "seg" + i + ".ts")));
				}
				Directory.Delete(dir, true);
				return _segments = list.ToArray();
			}
		}

		/// <summary>www.simulradio.jp/android/stations.xml: the simul stations with their stream URLs.</summary>
		static SiteReply SimulStationList(SiteRequest r)
		{
			var sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<Stations>\n");
			foreach (string[] s in SimulStations)
			{
				sb.AppendFormat("<Station>\n<ID>{0}</ID>\n<Name>{1}</Name>\n<Stream>{2}/{3}</Stream>\n<Logo>http://www.simulradio.jp/data/{0}.jpg</Logo>\n</Station>\n",
					s[2], X(s[0]), X(SimulRtspBase.TrimEnd('/')), X(s[1]));
			}
			sb.Append("</Stations>\n");
			return SiteReply.Text(sb.ToString(), XmlType);
		}
	}
}
