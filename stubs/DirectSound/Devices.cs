// Stand-in for Managed DirectX (Microsoft.DirectX.DirectSound.dll), which no package serves.
// The machine has one playback and one capture device, each also listed as the primary driver
// with an empty GUID, as DirectSound lists them.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.DirectX.DirectSound
{
	/// <summary>
	/// DSoundで列挙されるデバイスの情報
	/// </summary>
	public struct DeviceInformation
	{
		public Guid DriverGuid { get; set; }
		public string Description { get; set; }
	}

	/// <summary>
	/// 再生デバイスの一覧
	/// </summary>
	public class DevicesCollection : IEnumerable
	{
		/// <summary>
		/// The stand-in playback device.
		/// </summary>
		internal static readonly Guid StandInDeviceGuid = new Guid("6B2E5C01-7A34-4F0E-9C1D-52414449504C");

		private readonly List<DeviceInformation> _items = new List<DeviceInformation>
		{
			new DeviceInformation { DriverGuid = Guid.Empty, Description = "Primary Sound Driver" },
			new DeviceInformation { DriverGuid = StandInDeviceGuid, Description = "Stand-in Sound Device" },
		};

		public IEnumerator GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		internal static bool Contains(Guid guid)
		{
			return guid == Guid.Empty || guid == StandInDeviceGuid;
		}
	}

	/// <summary>
	/// 録音デバイスの一覧
	/// </summary>
	public class CaptureDevicesCollection : IEnumerable
	{
		/// <summary>
		/// The stand-in capture device.
		/// </summary>
		internal static readonly Guid StandInCaptureGuid = new Guid("6B2E5C02-7A34-4F0E-9C1D-52414449434E");

		private readonly List<DeviceInformation> _items = new List<DeviceInformation>
		{
			new DeviceInformation { DriverGuid = Guid.Empty, Description = "Primary Sound Capture Driver" },
			new DeviceInformation { DriverGuid = StandInCaptureGuid, Description = "Stand-in Tone Capture Device" },
		};

		public IEnumerator GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		internal static bool Contains(Guid guid)
		{
			return guid == Guid.Empty || guid == StandInCaptureGuid;
		}
	}
}
