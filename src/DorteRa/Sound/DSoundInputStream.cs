using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Microsoft.DirectX.DirectSound;

namespace DorteRa.Sound
{
	/// <summary>
	/// DirectSound入力ストリーム
	/// </summary>
	/// <remarks>
	/// The capture buffer loops over the same size as the ring buffer. About every 10 ms the
	/// worker copies what was captured between the last read and the read cursor.
	/// </remarks>
	public class DSoundInputStream : BaseSoundInputStream
	{
		private const int _pollMilliSecond = 10;

		private Capture _device = null;
		private CaptureBuffer _buffer = null;

		/// <summary>
		/// Never set; WaitBuffer waits on it only for its timeout.
		/// </summary>
		private ManualResetEvent _poll = new ManualResetEvent(false);

		private int _nextReadPosition = 0;

		/// <summary>
		/// 録音デバイス一覧。IDはドライバのGUID。
		/// </summary>
		public static DeviceItem[] DeviceItems
		{
			get
			{
				CaptureDevicesCollection collection = null;

				try
				{
					// A failure to enumerate gives an empty list rather than an exception.
					collection = new CaptureDevicesCollection();
				}
				catch (ApplicationException)
				{
				}

				List<DeviceItem> di = new List<DeviceItem>();

				if (collection != null)
				{
					foreach (DeviceInformation device in collection)
					{
						// GUIDが空のデバイス(プライマリ)は除外する
						if (!Guid.Empty.Equals(device.DriverGuid))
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

		/// <summary>
		/// 指定したデバイスと形式で入力ストリームを作成します。
		/// </summary>
		/// <param name="driverGuid">デバイスのGUID。null又は空なら既定のデバイス。</param>
		public DSoundInputStream(string driverGuid, int samplesPerSecond, short bit, short channel)
			: base(samplesPerSecond, bit, channel)
		{
			try
			{
				Guid guid = Guid.Empty;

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
					new Capture() : new Capture(guid);

				CaptureBufferDescription description = new CaptureBufferDescription();
				description.Format = new WaveFormat
				{
					FormatTag = WaveFormatTag.Pcm,
					Channels = Channels,
					SamplesPerSecond = Samplerate,
					BitsPerSample = Bit,
					BlockAlign = BlockAlign,
					AverageBytesPerSecond = AverageBytesPerSecond
				};
				description.BufferBytes = BufferSize;

				_buffer = new CaptureBuffer(description, _device);
			}
			catch (ApplicationException e)
			{
				DisposeDevice();
				throw new IOException("new Microsoft.DirectX.DirectSound.CaptureBuffer", e);
			}
			catch
			{
				DisposeDevice();
				throw;
			}

			StartThread();
		}

		/// <summary>
		/// データが読めるまで待ってから読み出します。
		/// </summary>
		/// <returns>読み出したバイト数。cancelがシグナル状態になったか、破棄されたときは-1。</returns>
		public int Read(byte[] buffer, int offset, int count, WaitHandle cancel)
		{
			int? read = WaitRead(buffer, offset, count, cancel);
			return read.HasValue ? read.Value : -1;
		}

		protected override void Dispose(bool disposing)
		{
			// The base Dispose stops capture and joins the worker before the buffer goes.
			base.Dispose(disposing);

			if (disposing)
			{
				DisposeDevice();
			}
		}

		private void DisposeDevice()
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

		protected override void StartCore()
		{
			try
			{
				_buffer.Start(true);
			}
			catch (ApplicationException e)
			{
				throw new IOException("Microsoft.DirectX.DirectSound.CaptureBuffer.Start", e);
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
				throw new IOException("Microsoft.DirectX.DirectSound.CaptureBuffer.Stop", e);
			}
		}

		protected override bool WaitBuffer()
		{
			return Wait(_poll, _pollMilliSecond);
		}

		protected override byte[] ReadBuffer()
		{
			try
			{
				int capture, read;
				_buffer.GetCurrentPosition(out capture, out read);

				// Everything up to the read cursor is safe to copy, e.g. last 7000, now 1000,
				// size 8000 gives 2000 bytes.
				int size = read - _nextReadPosition;
				if (size < 0)
				{
					size += BufferSize;
				}

				size = size / BlockAlign * BlockAlign;
				if (size == 0)
				{
					return new byte[0];
				}

				byte[] data = (byte[])_buffer.Read(_nextReadPosition, typeof(byte), LockFlag.None, size);
				_nextReadPosition = (_nextReadPosition + size) % BufferSize;
				return data;
			}
			catch (ApplicationException e)
			{
				throw new IOException("Microsoft.DirectX.DirectSound.CaptureBuffer.Read", e);
			}
		}
	}
}
