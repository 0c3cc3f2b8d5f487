// Stand-in for the Windows HID API (SetupDi enumeration, HidD_GetAttributes, HidD_SetFeature,
// HidD_GetFeature, WriteFile/ReadFile on the device path), which is absent here. Each asked-for
// (vendor, product, version) has one plain device that records every report it is sent and
// answers reads like a radio tuner: it keeps the last 16-bit frequency value it was sent and
// reports it back with a fixed strong signal.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace HID
{
	/// <summary>
	/// A report sent to a device.
	/// </summary>
	public class HidReport
	{
		public string Path { get; set; }
		/// <summary>
		/// true for SetFeature, false for an output report (WriteFile)
		/// </summary>
		public bool Feature { get; set; }
		public byte[] Data { get; set; }
	}

	/// <summary>
	/// The devices present.
	/// </summary>
	public static class HidDeviceList
	{
		private static readonly List<HidReport> _reports = new List<HidReport>();

		/// <summary>
		/// Paths of the devices with these IDs (one stand-in device each).
		/// </summary>
		public static string[] Find(ushort vendorID, ushort productID, ushort version)
		{
			return new[] { string.Format(@"\\?\hid#vid_{0:x4}&pid_{1:x4}&rev_{2:x4}#standin", vendorID, productID, version) };
		}

		/// <summary>
		/// Every report sent to any device so far, in order.
		/// </summary>
		public static HidReport[] Reports
		{
			get { lock (_reports) { return _reports.ToArray(); } }
		}

		public static void ClearReports()
		{
			lock (_reports) { _reports.Clear(); }
		}

		internal static void Record(HidReport report)
		{
			lock (_reports) { _reports.Add(report); }
		}
	}

	/// <summary>
	/// An opened device.
	/// </summary>
	public class HidDeviceStream : IDisposable
	{
		private const byte Signal = 0xC0;

		private readonly string _path;
		private int _frequency;
		private bool _disposed;

		public ushort VendorID { get; private set; }
		public ushort ProductID { get; private set; }
		public ushort Version { get; private set; }

		/// <exception cref="IOException">no device at path</exception>
		public HidDeviceStream(string path)
		{
			ushort vid, pid, rev;
			if (path == null || !TryParse(path, "vid_", out vid) || !TryParse(path, "pid_", out pid) || !TryParse(path, "rev_", out rev))
			{
				throw new IOException("デバイスが見つかりません: " + path);
			}
			_path = path;
			VendorID = vid;
			ProductID = pid;
			Version = rev;
		}

		private static bool TryParse(string path, string key, out ushort value)
		{
			value = 0;
			int i = path.IndexOf(key, StringComparison.OrdinalIgnoreCase);
			return i >= 0 && i + key.Length + 4 <= path.Length
				&& ushort.TryParse(path.Substring(i + key.Length, 4), System.Globalization.NumberStyles.HexNumber, null, out value);
		}

		/// <summary>
		/// HidD_SetFeature: buffer[0] is the report ID.
		/// </summary>
		public void SetFeature(byte[] buffer)
		{
			Send(buffer, true);
		}

		/// <summary>
		/// HidD_GetFeature: buffer[0] is the report ID; the rest is filled with the tuner state.
		/// </summary>
		public void GetFeature(byte[] buffer)
		{
			Answer(buffer);
		}

		public void Write(byte[] buffer, int timeoutMilliSeconds)
		{
			Send(buffer, false);
		}

		/// <summary>
		/// Reads an input report into buffer (buffer[0] keeps the report ID).
		/// </summary>
		public void Read(byte[] buffer, int timeoutMilliSeconds)
		{
			Answer(buffer);
		}

		private void Send(byte[] buffer, bool feature)
		{
			CheckDisposed();
			HidDeviceList.Record(new HidReport { Path = _path, Feature = feature, Data = (byte[])buffer.Clone() });
			// A tuning report carries the frequency big-endian: in bytes 1-2 (report 0x02, 0x04-0x06)
			// or bytes 3-4 after 0xF0 0x20/0x40 (0xFFFF there only selects the band).
			if (buffer.Length > 4 && buffer[0] == 0xF0 && (buffer[1] == 0x20 || buffer[1] == 0x40))
			{
				int f = buffer[3] << 8 | buffer[4];
				if (f != 0xFFFF) _frequency = f;
			}
			else if (buffer.Length > 2 && (buffer[0] == 0x02 || (buffer[0] >= 0x04 && buffer[0] <= 0x06)))
			{
				_frequency = buffer[1] << 8 | buffer[2];
			}
		}

		private void Answer(byte[] buffer)
		{
			CheckDisposed();
			byte id = buffer.Length > 0 ? buffer[0] : (byte)0;
			Array.Clear(buffer, 1, Math.Max(0, buffer.Length - 1));
			if (id == 0xF2 && buffer.Length > 5)
			{
				// status: [0] 0x80 while seeking, [2-3] frequency, [4] signal, [5] stereo/present
				buffer[0] = 0x00;
				buffer[2] = (byte)(_frequency >> 8);
				buffer[3] = (byte)_frequency;
				buffer[4] = Signal;
				buffer[5] = 1;
			}
			else if (id == 0x12 && buffer.Length > 4)
			{
				// status: [1] state (0x01 idle), [2] signal, [3-4] frequency
				buffer[1] = 0x01;
				buffer[2] = Signal;
				buffer[3] = (byte)(_frequency >> 8);
				buffer[4] = (byte)_frequency;
			}
			else if (buffer.Length > 2)
			{
				// signal report: [1] present, [2] strength
				buffer[1] = 1;
				buffer[2] = Signal;
			}
		}

		private void CheckDisposed()
		{
			if (_disposed) throw new ObjectDisposedException("HidDeviceStream");
		}

		public void Dispose()
		{
			_disposed = true;
		}
	}
}
