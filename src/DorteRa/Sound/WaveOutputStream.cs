using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using DorteRa.Sound.WSAPI;

namespace DorteRa.Sound
{
	/// <summary>
	/// waveOut (winmm) 出力ストリーム
	/// </summary>
	/// <remarks>
	/// The device buffer is split into a few headers used in turn. A header is free again once
	/// the device has played it and taken it out of its queue. The device stays paused until
	/// Start, so data queued before that is not heard early.
	/// </remarks>
	public class WaveOutputStream : BaseSoundOutputStream
	{
		private const int _headerCount = 8;

		private IntPtr _handle = IntPtr.Zero;
		private List<WaveHader> _headers = new List<WaveHader>();
		private int _nextHeader;
		private int _segmentSize;
		private long _writeSize;

		/// <summary>
		/// 出力デバイス一覧。IDはデバイス番号。
		/// </summary>
		public static DeviceItem[] DeviceItems
		{
			get
			{
				List<DeviceItem> items = new List<DeviceItem>();

				try
				{
					uint count = WAVE.WAVELib.waveOutGetNumDevs();
					for (uint i = 0; i < count; i++)
					{
						WAVE.WAVEOUTCAPS caps = new WAVE.WAVEOUTCAPS();
						var ret = WAVE.WAVELib.waveOutGetDevCaps(new UIntPtr(i), ref caps, (uint)Marshal.SizeOf(typeof(WAVE.WAVEOUTCAPS)));

						// A device that does not answer is left out.
						if (ret == WAVE.MMRESULT.NOERROR)
						{
							items.Add(new DeviceItem()
							{
								Name = caps.szPname,
								ID = i.ToString(),
							});
						}
					}
				}
				catch (DllNotFoundException)
				{
					// Without winmm there are no devices, as DSoundOutputStream lists none when
					// enumeration fails.
				}

				return items.ToArray();
			}
		}

		#region Constructor

		public WaveOutputStream(int samplesPerSecond, short bit, short channel) : base(samplesPerSecond, bit, channel)
		{
			Initialize(null);
		}

		public WaveOutputStream(int samplesPerSecond, short bit, short channel, int bufferMilliSecond) : base(samplesPerSecond, bit, channel, bufferMilliSecond)
		{
			Initialize(null);
		}

		public WaveOutputStream(string deviceID, int samplesPerSecond, short bit, short channel) : base(samplesPerSecond, bit, channel)
		{
			Initialize(deviceID);
		}

		public WaveOutputStream(string deviceID, int samplesPerSecond, short bit, short channel, int bufferMilliSecond) : base(samplesPerSecond, bit, channel, bufferMilliSecond)
		{
			Initialize(deviceID);
		}

		private void Initialize(string deviceID)
		{
			// A null or empty ID selects the default device.
			uint device = WAVE.WAVE_MAPPER;
			if (!string.IsNullOrEmpty(deviceID))
			{
				if (!uint.TryParse(deviceID, out device))
				{
					throw new IOException("デバイスIDが不正です。 " + deviceID);
				}
			}

			WaveFormatEx format = WaveFormatEx.Create(Samplerate, Bit, Channels);

			try
			{
				var ret = WAVE.WAVELib.waveOutOpen(out _handle, device, ref format, IntPtr.Zero, IntPtr.Zero, WAVE.CALLBACK_NULL);
				if (ret != WAVE.MMRESULT.NOERROR)
				{
					_handle = IntPtr.Zero;
					throw new IOException("waveOutOpen " + ret);
				}

				// Nothing plays until Start.
				ret = WAVE.WAVELib.waveOutPause(_handle);
				if (ret != WAVE.MMRESULT.NOERROR)
				{
					throw new IOException("waveOutPause " + ret);
				}

				// e.g. 705600 bytes in 8 headers of 88200 bytes.
				_segmentSize = BufferSize / _headerCount / BlockAlign * BlockAlign;
				if (_segmentSize < BlockAlign)
				{
					_segmentSize = BlockAlign;
				}

				for (int i = 0; i < _headerCount; i++)
				{
					_headers.Add(new WaveHader(_handle, _segmentSize));
				}
			}
			catch (DllNotFoundException e)
			{
				CloseDevice();
				throw new IOException("winmmが読み込めませんでした。", e);
			}
			catch
			{
				CloseDevice();
				throw;
			}

			StartThread();
		}

		#endregion

		#region Dispose

		protected override void Dispose(bool disposing)
		{
			// The base Dispose joins the worker first, so no header is written afterwards.
			base.Dispose(disposing);

			if (disposing)
			{
				CloseDevice();
			}
		}

		private void CloseDevice()
		{
			if (_handle != IntPtr.Zero)
			{
				// Reset returns every queued header, so they can be unprepared.
				WAVE.WAVELib.waveOutReset(_handle);
			}

			foreach (var h in _headers)
			{
				h.Dispose();
			}
			_headers.Clear();

			if (_handle != IntPtr.Zero)
			{
				WAVE.WAVELib.waveOutClose(_handle);
				_handle = IntPtr.Zero;
			}
		}

		#endregion

		#region StartStop

		protected override void StartCore()
		{
			var ret = WAVE.WAVELib.waveOutRestart(_handle);
			if (ret != WAVE.MMRESULT.NOERROR)
			{
				throw new IOException("waveOutRestart " + ret);
			}
		}

		protected override void StopCore()
		{
			var ret = WAVE.WAVELib.waveOutPause(_handle);
			if (ret != WAVE.MMRESULT.NOERROR)
			{
				throw new IOException("waveOutPause " + ret);
			}
		}

		#endregion

		#region ThreadJob

		protected override long WriteSize { get { return _writeSize; } }

		/// <summary>
		/// The start of the oldest block still queued is what plays now. With nothing queued,
		/// everything written has been played.
		/// </summary>
		protected override long PlayPosition
		{
			get
			{
				long pos = _writeSize;
				foreach (var h in _headers)
				{
					if (h.IsInQueue && h.Position < pos)
					{
						pos = h.Position;
					}
				}
				return pos;
			}
		}

		protected override int GetWriteSize()
		{
			// Headers are used in turn, so only the free ones from the next one on count.
			int free = 0;
			for (int i = 0; i < _headers.Count; i++)
			{
				if (_headers[(_nextHeader + i) % _headers.Count].IsInQueue)
				{
					break;
				}
				free++;
			}

			return free * _segmentSize;
		}

		protected override void WriteBuffer(byte[] buff, int readSize)
		{
			int offset = 0;
			while (readSize - offset >= _segmentSize)
			{
				var header = _headers[_nextHeader];
				header.Position = _writeSize;
				header.WriteBuffer(buff, offset, _segmentSize);

				_writeSize += _segmentSize;
				offset += _segmentSize;
				_nextHeader = (_nextHeader + 1) % _headers.Count;
			}
		}

		protected override void UpdateVolumeCore(double volume)
		{
			// The low word is the left channel and the high word the right, 0 to 0xFFFF each.
			uint v = (uint)(0xFFFF * volume);
			var ret = WAVE.WAVELib.waveOutSetVolume(_handle, v | (v << 16));
			if (ret != WAVE.MMRESULT.NOERROR)
			{
				throw new IOException("音量を設定出来ませんでした。 " + ret);
			}
		}

		#endregion
	}
}
