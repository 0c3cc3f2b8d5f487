using System;
using System.IO;
using System.Threading;

namespace DorteRa.Sound
{
	/// <summary>
	/// 指定時間分のPCMを溜めるリングバッファ
	/// </summary>
	/// <remarks>
	/// Writes block while the buffer is full and WaitWrite is true; reads never block and return
	/// what is there. ReadableEvent is set while at least one byte can be read.
	/// </remarks>
	public class BlockingPCMStream : BasePCMStream
	{
		private readonly object _lock = new object();
		private readonly ManualResetEvent _readable = new ManualResetEvent(false);

		private readonly int _samplerate;
		private readonly short _bit;
		private readonly short _channels;

		private byte[] _buffer;
		private int _readPos;
		private int _count;
		private bool _waitWrite = true;
		private bool _disposed;

		/// <summary>
		/// 指定した形式と時間のバッファを作成します。
		/// </summary>
		/// <param name="samplesPerSecond">サンプリングレート</param>
		/// <param name="bit">ビット数</param>
		/// <param name="channel">チャンネル数</param>
		/// <param name="bufferMilliSecond">バッファの長さ[ms]</param>
		public BlockingPCMStream(int samplesPerSecond, short bit, short channel, int bufferMilliSecond)
		{
			if (samplesPerSecond <= 0)
			{
				throw new ArgumentOutOfRangeException("samplesPerSecond");
			}

			if (bit <= 0)
			{
				throw new ArgumentOutOfRangeException("bit");
			}

			if (channel <= 0)
			{
				throw new ArgumentOutOfRangeException("channel");
			}

			if (bufferMilliSecond <= 0)
			{
				throw new ArgumentOutOfRangeException("bufferMilliSecond");
			}

			_samplerate = samplesPerSecond;
			_bit = bit;
			_channels = channel;

			// e.g. 4000 ms of 44100 Hz 16 bit stereo is 705600 bytes. The size is kept a whole
			// number of blocks and at least one block.
			long size = (long)AverageBytesPerSecond * bufferMilliSecond / 1000;
			size = size / BlockAlign * BlockAlign;
			if (size < BlockAlign)
			{
				size = BlockAlign;
			}

			if (size > int.MaxValue)
			{
				throw new ArgumentOutOfRangeException("bufferMilliSecond");
			}

			_buffer = new byte[size];
		}

		#region Format

		public override short Channels { get { return _channels; } }
		public override short Bit { get { return _bit; } }
		public override int Samplerate { get { return _samplerate; } }
		public override bool InitializedFormat { get { return true; } }

		#endregion

		#region Buffer

		/// <summary>
		/// バッファ全体のバイト数
		/// </summary>
		public override long Length { get { return _buffer.Length; } }

		/// <summary>
		/// 読み出せるバイト数
		/// </summary>
		public long ReadableSize
		{
			get
			{
				lock (_lock)
				{
					return _count;
				}
			}
		}

		/// <summary>
		/// 書き込めるバイト数
		/// </summary>
		public long WritableSize
		{
			get
			{
				lock (_lock)
				{
					return _buffer.Length - _count;
				}
			}
		}

		/// <summary>
		/// trueの間、WriteExはバッファに空きができるまで待ちます。falseにすると待っている書き込みも戻ります。
		/// </summary>
		public bool WaitWrite
		{
			get
			{
				lock (_lock)
				{
					return _waitWrite;
				}
			}

			set
			{
				lock (_lock)
				{
					_waitWrite = value;
					Monitor.PulseAll(_lock);
				}
			}
		}

		/// <summary>
		/// 読み出せるデータがある間シグナル状態になります。
		/// </summary>
		public WaitHandle ReadableEvent { get { return _readable; } }

		/// <summary>
		/// バッファに書き込みます。
		/// </summary>
		/// <returns>
		/// 書き込んだバイト数。WaitWriteがtrueなら全部書き込むまで待ちます。falseの時や破棄された時は書き込めた分だけを返します。
		/// </returns>
		public int WriteEx(byte[] buffer, int offset, int count)
		{
			CheckArguments(buffer, offset, count);

			int written = 0;

			lock (_lock)
			{
				while (written < count)
				{
					if (_disposed)
					{
						break;
					}

					int free = _buffer.Length - _count;

					if (free > 0)
					{
						int size = Math.Min(free, count - written);
						int writePos = (_readPos + _count) % _buffer.Length;

						// A block that crosses the end is split, e.g. position 7000, 2000 bytes,
						// size 8000 gives 1000 bytes at 7000 and 1000 at 0.
						int first = Math.Min(size, _buffer.Length - writePos);
						Array.Copy(buffer, offset + written, _buffer, writePos, first);
						if (size > first)
						{
							Array.Copy(buffer, offset + written + first, _buffer, 0, size - first);
						}

						_count += size;
						written += size;
						_readable.Set();
						Monitor.PulseAll(_lock);
						continue;
					}

					if (!_waitWrite)
					{
						break;
					}

					Monitor.Wait(_lock);
				}
			}

			return written;
		}

		/// <summary>
		/// バッファから読み出します。待たずに、今ある分だけ(最大count)を返します。
		/// </summary>
		public override int Read(byte[] buffer, int offset, int count)
		{
			CheckArguments(buffer, offset, count);

			lock (_lock)
			{
				int size = Math.Min(count, _count);
				int first = Math.Min(size, _buffer.Length - _readPos);

				Array.Copy(_buffer, _readPos, buffer, offset, first);
				if (size > first)
				{
					Array.Copy(_buffer, 0, buffer, offset + first, size - first);
				}

				_readPos = (_readPos + size) % _buffer.Length;
				_count -= size;

				if (_count == 0)
				{
					_readable.Reset();
				}

				if (size > 0)
				{
					Monitor.PulseAll(_lock);
				}

				return size;
			}
		}

		/// <summary>
		/// Writes everything, waiting for room while WaitWrite is true. Throws IOException when the
		/// data did not fit.
		/// </summary>
		public override void Write(byte[] buffer, int offset, int count)
		{
			if (WriteEx(buffer, offset, count) != count)
			{
				throw new IOException("バッファに書き込めませんでした。");
			}
		}

		private static void CheckArguments(byte[] buffer, int offset, int count)
		{
			if (buffer == null)
			{
				throw new ArgumentNullException("buffer");
			}

			if (offset < 0 || count < 0 || offset + count > buffer.Length)
			{
				throw new ArgumentOutOfRangeException("offset");
			}
		}

		#endregion

		#region Stream

		public override bool CanRead { get { return true; } }
		public override bool CanWrite { get { return true; } }
		public override bool CanSeek { get { return false; } }

		public override void Flush()
		{
		}

		public override long Position
		{
			get { throw new NotSupportedException(); }
			set { throw new NotSupportedException(); }
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException();
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				lock (_lock)
				{
					// Releases a writer that waits for room.
					_disposed = true;
					_waitWrite = false;
					Monitor.PulseAll(_lock);
				}
			}

			base.Dispose(disposing);
		}

		#endregion
	}
}
