using System;
using System.IO;

namespace DorteRa.Sound
{
	/// <summary>
	/// リニアPCMを扱うストリームの基本クラス
	/// </summary>
	/// <remarks>
	/// Decoders learn their format from the data, so InitializedFormat stays false until then.
	/// A decoder hands its format on to the stream below it through InitializeFormat.
	/// </remarks>
	public abstract class BasePCMStream : Stream
	{
		/// <summary>
		/// チャンネル数
		/// </summary>
		public abstract short Channels { get; }

		/// <summary>
		/// サンプルあたりのビット数
		/// </summary>
		public abstract short Bit { get; }

		/// <summary>
		/// サンプリングレート[Hz]
		/// </summary>
		public abstract int Samplerate { get; }

		/// <summary>
		/// フォーマットが確定していればtrue
		/// </summary>
		public abstract bool InitializedFormat { get; }

		/// <summary>
		/// 1サンプル(全チャンネル)のバイト数。e.g. 16 bit stereo gives 4.
		/// </summary>
		public short BlockAlign { get { return (short)(Channels * (Bit / 8)); } }

		/// <summary>
		/// 1秒あたりのバイト数。e.g. 44100 Hz, 16 bit stereo gives 176400.
		/// </summary>
		public int AverageBytesPerSecond { get { return Samplerate * BlockAlign; } }

		/// <summary>
		/// Tells this stream the format of the PCM that will be written to it. A stream whose
		/// format is fixed accepts only the same format and throws IOException for any other.
		/// </summary>
		/// <param name="samplerate">サンプリングレート</param>
		/// <param name="channels">チャンネル数</param>
		/// <param name="bit">ビット数</param>
		public virtual void InitializeFormat(int samplerate, short channels, short bit)
		{
			if (InitializedFormat && Samplerate == samplerate && Channels == channels && Bit == bit)
			{
				return;
			}

			throw new IOException(string.Format(
				"PCMフォーマットが一致しません。({0}Hz {1}bit {2}ch)",
				samplerate, bit, channels));
		}

		/// <summary>
		/// Throws ArgumentOutOfRangeException unless the samplerate, channels and bit are all positive.
		/// </summary>
		protected static void CheckFormat(int samplerate, short channels, short bit)
		{
			if (samplerate <= 0)
			{
				throw new ArgumentOutOfRangeException("samplerate");
			}

			if (channels <= 0)
			{
				throw new ArgumentOutOfRangeException("channels");
			}

			if (bit <= 0)
			{
				throw new ArgumentOutOfRangeException("bit");
			}
		}

		#region Stream

		// PCM is written to these streams; one that can be read or sought overrides these.

		public override bool CanRead { get { return false; } }
		public override bool CanSeek { get { return false; } }
		public override long Length { get { throw new NotSupportedException(); } }

		public override long Position
		{
			get { throw new NotSupportedException(); }
			set { throw new NotSupportedException(); }
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			throw new NotSupportedException();
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException();
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException();
		}

		#endregion
	}
}
