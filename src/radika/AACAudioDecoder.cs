/*
 * Decodes AAC into 16-bit PCM through the libfaad binding's faacDec calls. It fills in the hooks
 * of BaseAACAudioDecodeStream: opening and closing the native handle, reading the stream header
 * for sample rate and channel count, and decoding one block per call. A missing library or entry
 * point is reported as IOException.
 */
using System;
using System.Linq;

namespace radika
{
#pragma warning disable

	public class AACAudioDecoder : BaseAACAudioDecodeStream
	{
		public AACAudioDecoder(System.IO.Stream stream)
			: base(stream)
		{

		}

		protected override IntPtr CreateDecoder()
		{
			try
			{
				var ptr = libfaad.faacDecOpen();
				if (ptr == IntPtr.Zero)
				{
					throw new System.IO.IOException("faacDecOpen");
				}
				return ptr;
			}
			catch (DllNotFoundException ex)
			{
				throw new System.IO.IOException("faacDecOpen", ex);
			}
			catch (EntryPointNotFoundException ex)
			{
				throw new System.IO.IOException("faacDecOpen", ex);
			}
		}

		protected override void CloseDecoder(IntPtr decoder)
		{
			if (decoder == IntPtr.Zero)
			{
				return;
			}
			libfaad.faacDecClose(decoder);

		}

		protected override int InitDecoder(IntPtr decoder, byte[] buff, out int samplerate, out int channels)
		{
			// Null input and input shorter than 6144 bytes (768 * 8) are both rejected with
			// ArgumentNullException before the native call.
			if (buff == null || buff.Length < 768 * 8)
			{
				throw new ArgumentNullException("buff");
			}

			//バッファは最低 768*8Byte必要
			uint uisamplerate = 0;
			uint uichannels = 0;
			var ret = libfaad.faacDecInit(decoder, buff, ref uisamplerate, ref uichannels);

			// A negative result means init failed. Otherwise the value is returned, and the base
			// class treats it as the number of header bytes to skip.
			if (ret < 0)
			{
				throw new System.IO.IOException("faacDecInit");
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
			uint samples = 0;
			uint bytesConsumed = 0; //コンバートに成功したバイト数
			int ret = 0;

			// This is 32768 bytes, the same as _minDstBlock in the base class. Only the decoded
			// part is returned.
			byte[] dstBuffer = new Byte[2048 * 4 * 2 * 2];
			ret = libfaad.faacDecDecode(decoder, buff,
				ref bytesConsumed,
				dstBuffer,
				ref samples);

			if (ret == FAAD_FATAL_ERROR)
			{
				throw new System.IO.IOException("faacDecDecode FAAD_FATAL_ERROR");
			}
			else if (ret == FAAD_ERROR)
			{
				throw new System.IO.IOException("faacDecDecode FAAD_ERROR");
			}
			else if (ret != 0)
			{
				throw new System.IO.IOException("faacDecDecode UnknownError " + ret);
			}

			bytesconsumed = (int)bytesConsumed;

			// The code treats samples as a count of 16-bit values, so the byte count is samples *
			// 2. For example, 2048 samples return the first 4096 bytes.
			var countSamples = (int)samples * 2;
			return dstBuffer.Take(countSamples).ToArray();
		}
	}
}
