using System;
using System.IO;
using System.Runtime.InteropServices;

namespace DorteRa.Sound
{
	/// <summary>
	/// Audio Compression Manager (msacm32) で圧縮音声をPCMへデコードするストリーム
	/// </summary>
	/// <remarks>
	/// Until the format is known, every write goes to InitializeCore. It calls InitializeACMFormat
	/// with the source WAVEFORMATEX once it has found it, and returns how many bytes at the end
	/// of that write are already audio data. From then on writes are converted in whole source
	/// blocks (nBlockAlign), and the PCM goes to the stream below.
	/// </remarks>
	public abstract class ACMAudioDecoderDecodeStream : BaseAudioDecodeStream
	{
		private const uint ACM_FORMATSUGGESTF_WFORMATTAG = 0x00010000;
		private const uint ACM_STREAMOPENF_NONREALTIME = 0x00000004;
		private const uint ACM_STREAMSIZEF_SOURCE = 0x00000000;
		private const uint ACM_STREAMCONVERTF_BLOCKALIGN = 0x00000004;
		private const uint ACM_STREAMCONVERTF_START = 0x00000010;
		private const uint ACM_STREAMCONVERTF_END = 0x00000020;
		private const ushort WAVE_FORMAT_PCM = 1;
		private const int WAVEFORMATEX_SIZE = 18;

		/// <summary>
		/// Source blocks converted per call.
		/// </summary>
		private const int _blocksPerConvert = 8;

		private IntPtr _stream = IntPtr.Zero;
		private IntPtr _header = IntPtr.Zero;
		private IntPtr _src = IntPtr.Zero;
		private IntPtr _dst = IntPtr.Zero;
		private bool _prepared;
		private bool _started;

		private int _srcBlockAlign;
		private int _srcSize;
		private int _dstSize;

		private byte[] _pending = new byte[0];
		private int _pendingSize;

		protected ACMAudioDecoderDecodeStream(Stream stream)
			: base(stream)
		{
		}

		/// <summary>
		/// フォーマットを解析します。見つけたらInitializeACMFormatを呼び出してください。
		/// </summary>
		/// <returns>フォーマット確定後、渡したデータの末尾のうち音声データであるバイト数</returns>
		protected abstract int InitializeCore(byte[] buff, int offset, int size);

		/// <summary>
		/// 入力フォーマット(WAVEFORMATEXと追加データ)からACMストリームを開き、出力PCMフォーマットを確定します。
		/// </summary>
		/// <param name="waveFormatEx">入力フォーマット</param>
		protected void InitializeACMFormat(byte[] waveFormatEx)
		{
			if (waveFormatEx == null || waveFormatEx.Length < WAVEFORMATEX_SIZE)
			{
				throw new ArgumentException("waveFormatEx");
			}

			if (_stream != IntPtr.Zero)
			{
				throw new InvalidOperationException("ACMストリームは既に開かれています。");
			}

			// cbSize, the length of the extra data, is the last field of WAVEFORMATEX. The whole
			// block handed to ACM is the structure plus that many bytes.
			int cbSize = BitConverter.ToUInt16(waveFormatEx, 16);
			if (WAVEFORMATEX_SIZE + cbSize > waveFormatEx.Length)
			{
				throw new IOException("WAVEFORMATEXの追加データが不足しています。");
			}

			byte[] src = new byte[WAVEFORMATEX_SIZE + cbSize];
			Array.Copy(waveFormatEx, src, src.Length);

			// ACM fills in the PCM format it can decode to. Only the tag is asked for.
			byte[] dst = new byte[WAVEFORMATEX_SIZE];
			Array.Copy(BitConverter.GetBytes(WAVE_FORMAT_PCM), 0, dst, 0, 2);

			try
			{
				uint ret = NativeMethods.acmFormatSuggest(IntPtr.Zero, src, dst, (uint)dst.Length, ACM_FORMATSUGGESTF_WFORMATTAG);
				if (ret != 0)
				{
					throw new IOException(string.Format("acmFormatSuggest {0}", ret));
				}

				IntPtr stream;
				ret = NativeMethods.acmStreamOpen(out stream, IntPtr.Zero, src, dst, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, ACM_STREAMOPENF_NONREALTIME);
				if (ret != 0)
				{
					throw new IOException(string.Format("acmStreamOpen {0}", ret));
				}

				_stream = stream;

				_srcBlockAlign = BitConverter.ToUInt16(src, 12);
				if (_srcBlockAlign <= 0)
				{
					_srcBlockAlign = 1;
				}

				_srcSize = _srcBlockAlign * _blocksPerConvert;
				if (_srcSize < 4096)
				{
					_srcSize = (4096 + _srcBlockAlign - 1) / _srcBlockAlign * _srcBlockAlign;
				}

				uint dstSize;
				ret = NativeMethods.acmStreamSize(_stream, (uint)_srcSize, out dstSize, ACM_STREAMSIZEF_SOURCE);
				if (ret != 0)
				{
					throw new IOException(string.Format("acmStreamSize {0}", ret));
				}

				_dstSize = (int)dstSize;

				PrepareHeader();
			}
			catch (DllNotFoundException e)
			{
				CloseACM();
				throw new IOException("msacm32が読み込めませんでした。", e);
			}
			catch (EntryPointNotFoundException e)
			{
				CloseACM();
				throw new IOException("msacm32が読み込めませんでした。", e);
			}
			catch
			{
				CloseACM();
				throw;
			}

			InitializeFormat(
				(int)BitConverter.ToUInt32(dst, 4),
				(short)BitConverter.ToUInt16(dst, 2),
				(short)BitConverter.ToUInt16(dst, 14));
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			CheckWriteArguments(buffer, offset, count);

			if (!InitializedFormat)
			{
				int data = InitializeCore(buffer, offset, count);
				if (!InitializedFormat)
				{
					return;
				}

				// e.g. 6000 bytes written and 950 of them past the header: those 950 are audio.
				data = Math.Max(0, Math.Min(data, count));
				offset += count - data;
				count = data;
			}

			AppendPending(buffer, offset, count);
			Convert(false);
		}

		protected override void FlushDecoder()
		{
			Convert(true);
		}

		#region ACM

		private static int PtrSize { get { return IntPtr.Size; } }

		// ACMSTREAMHEADER field offsets. DWORD_PTR and pointers are pointer sized and the
		// driver reserve is 10 DWORDs on 32-bit Windows and 15 on 64-bit Windows.
		private static int OffsetCbStruct { get { return 0; } }
		private static int OffsetSrc { get { return 8 + PtrSize; } }
		private static int OffsetSrcLength { get { return 8 + 2 * PtrSize; } }
		private static int OffsetSrcLengthUsed { get { return 12 + 2 * PtrSize; } }
		private static int OffsetDst { get { return 16 + 3 * PtrSize; } }
		private static int OffsetDstLength { get { return 16 + 4 * PtrSize; } }
		private static int OffsetDstLengthUsed { get { return 20 + 4 * PtrSize; } }
		private static int HeaderSize { get { return 24 + 5 * PtrSize + 4 * (PtrSize == 8 ? 15 : 10); } }

		private void PrepareHeader()
		{
			_header = Marshal.AllocHGlobal(HeaderSize);
			_src = Marshal.AllocHGlobal(_srcSize);
			_dst = Marshal.AllocHGlobal(_dstSize);

			// The header starts zeroed, as ACM requires.
			Marshal.Copy(new byte[HeaderSize], 0, _header, HeaderSize);
			Marshal.WriteInt32(_header, OffsetCbStruct, HeaderSize);
			Marshal.WriteIntPtr(_header, OffsetSrc, _src);
			Marshal.WriteInt32(_header, OffsetSrcLength, _srcSize);
			Marshal.WriteIntPtr(_header, OffsetDst, _dst);
			Marshal.WriteInt32(_header, OffsetDstLength, _dstSize);

			uint ret = NativeMethods.acmStreamPrepareHeader(_stream, _header, 0);
			if (ret != 0)
			{
				throw new IOException(string.Format("acmStreamPrepareHeader {0}", ret));
			}

			_prepared = true;
		}

		private void AppendPending(byte[] buffer, int offset, int count)
		{
			if (count <= 0)
			{
				return;
			}

			if (_pending.Length - _pendingSize < count)
			{
				byte[] grown = new byte[Math.Max(_pending.Length * 2, _pendingSize + count)];
				Array.Copy(_pending, grown, _pendingSize);
				_pending = grown;
			}

			Array.Copy(buffer, offset, _pending, _pendingSize, count);
			_pendingSize += count;
		}

		private void Convert(bool end)
		{
			if (_stream == IntPtr.Zero)
			{
				return;
			}

			int done = 0;
			byte[] pcm = new byte[_dstSize];

			while (true)
			{
				int size = Math.Min(_pendingSize - done, _srcSize);

				// Only whole blocks are converted, except for the final call.
				if (!end)
				{
					size = size / _srcBlockAlign * _srcBlockAlign;
					if (size <= 0)
					{
						break;
					}
				}

				bool last = end && (_pendingSize - done) <= _srcSize;

				uint flags = ACM_STREAMCONVERTF_BLOCKALIGN;
				if (!_started)
				{
					flags |= ACM_STREAMCONVERTF_START;
				}

				if (last)
				{
					// The tail need not be a whole block.
					flags = (flags & ~ACM_STREAMCONVERTF_BLOCKALIGN) | ACM_STREAMCONVERTF_END;
				}

				if (size > 0)
				{
					Marshal.Copy(_pending, done, _src, size);
				}

				Marshal.WriteInt32(_header, OffsetSrcLength, size);
				Marshal.WriteInt32(_header, OffsetSrcLengthUsed, 0);
				Marshal.WriteInt32(_header, OffsetDstLengthUsed, 0);

				uint ret = NativeMethods.acmStreamConvert(_stream, _header, flags);
				if (ret != 0)
				{
					throw new IOException(string.Format("acmStreamConvert {0}", ret));
				}

				_started = true;

				int used = Math.Min(Marshal.ReadInt32(_header, OffsetSrcLengthUsed), size);
				int produced = Math.Min(Marshal.ReadInt32(_header, OffsetDstLengthUsed), _dstSize);

				if (produced > 0)
				{
					Marshal.Copy(_dst, pcm, 0, produced);
					WritePCM(pcm, 0, produced);
				}

				done += used;

				if (last || used <= 0)
				{
					break;
				}
			}

			// Keeps the bytes not converted yet at the front.
			_pendingSize -= done;
			if (_pendingSize > 0 && done > 0)
			{
				Array.Copy(_pending, done, _pending, 0, _pendingSize);
			}

			if (end)
			{
				_pendingSize = 0;
			}
		}

		private void CloseACM()
		{
			if (_prepared)
			{
				// The source length must be the prepared one again before unpreparing.
				Marshal.WriteInt32(_header, OffsetSrcLength, _srcSize);
				NativeMethods.acmStreamUnprepareHeader(_stream, _header, 0);
				_prepared = false;
			}

			if (_stream != IntPtr.Zero)
			{
				NativeMethods.acmStreamClose(_stream, 0);
				_stream = IntPtr.Zero;
			}

			if (_header != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(_header);
				_header = IntPtr.Zero;
			}

			if (_src != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(_src);
				_src = IntPtr.Zero;
			}

			if (_dst != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(_dst);
				_dst = IntPtr.Zero;
			}
		}

		protected override void Dispose(bool disposing)
		{
			try
			{
				// The base flushes the tail through ACM first, then closes the stream below.
				base.Dispose(disposing);
			}
			finally
			{
				CloseACM();
			}
		}

		#endregion

		/// <summary>
		/// msacm32.dll
		/// </summary>
		private static class NativeMethods
		{
			[DllImport("msacm32.dll")]
			public static extern uint acmFormatSuggest(IntPtr had, byte[] pwfxSrc, [In, Out] byte[] pwfxDst, uint cbwfxDst, uint fdwSuggest);

			[DllImport("msacm32.dll")]
			public static extern uint acmStreamOpen(out IntPtr phas, IntPtr had, byte[] pwfxSrc, byte[] pwfxDst, IntPtr pwfltr, IntPtr dwCallback, IntPtr dwInstance, uint fdwOpen);

			[DllImport("msacm32.dll")]
			public static extern uint acmStreamSize(IntPtr has, uint cbInput, out uint pdwOutputBytes, uint fdwSize);

			[DllImport("msacm32.dll")]
			public static extern uint acmStreamPrepareHeader(IntPtr has, IntPtr pash, uint fdwPrepare);

			[DllImport("msacm32.dll")]
			public static extern uint acmStreamConvert(IntPtr has, IntPtr pash, uint fdwConvert);

			[DllImport("msacm32.dll")]
			public static extern uint acmStreamUnprepareHeader(IntPtr has, IntPtr pash, uint fdwUnprepare);

			[DllImport("msacm32.dll")]
			public static extern uint acmStreamClose(IntPtr has, uint fdwClose);
		}
	}
}
