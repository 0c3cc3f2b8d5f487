// Stand-in for Managed DirectX (Microsoft.DirectX.DirectSound.dll), which no package serves.
// A looping sound buffer played by a clock instead of a sound card.
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.DirectX.DirectSound
{
	/// <summary>
	/// セカンダリバッファ
	/// </summary>
	/// <remarks>
	/// While playing, the play cursor moves on by elapsed time x AverageBytesPerSecond and wraps
	/// at the end of the buffer (or stops there without Looping). The bytes it passes are what
	/// was played; they go to the WAV file of RADIKA_DSOUND_WAV, scaled by Volume. The write
	/// cursor is 10 ms ahead of the play cursor.
	/// </remarks>
	public class SecondaryBuffer : IDisposable
	{
		private const int _writeLeadMilliSecond = 10;

		private readonly object _guard = new object();
		private readonly BufferDescription _description;
		private readonly WaveFormat _format;
		private readonly byte[] _data;
		private readonly PcmClock _clock;
		private readonly WavRecorder _recorder;

		private bool _looping;
		private long _played;
		private int _volume;
		private readonly List<object> _effects = new List<object>();

		public SecondaryBuffer(BufferDescription description, Device parent)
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

			_description = description;
			_format = format;
			_data = new byte[description.BufferBytes];

			// A new buffer holds silence.
			if (format.BitsPerSample == 8)
			{
				for (int i = 0; i < _data.Length; i++)
				{
					_data[i] = 0x80;
				}
			}

			_clock = new PcmClock(format);
			_recorder = WavRecorder.Open(format);
		}

		public bool Disposed { get; private set; }

		#region Volume / Effects

		/// <summary>
		/// 音量 (1/100 dB, -10000 to 0)
		/// </summary>
		public int Volume
		{
			get
			{
				CheckControl(_description.ControlVolume, "ControlVolume");
				return _volume;
			}

			set
			{
				CheckControl(_description.ControlVolume, "ControlVolume");
				if (value < -10000 || value > 0)
				{
					throw new DirectSoundException("DSERR_INVALIDPARAM: Volume");
				}

				lock (_guard)
				{
					// The part played so far keeps the old volume.
					Advance();
					_volume = value;
				}
			}
		}

		public void SetEffects(EffectDescription[] effects)
		{
			CheckControl(_description.ControlEffects, "ControlEffects");

			lock (_guard)
			{
				if (_clock.Running)
				{
					throw new DirectSoundException("DSERR_INVALIDCALL: buffer is playing");
				}

				_effects.Clear();
				if (effects == null)
				{
					return;
				}

				foreach (var effect in effects)
				{
					if (effect.GuidEffectClass != DSoundHelper.StandardParamEqGuid)
					{
						_effects.Clear();
						throw new DirectSoundException("DSERR_FXUNAVAILABLE: " + effect.GuidEffectClass);
					}

					_effects.Add(new ParamEqEffect());
				}
			}
		}

		public object GetEffects(int index)
		{
			lock (_guard)
			{
				if (index < 0 || index >= _effects.Count)
				{
					throw new DirectSoundException("DSERR_OBJECTNOTFOUND: effect " + index);
				}

				return _effects[index];
			}
		}

		private void CheckControl(bool enabled, string name)
		{
			CheckDisposed();
			if (!enabled)
			{
				throw new DirectSoundException("DSERR_CONTROLUNAVAIL: " + name);
			}
		}

		#endregion

		#region Play

		public void Play(int priority, BufferPlayFlags flags)
		{
			CheckDisposed();
			lock (_guard)
			{
				_looping = (flags & BufferPlayFlags.Looping) != 0;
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

		public void GetCurrentPosition(out int currentPlayPosition, out int currentWritePosition)
		{
			CheckDisposed();
			lock (_guard)
			{
				Advance();
				currentPlayPosition = (int)(_played % _data.Length);

				// A stopped buffer has both cursors at the same place.
				int lead = _clock.Running ? Math.Min(_clock.BytesOf(_writeLeadMilliSecond), _data.Length - _format.BlockAlign) : 0;
				currentWritePosition = (currentPlayPosition + lead) % _data.Length;
			}
		}

		/// <summary>
		/// streamからnumberOfBytesバイトを、バッファのoffsetから書き込みます。末尾を越える分は先頭へ続きます。
		/// </summary>
		public void Write(int bufferStartingLocation, Stream data, int numberOfBytes, LockFlag flags)
		{
			CheckDisposed();
			if (data == null)
			{
				throw new ArgumentNullException("data");
			}

			if (bufferStartingLocation < 0 || bufferStartingLocation >= _data.Length ||
				numberOfBytes < 0 || numberOfBytes > _data.Length)
			{
				throw new DirectSoundException("DSERR_INVALIDPARAM: Write");
			}

			lock (_guard)
			{
				// Whatever the cursor passed before this write was played with the old data.
				Advance();

				int position = bufferStartingLocation;
				int remain = numberOfBytes;
				while (remain > 0)
				{
					int size = Math.Min(remain, _data.Length - position);
					int read = data.Read(_data, position, size);
					if (read <= 0)
					{
						throw new DirectSoundException("DSERR_INVALIDPARAM: stream ended");
					}

					position = (position + read) % _data.Length;
					remain -= read;
				}
			}
		}

		/// <summary>
		/// Moves the play cursor to the clock and records the bytes it passed.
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
				// Without Looping the buffer plays once and stops at its end.
				long end = (_played / _data.Length + 1) * _data.Length;
				if (target >= end)
				{
					target = end;
					Record(_played, target);
					_played = target;
					_clock.Stop(target);
					return;
				}
			}

			Record(_played, target);
			_played = target;
		}

		private void Record(long from, long to)
		{
			if (_recorder == null || to <= from)
			{
				return;
			}

			byte[] chunk = new byte[Math.Min(to - from, _data.Length)];
			for (long p = from; p < to; p += chunk.Length)
			{
				int size = (int)Math.Min(chunk.Length, to - p);
				int start = (int)(p % _data.Length);
				int first = Math.Min(size, _data.Length - start);
				Array.Copy(_data, start, chunk, 0, first);
				if (size > first)
				{
					Array.Copy(_data, 0, chunk, first, size - first);
				}

				ApplyEffects(chunk, size);
				ApplyVolume(chunk, size);
				_recorder.Write(chunk, 0, size);
			}
		}

		/// <summary>
		/// Runs the played bytes through the effects in order, as DirectSound does before the
		/// volume.
		/// </summary>
		private void ApplyEffects(byte[] buffer, int size)
		{
			if (_effects.Count == 0)
			{
				return;
			}

			bool eight = _format.BitsPerSample == 8;
			int count = eight ? size : size / 2;
			double[] samples = new double[count];
			for (int i = 0; i < count; i++)
			{
				samples[i] = eight ? buffer[i] - 0x80 : BitConverter.ToInt16(buffer, i * 2);
			}

			foreach (ParamEqEffect effect in _effects)
			{
				effect.Process(samples, count, _format.Channels, _format.SamplesPerSecond);
			}

			for (int i = 0; i < count; i++)
			{
				if (eight)
				{
					buffer[i] = (byte)(Math.Max(-128, Math.Min(127, Math.Round(samples[i]))) + 0x80);
				}
				else
				{
					short sample = (short)Math.Max(short.MinValue, Math.Min(short.MaxValue, Math.Round(samples[i])));
					buffer[i * 2] = (byte)sample;
					buffer[i * 2 + 1] = (byte)(sample >> 8);
				}
			}
		}

		private void ApplyVolume(byte[] buffer, int size)
		{
			if (_volume == 0)
			{
				return;
			}

			// Hundredths of a dB, e.g. -602 gives 0.5. -10000 is silence.
			double gain = _volume <= -10000 ? 0.0 : Math.Pow(10.0, _volume / 2000.0);

			if (_format.BitsPerSample == 8)
			{
				for (int i = 0; i < size; i++)
				{
					buffer[i] = (byte)(Math.Round((buffer[i] - 0x80) * gain) + 0x80);
				}
			}
			else
			{
				for (int i = 0; i + 1 < size; i += 2)
				{
					short sample = (short)Math.Round(BitConverter.ToInt16(buffer, i) * gain);
					buffer[i] = (byte)sample;
					buffer[i + 1] = (byte)(sample >> 8);
				}
			}
		}

		#endregion

		private void CheckDisposed()
		{
			if (Disposed)
			{
				throw new ObjectDisposedException("SecondaryBuffer");
			}
		}

		public void Dispose()
		{
			lock (_guard)
			{
				if (Disposed)
				{
					return;
				}

				Advance();
				_clock.Stop();
				Disposed = true;

				if (_recorder != null)
				{
					_recorder.Close();
				}
			}
		}
	}
}
