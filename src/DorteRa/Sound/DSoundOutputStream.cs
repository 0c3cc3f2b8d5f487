/*
 * Implements the output stream on DirectSound. Initialize opens the default device or one chosen
 * by GUID, creates a secondary buffer sized to BufferSize, tries to attach an eight-band
 * parametric equalizer, and then starts the worker thread. GetWriteSize turns the device's
 * wrapping play and write cursors into cumulative byte counts. WriteBuffer copies data into the
 * circular device buffer and splits each write at the buffer end. DirectSound
 * ApplicationExceptions are rethrown as IOException, which ends the worker loop when they occur
 * there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.DirectX.DirectSound;

namespace DorteRa.Sound
{
	/// <summary>
	/// DirectSound出力ストリーム
	/// </summary>
	public class DSoundOutputStream : BaseSoundOutputStream
	{
		/// <summary>
		/// When true, Volume from 0 to 1 is converted to decibels; when false, it is mapped
		/// linearly onto DirectSound's range of -10000 to 0.
		/// </summary>
		private bool _volumeLinearSetting = true;

		#region DirectSound

		private Device _device = null;
		private SecondaryBuffer _buffer = null;
		private ParamEqEffect[] _paramEqEffect = null;

		#endregion

		#region Prop

		/// <summary>
		/// Volumeを線形変化させる (7.1以下のサラウンド(chマスク)を使用している場合は非推奨)
		/// </summary>
		public bool VolumeLinearSetting
		{
			get { return _volumeLinearSetting; }
			set
			{
				if (_volumeLinearSetting != value)
				{
					_volumeLinearSetting = value;

					// Applies the current Volume again at once using the new mapping.
					UpdateVolumeCore(Volume);
				}
			}
		}

		/// <summary>
		/// Both are cumulative byte counts kept by GetWriteSize and WriteBuffer, not offsets inside
		/// the circular buffer.
		/// </summary>
		protected override long PlayPosition { get { return _totalPlayPosition; } }
		protected override long WriteSize { get { return _nextWritePos; } }

		public override int[] EqualizerParams
		{
			get
			{
				// デバイスが生成されていない時はイコライザ無し
				if (_paramEqEffect == null)
				{
					// The array is null when equalizer setup failed in Initialize; returning an
					// empty array makes EnableEqualizer false.
					return new int[0];
				}

				lock (Device_Guard)
				{
					List<int> gain = new List<int>();

					foreach (var x in _paramEqEffect)
					{
						// Each band's gain is truncated to int.
						gain.Add((int)x.AllParameters.Gain);
					}

					return gain.ToArray();
				}
			}

			set
			{
				// イコライザが無い場合は何もしない
				if (_paramEqEffect == null)
				{
					return;
				}

				if(value == null)
				{
					return;
				}

				lock (Device_Guard)
				{
					// 指定された値で初期化
					for (int i = 0; i < value.Length && i < _paramEqEffect.Length; i++)
					{
						// Values beyond the number of bands, or bands beyond the values given, are
						// left alone. A value outside GainMin to GainMax throws, and any bands set
						// before it keep their new gains.
						if (value[i] > ParamEqEffect.GainMax)
						{
							throw new ArgumentOutOfRangeException("EqualizerParams");
						}

						if (value[i] < ParamEqEffect.GainMin)
						{
							throw new ArgumentOutOfRangeException("EqualizerParams");
						}

						// Keeps the band's centre frequency and resets its bandwidth to 12 along
						// with the new gain.
						_paramEqEffect[i].AllParameters = new EffectsParamEq()
						{
							Center = _paramEqEffect[i].AllParameters.Center,
							Bandwidth = 12,
							Gain = value[i],
						};
					}
				}
			}
		}
		#endregion

		public static DeviceItem[] DeviceItems
		{
			get
			{
				// A failure to create DevicesCollection is swallowed, so the result is then an
				// empty array.
				DevicesCollection collection = null;

				try
				{
					collection = new DevicesCollection();
				}
				catch (ApplicationException)
				{

				}

				List<DeviceItem> di = new List<DeviceItem>();

				if (collection != null)
				{
					foreach (DeviceInformation device in collection)
					{
						// Entries with an empty driver GUID are skipped; ID is the GUID string
						// that the driverGuid constructors accept.
						Guid guid = device.DriverGuid;

						// GUIDが空のデバイスは除外する
						if (!Guid.Empty.Equals(guid))
						{
							di.Add(new DeviceItem()
							{
								Name = device.Description,
								ID = device.DriverGuid.ToString(),
							});
						}
					}
				}

				return di.ToArray();
			}
		}

		#region Constructor

		/// <summary>
		/// 基本クラスを生成します。
		/// </summary>
		/// <param name="samplesPerSecond"></param>
		/// <param name="bit"></param>
		/// <param name="channel"></param>
		public DSoundOutputStream(int samplesPerSecond, short bit, short channel) : base(samplesPerSecond, bit, channel)
		{
			Initialize(null);
		}

		public DSoundOutputStream(int samplesPerSecond, short bit, short channel, int bufferMilliSecond) : base(samplesPerSecond, bit, channel, bufferMilliSecond)
		{
			Initialize(null);
		}

		public DSoundOutputStream(string driverGuid, int samplesPerSecond, short bit, short channel) : base(samplesPerSecond, bit, channel)
		{
			Initialize(driverGuid);
		}

		/// <summary>
		/// 基本クラスを生成します。
		/// </summary>
		/// <param name="samplesPerSecond"></param>
		/// <param name="bit"></param>
		/// <param name="channel"></param>
		/// <param name="bufferMilliSecond"></param>
		public DSoundOutputStream(string driverGuid, int samplesPerSecond, short bit, short channel, int bufferMilliSecond) : base(samplesPerSecond, bit, channel, bufferMilliSecond)
		{
			Initialize(driverGuid);
		}

		private void Initialize(string driverGuid)
		{
			try
			{
				Guid guid = Guid.Empty;

				// A null or empty driverGuid selects the default device, and a malformed one is
				// rethrown as IOException.
				if (!string.IsNullOrEmpty(driverGuid))
				{
					try
					{
						guid = new Guid(driverGuid);
					}
					catch (Exception e)
					{
						throw new IOException("new Guid(driverGuid)", e);
					}
				}

				_device = guid.Equals(Guid.Empty) ?
					new Device() : new Device(guid);

				// A freshly created Button supplies the window handle that DirectSound needs for
				// the cooperative level.
				_device.SetCooperativeLevel(
					new System.Windows.Forms.Button(),
					CooperativeLevel.Priority);

				BufferDescription bufferDescription = new BufferDescription();
				{
					bufferDescription.Format = new WaveFormat
					{
						FormatTag = WaveFormatTag.Pcm,
						Channels = Channels,
						SamplesPerSecond = Samplerate,
						BitsPerSample = Bit,
						BlockAlign = BlockAlign,
						AverageBytesPerSecond = AverageBytesPerSecond
					};

					// The device buffer is sized to BufferSize, which GetWriteSize and WriteBuffer
					// use as its wrap length.
					bufferDescription.BufferBytes = BufferSize;
					bufferDescription.ControlPositionNotify = true;
					bufferDescription.GlobalFocus = true;
					// ControlEffects is required for SetEffects below, and ControlVolume for
					// setting Volume in UpdateVolumeCore.
					bufferDescription.ControlEffects = true;
					bufferDescription.ControlVolume = true;
				}

				_buffer = new SecondaryBuffer(bufferDescription, _device);
			}
			catch (ApplicationException e)
			{

				throw new IOException("new Microsoft.DirectX.DirectSound.SecondaryBuffer", e);
			}

			// EQは失敗しても構わないように対策
			try
			{

				// EQを有効化する
				_buffer.SetEffects(
					new EffectDescription[]
					{
						new EffectDescription(){GuidEffectClass = DSoundHelper.StandardParamEqGuid},
						new EffectDescription(){GuidEffectClass = DSoundHelper.StandardParamEqGuid},
						new EffectDescription(){GuidEffectClass = DSoundHelper.StandardParamEqGuid},
						new EffectDescription(){GuidEffectClass = DSoundHelper.StandardParamEqGuid},
						new EffectDescription(){GuidEffectClass = DSoundHelper.StandardParamEqGuid},
						new EffectDescription(){GuidEffectClass = DSoundHelper.StandardParamEqGuid},
						new EffectDescription(){GuidEffectClass = DSoundHelper.StandardParamEqGuid},
						new EffectDescription(){GuidEffectClass = DSoundHelper.StandardParamEqGuid},
					}
				);

				// EQのインスタンスを生成する
				_paramEqEffect = new ParamEqEffect[]
				{
					CreateEqualizer(0, 125, 0),
					CreateEqualizer(1, 250, 0),
					CreateEqualizer(2, 500, 0),
					CreateEqualizer(3, 1000, 0),
					CreateEqualizer(4, 2000, 0),
					CreateEqualizer(5, 4000, 0),
					CreateEqualizer(6, 8000, 0),
					CreateEqualizer(7, 16000, 0),
				};
			}
			catch(ApplicationException)
			{
				
			}
			
			// Also reached when equalizer setup threw an ApplicationException; _paramEqEffect then
			// stays null and EqualizerParams returns an empty array.
			StartThread();
		}

		private ParamEqEffect CreateEqualizer(int index, int center, int gain)
		{
			// The effect index follows the order given to SetEffects, so index 0 is the 125 Hz
			// band and index 7 is the 16000 Hz band.
			ParamEqEffect pme = _buffer.GetEffects(index) as ParamEqEffect;

			if(pme == null)
			{
				throw new IOException("_buffer.GetEffects");
			}

			// EQを初期化して出力する
			pme.AllParameters = new EffectsParamEq()
			{
				Center = center,
				Bandwidth = 12,
				Gain = gain,
			};

			return pme;
		}

		#endregion

		#region Dispose

		protected override void Dispose(bool disposing)
		{
			// Base disposal stops playback and joins the worker first, so the buffer and device
			// are released only after the thread has stopped using them.
			base.Dispose(disposing);

			if (disposing)
			{
				if (_buffer != null && !_buffer.Disposed)
				{
					_buffer.Dispose();
				}

				if (_device != null && !_device.Disposed)
				{
					_device.Dispose();
				}
			}
		}

		#endregion

		#region StartStop

		protected override void StartCore()
		{
			try
			{
				// Looping play makes the device cycle through the buffer, which GetWriteSize
				// relies on when it adds BufferSize to a cursor that wrapped.
				_buffer.Play(0, BufferPlayFlags.Looping);
			}
			catch (ApplicationException e)
			{

				throw new IOException("Microsoft.DirectX.DirectSound.Buffer.Play", e);
			}
		}

		protected override void StopCore()
		{
			try
			{
				_buffer.Stop();
			}
			catch (ApplicationException e)
			{

				throw new IOException("Microsoft.DirectX.DirectSound.Buffer.Stop", e);
			}
		}

		#endregion

		#region ThreadJob

		protected override void UpdateVolumeCore(double volume)
		{
			try
			{
				// In the linear branch below, 0.5 gives -10000 + 5000 = -5000.
				if (VolumeLinearSetting)
				{
					// 線形空間で変化させるため、Logで作ったVolumeに変換する
					int logRate = (int)(20 * Math.Log10(volume) * 100.0);
					if (logRate < -10000) { logRate = -10000; }

					_buffer.Volume = logRate;
				}
				else
				{
					// DirectSoundが入出力に使っているLogscaleに合った値を書き込む
					_buffer.Volume = (int)(-10000 + 10000 * volume);
				}
			}
			catch (ApplicationException e)
			{

				throw new IOException("音量を設定出来ませんでした。", e);
			}
		}

		// DirectSound用の二重バッファを使って書き込み位置を算出する
		private long _nextWritePos = 0; // 書き込み済みの累計サイズ
		/// <summary>
		/// These totals add up cursor movement across wraps, while the _last fields hold the raw
		/// cursors from the previous poll.
		/// </summary>
		private long _totalPlayPosition = 0; // += 前回と現在のplayPos長
		private long _totalWritePosition = 0; // += 前回と現在のwritePos長
		private int _lastPlayPosition = 0;
		private int _lastWritePosition = 0;

		protected override int GetWriteSize()
		{
			try
			{
				int play, write;
				_buffer.GetCurrentPosition(out play, out write);

				// 位置の更新
				int diffPlayPosition = play - _lastPlayPosition;
				// A cursor lower than last time has wrapped: with BufferSize 1000, a last play
				// position of 900 and a new one of 100 give -800 + 1000 = 200 bytes played. This
				// assumes less than one buffer length passes between polls.
				if (diffPlayPosition < 0) { diffPlayPosition += BufferSize; }
				int diffWritePosition = write - _lastWritePosition;
				if (diffWritePosition < 0) { diffWritePosition += BufferSize; }

				_totalPlayPosition += diffPlayPosition;
				_totalWritePosition += diffWritePosition;

				_lastPlayPosition = play;
				_lastWritePosition = write;

				// Free space runs up to one buffer ahead of the bytes played: 5000 played,
				// BufferSize 1000 and 5598 written give 402, which rounds down to 400 for a 4-byte
				// BlockAlign.
				int writable = (int)(_totalPlayPosition + BufferSize - _nextWritePos);

				// サンプリング情報の途中から読む行為は禁止
				return writable = writable / BlockAlign * BlockAlign;
			}
			catch (ApplicationException e)
			{
				throw new IOException("Microsoft.DirectX.DirectSound.Buffer.GetCurrentPosition", e);
			}
		}

		protected override void WriteBuffer(byte[] buff, int readSize)
		{
			// Converts the cumulative write count into an offset within the circular buffer.
			int nextWritePosition = (int)(Math.Abs(_nextWritePos) % BufferSize);
			int writeSize = readSize;

			// 二重バッファに書き込み
			try
			{
				// バッファに転送開始
				MemoryStream stream = new MemoryStream(buff);
				while (writeSize > 0)
				{
					int writing = writeSize;
					// Splits the write at the buffer end: at offset 900, 300 bytes with BufferSize
					// 1000 go 100 to offset 900 and then 200 to offset 0, both read in turn from
					// the same MemoryStream.
					writing = nextWritePosition + writing < BufferSize ?
						writing : BufferSize - nextWritePosition;

					_buffer.Write(nextWritePosition, stream, writing, LockFlag.None);
					nextWritePosition = (nextWritePosition + writing) % BufferSize;
					writeSize -= writing;
				}

				// ここまで成功して初めて書き込み予定としてマークする
				_nextWritePos += readSize;
			}
			catch (ApplicationException e)
			{

				throw new IOException("Microsoft.DirectX.DirectSound.Buffer.Write", e);
			}
		}

		#endregion

		/// <summary>
		/// Throws if the default DirectSound device cannot be created; otherwise the device is
		/// disposed at once.
		/// </summary>
		public static void DirectXTest()
		{
			// 既定のデバイスが生成できるか確認する
			using (Device dv = new Device())
			{
			}
		}
	}
}
