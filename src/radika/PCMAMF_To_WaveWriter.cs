using System;
using System.IO;
using System.Text;

namespace radika
{
	/// <summary>
	/// PCMのAMFパケット(FLVのリニアPCM)をRIFF/WAVEにしてストリームへ書き出します。
	/// </summary>
	/// <remarks>
	/// The flag byte of the first PCM packet gives the format (FLV rate code 5.5/11/22/44 kHz,
	/// 8 or 16 bit, mono or stereo), and the RIFF header is written then. When the stream can seek
	/// the RIFF and data sizes are filled in on Dispose; otherwise they stay 0 (a
	/// WaveFormatDecoder below reads only the format).
	/// </remarks>
	public class PCMAMF_To_WaveWriter : BaseAMFWriter
	{
		static readonly int[] _rates = { 5512, 11025, 22050, 44100 };

		bool _initialized;
		long _headerStart;
		uint _dataSize;

		public Stream Stream { get; private set; }

		public override bool Initialized
		{
			get { return _initialized; }
		}

		public PCMAMF_To_WaveWriter(Stream stream)
		{
			if (stream == null)
			{
				throw new ArgumentNullException("stream");
			}
			Stream = stream;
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
			int format = (body[0] & 0xf0) >> 4;
			// 0: PCM in the platform's byte order, 3: PCM little endian
			if (format != 0 && format != 3)
			{
				return;
			}
			if (!_initialized)
			{
				int samplerate = _rates[(body[0] >> 2) & 3];
				short bit = (short)((body[0] & 2) != 0 ? 16 : 8);
				short channels = (short)((body[0] & 1) != 0 ? 2 : 1);
				_headerStart = Stream.CanSeek ? Stream.Position : 0;
				byte[] header = CreateHeader(samplerate, channels, bit, 0);
				Stream.Write(header, 0, header.Length);
				_initialized = true;
			}
			Stream.Write(body, 1, body.Length - 1);
			_dataSize += (uint)(body.Length - 1);
		}

		/// <summary>
		/// RIFF/WAVEのヘッダ(44バイト)を作ります。
		/// </summary>
		internal static byte[] CreateHeader(int samplerate, short channels, short bit, uint dataSize)
		{
			var ms = new MemoryStream(44);
			var w = new BinaryWriter(ms);
			short blockAlign = (short)(channels * bit / 8);
			w.Write(Encoding.ASCII.GetBytes("RIFF"));
			w.Write(dataSize == uint.MaxValue ? uint.MaxValue : dataSize + 36);
			w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
			w.Write(16);
			w.Write((short)1);
			w.Write(channels);
			w.Write(samplerate);
			w.Write(samplerate * blockAlign);
			w.Write(blockAlign);
			w.Write(bit);
			w.Write(Encoding.ASCII.GetBytes("data"));
			w.Write(dataSize);
			w.Flush();
			return ms.ToArray();
		}

		public override void Dispose()
		{
			if (Stream != null)
			{
				try
				{
					if (_initialized && Stream.CanSeek)
					{
						long end = Stream.Position;
						Stream.Position = _headerStart + 4;
						Stream.Write(BitConverter.GetBytes(_dataSize + 36), 0, 4);
						Stream.Position = _headerStart + 40;
						Stream.Write(BitConverter.GetBytes(_dataSize), 0, 4);
						Stream.Position = end;
					}
				}
				finally
				{
					Stream.Dispose();
					Stream = null;
				}
			}
		}
	}
}
