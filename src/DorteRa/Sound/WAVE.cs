using System;
using System.Runtime.InteropServices;
using DorteRa.Sound.WSAPI;

namespace DorteRa.Sound
{
	/// <summary>
	/// Windows Multimedia (winmm.dll) の waveOut / waveIn API 定義
	/// </summary>
	public static class WAVE
	{
		/// <summary>
		/// WAVE_MAPPER: the default device.
		/// </summary>
		public const uint WAVE_MAPPER = unchecked((uint)-1);

		/// <summary>
		/// CALLBACK_NULL: no callback; the caller polls the headers.
		/// </summary>
		public const uint CALLBACK_NULL = 0;

		/// <summary>
		/// MMRESULT
		/// </summary>
		public enum MMRESULT : uint
		{
			NOERROR = 0,
			ERROR = 1,
			BADDEVICEID = 2,
			NOTENABLED = 3,
			ALLOCATED = 4,
			INVALHANDLE = 5,
			NODRIVER = 6,
			NOMEM = 7,
			NOTSUPPORTED = 8,
			BADERRNUM = 9,
			INVALFLAG = 10,
			INVALPARAM = 11,
			HANDLEBUSY = 12,
			WAVERR_BADFORMAT = 32,
			WAVERR_STILLPLAYING = 33,
			WAVERR_UNPREPARED = 34,
			WAVERR_SYNC = 35,
		}

		/// <summary>
		/// WAVEHDR. Pointer-sized fields follow the platform, so the layout matches both 32-bit
		/// and 64-bit Windows.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct WAVEHDR
		{
			public IntPtr lpData;
			public uint dwBufferLength;
			public uint dwBytesRecorded;
			public nuint dwUser;
			public uint dwFlags;
			public uint dwLoops;
			public IntPtr lpNext;
			public nuint reserved;
		}

		/// <summary>
		/// WAVEOUTCAPSW
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct WAVEOUTCAPS
		{
			public ushort wMid;
			public ushort wPid;
			public uint vDriverVersion;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
			public string szPname;
			public uint dwFormats;
			public ushort wChannels;
			public ushort wReserved1;
			public uint dwSupport;
		}

		/// <summary>
		/// winmm.dll
		/// </summary>
		public static class WAVELib
		{
			[DllImport("winmm.dll")]
			public static extern uint waveOutGetNumDevs();

			[DllImport("winmm.dll", EntryPoint = "waveOutGetDevCapsW", CharSet = CharSet.Unicode)]
			public static extern MMRESULT waveOutGetDevCaps(UIntPtr uDeviceID, ref WAVEOUTCAPS pwoc, uint cbwoc);

			[DllImport("winmm.dll")]
			public static extern MMRESULT waveOutOpen(out IntPtr phwo, uint uDeviceID, ref WaveFormatEx pwfx, IntPtr dwCallback, IntPtr dwInstance, uint fdwOpen);

			[DllImport("winmm.dll")]
			public static extern MMRESULT waveOutClose(IntPtr hwo);

			[DllImport("winmm.dll")]
			public static extern MMRESULT waveOutPrepareHeader(IntPtr hwo, IntPtr pwh, uint cbwh);

			[DllImport("winmm.dll")]
			public static extern MMRESULT waveOutUnprepareHeader(IntPtr hwo, IntPtr pwh, uint cbwh);

			[DllImport("winmm.dll")]
			public static extern MMRESULT waveOutWrite(IntPtr hwo, IntPtr pwh, uint cbwh);

			[DllImport("winmm.dll")]
			public static extern MMRESULT waveOutPause(IntPtr hwo);

			[DllImport("winmm.dll")]
			public static extern MMRESULT waveOutRestart(IntPtr hwo);

			[DllImport("winmm.dll")]
			public static extern MMRESULT waveOutReset(IntPtr hwo);

			[DllImport("winmm.dll")]
			public static extern MMRESULT waveOutSetVolume(IntPtr hwo, uint dwVolume);

			[DllImport("winmm.dll")]
			public static extern MMRESULT waveInPrepareHeader(IntPtr hwi, IntPtr pwh, uint cbwh);

			[DllImport("winmm.dll")]
			public static extern MMRESULT waveInUnprepareHeader(IntPtr hwi, IntPtr pwh, uint cbwh);

			[DllImport("winmm.dll")]
			public static extern MMRESULT waveInAddBuffer(IntPtr hwi, IntPtr pwh, uint cbwh);
		}
	}
}
