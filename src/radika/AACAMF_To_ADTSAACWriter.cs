using System;
using System.IO;

namespace radika
{
	/// <summary>
	/// AACのAMFパケットをADTS形式のAACにしてストリームへ書き出します。
	/// </summary>
	/// <remarks>
	/// The AAC sequence header (AudioSpecificConfig) gives the profile, sampling rate and channels
	/// of the 7-byte ADTS header put before each raw frame. Frames before it are dropped. The
	/// stream may be a file or a decoder (BaseAACAudioDecodeStream); it is owned and closed on
	/// Dispose.
	/// </remarks>
	public class AACAMF_To_ADTSAACWriter : BaseAMFWriter
	{
		bool _initialized;
		int _profile;
		int _frequencyIndex;
		int _channelConfig;

		public Stream Stream { get; private set; }

		public override bool Initialized
		{
			get { return _initialized; }
		}

		public AACAMF_To_ADTSAACWriter(Stream stream)
		{
			if (stream == null)
			{
				throw new ArgumentNullException("stream");
			}
			Stream = stream;
		}

		public override void Dispose()
		{
			if (Stream != null)
			{
				Stream.Dispose();
				Stream = null;
			}
		}

		protected override void WriteCore(byte[] body, int ch, uint timestmp, AMFHeader.RTMPPacketType packetType)
		{
			if (Stream == null)
			{
				throw new ObjectDisposedException("Stream");
			}
			if (packetType != AMFHeader.RTMPPacketType.Audio || body == null || body.Length < 2)
			{
				return;
			}
			if ((body[0] & 0xf0) >> 4 != 10) //AAC
			{
				return;
			}
			if (body[1] == 0) //シーケンスヘッダ
			{
				if (body.Length < 4)
				{
					return;
				}
				ReadAudioSpecificConfig(body, 2);
				_initialized = true;
				return;
			}
			if (!_initialized)
			{
				return;
			}
			int length = body.Length - 2;
			int frameLength = length + 7;
			byte[] frame = new byte[frameLength];
			frame[0] = 0xFF;
			frame[1] = 0xF1; // MPEG-4, layer 0, no CRC
			frame[2] = (byte)(((_profile & 3) << 6) | ((_frequencyIndex & 0xF) << 2) | ((_channelConfig >> 2) & 1));
			frame[3] = (byte)(((_channelConfig & 3) << 6) | ((frameLength >> 11) & 3));
			frame[4] = (byte)((frameLength >> 3) & 0xFF);
			frame[5] = (byte)(((frameLength & 7) << 5) | 0x1F);
			frame[6] = 0xFC;
			Array.Copy(body, 2, frame, 7, length);
			Stream.Write(frame, 0, frame.Length);
		}

		/// <summary>
		/// With SBR/PS signalled explicitly (object type 5 or 29) the core object type follows the
		/// extension rate, and the core rate is the one ADTS carries.
		/// </summary>
		private void ReadAudioSpecificConfig(byte[] asc, int offset)
		{
			int bit = offset * 8;
			Func<int, int> read = n =>
			{
				int v = 0;
				for (int i = 0; i < n; i++, bit++)
				{
					int b = bit / 8 < asc.Length ? asc[bit / 8] : 0;
					v = (v << 1) | ((b >> (7 - bit % 8)) & 1);
				}
				return v;
			};
			int objectType = read(5);
			_frequencyIndex = read(4);
			if (_frequencyIndex == 15)
			{
				read(24);
			}
			_channelConfig = read(4);
			if (objectType == 5 || objectType == 29)
			{
				if (read(4) == 15)
				{
					read(24);
				}
				objectType = read(5);
			}
			_profile = Math.Max(objectType - 1, 0);
		}
	}
}
