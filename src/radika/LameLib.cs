using System;
using System.Runtime.InteropServices;

namespace radika
{
	/// <summary>
	/// LAME(libmp3lame)の呼び出し。エンコード(lame_*)とデコード(hip_*)。
	/// </summary>
	/// <remarks>
	/// "libmp3lame.dll" is mapped by radika.exe.config to Debian's libmp3lame.so.0. Only calls
	/// whose arguments are int, pointers or size_t are used, so they are the same on Windows and
	/// Linux; mp3data_struct holds a C unsigned long and is laid out for Linux (8 bytes).
	/// </remarks>
	public static class LameLib
	{
		const string DllName = "libmp3lame.dll";

		/// <summary>
		/// ステレオモード(lameのMPEG_mode)
		/// </summary>
		public enum MpegMode : int
		{
			STEREO = 0,
			JOINT_STEREO = 1,
			DUAL_CHANNEL = 2,
			MONO = 3,
		}

		/// <summary>
		/// VBRの方式
		/// </summary>
		public enum VBRMETHOD : int
		{
			VBR_METHOD_NONE = -1,
			VBR_METHOD_DEFAULT = 0,
			VBR_METHOD_OLD = 1,
			VBR_METHOD_NEW = 2,
			VBR_METHOD_MTRH = 3,
			VBR_METHOD_ABR = 4,
		}

		// lame's vbr_mode values
		internal const int vbr_off = 0;
		internal const int vbr_rh = 2;
		internal const int vbr_abr = 3;
		internal const int vbr_mtrh = 4;

		/// <summary>
		/// VBRMETHOD to lame's vbr_mode.
		/// </summary>
		internal static int ToVbrMode(VBRMETHOD method)
		{
			switch (method)
			{
				case VBRMETHOD.VBR_METHOD_NONE: return vbr_off;
				case VBRMETHOD.VBR_METHOD_OLD: return vbr_rh;
				case VBRMETHOD.VBR_METHOD_ABR: return vbr_abr;
				default: return vbr_mtrh;
			}
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct mp3data_struct
		{
			public int header_parsed;
			public int stereo;
			public int samplerate;
			public int bitrate;
			public int mode;
			public int mode_ext;
			public int framesize;
			public UIntPtr nsamp;
			public int totalframes;
			public int framenum;
		}

		[DllImport(DllName)] public static extern IntPtr lame_init();
		[DllImport(DllName)] public static extern int lame_close(IntPtr gfp);
		[DllImport(DllName)] public static extern int lame_set_in_samplerate(IntPtr gfp, int value);
		[DllImport(DllName)] public static extern int lame_set_out_samplerate(IntPtr gfp, int value);
		[DllImport(DllName)] public static extern int lame_set_num_channels(IntPtr gfp, int value);
		[DllImport(DllName)] public static extern int lame_set_brate(IntPtr gfp, int value);
		[DllImport(DllName)] public static extern int lame_set_mode(IntPtr gfp, MpegMode value);
		[DllImport(DllName)] public static extern int lame_set_VBR(IntPtr gfp, int value);
		[DllImport(DllName)] public static extern int lame_set_VBR_q(IntPtr gfp, int value);
		[DllImport(DllName)] public static extern int lame_set_VBR_mean_bitrate_kbps(IntPtr gfp, int value);
		[DllImport(DllName)] public static extern int lame_set_VBR_min_bitrate_kbps(IntPtr gfp, int value);
		[DllImport(DllName)] public static extern int lame_set_VBR_max_bitrate_kbps(IntPtr gfp, int value);
		[DllImport(DllName)] public static extern int lame_init_params(IntPtr gfp);
		[DllImport(DllName)] public static extern int lame_encode_buffer(IntPtr gfp, short[] buffer_l, short[] buffer_r, int nsamples, byte[] mp3buf, int mp3buf_size);
		[DllImport(DllName)] public static extern int lame_encode_buffer_interleaved(IntPtr gfp, short[] pcm, int num_samples, byte[] mp3buf, int mp3buf_size);
		[DllImport(DllName)] public static extern int lame_encode_flush(IntPtr gfp, byte[] mp3buf, int size);
		[DllImport(DllName)] public static extern UIntPtr lame_get_lametag_frame(IntPtr gfp, byte[] buffer, UIntPtr size);

		[DllImport(DllName)] public static extern IntPtr hip_decode_init();
		[DllImport(DllName)] public static extern int hip_decode_exit(IntPtr hip);
		[DllImport(DllName)] public static extern int hip_decode1_headers(IntPtr hip, byte[] mp3buf, UIntPtr len, short[] pcm_l, short[] pcm_r, ref mp3data_struct mp3data);
	}
}
