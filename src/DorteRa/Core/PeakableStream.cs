using System;
using System.IO;

namespace DorteRa.Core
{
	/// <summary>
	/// A read-only wrapper that can look at the next byte of a stream without consuming it. It
	/// does not own the inner stream.
	/// </summary>
	public class PeakableStream : Stream
	{
		private readonly Stream _stream;
		private int _peaked = -2;

		public PeakableStream(Stream stream)
		{
			if (stream == null) throw new ArgumentNullException("stream");
			_stream = stream;
		}

		/// <summary>
		/// The next byte (waiting for it if need be), or -1 at the end of the stream. The byte is
		/// still returned by the next read.
		/// </summary>
		public int PeakByte()
		{
			if (_peaked == -2) _peaked = _stream.ReadByte();
			return _peaked;
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			if (count <= 0) return 0;
			if (_peaked == -2) return _stream.Read(buffer, offset, count);
			if (_peaked == -1) return 0;
			buffer[offset] = (byte)_peaked;
			_peaked = -2;
			return 1;
		}

		public override int ReadByte()
		{
			if (_peaked == -2) return _stream.ReadByte();
			int b = _peaked;
			if (b != -1) _peaked = -2;
			return b;
		}

		public override bool CanRead { get { return true; } }
		public override bool CanSeek { get { return false; } }
		public override bool CanWrite { get { return false; } }
		public override long Length { get { throw new NotSupportedException(); } }
		public override long Position
		{
			get { throw new NotSupportedException(); }
			set { throw new NotSupportedException(); }
		}
		public override void Flush() { }
		public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
		public override void SetLength(long value) { throw new NotSupportedException(); }
		public override void Write(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
	}
}
