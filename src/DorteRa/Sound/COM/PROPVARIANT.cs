using System;
using System.Runtime.InteropServices;

namespace DorteRa.Sound.COM
{
	/// <summary>
	/// PROPVARIANT. The value union starts at byte 8; the last field pads the structure to the
	/// 24 bytes of 64-bit Windows (16 on 32-bit), so a callee never writes past it.
	/// </summary>
	[StructLayout(LayoutKind.Explicit)]
	public struct PROPVARIANT
	{
		[FieldOffset(0)]
		public ushort vt;
		[FieldOffset(2)]
		public ushort wReserved1;
		[FieldOffset(4)]
		public ushort wReserved2;
		[FieldOffset(6)]
		public ushort wReserved3;

		[FieldOffset(8)]
		public IntPtr ptr;
		[FieldOffset(8)]
		public int lVal;
		[FieldOffset(8)]
		public uint ulVal;
		[FieldOffset(8), MarshalAs(UnmanagedType.VariantBool)]
		public bool boolVal;

		[FieldOffset(16)]
		private IntPtr _padding;
	}

	/// <summary>
	/// PROPVARIANTの型 (VARTYPE)
	/// </summary>
	public enum PROPVARIANT_FLAG : ushort
	{
		VT_EMPTY = 0,
		VT_I4 = 3,
		VT_BOOL = 11,
		VT_UI4 = 19,
		VT_LPWSTR = 31,
	}

	/// <summary>
	/// CoCreateInstance / IMMDevice.Activate の実行コンテキスト
	/// </summary>
	[Flags]
	public enum CLSCTX : uint
	{
		CLSCTX_INPROC_SERVER = 0x1,
		CLSCTX_INPROC_HANDLER = 0x2,
		CLSCTX_LOCAL_SERVER = 0x4,
		CLSCTX_REMOTE_SERVER = 0x10,
		CLSCTX_ALL = CLSCTX_INPROC_SERVER | CLSCTX_INPROC_HANDLER | CLSCTX_LOCAL_SERVER | CLSCTX_REMOTE_SERVER,
	}
}
