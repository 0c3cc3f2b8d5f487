// Stand-in for Managed DirectX (Microsoft.DirectX.DirectSound.dll), which no package serves.
// A plain device: a playing SecondaryBuffer consumes its looping buffer at the format's real
// rate (play position = elapsed time x AverageBytesPerSecond) and, when the environment
// variable RADIKA_DSOUND_WAV names a file, writes what it played (after Volume) to that WAV
// file. A capturing CaptureBuffer fills its buffer at the real rate with a 440 Hz tone.
using System;
using System.Windows.Forms;

namespace Microsoft.DirectX.DirectSound
{
	/// <summary>
	/// 再生デバイス
	/// </summary>
	public class Device : IDisposable
	{
		public Device()
			: this(Guid.Empty)
		{
		}

		public Device(Guid driverGuid)
		{
			if (!DevicesCollection.Contains(driverGuid))
			{
				throw new DirectSoundException("DSERR_NODRIVER: " + driverGuid);
			}
		}

		public bool Disposed { get; private set; }

		public void SetCooperativeLevel(Control owner, CooperativeLevel level)
		{
			if (owner == null)
			{
				throw new ArgumentNullException("owner");
			}

			CheckDisposed();
		}

		internal void CheckDisposed()
		{
			if (Disposed)
			{
				throw new ObjectDisposedException("Device");
			}
		}

		public void Dispose()
		{
			Disposed = true;
		}
	}

	/// <summary>
	/// 録音デバイス
	/// </summary>
	public class Capture : IDisposable
	{
		public Capture()
			: this(Guid.Empty)
		{
		}

		public Capture(Guid driverGuid)
		{
			if (!CaptureDevicesCollection.Contains(driverGuid))
			{
				throw new DirectSoundException("DSERR_NODRIVER: " + driverGuid);
			}
		}

		public bool Disposed { get; private set; }

		internal void CheckDisposed()
		{
			if (Disposed)
			{
				throw new ObjectDisposedException("Capture");
			}
		}

		public void Dispose()
		{
			Disposed = true;
		}
	}
}
