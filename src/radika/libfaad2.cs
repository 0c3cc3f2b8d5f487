using System;
using System.Text;
using System.Runtime.InteropServices;

namespace radika
{
	/// <summary>
	/// libfaad2のラッパークラス。
	/// 本クラスはFAAD2(Nero AAC のデコードライブラリ)のラッパークラスです。
	/// </summary>
	public class libfaad2
	{
		[DllImport("libfaad2.dll")]
		public static extern IntPtr NeAACDecOpen();
		[DllImport("libfaad2.dll")]
		public static extern void NeAACDecClose(IntPtr hDecoder);
		/// <summary>
		/// channels is a byte here, unlike the uint in libfaad.
		/// </summary>
		[DllImport("libfaad2.dll")]
		public static extern int NeAACDecInit(
			IntPtr hDecoder,
			byte[] buffer,
			uint buffer_size,
			ref uint samplerate,
			ref byte channels);
		[DllImport("libfaad2.dll")]
		public static extern IntPtr NeAACDecDecode(
			IntPtr hDecoder,
			ref NeAACDecFrameInfo hInfo,
			byte[] buffer,
			uint buffer_size);
		[DllImport("libfaad2.dll")]
		public static extern IntPtr NeAACDecGetErrorMessage(byte errcode);
		/// <summary>
		/// The fields must match the native frame info in order and size, and channel_position is
		/// marshalled as exactly 64 bytes. NeAACDecDecode fills this struct through ref.
		/// </summary>
		public struct NeAACDecFrameInfo
		{
			public UInt32 bytesconsumed;
			public UInt32 samples;
			public byte channels;
			public byte error;
			public UInt32 samplerate;

			/* SBR: 0: off, 1: on; upsample, 2: on; downsampled, 3: off; upsampled */
			public byte sbr;

			/* MPEG-4 ObjectType */
			public byte object_type;

			/* AAC header type; MP4 will be signalled as RAW also */
			public byte header_type;

			/* multichannel configuration */
			public byte num_front_channels;
			public byte num_side_channels;
			public byte num_back_channels;
			public byte num_lfe_channels;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
			public byte[] channel_position;

			/* PS: 0: off, 1: on */
			public byte ps;
		};
	}
}
