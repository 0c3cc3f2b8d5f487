using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace radika
{
	/// <summary>
	/// HTTP Live Streaming: reads the playlist that CreatePlayListURL names (following a master
	/// playlist to its first variant), fetches each new MPEG-TS segment, and sends the ADTS AAC
	/// frames found in it as AAC packets (a sequence header first, then raw frames).
	/// </summary>
	public abstract class BaseHttpStreamingReader : BaseMultiThreadReader
	{
		public int TimeoutMilliSeconds { get; private set; }
		private readonly bool _fromFirstSegment;
		private long _nextSequence = -1;
		private byte[] _adts = new byte[0];
		private bool _headerSent;

		/// <param name="timeoutMilliSeconds">time allowed for a request and for the stream to stall</param>
		/// <param name="fromFirstSegment">true: start with the playlist's first segment; false: with
		/// the newest three, as a live player does</param>
		protected BaseHttpStreamingReader(int timeoutMilliSeconds, bool fromFirstSegment)
		{
			TimeoutMilliSeconds = timeoutMilliSeconds;
			_fromFirstSegment = fromFirstSegment;
		}

		/// <summary>
		/// The playlist URL, or null when the reader is stopping.
		/// </summary>
		protected abstract string CreatePlayListURL();

		/// <summary>
		/// The response body as text, or null when the reader was stopped. Network failures
		/// throw WebException or IOException.
		/// </summary>
		protected string GetResponseText(HttpWebRequest request, string name, Encoding encoding)
		{
			byte[] data = GetResponseBytes(request, name);
			if (data == null)
			{
				return null;
			}
			return encoding.GetString(data);
		}

		protected byte[] GetResponseBytes(HttpWebRequest request, string name)
		{
			if (Stop.WaitOne(0))
			{
				return null;
			}
			request.Timeout = TimeoutMilliSeconds;
			request.ReadWriteTimeout = TimeoutMilliSeconds;
			using (var response = (HttpWebResponse)request.GetResponse())
			using (var stream = response.GetResponseStream())
			using (var mem = new MemoryStream())
			{
				byte[] buf = new byte[8192];
				int len;
				while ((len = stream.Read(buf, 0, buf.Length)) > 0)
				{
					if (Stop.WaitOne(0))
					{
						return null;
					}
					mem.Write(buf, 0, len);
				}
				AddReceivedBytes((int)mem.Length);
				return mem.ToArray();
			}
		}

		protected override void PlayThreadCore()
		{
			DateTime lastData = DateTime.Now;
			while (!Stop.WaitOne(0))
			{
				string url = CreatePlayListURL();
				if (url == null)
				{
					return;
				}
				int targetDuration = 2;
				bool endList;
				List<string> segments;
				try
				{
					string text = GetResponseText((HttpWebRequest)WebRequest.Create(url), "playlist", Encoding.UTF8);
					if (text == null)
					{
						return;
					}
					long firstSequence;
					segments = ParsePlayList(ref url, text, out firstSequence, out targetDuration, out endList);
					if (segments == null)
					{
						throw new AMFReaderException("PlayListが読めませんでした。");
					}
					if (_nextSequence < 0)
					{
						_nextSequence = _fromFirstSegment ? firstSequence : Math.Max(firstSequence, firstSequence + segments.Count - 3);
					}
					for (int i = 0; i < segments.Count; i++)
					{
						long seq = firstSequence + i;
						if (seq < _nextSequence)
						{
							continue;
						}
						byte[] ts = GetResponseBytes((HttpWebRequest)WebRequest.Create(new Uri(new Uri(url), segments[i])), "segment");
						if (ts == null)
						{
							return;
						}
						_nextSequence = seq + 1;
						ReadSegment(ts);
						lastData = DateTime.Now;
					}
				}
				catch (WebException err)
				{
					if (lastData.AddMilliseconds(TimeoutMilliSeconds) < DateTime.Now)
					{
						throw new AMFReaderException("ストリームが取得できませんでした。", err);
					}
					endList = false;
				}
				catch (IOException err)
				{
					if (lastData.AddMilliseconds(TimeoutMilliSeconds) < DateTime.Now)
					{
						throw new AMFReaderException("ストリームが取得できませんでした。", err);
					}
					endList = false;
				}
				if (endList)
				{
					return;
				}
				if (lastData.AddMilliseconds(TimeoutMilliSeconds + targetDuration * 3000) < DateTime.Now)
				{
					throw new AMFReaderException("ストリームが途切れました。");
				}
				Stop.WaitOne(Math.Max(500, targetDuration * 500));
			}
		}

		/// <summary>
		/// The segment URIs of a media playlist. A master playlist is followed to its first
		/// variant (url is updated). Returns null when text is no playlist.
		/// </summary>
		private List<string> ParsePlayList(ref string url, string text, out long firstSequence, out int targetDuration, out bool endList)
		{
			firstSequence = 0;
			targetDuration = 2;
			endList = false;
			var lines = text.Replace("\r", "").Split('\n');
			if (lines.Length == 0 || !lines[0].Trim().StartsWith("#EXTM3U"))
			{
				return null;
			}
			var segments = new List<string>();
			bool variant = false;
			foreach (var raw in lines)
			{
				string line = raw.Trim();
				if (line.Length == 0)
				{
					continue;
				}
				if (line.StartsWith("#EXT-X-STREAM-INF"))
				{
					variant = true;
				}
				else if (line.StartsWith("#EXT-X-MEDIA-SEQUENCE:"))
				{
					long.TryParse(line.Substring(22), out firstSequence);
				}
				else if (line.StartsWith("#EXT-X-TARGETDURATION:"))
				{
					int.TryParse(line.Substring(22), out targetDuration);
				}
				else if (line.StartsWith("#EXT-X-ENDLIST"))
				{
					endList = true;
				}
				else if (!line.StartsWith("#"))
				{
					if (variant)
					{
						url = new Uri(new Uri(url), line).ToString();
						string sub = GetResponseText((HttpWebRequest)WebRequest.Create(url), "playlist", Encoding.UTF8);
						if (sub == null)
						{
							return new List<string>();
						}
						return ParsePlayList(ref url, sub, out firstSequence, out targetDuration, out endList);
					}
					segments.Add(line);
				}
			}
			return segments;
		}

		/// <summary>
		/// Collects the AAC (ADTS) elementary stream of a segment and enqueues its frames.
		/// </summary>
		private void ReadSegment(byte[] ts)
		{
			var es = new MemoryStream();
			es.Write(_adts, 0, _adts.Length);
			using (var reader = new Mpeg2TSReader(new MemoryStream(ts)))
			{
				Mpeg2TSReader.TSPacket p;
				while ((p = reader.Read()) != null)
				{
					var pes = p.PayloadObject as Mpeg2TSReader.TS_PESObject;
					if (pes != null && pes.PIDData.StreamType == Mpeg2TSReader.MPEG2StreamType.ISO_IEC_13818_7_AUDIO)
					{
						es.Write(pes.Payload, 0, pes.Payload.Length);
					}
				}
			}
			byte[] data = es.ToArray();
			int pos = 0;
			while (pos + 7 <= data.Length)
			{
				if (data[pos] != 0xFF || (data[pos + 1] & 0xF6) != 0xF0)
				{
					pos++;
					continue;
				}
				int frameLength = ((data[pos + 3] & 0x03) << 11) | (data[pos + 4] << 3) | (data[pos + 5] >> 5);
				if (frameLength < 7)
				{
					pos++;
					continue;
				}
				if (pos + frameLength > data.Length)
				{
					break;
				}
				int headerLength = (data[pos + 1] & 0x01) == 0 ? 9 : 7;
				int profile = (data[pos + 2] >> 6) + 1;
				int srIndex = (data[pos + 2] >> 2) & 0x0f;
				int channels = ((data[pos + 2] & 0x01) << 2) | (data[pos + 3] >> 6);
				int samplerate = srIndex < _sampleRates.Length ? _sampleRates[srIndex] : 44100;
				if (!_headerSent)
				{
					// AudioSpecificConfig: object type(5) frequency index(4) channels(4) 000
					byte[] asc = new byte[] { 0x00, (byte)((profile << 3) | (srIndex >> 1)), (byte)(((srIndex & 1) << 7) | (channels << 3)) };
					Enqueue(10, samplerate, 16, channels, asc, 0, asc.Length, 0, true);
					_headerSent = true;
				}
				byte[] frame = new byte[frameLength - headerLength + 1];
				frame[0] = 0x01;
				Array.Copy(data, pos + headerLength, frame, 1, frameLength - headerLength);
				// One AAC frame is 1024 samples.
				Enqueue(10, samplerate, 16, channels, frame, 0, frame.Length, 1024 * 1000 / samplerate, false);
				pos += frameLength;
			}
			_adts = new byte[data.Length - pos];
			Array.Copy(data, pos, _adts, 0, _adts.Length);
		}

		private static readonly int[] _sampleRates = { 96000, 88200, 64000, 48000, 44100, 32000, 24000, 22050, 16000, 12000, 11025, 8000, 7350 };
	}
}
