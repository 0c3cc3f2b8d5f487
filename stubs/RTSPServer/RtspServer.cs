// Stand-in for the Windows Media servers (rtsp://...) the simul-radio stations stream from, which
// can't be reached from here. It is no part of the program: it listens on 127.0.0.1 and serves one
// ASF/WMA file as a live stream the way a Windows Media server does over RTSP with interleaved TCP:
// DESCRIBE answers SDP with the ASF header (a=pgmpu:data:application/vnd.ms.wms-hdr.asfv1;base64,...),
// SETUP gives interleaved channels 0-1 and an ssrc, PLAY starts RTP packets ($ ch len + RTP header +
// 4-byte ASF payload-format header + one ASF data packet), GET_PARAMETER keeps the session alive.
// Every path serves the same stream. The media is a tone made once with ffmpeg (WMA v2, 60 s),
// looped; RTP timestamps (ms) keep rising across loops. Each data packet's Duration is set to the
// time to the next packet's send time (ffmpeg writes less), the last's to the end of the loop.
// Start: mono RTSPServer.exe [port] (default 8554), or RtspServer.Start(port) in-process.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace RTSPServer
{
	public static class RtspServer
	{
		static readonly object _mediaLock = new object();
		static AsfMedia _media;

		/// <summary>Starts listening on 127.0.0.1:port (0: any free port) on a background thread; returns the bound port.</summary>
		public static int Start(int port = 0, string asfFile = null)
		{
			AsfMedia media = Media(asfFile);
			var listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			var thread = new Thread(() =>
			{
				while (true)
				{
					TcpClient client = listener.AcceptTcpClient();
					var t = new Thread(() => new Session(client, media).Run());
					t.IsBackground = true;
					t.Start();
				}
			});
			thread.IsBackground = true;
			thread.Start();
			return ((IPEndPoint)listener.LocalEndpoint).Port;
		}

		public static int Main(string[] args)
		{
			int port = Start(args.Length > 0 ? int.Parse(args[0]) : 8554, args.Length > 1 ? args[1] : null);
			Console.WriteLine("RTSPServer stand-in: rtsp://127.0.0.1:" + port + "/ (any path)");
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}

		/// <summary>The served media: the given ASF file, or a tone made with ffmpeg on first use.</summary>
		static AsfMedia Media(string asfFile)
		{
			lock (_mediaLock)
			{
				if (asfFile != null) return new AsfMedia(File.ReadAllBytes(asfFile));
				if (_media != null) return _media;
				string dir = Path.Combine(Path.GetTempPath(), "rtspserver-standin");
				Directory.CreateDirectory(dir);
				string file = Path.Combine(dir, "tone.wma");
				if (!File.Exists(file))
				{
					string tmp = Path.Combine(dir, "tone." + Process.GetCurrentProcess().Id + ".wma");
					var psi = new ProcessStartInfo("ffmpeg", "-hide_banner -loglevel error -y -f lavfi -i sine=frequency=440:duration=60 -ac 2 -ar 44100 -c:a wmav2 -b:a 64k -f asf \"" + tmp + "\"")
					{
						UseShellExecute = false,
					};
					using (Process p = Process.Start(psi))
					{
						p.WaitForExit();
						if (p.ExitCode != 0) throw new InvalidOperationException("ffmpeg failed: " + p.ExitCode);
					}
					File.Copy(tmp, file, true);
					File.Delete(tmp);
				}
				return _media = new AsfMedia(File.ReadAllBytes(file));
			}
		}
	}

	/// <summary>An ASF file split into the header a WMS server announces and its data packets.</summary>
	sealed class AsfMedia
	{
		static readonly Guid HeaderObject = new Guid("75B22630-668E-11CF-A6D9-00AA0062CE6C");
		static readonly Guid DataObject = new Guid("75B22636-668E-11CF-A6D9-00AA0062CE6C");
		static readonly Guid FileProperties = new Guid("8CABDCA1-A947-11CF-8EE4-00C00C205365");
		static readonly Guid StreamProperties = new Guid("B7DC0791-A9B7-11CF-8EE6-00C00C205365");
		static readonly Guid HeaderExtension = new Guid("5FBF03B5-A92E-11CF-8EE3-00C00C205365");
		static readonly Guid ExtendedStreamProperties = new Guid("14E6A5CB-C672-4332-8399-A96952065B5A");

		/// <summary>Header Object (with an Extended Stream Properties Object, as WMS sends it) plus the 50-byte Data Object header.</summary>
		public readonly byte[] Header;
		public readonly List<byte[]> Packets = new List<byte[]>();
		/// <summary>Send time (ms) of each packet.</summary>
		public readonly List<uint> SendTimes = new List<uint>();
		public readonly uint Duration;
		public readonly int StreamNumber = 1;

		public AsfMedia(byte[] file)
		{
			if (new Guid(Slice(file, 0, 16)) != HeaderObject) throw new InvalidDataException("not an ASF file");
			int headerSize = (int)BitConverter.ToUInt64(file, 16);
			int packetSize = 0, streamNumber = 1, extension = -1;
			bool hasESP = false;
			for (int pos = 30; pos + 24 <= headerSize;)
			{
				Guid g = new Guid(Slice(file, pos, 16));
				int size = (int)BitConverter.ToUInt64(file, pos + 16);
				if (g == FileProperties) packetSize = (int)BitConverter.ToUInt32(file, pos + 92);
				else if (g == StreamProperties) streamNumber = BitConverter.ToUInt16(file, pos + 72) & 0x7F;
				else if (g == HeaderExtension)
				{
					extension = pos;
					for (int p = pos + 46; p + 24 <= pos + size; p += (int)BitConverter.ToUInt64(file, p + 16))
						if (new Guid(Slice(file, p, 16)) == ExtendedStreamProperties) hasESP = true;
				}
				if (size <= 0) break;
				pos += size;
			}
			if (packetSize <= 0 || new Guid(Slice(file, headerSize, 16)) != DataObject) throw new InvalidDataException("incomplete ASF header");
			StreamNumber = streamNumber;

			var header = new MemoryStream();
			if (extension < 0 || hasESP)
			{
				header.Write(file, 0, headerSize);
			}
			else
			{
				// Windows Media servers announce each stream's Extended Stream Properties in the
				// header extension; ffmpeg's files have none, so one is added.
				byte[] esp = ExtendedStreamPropertiesObject(streamNumber, packetSize);
				int extSize = (int)BitConverter.ToUInt64(file, extension + 16);
				var head = Slice(file, 0, extension + extSize);
				WriteU64(head, 16, (ulong)(headerSize + esp.Length));
				WriteU64(head, extension + 16, (ulong)(extSize + esp.Length));
				WriteU32(head, extension + 42, BitConverter.ToUInt32(file, extension + 42) + (uint)esp.Length);
				header.Write(head, 0, head.Length);
				header.Write(esp, 0, esp.Length);
				header.Write(file, extension + extSize, headerSize - extension - extSize);
			}
			header.Write(file, headerSize, 50);
			Header = header.ToArray();

			int dataEnd = Math.Min(file.Length, headerSize + (int)BitConverter.ToUInt64(file, headerSize + 16));
			for (int pos = headerSize + 50; pos + packetSize <= dataEnd; pos += packetSize)
			{
				byte[] packet = Slice(file, pos, packetSize);
				Packets.Add(packet);
				SendTimes.Add(BitConverter.ToUInt32(packet, SendTimeOffset(packet)));
			}
			if (Packets.Count == 0) throw new InvalidDataException("no data packets");
			Duration = SendTimes[SendTimes.Count - 1] + 100;
			for (int i = 0; i < Packets.Count; i++)
				Array.Copy(BitConverter.GetBytes((ushort)((i + 1 < Packets.Count ? SendTimes[i + 1] : Duration) - SendTimes[i])), 0, Packets[i], SendTimeOffset(Packets[i]) + 4, 2);
		}

		static byte[] ExtendedStreamPropertiesObject(int streamNumber, int packetSize)
		{
			var b = new byte[88];
			Array.Copy(ExtendedStreamProperties.ToByteArray(), b, 16);
			WriteU64(b, 16, 88);
			// StartTime, EndTime 0; bitrate and buffer fields; MaximumObjectSize; Flags
			WriteU32(b, 40, 64000); WriteU32(b, 44, 3000); WriteU32(b, 48, 3000);
			WriteU32(b, 52, 64000); WriteU32(b, 56, 3000); WriteU32(b, 60, 3000);
			WriteU32(b, 64, (uint)packetSize); WriteU32(b, 68, 2);
			b[72] = (byte)streamNumber;
			// language index, average time per frame, name count, payload extension count: 0
			return b;
		}

		/// <summary>Where a data packet's send time is (payload parsing information); its Duration follows.</summary>
		static int SendTimeOffset(byte[] p)
		{
			int pos = 0;
			if ((p[0] & 0x80) != 0) pos = 1 + (p[0] & 0x0F);
			byte lengthTypes = p[pos];
			pos += 2;
			pos += FieldSize(lengthTypes >> 5) + FieldSize(lengthTypes >> 1) + FieldSize(lengthTypes >> 3);
			return pos;
		}

		static int FieldSize(int bits)
		{
			switch (bits & 3) { case 1: return 1; case 2: return 2; case 3: return 4; default: return 0; }
		}

		static byte[] Slice(byte[] b, int offset, int length)
		{
			var r = new byte[length];
			Array.Copy(b, offset, r, 0, length);
			return r;
		}

		static void WriteU64(byte[] b, int offset, ulong v) { Array.Copy(BitConverter.GetBytes(v), 0, b, offset, 8); }
		static void WriteU32(byte[] b, int offset, uint v) { Array.Copy(BitConverter.GetBytes(v), 0, b, offset, 4); }
	}

	/// <summary>One client connection: RTSP requests in, responses and interleaved RTP out.</summary>
	sealed class Session
	{
		const string Ssrc = "1a2b3c4d";
		/// <summary>Packets sent at once after PLAY (ms of media), then real time.</summary>
		const int PrerollMs = 3000;

		readonly TcpClient _client;
		readonly NetworkStream _stream;
		readonly AsfMedia _media;
		readonly object _writeLock = new object();
		readonly string _sessionId = new Random().Next(100000, 999999).ToString();
		volatile bool _closed;
		Thread _player;

		public Session(TcpClient client, AsfMedia media)
		{
			_client = client;
			_stream = client.GetStream();
			_media = media;
		}

		public void Run()
		{
			try
			{
				while (!_closed)
				{
					var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
					string line = ReadLine();
					if (line == null) break;
					if (line.Length == 0) continue;
					string[] first = line.Split(' ');
					for (string h; !string.IsNullOrEmpty(h = ReadLine());)
					{
						int colon = h.IndexOf(':');
						if (colon > 0) headers[h.Substring(0, colon).Trim()] = h.Substring(colon + 1).Trim();
					}
					string len;
					if (headers.TryGetValue("Content-Length", out len))
					{
						for (int n = int.Parse(len); n > 0 && _stream.ReadByte() >= 0; n--) { }
					}
					Answer(first[0].ToUpperInvariant(), first.Length > 1 ? first[1] : "", headers);
				}
			}
			catch (IOException) { }
			catch (SocketException) { }
			catch (ObjectDisposedException) { }
			finally
			{
				_closed = true;
				_client.Close();
			}
		}

		void Answer(string method, string url, Dictionary<string, string> headers)
		{
			string cseq;
			headers.TryGetValue("CSeq", out cseq);
			var extra = new List<string>();
			string body = "";
			switch (method)
			{
				case "OPTIONS":
					extra.Add("Public: DESCRIBE, SETUP, PLAY, GET_PARAMETER, TEARDOWN");
					break;
				case "DESCRIBE":
					{
						string baseUrl = url.TrimEnd('/');
						body = "v=0\r\n"
							+ "o=- " + _sessionId + " 1 IN IP4 127.0.0.1\r\n"
							+ "s=Simul radio stand-in\r\n"
							+ "c=IN IP4 0.0.0.0\r\n"
							+ "t=0 0\r\n"
							+ "a=control:" + baseUrl + "\r\n"
							+ "a=pgmpu:data:application/vnd.ms.wms-hdr.asfv1;base64," + Convert.ToBase64String(_media.Header) + "\r\n"
							+ "m=audio 0 RTP/AVP 96\r\n"
							+ "a=rtpmap:96 x-asf-pf/1000\r\n"
							+ "a=control:audio\r\n"
							+ "a=stream:" + _media.StreamNumber + "\r\n";
						extra.Add("Content-Type: application/sdp");
						extra.Add("Content-Base: " + baseUrl + "/");
						extra.Add("X-Playlist-Gen-Id: 1");
					}
					break;
				case "SETUP":
					extra.Add("Session: " + _sessionId + ";timeout=60");
					extra.Add("Transport: RTP/AVP/TCP;unicast;interleaved=0-1;ssrc=" + Ssrc + ";mode=PLAY");
					break;
				case "PLAY":
					extra.Add("Session: " + _sessionId);
					extra.Add("Range: npt=now-");
					break;
				case "GET_PARAMETER":
					extra.Add("Session: " + _sessionId);
					break;
				case "TEARDOWN":
					_closed = true;
					break;
				default:
					Send(501, "Not Implemented", cseq, extra, body);
					return;
			}
			Send(200, "OK", cseq, extra, body);
			if (method == "PLAY" && _player == null)
			{
				_player = new Thread(Play);
				_player.IsBackground = true;
				_player.Start();
			}
		}

		void Send(int status, string reason, string cseq, List<string> extra, string body)
		{
			var sb = new StringBuilder();
			sb.Append("RTSP/1.0 ").Append(status).Append(' ').Append(reason).Append("\r\n");
			if (cseq != null) sb.Append("CSeq: ").Append(cseq).Append("\r\n");
			sb.Append("Server: WMServer/9.1 (stand-in)\r\n");
			foreach (string h in extra) sb.Append(h).Append("\r\n");
			byte[] b = Encoding.ASCII.GetBytes(body);
			sb.Append("Content-Length: ").Append(b.Length).Append("\r\n\r\n");
			byte[] head = Encoding.ASCII.GetBytes(sb.ToString());
			lock (_writeLock)
			{
				_stream.Write(head, 0, head.Length);
				_stream.Write(b, 0, b.Length);
			}
		}

		/// <summary>Sends the data packets as RTP over channel 0, looping the file.</summary>
		void Play()
		{
			try
			{
				var clock = Stopwatch.StartNew();
				ushort seq = 0;
				long offset = 0;
				while (!_closed)
				{
					for (int i = 0; i < _media.Packets.Count && !_closed; i++)
					{
						long ts = offset + _media.SendTimes[i];
						long wait = ts - PrerollMs - clock.ElapsedMilliseconds;
						if (wait > 0) Thread.Sleep((int)Math.Min(wait, 1000));
						byte[] packet = _media.Packets[i];
						int rtpLength = 12 + 4 + packet.Length;
						var frame = new byte[4 + rtpLength];
						frame[0] = 0x24;
						frame[1] = 0;
						frame[2] = (byte)(rtpLength >> 8);
						frame[3] = (byte)rtpLength;
						frame[4] = 0x80;
						frame[5] = 0x80 | 96;
						frame[6] = (byte)(seq >> 8);
						frame[7] = (byte)seq;
						seq++;
						uint t = (uint)ts;
						frame[8] = (byte)(t >> 24); frame[9] = (byte)(t >> 16); frame[10] = (byte)(t >> 8); frame[11] = (byte)t;
						frame[12] = 0x1a; frame[13] = 0x2b; frame[14] = 0x3c; frame[15] = 0x4d;
						// ASF payload-format header: L bit set, 24-bit length of this payload.
						int payloadLength = 4 + packet.Length;
						frame[16] = 0x40;
						frame[17] = (byte)(payloadLength >> 16); frame[18] = (byte)(payloadLength >> 8); frame[19] = (byte)payloadLength;
						Array.Copy(packet, 0, frame, 20, packet.Length);
						lock (_writeLock)
						{
							_stream.Write(frame, 0, frame.Length);
						}
					}
					offset += _media.Duration;
				}
			}
			catch (IOException) { }
			catch (SocketException) { }
			catch (ObjectDisposedException) { }
			finally
			{
				_closed = true;
				_client.Close();
			}
		}

		string ReadLine()
		{
			var sb = new StringBuilder();
			while (true)
			{
				int b = _stream.ReadByte();
				if (b < 0) return sb.Length > 0 ? sb.ToString() : null;
				if (b == '\n') return sb.ToString().TrimEnd('\r');
				sb.Append((char)b);
			}
		}
	}
}
