using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace radika
{
	/// <summary>
	/// An RTMP client that plays one stream: the handshake, the chunk stream (both directions),
	/// connect, createStream and play, then ReadPacket returns the stream's audio, video,
	/// metadata and aggregate messages. Protocol control messages are answered here (chunk size,
	/// acknowledgement window, ping). The bytes travel through SendWrap/RecvWrap, which the
	/// subclass maps to a socket (RTMPClient) or to HTTP requests (RTMPTClient).
	/// </summary>
	public abstract class BaseRMTPClient : IDisposable
	{
		protected abstract string Protocol { get; }
		protected abstract void RecvWrap(byte[] buff, int offset, int size);
		protected abstract void SendWrap(byte[] buff, int offset, int size);

		protected Socket _socket;
		/// <summary>bytes received so far</summary>
		protected long _recvSize;
		/// <summary>the byte count last acknowledged</summary>
		protected long _bytesReceivedSize;
		/// <summary>acknowledgement window (Window Acknowledgement Size of the server)</summary>
		protected int _clientBW = 2500000;

		public string Host { get; private set; }
		public int Port { get; private set; }
		public int TimeuotMilliSeconds { get; private set; }
		public AMFReaderException Error { get; protected set; }

		public string URL { get; private set; }
		public string App { get; private set; }
		public string SwfUrl { get; private set; }
		public string PageUrl { get; private set; }
		public string StreamName { get; private set; }
		public string[] Args { get; private set; }
		public int StreamID { get; private set; }

		public const int HandshakeSize = 1536;
		public const int DefaultChunkSize = 128;
		private int _inChunkSize = DefaultChunkSize;
		private int _outChunkSize = DefaultChunkSize;
		private readonly Dictionary<int, ChunkState> _inChunks = new Dictionary<int, ChunkState>();
		private bool _disposed;
		private bool _sending;

		protected BaseRMTPClient(string url, string swfUrl, string pageUrl, string streamName, string[] args, int timeout)
			: this(new Uri(url), swfUrl, pageUrl, streamName, args, timeout)
		{
		}

		protected BaseRMTPClient(Uri uri, string swfUrl, string pageUrl, string streamName, string[] args, int timeout)
		{
			if (uri == null) throw new ArgumentNullException("uri");
			if (string.IsNullOrEmpty(streamName)) throw new ArgumentNullException("streamName");
			// Prefix match, so a client whose Protocol is "rtmp" also accepts schemes such as
			// "rtmpt".
			if (!uri.Scheme.StartsWith(Protocol, StringComparison.OrdinalIgnoreCase))
			{
				throw new ArgumentException(string.Format("非対応のProtocolです。  {0}", uri.Scheme));
			}
			// Sent as tcUrl, without a trailing slash.
			URL = uri.ToString().TrimEnd('/');
			Host = uri.Host;
			// Uri gives -1 for schemes it does not know. The default is 80 for rtmpt and 1935
			// otherwise.
			Port = uri.Port > 0 ? uri.Port : (Protocol == "rtmpt" ? 80 : 1935);
			// Example: path "/live/" gives App "live".
			App = uri.PathAndQuery.Trim('/');
			SwfUrl = swfUrl;
			PageUrl = pageUrl;
			StreamName = streamName;
			Args = args ?? new string[0];
			TimeuotMilliSeconds = timeout;

			try
			{
				_socket = OpenSocket(Host, Port, timeout);
			}
			catch (SocketException e)
			{
				throw new AMFReaderException(e);
			}
			// Connect stores failures in Error instead of throwing; the constructor closes the
			// socket and rethrows, so no half-connected client is returned.
			Connect();
			if (Error != null)
			{
				Dispose();
				throw Error;
			}
		}

		private static Socket OpenSocket(string host, int port, int timeout)
		{
			IPAddress address;
			if (!IPAddress.TryParse(host, out address))
			{
				// The first IPv4 address. First throws InvalidOperationException when there is
				// none.
				address = Dns.GetHostAddresses(host).First(x => x.AddressFamily == AddressFamily.InterNetwork);
			}
			var socket = new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
			// Small control messages such as acknowledgements and pongs go out at once.
			socket.NoDelay = true;
			// 0 or less keeps blocking calls without a time limit. With a limit, a stalled Receive
			// throws SocketException.
			if (timeout > 0)
			{
				socket.SendTimeout = timeout;
				socket.ReceiveTimeout = timeout;
			}
			socket.Connect(new IPEndPoint(address, port));
			return socket;
		}

		#region raw socket
		/// <summary>
		/// Receives exactly size bytes from the socket.
		/// </summary>
		protected void Recv(byte[] buff, int offset, int size)
		{
			while (size > 0)
			{
				int len = _socket.Receive(buff, offset, size, SocketFlags.None);
				// Receive returns 0 when the peer closes the connection.
				if (len <= 0)
				{
					throw new IOException("接続が切断されました。");
				}
				offset += len;
				size -= len;
			}
		}

		protected byte RecvByte()
		{
			byte[] b = new byte[1];
			Recv(b, 0, 1);
			return b[0];
		}

		protected void Send(byte[] buff)
		{
			Send(buff, 0, buff.Length);
		}

		protected void Send(byte[] buff, int offset, int size)
		{
			// Send may write only part of the buffer, so this loops until everything is written.
			while (size > 0)
			{
				int len = _socket.Send(buff, offset, size, SocketFlags.None);
				offset += len;
				size -= len;
			}
		}
		#endregion

		private byte[] RecvWrap(int size)
		{
			byte[] b = new byte[size];
			RecvWrap(b, 0, size);
			return b;
		}

		/// <summary>
		/// Sends an Acknowledgement of the bytes received so far.
		/// </summary>
		protected void Send_BytesReceived()
		{
			// RTMPT reads the rest of a reply while it sends; an acknowledgement due then waits for
			// the next read, so requests never nest.
			if (_sending)
			{
				return;
			}
			// Noted before sending, so the next acknowledgement counts from this point.
			_bytesReceivedSize = _recvSize;
			// The 4-byte sequence number wraps after 4 GiB because of the uint cast.
			WriteMessage(2, AMFHeader.RTMPPacketType.Byte_Read, 0, 0, ToBigEndian((uint)_recvSize, 4));
		}

		/// <summary>
		/// The handshake, connect, createStream and play. Failures are kept in Error.
		/// </summary>
		protected virtual void Connect()
		{
			if (Error != null)
			{
				return;
			}
			try
			{
				Handshake();

				// connect
				var obj = new AMFObject();
				obj.addParameter("app", new AMFString(App));
				obj.addParameter("flashVer", new AMFString("WIN 10,1,82,76"));
				if (!string.IsNullOrEmpty(SwfUrl)) obj.addParameter("swfUrl", new AMFString(SwfUrl));
				obj.addParameter("tcUrl", new AMFString(URL));
				obj.addParameter("fpad", new AMFBoolean(false));
				obj.addParameter("capabilities", new AMFDouble(15));
				obj.addParameter("audioCodecs", new AMFDouble(3191));
				obj.addParameter("videoCodecs", new AMFDouble(252));
				obj.addParameter("videoFunction", new AMFDouble(1));
				if (!string.IsNullOrEmpty(PageUrl)) obj.addParameter("pageUrl", new AMFString(PageUrl));
				// Transaction IDs: 1 for connect and 2 for createStream, each matched by
				// WaitResult. play uses 0 because no _result is awaited.
				var values = new List<AMFDataObject> { new AMFString("connect"), new AMFDouble(1), obj };
				// Extra connect arguments follow the command object; a null becomes an empty
				// string.
				values.AddRange(Args.Select(x => (AMFDataObject)new AMFString(x ?? "")));
				WriteInvoke(3, 0, values);
				WaitResult(1);

				// createStream
				WriteInvoke(3, 0, new List<AMFDataObject> { new AMFString("createStream"), new AMFDouble(2), new AMFNull() });
				var result = WaitResult(2);
				// The createStream _result is [name, transaction, command object, stream ID]. If
				// no number is present, stream 1 is used.
				var id = result.Skip(3).FirstOrDefault(x => x is AMFDouble);
				StreamID = id != null ? (int)(double)id.Data : 1;

				// play, with a long buffer
				WriteInvoke(8, StreamID, new List<AMFDataObject> { new AMFString("play"), new AMFDouble(0), new AMFNull(), new AMFString(StreamName), new AMFDouble(-1000) });
				// User control event 3 (SetBufferLength): a 2-byte event type, a 4-byte stream ID
				// and a 4-byte length in ms. 36,000,000 ms is 10 hours.
				var ping = new byte[10];
				ping[1] = 3;
				Array.Copy(ToBigEndian((uint)StreamID, 4), 0, ping, 2, 4);
				Array.Copy(ToBigEndian(36000000, 4), 0, ping, 6, 4);
				WriteMessage(2, AMFHeader.RTMPPacketType.UserControlMessage, 0, 0, ping);
			}
			catch (AMFReaderException e)
			{
				Error = e;
			}
			catch (SocketException e)
			{
				Error = new AMFReaderException(e);
			}
			catch (IOException e)
			{
				Error = new AMFReaderException(e);
			}
		}

		/// <summary>
		/// C0 C1 out, S0 S1 S2 in, C2 (the echo of S1) out.
		/// </summary>
		private void Handshake()
		{
			byte[] c0c1 = new byte[1 + HandshakeSize];
			// C0 is the version byte 3. C1 is a 4-byte time, 4 zero bytes, then 1528 random bytes
			// from index 9.
			c0c1[0] = 3;
			Array.Copy(ToBigEndian((uint)Environment.TickCount, 4), 0, c0c1, 1, 4);
			var random = new Random();
			for (int i = 9; i < c0c1.Length; i++)
			{
				c0c1[i] = (byte)random.Next(256);
			}
			SendWrap(c0c1, 0, c0c1.Length);
			byte s0 = RecvWrap(1)[0];
			if (s0 != 3)
			{
				throw new AMFReaderException(string.Format("RTMPのバージョンが違います。({0})", s0));
			}
			byte[] s1 = RecvWrap(HandshakeSize);
			// S2 is read and discarded without a check.
			RecvWrap(HandshakeSize);
			// C2 echoes S1 unchanged.
			SendWrap(s1, 0, s1.Length);
		}

		/// <summary>
		/// Reads messages until the _result (or _error) of the transaction arrives.
		/// </summary>
		private List<AMFDataObject> WaitResult(int transactionID)
		{
			while (true)
			{
				AMFPacket p = ReadMessage();
				if (p.NormalaizedHeader.PacketType != AMFHeader.RTMPPacketType.Invoke)
				{
					// Other messages arriving before the reply are skipped; control messages are
					// already handled inside ReadMessage.
					continue;
				}
				var values = AMFDataObject.ReadAMFDataObject(p.Body, 0, p.Body.Length);
				if (values.Count < 2 || values[0] == null || values[1] == null) continue;
				string name = values[0].Data as string;
				// AMF numbers are doubles; -1 never matches a transaction ID.
				double txn = values[1].Data is double ? (double)values[1].Data : -1;
				if (txn != transactionID) continue;
				if (name == "_result")
				{
					return values;
				}
				if (name == "_error")
				{
					throw new AMFReaderException("RTMPサーバーが拒否しました。" + string.Join(" ", values.Where(x => x != null).Select(x => x.ToString())));
				}
			}
		}

		/// <summary>
		/// The next media message (audio, video, metadata or aggregate), or null when the server
		/// ends the stream. A play error of the server throws AMFReaderException.
		/// </summary>
		public AMFPacket ReadPacket()
		{
			try
			{
				while (true)
				{
					AMFPacket p = ReadMessage();
					switch (p.NormalaizedHeader.PacketType)
					{
						case AMFHeader.RTMPPacketType.Audio:
						case AMFHeader.RTMPPacketType.Video:
						case AMFHeader.RTMPPacketType.Notify_Metadata:
						case AMFHeader.RTMPPacketType.FLV:
							return p;
						case AMFHeader.RTMPPacketType.Invoke:
							{
								var values = AMFDataObject.ReadAMFDataObject(p.Body, 0, p.Body.Length);
								if (values.Count > 0 && values[0] != null && (values[0].Data as string) == "onStatus")
								{
									string text = string.Join(" ", values.Where(x => x != null).Select(x => x.ToString()));
									// A normal end of the stream gives null, the same as a closed
									// connection.
									if (text.Contains("NetStream.Play.Stop") || text.Contains("NetStream.Play.Complete"))
									{
										return null;
									}
									if (text.Contains("\"error\"") || text.Contains("=error") || text.Contains(":error") || text.Contains("StreamNotFound") || text.Contains("Failed"))
									{
										throw new AMFReaderException("再生できませんでした。" + text);
									}
								}
							}
							break;
					}
				}
			}
			catch (SocketException e)
			{
				// Dispose from another thread breaks a blocked Receive; that is reported as the
				// end of the stream, not as an error.
				if (_disposed) return null;
				throw new AMFReaderException(e);
			}
			catch (IOException e)
			{
				if (_disposed) return null;
				throw new AMFReaderException(e);
			}
			catch (ObjectDisposedException)
			{
				return null;
			}
		}

		#region chunk stream
		private class ChunkState
		{
			public AMFHeader Last;
			public MemoryStream Body;
			public AMFHeader First;
		}

		/// <summary>
		/// Reads chunks until one message is complete; protocol control messages are handled and
		/// returned too. NormalaizedHeader carries every field of the message (TimeStamp absolute
		/// when HasABSTimeStmp, else the delta), Header the first chunk's header as received.
		/// </summary>
		protected AMFPacket ReadMessage()
		{
			while (true)
			{
				byte b = RecvWrap(1)[0];
				// Basic header: 2-bit fmt and 6-bit csid. csid 0 means one more byte (64 to 319),
				// and 1 means two more, little-endian (64 to 65599).
				int fmt = b >> 6;
				int csid = b & 0x3f;
				if (csid == 0)
				{
					csid = 64 + RecvWrap(1)[0];
				}
				else if (csid == 1)
				{
					byte[] c = RecvWrap(2);
					csid = 64 + c[0] + c[1] * 256;
				}
				ChunkState state;
				if (!_inChunks.TryGetValue(csid, out state))
				{
					state = new ChunkState();
					_inChunks[csid] = state;
				}
				var sizeType = (AMFHeader.RTMPHeaderSizeType)(byte)(fmt << 6);
				var raw = new AMFHeader() { HeaderSizeType = sizeType, ChannelId = csid };
				var h = new AMFHeader() { HeaderSizeType = AMFHeader.RTMPHeaderSizeType.LARGE_12, ChannelId = csid };
				// fmt 1 to 3 inherit the missing fields from the previous chunk on the same csid,
				// so the first chunk on a csid must be fmt 0.
				if (state.Last != null)
				{
					h.TimeStamp = state.Last.TimeStamp;
					h.BodySize = state.Last.BodySize;
					h.PacketType = state.Last.PacketType;
					h.EndPoint = state.Last.EndPoint;
					h.HasABSTimeStmp = state.Last.HasABSTimeStmp;
				}
				else if (fmt != 0)
				{
					throw new AMFReaderException("RTMPのチャンクヘッダが不正です。");
				}
				// Message header after the basic byte: 11, 7, 3 or 0 bytes for fmt 0 to 3.
				int headerSize = AMFHeader.GetHeaderSize(sizeType) - 1;
				if (headerSize > 0)
				{
					byte[] mh = RecvWrap(headerSize);
					// A 24-bit timestamp. The value 0xffffff means a 4-byte extended timestamp
					// follows the header.
					int ts = (mh[0] << 16) | (mh[1] << 8) | mh[2];
					if (headerSize >= 7)
					{
						h.BodySize = (mh[3] << 16) | (mh[4] << 8) | mh[5];
						h.PacketType = (AMFHeader.RTMPPacketType)mh[6];
					}
					if (headerSize >= 11)
					{
						// The message stream ID is the one little-endian field of the header.
						h.EndPoint = mh[7] | (mh[8] << 8) | (mh[9] << 16) | (mh[10] << 24);
					}
					if (ts == 0xffffff)
					{
						byte[] ext = RecvWrap(4);
						ts = (int)FromBigEndian(ext, 0, 4);
					}
					h.TimeStamp = ts;
					// fmt 0 carries an absolute time and fmt 1 and 2 a delta; fmt 3 keeps the
					// previous flag.
					h.HasABSTimeStmp = fmt == 0;
					raw.TimeStamp = ts;
					raw.BodySize = h.BodySize;
					raw.PacketType = h.PacketType;
					raw.EndPoint = h.EndPoint;
				}
				raw.HasABSTimeStmp = h.HasABSTimeStmp;
				// No message is pending on this csid, so this chunk starts one and its header as
				// received is kept.
				if (state.Body == null)
				{
					state.Body = new MemoryStream();
					state.First = raw;
				}
				state.Last = h;
				// A chunk carries at most the incoming chunk size. Example: a 300-byte body at 128
				// arrives as 128, 128 and 44 bytes.
				int size = Math.Min(_inChunkSize, h.BodySize - (int)state.Body.Length);
				if (size > 0)
				{
					byte[] data = RecvWrap(size);
					state.Body.Write(data, 0, size);
				}
				if (state.Body.Length < h.BodySize)
				{
					// Chunks of other csids may interleave, so the next chunk is read whatever its
					// csid.
					continue;
				}
				byte[] body = state.Body.ToArray();
				AMFHeader first = state.First;
				// Reset so that the next chunk on this csid starts a new message. Last stays for
				// header compression.
				state.Body = null;
				state.First = null;
				var n = new AMFHeader()
				{
					HeaderSizeType = AMFHeader.RTMPHeaderSizeType.LARGE_12,
					ChannelId = csid,
					TimeStamp = h.TimeStamp,
					BodySize = h.BodySize,
					PacketType = h.PacketType,
					EndPoint = h.EndPoint,
					HasABSTimeStmp = h.HasABSTimeStmp,
				};
				if (HandleControl(n, body))
				{
					// Control messages are consumed here and never reach the caller.
					continue;
				}
				return new AMFPacket(first, n, body, IsInitializePacket(n, body));
			}
		}

		/// <summary>
		/// The AAC sequence header and the stream metadata are needed by every later listener.
		/// </summary>
		private static bool IsInitializePacket(AMFHeader h, byte[] body)
		{
			if (h.PacketType == AMFHeader.RTMPPacketType.Notify_Metadata)
			{
				return true;
			}
			// An FLV AAC sequence header: sound format 10 and AACPacketType 0.
			return h.PacketType == AMFHeader.RTMPPacketType.Audio && body.Length > 1 && (body[0] >> 4) == 10 && body[1] == 0;
		}

		/// <summary>
		/// Handles a protocol control message; false for any other message.
		/// </summary>
		private bool HandleControl(AMFHeader h, byte[] body)
		{
			switch (h.PacketType)
			{
				case AMFHeader.RTMPPacketType.Chunk_Size:
					if (body.Length >= 4)
					{
						// The size is 31 bits; the top bit is masked off.
						_inChunkSize = (int)(FromBigEndian(body, 0, 4) & 0x7fffffff);
					}
					return true;
				case AMFHeader.RTMPPacketType.Server_BW:
					if (body.Length >= 4)
					{
						_clientBW = (int)(FromBigEndian(body, 0, 4) & 0x7fffffff);
					}
					return true;
				// Set Peer Bandwidth and the server's acknowledgements need no reply here.
				case AMFHeader.RTMPPacketType.Client_BW:
				case AMFHeader.RTMPPacketType.Byte_Read:
				case AMFHeader.RTMPPacketType.Unknown2:
					return true;
				case AMFHeader.RTMPPacketType.UserControlMessage:
					if (body.Length >= 6 && body[0] == 0 && body[1] == 6)
					{
						// ping request: answer with the same time stamp
						byte[] pong = new byte[6];
						// Event 7 (PingResponse) answers event 6, returning the same 4-byte
						// timestamp.
						pong[1] = 7;
						Array.Copy(body, 2, pong, 2, 4);
						WriteMessage(2, AMFHeader.RTMPPacketType.UserControlMessage, 0, 0, pong);
					}
					return true;
			}
			return false;
		}

		private void WriteInvoke(int csid, int streamID, List<AMFDataObject> values)
		{
			var body = new MemoryStream();
			foreach (var v in values)
			{
				v.Write(body);
			}
			WriteMessage(csid, AMFHeader.RTMPPacketType.Invoke, streamID, 0, body.ToArray());
		}

		/// <summary>
		/// One message as chunks: a full (type 0) header, then type 3 continuation chunks of
		/// the outgoing chunk size.
		/// </summary>
		protected void WriteMessage(int csid, AMFHeader.RTMPPacketType type, int streamID, int timeStamp, byte[] body)
		{
			byte[] data = EncodeMessage(csid, type, streamID, timeStamp, body, _outChunkSize);
			// Cleared in finally, so a failed send cannot leave acknowledgements blocked.
			_sending = true;
			try
			{
				SendWrap(data, 0, data.Length);
			}
			finally
			{
				_sending = false;
			}
		}

		private static byte[] EncodeMessage(int csid, AMFHeader.RTMPPacketType type, int streamID, int timeStamp, byte[] body, int chunkSize)
		{
			var h = new AMFHeader(AMFHeader.RTMPHeaderSizeType.LARGE_12, (byte)csid)
			{
				TimeStamp = timeStamp,
				BodySize = body.Length,
				PacketType = type,
				EndPoint = streamID,
			};
			var s = new MemoryStream();
			byte[] header = h.GetHeader();
			s.Write(header, 0, header.Length);
			// The loop runs at least once so that an empty body still sends its header; the break
			// ends it because pos would stay 0. Example: 300 bytes at 128 on csid 3 gives
			// header+128, 0xC3+128, 0xC3+44.
			for (int pos = 0; pos < body.Length || pos == 0; pos += chunkSize)
			{
				if (pos > 0)
				{
					// A one-byte fmt 3 header, so csid must be 2 to 63; the ones used here are 2,
					// 3 and 8.
					s.WriteByte((byte)(0xC0 | (csid & 0x3f)));
				}
				int len = Math.Min(chunkSize, body.Length - pos);
				s.Write(body, pos, len);
				if (body.Length == 0) break;
			}
			return s.ToArray();
		}

		public static byte[] ToBigEndian(uint value, int size)
		{
			byte[] b = new byte[size];
			for (int i = 0; i < size; i++)
			{
				// Only the low size bytes of value are kept.
				b[size - 1 - i] = (byte)(value >> (8 * i));
			}
			return b;
		}

		public static uint FromBigEndian(byte[] b, int offset, int size)
		{
			uint v = 0;
			for (int i = 0; i < size; i++)
			{
				v = (v << 8) | b[offset + i];
			}
			return v;
		}
		#endregion

		public void Dispose()
		{
			// Set first, so that ReadPacket on another thread treats the socket error caused by
			// closing as the end of the stream.
			_disposed = true;
			if (_socket != null)
			{
				try
				{
					// Shutdown may fail on a socket that is already closed or reset; Close follows
					// regardless.
					_socket.Shutdown(SocketShutdown.Both);
				}
				catch (SocketException)
				{
				}
				catch (ObjectDisposedException)
				{
				}
				_socket.Close();
			}
		}
	}
}
