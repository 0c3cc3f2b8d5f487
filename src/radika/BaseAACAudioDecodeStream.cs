/*
 * Adapts a native AAC decoder handle to DorteRa's header-buffering decode stream. The constructor
 * gets the handle from CreateDecoder. InitializeCore collects input in a ring buffer until 6144
 * bytes are present, then initializes the decoder and a 16-bit output format. ConvertCore first
 * skips the header bytes the decoder consumed and after that decodes one block per call through
 * the abstract Decode. Dispose closes the handle once. Create and DynamicCreate try the decoder
 * type ending in 2 first and fall back to the other type on IOException.
 */
using DorteRa.Core;
using System;
using System.Runtime.InteropServices;

#pragma warning disable

namespace radika
{
	public abstract class BaseAACAudioDecodeStream : DorteRa.Sound.BaseAudioDecodeStream_HeaderBuffering
	{

		#region 定数

		protected const int MAX_CHANNELS = 8;

		/// <summary>
		/// These result codes are compared with faacDecDecode's return value and with
		/// NeAACDecFrameInfo.error by the derived decoders.
		/// </summary>
		protected const int FAAD_OK = 0;
		protected const int FAAD_OK_CHUPDATE = 1;
		protected const int FAAD_ERROR = 2;
		protected const int FAAD_FATAL_ERROR = 3;

		private const int _bufferBlockCount = 4;
		/// <summary>
		/// 6144 bytes, the smallest block handed to the decoder. It is used as the ring-buffer
		/// capacity and as ConvertBlockSize.
		/// </summary>
		private const int _minBlock = 768 * 8;
		/// <summary>
		/// 32768 bytes, the same size as the output array AACAudioDecoder allocates on each Decode
		/// call.
		/// </summary>
		private const int _minDstBlock = 2048 * 4 * 2 * 2;

		#endregion

		#region 変数

		/// <summary>
		/// Collects input before the format is known and is read once it holds at least _minBlock
		/// bytes.
		/// </summary>
		RingBuffer<byte> _herderBufer = new RingBuffer<byte>(_minBlock);

		/// <summary>
		/// Native decoder handle, reset to IntPtr.Zero after Dispose closes it.
		/// </summary>
		IntPtr hDecoder = IntPtr.Zero;

		/// <summary>
		/// Header bytes the decoder consumed during initialization that ConvertCore still has to
		/// skip.
		/// </summary>
		private int _herderBuferUseSize;

		#endregion

		#region フック

		/// <summary>
		/// Win32 kernel32 imports made available to derived classes.
		/// </summary>
		[DllImport("kernel32.dll", EntryPoint = "LoadLibrary")]
		protected static extern IntPtr LoadLibrary(string lpFileName);
		[DllImport("kernel32.dll", EntryPoint = "GetProcAddress")]
		protected static extern IntPtr GetProcAddress(IntPtr hModule, string lpProcName);
		[DllImport("kernel32.dll", EntryPoint = "FreeLibrary")]
		protected static extern bool FreeLibrary(IntPtr hLibModule);

		#endregion

		#region メソッド


		/// <summary>
		/// 継承先でのデコーダーの開放処理は行わないでください
		/// </summary>
		/// <returns></returns>
		protected abstract IntPtr CreateDecoder();
		protected abstract void CloseDecoder(IntPtr decoder);

		/// <summary>
		/// 継承先でのデコーダーの開放処理は行わないでください
		/// </summary>
		/// <param name="buff"></param>
		protected abstract int InitDecoder(IntPtr decoder, byte[] buff, out int samplerate, out int channels);

		protected abstract byte[] Decode(IntPtr decoder, byte[] buff, out int bytesconsumed);

		#endregion

		public BaseAACAudioDecodeStream(System.IO.Stream stream)
			: base(stream)
		{
			try
			{
				// CreateDecoder is virtual and runs here, before any derived constructor body. The
				// derived constructors shown have empty bodies, so nothing they would set is
				// needed yet.
				this.hDecoder = this.CreateDecoder();
			}
			catch (DllNotFoundException ex)
			{
				throw new System.IO.IOException("Decoderが生成できませんでした。", ex);
			}
			catch (EntryPointNotFoundException ex)
			{
				throw new System.IO.IOException("Decoderが生成できませんでした。", ex);
			}
		}

		protected override void Dispose(bool disposing)
		{
			// The handle is closed after base disposal and then zeroed, so a second Dispose does
			// not close it again.
			base.Dispose(disposing);
			if (hDecoder != IntPtr.Zero)
			{
				this.CloseDecoder(this.hDecoder);
				hDecoder = IntPtr.Zero;
			}
		}

		/// <summary>
		/// Wraps the abstract InitDecoder. It passes the native header-consumed count back and
		/// fixes the output format at the reported rate and channels with 16 bits per sample.
		/// </summary>
		private void InitDecoder(byte[] buff, out int bytesconsumed)
		{
			if (buff == null || buff.Length < _minBlock)
			{
				throw new ArgumentNullException("buff");
			}


			//バッファは最低 768*8Byte必要
			int samplerate = 0;
			int channels = 0;
			int ret = 0;
			ret = this.InitDecoder(hDecoder, buff, out samplerate, out channels);

			bytesconsumed = ret;
			this.InitializeFormat(samplerate, (short)channels, 16);
		}

		#region static --

		/// <summary>
		/// Tries AACAudioDecoder2 first. Any IOException from it, including a missing libfaad2
		/// rewrapped by the constructor, falls back to AACAudioDecoder, whose own errors propagate
		/// to the caller.
		/// </summary>
		public static BaseAACAudioDecodeStream Create(System.IO.Stream stream)
		{
			try
			{
				return new AACAudioDecoder2(stream);
			}
			catch (System.IO.IOException)
			{

			}

			return new AACAudioDecoder(stream);
		}

		/// <summary>
		/// Uses the same fallback order with DynamicAACAudioDecoder2 and DynamicAACAudioDecoder.
		/// </summary>
		public static BaseAACAudioDecodeStream DynamicCreate(System.IO.Stream stream)
		{
			try
			{
				return new DynamicAACAudioDecoder2(stream);
			}
			catch (System.IO.IOException)
			{

			}

			return new DynamicAACAudioDecoder(stream);
		}

		#endregion


		#region BaseAudioDecodeStream_HeaderBuffering
		public override int ConvertBlockSize
		{
			get { return _minBlock; }
		}
		/// <summary>
		/// Always reports all size bytes as accepted, even before enough are buffered. Calling it
		/// after the format is initialized throws, so it must come before ConvertCore.
		/// </summary>
		protected override int InitializeCore(byte[] buff, int offset, int size)
		{
			int remder = size;
			if (InitializedFormat)
			{
				throw new InvalidProgramException();
			}


			//バッファに入れる
			_herderBufer.Write(buff, (uint)offset, (uint)remder);

			// Example: chunks of 4096 and then 4096 bytes leave 4096 and then 8192 bytes buffered.
			// Only the second call reads 6144 bytes and initializes.
			if (_herderBufer.ReadableSize >= _minBlock)
			{
				var bufferd = _herderBufer.Read((uint)this.ConvertBlockSize);
				this.InitDecoder(bufferd, out _herderBuferUseSize);
			}
			return size;
		}

		protected override byte[] ConvertCore(byte[] buff, int offset, int size, out int convertSize, bool end)
		{
			byte[] dstBuffer;
			if (!InitializedFormat)
			{
				throw new InvalidProgramException();
			}
			// Example: if initialization consumed 20 header bytes and size is 6144, this call
			// reports 20 bytes converted and returns no audio. Decoding starts on the next call.
			if (_herderBuferUseSize > 0)
			{
				var useSize = _herderBuferUseSize < size ? _herderBuferUseSize : size;
				_herderBuferUseSize -= useSize;
				convertSize = useSize;
				return new byte[0];
			}

			// With fewer than 6144 bytes available, nothing is consumed and the call waits for
			// more input.
			if (_minBlock > size)
			{
				convertSize = 0;
				return new byte[0];
			}

			byte[] workBuffer = buff;
			// Decoders read from index 0, so a block at a nonzero offset is copied out first. With
			// offset 0 the caller's whole array is passed, which may be longer than one block.
			if (offset != 0)
			{
				workBuffer = new byte[_minBlock];
				Array.Copy(buff, offset, workBuffer, 0, _minBlock);
			}
			dstBuffer = Decode(hDecoder, workBuffer, out convertSize);
			return dstBuffer;
		}
		#endregion

	}
}
