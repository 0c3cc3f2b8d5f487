// Stand-in for Managed DirectX (Microsoft.DirectX.DirectSound.dll), which no package serves.
// The clock both kinds of buffer run on.
using System;
using System.Diagnostics;

namespace Microsoft.DirectX.DirectSound
{
	/// <summary>
	/// 経過時間からバイト数を数える時計。止めている間は進みません。
	/// </summary>
	internal class PcmClock
	{
		private readonly Stopwatch _watch = new Stopwatch();
		private readonly int _bytesPerSecond;
		private readonly int _blockAlign;
		private long _base;

		public PcmClock(WaveFormat format)
		{
			_bytesPerSecond = format.AverageBytesPerSecond;
			_blockAlign = Math.Max((int)format.BlockAlign, 1);
		}

		/// <summary>
		/// A buffer takes 8- or 16-bit PCM whose sizes agree, and whole blocks of it.
		/// </summary>
		public static void CheckBuffer(WaveFormat format, int bufferBytes)
		{
			if (format.FormatTag != WaveFormatTag.Pcm ||
				format.Channels <= 0 || format.SamplesPerSecond <= 0 ||
				(format.BitsPerSample != 8 && format.BitsPerSample != 16) ||
				format.BlockAlign != format.Channels * format.BitsPerSample / 8 ||
				format.AverageBytesPerSecond != format.SamplesPerSecond * format.BlockAlign)
			{
				throw new DirectSoundException("DSERR_BADFORMAT");
			}

			if (bufferBytes < format.BlockAlign || bufferBytes % format.BlockAlign != 0)
			{
				throw new DirectSoundException("DSERR_INVALIDPARAM: BufferBytes");
			}
		}

		public bool Running { get { return _watch.IsRunning; } }

		/// <summary>
		/// Bytes since the buffer was created, whole blocks only. e.g. 1.5 s at 176400 bytes/s
		/// is 264600.
		/// </summary>
		public long Position
		{
			get
			{
				long bytes = (long)(_watch.ElapsedTicks * (double)_bytesPerSecond / Stopwatch.Frequency);
				return _base + bytes / _blockAlign * _blockAlign;
			}
		}

		public void Start()
		{
			if (!_watch.IsRunning)
			{
				_watch.Reset();
				_watch.Start();
			}
		}

		public void Stop()
		{
			Stop(Position);
		}

		/// <summary>
		/// Stops with the position set to the given value, e.g. the end of a buffer that does
		/// not loop.
		/// </summary>
		public void Stop(long position)
		{
			if (_watch.IsRunning)
			{
				_watch.Reset();
				_base = position;
			}
		}

		/// <summary>
		/// e.g. 10 ms at 176400 bytes/s is 1764 bytes.
		/// </summary>
		public int BytesOf(int milliSeconds)
		{
			return (int)((long)_bytesPerSecond * milliSeconds / 1000) / _blockAlign * _blockAlign;
		}
	}
}
