using System;
using System.IO;

namespace DorteRa.Sound
{
	/// <summary>
	/// 圧縮音声を書き込むとデコードしたPCMを下位ストリームへ書き出すストリームの基本クラス
	/// </summary>
	/// <remarks>
	/// The stream is write-only. It owns the stream below it and disposes it on Dispose. Once
	/// the format is known it is handed to the stream below when that is a BasePCMStream, so a
	/// PCM sink learns the rate, bit depth and channels before the first samples arrive.
	/// </remarks>
	public abstract class BaseAudioDecodeStream : BasePCMStream
	{
		/// <summary>
		/// Guards BaseStream, so ResetStream does not swap it in the middle of a write.
		/// </summary>
		protected readonly object Stream_Guard = new object();

		private int _samplerate;
		private short _channels;
		private short _bit;
		private bool _initializedFormat;
		private bool _disposed;

		/// <summary>
		/// デコードしたPCMの書き出し先を指定して作成します。
		/// </summary>
		/// <param name="stream">PCMの書き出し先</param>
		protected BaseAudioDecodeStream(Stream stream)
		{
			if (stream == null)
			{
				throw new ArgumentNullException("stream");
			}

			BaseStream = stream;
		}

		/// <summary>
		/// PCMの書き出し先
		/// </summary>
		public Stream BaseStream { get; private set; }

		/// <summary>
		/// 書き出し先を差し替えます。以降のPCMは新しいストリームへ書き出されます。
		/// </summary>
		/// <param name="stream">新しい書き出し先</param>
		/// <param name="disposeOldStream">trueなら元の書き出し先を破棄します。</param>
		public void ResetStream(Stream stream, bool disposeOldStream)
		{
			if (stream == null)
			{
				throw new ArgumentNullException("stream");
			}

			Stream old;
			lock (Stream_Guard)
			{
				old = BaseStream;
				BaseStream = stream;

				// The new stream gets the format at once, since no header will come again.
				if (_initializedFormat)
				{
					PassFormat(stream);
				}
			}

			if (disposeOldStream && old != null && !ReferenceEquals(old, stream))
			{
				old.Dispose();
			}
		}

		#region Format

		public override short Channels { get { return _channels; } }
		public override short Bit { get { return _bit; } }
		public override int Samplerate { get { return _samplerate; } }
		public override bool InitializedFormat { get { return _initializedFormat; } }

		/// <summary>
		/// デコード後のPCMフォーマットを確定します。下位ストリームがBasePCMStreamならフォーマットを伝えます。
		/// </summary>
		public override void InitializeFormat(int samplerate, short channels, short bit)
		{
			CheckFormat(samplerate, channels, bit);

			lock (Stream_Guard)
			{
				_samplerate = samplerate;
				_channels = channels;
				_bit = bit;
				_initializedFormat = true;

				PassFormat(BaseStream);
			}
		}

		private void PassFormat(Stream stream)
		{
			var pcm = stream as BasePCMStream;
			if (pcm != null)
			{
				pcm.InitializeFormat(_samplerate, _channels, _bit);
			}
		}

		#endregion

		/// <summary>
		/// デコードしたPCMを書き出し先へ書き込みます。
		/// </summary>
		protected void WritePCM(byte[] buffer, int offset, int count)
		{
			if (count <= 0)
			{
				return;
			}

			lock (Stream_Guard)
			{
				BaseStream.Write(buffer, offset, count);
			}
		}

		/// <summary>
		/// Called once by Dispose before the stream below is disposed, so a decoder can write
		/// out what it still holds.
		/// </summary>
		protected virtual void FlushDecoder()
		{
		}

		protected void CheckWriteArguments(byte[] buffer, int offset, int count)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(GetType().Name);
			}

			if (buffer == null)
			{
				throw new ArgumentNullException("buffer");
			}

			if (offset < 0 || count < 0 || offset + count > buffer.Length)
			{
				throw new ArgumentOutOfRangeException("offset");
			}
		}

		#region Stream

		public override bool CanWrite { get { return !_disposed; } }

		public override void Flush()
		{
			lock (Stream_Guard)
			{
				BaseStream.Flush();
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && !_disposed)
			{
				try
				{
					// Failing to flush the tail still closes the stream below.
					if (_initializedFormat)
					{
						FlushDecoder();
					}
				}
				catch (IOException)
				{
				}
				finally
				{
					_disposed = true;
					lock (Stream_Guard)
					{
						BaseStream.Dispose();
					}
				}
			}

			base.Dispose(disposing);
		}

		#endregion
	}
}
