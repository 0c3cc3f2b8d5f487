// Stand-in for DirectShowLib (DirectShow.NET), which no package serves.
// radika names the namespace (MMS_DShowReader.cs, RadioTuner/HIDRadioTuner/RadioMateTuner.cs)
// but calls nothing in it; the DMO declarations DorteRa uses live in DorteRa.Sound.DMO. So this
// holds only AM_MEDIA_TYPE, the one DirectShowLib type the DMO code also names, laid out as in
// DirectShow.
using System;
using System.Runtime.InteropServices;

namespace DirectShowLib
{
	/// <summary>
	/// AM_MEDIA_TYPE
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public class AMMediaType
	{
		public Guid majorType;
		public Guid subType;
		[MarshalAs(UnmanagedType.Bool)]
		public bool fixedSizeSamples;
		[MarshalAs(UnmanagedType.Bool)]
		public bool temporalCompression;
		public int sampleSize;
		public Guid formatType;
		public IntPtr unkPtr;
		public int formatSize;
		public IntPtr formatPtr;
	}
}
