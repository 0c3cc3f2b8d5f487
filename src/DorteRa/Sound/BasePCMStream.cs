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
	}
}
