using System;

namespace DorteRa.Core
{
	/// <summary>
	/// Fixed-capacity FIFO buffer. Writes store as much as fits and reads return what is there;
	/// neither waits. Thread-safe.
	/// </summary>
	public class RingBuffer<T>
	{
		private readonly T[] _buffer;
		private int _head;
		private int _count;

		public RingBuffer(int capacity)
		{
			if (capacity < 0) throw new ArgumentOutOfRangeException("capacity");
			_buffer = new T[capacity];
		}

		public uint ReadableSize { get { lock (_buffer) { return (uint)_count; } } }

		public uint WritableSize { get { lock (_buffer) { return (uint)(_buffer.Length - _count); } } }

		/// <summary>
		/// Appends up to size items from buff[offset]; returns how many fitted.
		/// </summary>
		public uint Write(T[] buff, uint offset, uint size)
		{
			if (buff == null) throw new ArgumentNullException("buff");
			if ((long)offset + size > buff.Length) throw new ArgumentOutOfRangeException("size");
			lock (_buffer)
			{
				int n = Math.Min((int)size, _buffer.Length - _count);
				int tail = (_head + _count) % Math.Max(_buffer.Length, 1);
				int first = Math.Min(n, _buffer.Length - tail);
				Array.Copy(buff, offset, _buffer, tail, first);
				Array.Copy(buff, offset + first, _buffer, 0, n - first);
				_count += n;
				return (uint)n;
			}
		}

		/// <summary>
		/// Moves up to size items out of src into this buffer; returns how many moved.
		/// </summary>
		public uint Write(RingBuffer<T> src, int size)
		{
			if (src == null) throw new ArgumentNullException("src");
			if (size < 0) throw new ArgumentOutOfRangeException("size");
			var tmp = src.Read((uint)Math.Min((uint)size, WritableSize));
			return Write(tmp, 0, (uint)tmp.Length);
		}

		/// <summary>
		/// Removes and returns up to size items.
		/// </summary>
		public T[] Read(uint size)
		{
			lock (_buffer)
			{
				var result = new T[Math.Min((int)size, _count)];
				Read(result, 0, (uint)result.Length);
				return result;
			}
		}

		/// <summary>
		/// Removes up to size items into buff[offset]; returns how many were read.
		/// </summary>
		public uint Read(T[] buff, uint offset, uint size)
		{
			if (buff == null) throw new ArgumentNullException("buff");
			if ((long)offset + size > buff.Length) throw new ArgumentOutOfRangeException("size");
			lock (_buffer)
			{
				int n = Math.Min((int)size, _count);
				int first = Math.Min(n, _buffer.Length - _head);
				Array.Copy(_buffer, _head, buff, offset, first);
				Array.Copy(_buffer, 0, buff, offset + first, n - first);
				Array.Clear(_buffer, _head, first);
				Array.Clear(_buffer, 0, n - first);
				_head = _buffer.Length == 0 ? 0 : (_head + n) % _buffer.Length;
				_count -= n;
				return (uint)n;
			}
		}
	}
}
