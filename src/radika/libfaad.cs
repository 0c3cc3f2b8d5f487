/*
 * Declares P/Invoke entry points into the native libfaad.dll decoder: open a handle, initialise it
 * from a buffer, decode frames and close it, passing the handle to each other call.
 */
using System;
using System.Runtime.InteropServices;

namespace radika
{
	public class libfaad
	{
		[DllImport("libfaad.dll")]
		public static extern IntPtr faacDecOpen();
		[DllImport("libfaad.dll")]
		public static extern void faacDecClose(IntPtr hDecoder);
		/// <summary>
		/// samplerate and channels are written back through ref.
		/// </summary>
		[DllImport("libfaad.dll")]
		public static extern int faacDecInit(
			IntPtr hDecoder,
			byte[] buffer,
			ref uint samplerate,
			ref uint channels);
		[DllImport("libfaad.dll")]
		public static extern int faacDecDecode(
			IntPtr hDecoder,
			byte[] buffer,
			ref uint bytesconsumed,
			byte[] sample_buffer,
			ref uint samples);
	}
}
