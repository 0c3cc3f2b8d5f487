using System;
using System.Runtime.InteropServices;
using DorteRa.Sound.COM;

namespace DorteRa.Sound.DMO
{
	/// <summary>
	/// DMOEnumのフラグ (DMO_ENUM_FLAGS)
	/// </summary>
	[Flags]
	public enum DMOEnumerator
	{
		None = 0,
		IncludeKeyed = 1,
	}

	/// <summary>
	/// DMORegisterのフラグ (DMO_REGISTER_FLAGS)
	/// </summary>
	[Flags]
	public enum DMORegisterFlags
	{
		None = 0,
		IsKeyed = 1,
	}

	/// <summary>
	/// メディアタイプの種類 (DMO_PARTIAL_MEDIATYPE)
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct DMOPartialMediatype
	{
		public Guid type;
		public Guid subtype;
	}

	/// <summary>
	/// DMOの列挙 (IEnumDMO)
	/// </summary>
	[ComImport]
	[Guid("2C3CD98A-2BFA-4A53-9C27-5249BA64BA0F")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IEnumDMO
	{
		/// <summary>
		/// Names receives strings that the caller frees with CoTaskMemFree.
		/// </summary>
		[PreserveSig]
		HResult Next(int cItemsToFetch, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] Guid[] pCLSID, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] IntPtr[] Names, out int pcItemsFetched);

		[PreserveSig]
		HResult Skip(int cItemsToSkip);

		[PreserveSig]
		HResult Reset();

		[PreserveSig]
		HResult Clone(out IEnumDMO ppEnum);
	}

	/// <summary>
	/// メディアタイプ (AM_MEDIA_TYPE)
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
