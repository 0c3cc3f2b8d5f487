// Stand-in for the Radiko stream server, which can't be reached from here. It is no part of the
// program: a small RTMP server on 127.0.0.1 that speaks the plain handshake and chunk stream,
// answers connect, createStream and play, and then streams an AAC tone (tone.aac, looped) as
// RTMP audio messages in real time, over RTMP or RTMPT (HTTP) on the same port. Any
// application/stream name is served; the address the
// program uses comes from the stream URL list the WebSites stand-in serves.
// Start: mono RtmpServer.exe [port] (default 1935).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace RtmpServer
{
	public sealed class RtmpStandIn
	{
		/// <summary>Window Acknowledgement Size sent to each client.</summary>
		public int WindowAckSize = 2500000;
		/// <summary>Audio sent at once after play (ms); the rest follows in real time.</summary>
		public int BurstMilliSeconds = 1000;

		int _acks;
		readonly List<string> _connectArgs = new List<string>();

		/// <summary>Acknowledgement messages received.</summary>
		public int Acknowledgements { get { return _acks; } }
		/// <summary>Strings passed after the command object of the last connect.</summary>
		public string[] ConnectArgs { get { lock (_connectArgs) return _connectArgs.ToArray(); } }

		TcpListener _listener;

		static readonly List<byte[]> Frames = ReadFrames();
		static byte[] _asc;

		/// <summary>Starts listening on 127.0.0.1:port (0: any free port); returns the bound port.</summary>
		public int Start(int port = 0)
		{
			_listener = new TcpListener(IPAddress.Loopback, port);
			_listener.Start();
			var thread = new Thread(() =>
			{
				while (true)
				{
					TcpClient client;
					try { client = _listener.AcceptTcpClient(); }
					catch (Exception) { return; }
					var t = new Thread(() => Serve(client)) { IsBackground = true };
					t.Start();
				}
			});
			thread.IsBackground = true;
			thread.Start();
			return ((IPEndPoint)_listener.LocalEndpoint).Port;
		}

		public static int Main(string[] args)
		{
			var server = new RtmpStandIn();
			int port = server.Start(args.Length > 0 ? int.Parse(args[0]) : 1935);
			Console.WriteLine("RTMP stand-in: rtmp://127.0.0.1:" + port + "/");
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}

		/// <summary>The raw AAC frames of tone.aac (ADTS headers removed), and its AudioSpecificConfig.</summary>
		static List<byte[]> ReadFrames()
		{
			var frames = new List<byte[]>();
			byte[] data;
			using (var s = typeof(RtmpStandIn).Assembly.GetManifestResourceStream("tone.aac"))
			using (var m = new MemoryStream())
			{
				s.CopyTo(m);
				data = m.ToArray();
			}
			int pos = 0;
			while (pos + 7 <= data.Length && data[pos] == 0xFF && (data[pos + 1] & 0xF0) == 0xF0)
			{
				int len = ((data[pos + 3] & 3) << 11) | (data[pos + 4] << 3) | (data[pos + 5] >> 5);
				int head = (data[pos + 1] & 1) == 0 ? 9 : 7;
				if (_asc == null)
				{
					int profile = (data[pos + 2] >> 6) + 1, sr = (data[pos + 2] >> 2) & 0xF, ch = ((data[pos + 2] & 1) << 2) | (data[pos + 3] >> 6);
					_asc = new byte[] { (byte)((profile << 3) | (sr >> 1)), (byte)(((sr & 1) << 7) | (ch << 3)) };
				}
				var f = new byte[len - head];
				Array.Copy(data, pos + head, f, 0, f.Length);
				frames.Add(f);
				pos += len;
			}
			return frames;
		}

		sealed class Conn
		{
			public Stream Stream;
			public int InChunkSize = 128, OutChunkSize = 128;
			public readonly Dictionary<int, int[]> Last = new Dictionary<int, int[]>(); // csid → ts, len, type, sid
			public readonly Dictionary<int, MemoryStream> Partial = new Dictionary<int, MemoryStream>();
			public volatile bool Closed;
		}

		void Serve(TcpClient client)
		{
			// 'P' (POST) starts RTMPT: RTMP carried in HTTP requests on the same port.
			var first = new byte[1];
			if (client.Client.Receive(first, SocketFlags.Peek) == 1 && first[0] == 'P')
			{
				ServeRtmpt(client);
				return;
			}
			Serve(client.GetStream(), client);
		}

		void Serve(Stream stream, IDisposable owner)
		{
			var c = new Conn { Stream = stream };
			try
			{
				// handshake: C0 C1 in; S0 S1 S2 (S2 = C1) out; C2 in
				byte[] c0c1 = ReadExact(c.Stream, 1537);
				if (c0c1[0] != 3) return;
				var s = new byte[1 + 1536 * 2];
				s[0] = 3;
				Array.Copy(c0c1, 1, s, 1537, 1536);
				Send(c, s);
				ReadExact(c.Stream, 1536);

				while (true)
				{
					int type, sid;
					byte[] body = ReadMessage(c, out type, out sid);
					switch (type)
					{
						case 1: c.InChunkSize = (int)BE(body, 0, 4); break;
						case 3: Interlocked.Increment(ref _acks); break;
						case 20: OnCommand(c, body); break;
					}
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				c.Closed = true;
				owner.Dispose();
			}
		}

		/// <summary>
		/// RTMPT: POST /fcs/ident2 (this host), /open/1 (a session id), then /send/ID/n carries client
		/// bytes in and /idle/ID/n polls; each reply body is an interval byte and the bytes the
		/// session wrote since the last reply.
		/// </summary>
		void ServeRtmpt(TcpClient client)
		{
			var sessions = new Dictionary<string, Pipe>();
			try
			{
				using (client)
				{
					var net = client.GetStream();
					while (true)
					{
						string line = ReadLine(net);
						if (line == null) return;
						if (line.Length == 0) continue;
						int length = 0;
						string h;
						while ((h = ReadLine(net)) != null && h.Length > 0)
						{
							if (h.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase)) length = int.Parse(h.Substring(15).Trim());
						}
						byte[] body = ReadExact(net, length);
						string[] path = line.Split(' ')[1].Trim('/').Split('/');
						byte[] reply;
						Pipe pipe;
						if (path[0] == "fcs") reply = Encoding.ASCII.GetBytes("127.0.0.1");
						else if (path[0] == "open")
						{
							string id = Guid.NewGuid().ToString("N").Substring(0, 8);
							pipe = new Pipe();
							sessions[id] = pipe;
							var session = new Thread(() => Serve(pipe, pipe)) { IsBackground = true };
							session.Start();
							reply = Encoding.ASCII.GetBytes(id + "\n");
						}
						else if (sessions.TryGetValue(path[1], out pipe))
						{
							if (path[0] == "send") pipe.Push(body);
							byte[] data = pipe.Take(path[0] == "send" ? 100 : 20);
							reply = new byte[data.Length + 1];
							reply[0] = (byte)(data.Length > 0 ? 0 : 40);
							Array.Copy(data, 0, reply, 1, data.Length);
						}
						else
						{
							var nf = Encoding.ASCII.GetBytes("HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\n\r\n");
							net.Write(nf, 0, nf.Length);
							continue;
						}
						var head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: application/x-fcs\r\nConnection: Keep-Alive\r\nContent-Length: " + reply.Length + "\r\n\r\n");
						net.Write(head, 0, head.Length);
						net.Write(reply, 0, reply.Length);
					}
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				foreach (var p in sessions.Values) p.Dispose();
			}
		}

		static string ReadLine(Stream s)
		{
			var b = new List<byte>();
			while (true)
			{
				int x = s.ReadByte();
				if (x < 0) return b.Count == 0 ? null : Encoding.ASCII.GetString(b.ToArray());
				if (x == '\n') return Encoding.ASCII.GetString(b.ToArray()).TrimEnd('\r');
				b.Add((byte)x);
			}
		}

		/// <summary>An RTMPT session's stream: reads what the client sent, writes what the next reply carries.</summary>
		sealed class Pipe : Stream
		{
			readonly Queue<byte> _in = new Queue<byte>();
			readonly MemoryStream _out = new MemoryStream();
			bool _closed;

			public void Push(byte[] data)
			{
				lock (_in) { foreach (var b in data) _in.Enqueue(b); Monitor.PulseAll(_in); }
			}

			/// <summary>The bytes written so far, waiting up to ms for the first.</summary>
			public byte[] Take(int ms)
			{
				var end = DateTime.Now.AddMilliseconds(ms);
				while (true)
				{
					lock (_out)
					{
						if (_out.Length > 0 || DateTime.Now >= end)
						{
							var data = _out.ToArray();
							_out.SetLength(0);
							return data;
						}
					}
					Thread.Sleep(2);
				}
			}

			public override int Read(byte[] buffer, int offset, int count)
			{
				lock (_in)
				{
					while (_in.Count == 0)
					{
						if (_closed) return 0;
						Monitor.Wait(_in);
					}
					int n = 0;
					while (n < count && _in.Count > 0) buffer[offset + n++] = _in.Dequeue();
					return n;
				}
			}

			public override void Write(byte[] buffer, int offset, int count)
			{
				if (_closed) throw new IOException("closed");
				lock (_out) _out.Write(buffer, offset, count);
			}

			protected override void Dispose(bool disposing)
			{
				lock (_in) { _closed = true; Monitor.PulseAll(_in); }
				base.Dispose(disposing);
			}

			public override bool CanRead { get { return true; } }
			public override bool CanSeek { get { return false; } }
			public override bool CanWrite { get { return true; } }
			public override long Length { get { throw new NotSupportedException(); } }
			public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
			public override void Flush() { }
			public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
			public override void SetLength(long value) { throw new NotSupportedException(); }
		}

		void OnCommand(Conn c, byte[] body)
		{
			var values = Amf.Read(body);
			string name = values.Count > 0 ? values[0] as string : null;
			double txn = values.Count > 1 && values[1] is double ? (double)values[1] : 0;
			switch (name)
			{
				case "connect":
					lock (_connectArgs)
					{
						_connectArgs.Clear();
						for (int i = 3; i < values.Count; i++) _connectArgs.Add(Convert.ToString(values[i]));
					}
					Write(c, 2, 5, 0, 0, U32(WindowAckSize));
					Write(c, 2, 6, 0, 0, new byte[] { (byte)(WindowAckSize >> 24), (byte)(WindowAckSize >> 16), (byte)(WindowAckSize >> 8), (byte)WindowAckSize, 2 });
					Write(c, 2, 1, 0, 0, U32(4096));
					c.OutChunkSize = 4096;
					Write(c, 3, 20, 0, 0, Amf.Write("_result", txn,
						new Dictionary<string, object> { { "fmsVer", "FMS/3,5,7,7009" }, { "capabilities", 31.0 } },
						new Dictionary<string, object> { { "level", "status" }, { "code", "NetConnection.Connect.Success" }, { "description", "Connection succeeded." } }));
					break;
				case "createStream":
					Write(c, 3, 20, 0, 0, Amf.Write("_result", txn, null, 1.0));
					break;
				case "play":
					Write(c, 5, 20, 1, 0, Amf.Write("onStatus", 0.0, null, new Dictionary<string, object> { { "level", "status" }, { "code", "NetStream.Play.Reset" } }));
					Write(c, 5, 20, 1, 0, Amf.Write("onStatus", 0.0, null, new Dictionary<string, object> { { "level", "status" }, { "code", "NetStream.Play.Start" } }));
					var t = new Thread(() => StreamAudio(c)) { IsBackground = true };
					t.Start();
					break;
			}
		}

		/// <summary>The AAC sequence header, then the frames (looped) with real-time pacing after a burst.</summary>
		void StreamAudio(Conn c)
		{
			try
			{
				var header = new byte[2 + _asc.Length];
				header[0] = 0xAF;
				Array.Copy(_asc, 0, header, 2, _asc.Length);
				Write(c, 4, 8, 1, 0, header);
				var start = DateTime.Now;
				double ms = 0;
				for (int i = 0; !c.Closed; i++)
				{
					byte[] f = Frames[i % Frames.Count];
					var body = new byte[f.Length + 2];
					body[0] = 0xAF;
					body[1] = 1;
					Array.Copy(f, 0, body, 2, f.Length);
					Write(c, 4, 8, 1, (int)ms, body);
					ms += 1024 * 1000.0 / 44100;
					double wait = ms - BurstMilliSeconds - (DateTime.Now - start).TotalMilliseconds;
					if (wait > 0) Thread.Sleep((int)wait);
				}
			}
			catch (Exception)
			{
				c.Closed = true;
			}
		}

		static byte[] ReadExact(Stream s, int n)
		{
			var b = new byte[n];
			int pos = 0;
			while (pos < n)
			{
				int r = s.Read(b, pos, n - pos);
				if (r <= 0) throw new EndOfStreamException();
				pos += r;
			}
			return b;
		}

		static byte[] ReadMessage(Conn c, out int type, out int sid)
		{
			while (true)
			{
				int b = ReadExact(c.Stream, 1)[0];
				int fmt = b >> 6, csid = b & 0x3f;
				if (csid == 0) csid = 64 + ReadExact(c.Stream, 1)[0];
				else if (csid == 1) { var x = ReadExact(c.Stream, 2); csid = 64 + x[0] + x[1] * 256; }
				int[] last;
				if (!c.Last.TryGetValue(csid, out last)) c.Last[csid] = last = new int[4];
				int hs = fmt == 0 ? 11 : fmt == 1 ? 7 : fmt == 2 ? 3 : 0;
				if (hs > 0)
				{
					var h = ReadExact(c.Stream, hs);
					int ts = (h[0] << 16) | (h[1] << 8) | h[2];
					if (hs >= 7) { last[1] = (h[3] << 16) | (h[4] << 8) | h[5]; last[2] = h[6]; }
					if (hs >= 11) last[3] = h[7] | (h[8] << 8) | (h[9] << 16) | (h[10] << 24);
					if (ts == 0xffffff) ReadExact(c.Stream, 4);
					last[0] = ts;
				}
				MemoryStream m;
				if (!c.Partial.TryGetValue(csid, out m)) c.Partial[csid] = m = new MemoryStream();
				int n = Math.Min(c.InChunkSize, last[1] - (int)m.Length);
				if (n > 0) { var d = ReadExact(c.Stream, n); m.Write(d, 0, n); }
				if (m.Length < last[1]) continue;
				c.Partial.Remove(csid);
				type = last[2];
				sid = last[3];
				return m.ToArray();
			}
		}

		static void Write(Conn c, int csid, int type, int sid, int ts, byte[] body)
		{
			var m = new MemoryStream();
			m.WriteByte((byte)csid);
			m.WriteByte((byte)(ts >> 16)); m.WriteByte((byte)(ts >> 8)); m.WriteByte((byte)ts);
			m.WriteByte((byte)(body.Length >> 16)); m.WriteByte((byte)(body.Length >> 8)); m.WriteByte((byte)body.Length);
			m.WriteByte((byte)type);
			m.WriteByte((byte)sid); m.WriteByte((byte)(sid >> 8)); m.WriteByte((byte)(sid >> 16)); m.WriteByte((byte)(sid >> 24));
			for (int pos = 0; pos < body.Length; pos += c.OutChunkSize)
			{
				if (pos > 0) m.WriteByte((byte)(0xC0 | csid));
				m.Write(body, pos, Math.Min(c.OutChunkSize, body.Length - pos));
			}
			Send(c, m.ToArray());
		}

		static void Send(Conn c, byte[] data)
		{
			lock (c)
			{
				c.Stream.Write(data, 0, data.Length);
			}
		}

		static byte[] U32(int v)
		{
			return new byte[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
		}

		static long BE(byte[] b, int o, int n)
		{
			long v = 0;
			for (int i = 0; i < n && o + i < b.Length; i++) v = (v << 8) | b[o + i];
			return v;
		}
	}

	/// <summary>AMF0 values: double, bool, string, null, object (Dictionary).</summary>
	static class Amf
	{
		public static List<object> Read(byte[] b)
		{
			var list = new List<object>();
			int pos = 0;
			while (pos < b.Length)
			{
				list.Add(ReadValue(b, ref pos));
			}
			return list;
		}

		static object ReadValue(byte[] b, ref int pos)
		{
			byte t = b[pos++];
			switch (t)
			{
				case 0:
					{
						var d = new byte[8];
						Array.Copy(b, pos, d, 0, 8);
						Array.Reverse(d);
						pos += 8;
						return BitConverter.ToDouble(d, 0);
					}
				case 1: return b[pos++] != 0;
				case 2: return ReadString(b, ref pos);
				case 3:
				case 8:
					{
						if (t == 8) pos += 4;
						var o = new Dictionary<string, object>();
						while (true)
						{
							string key = ReadString(b, ref pos);
							if (key.Length == 0 && b[pos] == 9) { pos++; return o; }
							o[key] = ReadValue(b, ref pos);
						}
					}
				case 5:
				case 6: return null;
				default: pos = b.Length; return null;
			}
		}

		static string ReadString(byte[] b, ref int pos)
		{
			int len = (b[pos] << 8) | b[pos + 1];
			pos += 2;
			string s = Encoding.UTF8.GetString(b, pos, len);
			pos += len;
			return s;
		}

		public static byte[] Write(params object[] values)
		{
			var m = new MemoryStream();
			foreach (var v in values) WriteValue(m, v);
			return m.ToArray();
		}

		static void WriteValue(MemoryStream m, object v)
		{
			if (v == null) { m.WriteByte(5); return; }
			if (v is double)
			{
				m.WriteByte(0);
				var d = BitConverter.GetBytes((double)v);
				Array.Reverse(d);
				m.Write(d, 0, 8);
				return;
			}
			if (v is bool) { m.WriteByte(1); m.WriteByte((byte)((bool)v ? 1 : 0)); return; }
			if (v is string) { m.WriteByte(2); WriteString(m, (string)v); return; }
			var o = (Dictionary<string, object>)v;
			m.WriteByte(3);
			foreach (var kv in o) { WriteString(m, kv.Key); WriteValue(m, kv.Value); }
			m.WriteByte(0); m.WriteByte(0); m.WriteByte(9);
		}

		static void WriteString(MemoryStream m, string s)
		{
			var b = Encoding.UTF8.GetBytes(s);
			m.WriteByte((byte)(b.Length >> 8)); m.WriteByte((byte)b.Length);
			m.Write(b, 0, b.Length);
		}
	}
}
