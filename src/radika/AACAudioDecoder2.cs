/*
 * Decodes AAC into 16-bit PCM through the libfaad2 NeAACDec API and implements the same hooks as
 * AACAudioDecoder. It passes explicit buffer lengths and reads results and errors from a
 * NeAACDecFrameInfo struct. The native decode returns a pointer to decoded data, which Decode
 * copies into a managed array sized from frameInfo.samples.
 */
using System;
using System.Runtime.InteropServices;

namespace radika
{
	public class AACAudioDecoder2 : BaseAACAudioDecodeStream
	{
		public AACAudioDecoder2(System.IO.Stream stream)
			: base(stream)
		{

		}

		protected override IntPtr CreateDecoder()
		{
			// A missing native library shows up here as DllNotFoundException. The base constructor
			// rewraps it as IOException, which lets Create fall back to AACAudioDecoder.
			IntPtr ptr = libfaad2.NeAACDecOpen();
			if (ptr == IntPtr.Zero)
			{
				throw new System.IO.IOException("faacDecOpen");
			}
			return ptr;
		}

		protected override void CloseDecoder(IntPtr decoder)
		{
			if (decoder == IntPtr.Zero)
			{
				return;
			}
			libfaad2.NeAACDecClose(decoder);

		}

		protected override int InitDecoder(IntPtr decoder, byte[] buff, out int samplerate, out int channels)
		{
			if (buff == null || buff.Length < 768 * 8)
			{
				throw new ArgumentNullException("buff");
			}

			UInt32 uisamplerate = 0;
			// NeAACDecInit reports the channel count as a single byte, which is widened to int
			// below.
			byte uichannels = 0;
			var ret = libfaad2.NeAACDecInit(decoder, buff, (uint)buff.Length, ref uisamplerate, ref uichannels);

			if (ret < 0)
			{
				throw new System.IO.IOException("NeAACDecInit");
			}
			samplerate = (int)uisamplerate;
			channels = (int)uichannels;
			
			return ret;
		}

		protected override byte[] Decode(IntPtr decoder, byte[] buff, out int bytesconsumed)
		{
			if (buff == null || buff.Length < 768 * 8)
			{
				throw new ArgumentNullException("buff");
			}

			libfaad2.NeAACDecFrameInfo frameInfo = new libfaad2.NeAACDecFrameInfo();

			// The whole buffer length is offered to the decoder, and the decoder reports how much
			// it used in frameInfo.bytesconsumed.
			IntPtr ptr = libfaad2.NeAACDecDecode(decoder, ref frameInfo, buff, (uint)buff.Length);
			
			if (frameInfo.error == FAAD_FATAL_ERROR)
			{
				throw new System.IO.IOException("NeAACDecDecode FAAD_FATAL_ERROR");
			}
			else if (frameInfo.error == FAAD_ERROR)
			{
				throw new System.IO.IOException("NeAACDecDecode FAAD_ERROR");
			}
			else if (frameInfo.error != 0)
			{
				// Nonzero codes other than the two constants are turned into text by the library's
				// NeAACDecGetErrorMessage.
				throw new System.IO.IOException(string.Format("NeAACDecDecode  {0}", Marshal.PtrToStringAnsi(libfaad2.NeAACDecGetErrorMessage(frameInfo.error))));
			}

			bytesconsumed = (int)frameInfo.bytesconsumed;

			// Example: samples = 2048 gives a 4096-byte array.
			var dstBuffer = new byte[frameInfo.samples * 2u];// 16bit

			//コンバートに成功したバイト数
			//変換したデータの個数ではなく、変換に使ったデータの個数
			//samples バイトではなくショートの個数。0もありえる
			Marshal.Copy(ptr, dstBuffer, 0, (int)frameInfo.samples * 2);

			return dstBuffer;
		}
	}
}
