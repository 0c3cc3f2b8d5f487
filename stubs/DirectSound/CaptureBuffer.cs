// Stand-in for Managed DirectX (Microsoft.DirectX.DirectSound.dll), which no package serves.
// A looping capture buffer filled by a clock with a generated tone instead of a sound card.
using System;

namespace Microsoft.DirectX.DirectSound
{
	/// <summary>
	/// キャプチャバッファ
	/// </summary>
	/// <remarks>
	/// While capturing, the buffer fills at the format's real rate with a 440 Hz sine at a
	/// quarter of full scale, the same on every channel. The read cursor is where captured data
	/// ends; the capture cursor is 10 ms ahead of it.
	/// </remarks>
	public class CaptureBuffer : IDisposable
	{
		private const double _toneHz = 440.0;
		private const double _toneAmplitude = 0.25;
		private const int _captureLeadMilliSecond = 10;

		private readonly object _guard = new object();
		private readonly WaveFormat _format;
		private readonly byte[] _data;
		private readonly PcmClock _clock;

		private bool _looping;
		private long _captured;

		public CaptureBuffer(CaptureBufferDescription description, Capture parent)
		{
			if (description == null)
			{
				throw new ArgumentNullException("description");
			}

			if (parent == null)
			{
				throw new ArgumentNullException("parent");
			}

			parent.CheckDisposed();

			WaveFormat format = description.Format;
			PcmClock.CheckBuffer(format, description.BufferBytes);

			_format = format;
			_data = new byte[description.BufferBytes];
			_clock = new PcmClock(format);
		}

		public bool Disposed { get; private set; }

		public void Start(bool looping)
		{
			CheckDisposed();
			lock (_guard)
			{
				_looping = looping;
				_clock.Start();
			}
		}

		public void Stop()
		{
			CheckDisposed();
			lock (_guard)
			{
				Advance();
				_clock.Stop();
			}
		}

		public void GetCurrentPosition(out int capturePosition, out int readPosition)
		{
			CheckDisposed();
			lock (_guard)
			{
				Advance();
				readPosition = (int)(_captured % _data.Length);

				int lead = _clock.Running ? Math.Min(_clock.BytesOf(_captureLeadMilliSecond), _data.Length - _format.BlockAlign) : 0;
				capturePosition = (readPosition + lead) % _data.Length;
			}
		}

		/// <summary>
		/// バッファのoffsetから読み出します。returnedDataTypeはbyte、ranksは読み出すバイト数を1つ。末尾を越える分は先頭から続けます。
		/// </summary>
		public object Read(int bufferStartingLocation, Type returnedDataType, LockFlag flag, params int[] ranks)
		{
			CheckDisposed();
			if (returnedDataType != typeof(byte) || ranks == null || ranks.Length != 1)
			{
				throw new DirectSoundException("DSERR_INVALIDPARAM: Read supports one rank of byte");
			}

			int size = ranks[0];
			if (bufferStartingLocation < 0 || bufferStartingLocation >= _data.Length || size < 0 || size > _data.Length)
			{
				throw new DirectSoundException("DSERR_INVALIDPARAM: Read");
			}

			lock (_guard)
			{
				Advance();

				byte[] result = new byte[size];
				int first = Math.Min(size, _data.Length - bufferStartingLocation);
				Array.Copy(_data, bufferStartingLocation, result, 0, first);
				if (size > first)
				{
					Array.Copy(_data, 0, result, first, size - first);
				}
				return result;
			}
		}

		/// <summary>
		/// Fills the buffer with the tone up to the clock.
		/// </summary>
		private void Advance()
		{
			if (!_clock.Running)
			{
				return;
			}

			long target = _clock.Position;

			if (!_looping)
			{
				// Without looping, capture stops at the end of the buffer.
				long end = (_captured / _data.Length + 1) * _data.Length;
				if (target >= end)
				{
					target = end;
					_clock.Stop(target);
				}
			}

			// Only the last lap can still be in the buffer.
			long from = Math.Max(_captured, target - _data.Length);
			int blockAlign = _format.BlockAlign;
			int bytesPerSample = _format.BitsPerSample / 8;

			for (long p = from; p < target; p += blockAlign)
			{
				long frame = p / blockAlign;
				double value = _toneAmplitude * Math.Sin(2.0 * Math.PI * _toneHz * frame / _format.SamplesPerSecond);
				int offset = (int)(p % _data.Length);

				for (int ch = 0; ch < _format.Channels; ch++)
				{
					int o = offset + ch * bytesPerSample;
					if (bytesPerSample == 1)
					{
						_data[o] = (byte)(0x80 + (int)Math.Round(value * 127));
					}
					else
					{
						short s = (short)Math.Round(value * 32767);
						_data[o] = (byte)s;
						_data[o + 1] = (byte)(s >> 8);
					}
				}
			}

			_captured = target;
		}

		private void CheckDisposed()
		{
			if (Disposed)
			{
				throw new ObjectDisposedException("CaptureBuffer");
			}
		}

		public void Dispose()
		{
			lock (_guard)
			{
				_clock.Stop();
				Disposed = true;
			}
		}
	}
}
