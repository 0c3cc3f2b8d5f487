using System;
using System.IO;

namespace DorteRa.Sound
{
	/// <summary>
	/// 先頭(ヘッダ)を解析してフォーマットを確定してから、同じデータを先頭からデコードするストリームの基本クラス
	/// </summary>
	/// <remarks>
	/// Every byte written is kept. Until the format is known, the bytes not yet taken are offered
	/// to InitializeCore, which returns how many it took. Once InitializeCore has called
	/// InitializeFormat, all kept bytes, header included, go to ConvertCore from the first byte
	/// on. ConvertCore gets at least ConvertBlockSize bytes, except at the end of the stream
	/// (Dispose), where the rest is offered with end set to true.
	/// </remarks>
	public abstract class BaseAudioDecodeStream_HeaderBuffering : BaseAudioDecodeStream
	{
		private byte[] _buffer = new byte[0];
		private int _start;
		private int _end;
		private int _initializePosition;

		protected BaseAudioDecodeStream_HeaderBuffering(Stream stream)
			: base(stream)
		{
		}

		/// <summary>
		/// ConvertCoreに一度に渡す最小のバイト数
		/// </summary>
		public abstract int ConvertBlockSize { get; }

		/// <summary>
		/// フォーマットを解析します。確定したらInitializeFormatを呼び出してください。
		/// </summary>
		/// <returns>解析に使ったバイト数。残りは次の書き込みと一緒にもう一度渡されます。</returns>
		protected abstract int InitializeCore(byte[] buff, int offset, int size);

		/// <summary>
		/// デコードします。
		/// </summary>
		/// <param name="convertSize">使ったバイト数。0なら次のデータが来るまで待ちます。</param>
		/// <param name="end">ストリームの終わりならtrue</param>
		/// <returns>デコードしたPCM</returns>
		protected abstract byte[] ConvertCore(byte[] buff, int offset, int size, out int convertSize, bool end);

		public override void Write(byte[] buffer, int offset, int count)
		{
			CheckWriteArguments(buffer, offset, count);

			Append(buffer, offset, count);

			if (!InitializedFormat)
			{
				while (!InitializedFormat && _initializePosition < _end)
				{
					int used = InitializeCore(_buffer, _initializePosition, _end - _initializePosition);
					if (used <= 0)
					{
						break;
					}

					_initializePosition += Math.Min(used, _end - _initializePosition);
				}

				if (!InitializedFormat)
				{
					return;
				}
			}

			Convert(false);
		}

		protected override void FlushDecoder()
		{
			Convert(true);
		}

		private void Convert(bool end)
		{
			int blockSize = Math.Max(ConvertBlockSize, 1);

			while (_end > _start)
			{
				int size = _end - _start;
				if (!end && size < blockSize)
				{
					break;
				}

				byte[] buff = _buffer;
				int offset = _start;

				// A decoder may take a buffer at offset 0 as a whole, so it then gets an array of
				// exactly the kept bytes.
				if (offset == 0 && buff.Length != size)
				{
					buff = new byte[size];
					Array.Copy(_buffer, 0, buff, 0, size);
				}

				int used;
				byte[] pcm = ConvertCore(buff, offset, size, out used, end);

				if (pcm != null && pcm.Length > 0)
				{
					WritePCM(pcm, 0, pcm.Length);
				}

				if (used <= 0)
				{
					break;
				}

				_start += Math.Min(used, size);
			}

			if (_start == _end)
			{
				_start = 0;
				_end = 0;
			}
		}

		private void Append(byte[] buffer, int offset, int count)
		{
			if (_buffer.Length - _end < count)
			{
				int kept = _end - _start;

				// Moves the kept bytes to the front before growing. Before the format is known
				// _start is 0, so the header is never moved away from the initialize position.
				if (_start > 0)
				{
					Array.Copy(_buffer, _start, _buffer, 0, kept);
					_initializePosition = Math.Max(_initializePosition - _start, 0);
					_start = 0;
					_end = kept;
				}

				if (_buffer.Length - _end < count)
				{
					byte[] grown = new byte[Math.Max(_buffer.Length * 2, _end + count)];
					Array.Copy(_buffer, 0, grown, 0, _end);
					_buffer = grown;
				}
			}

			Array.Copy(buffer, offset, _buffer, _end, count);
			_end += count;
		}
	}
}
