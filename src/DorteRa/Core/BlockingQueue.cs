using System;
using System.Collections.Generic;
using System.Threading;

namespace DorteRa.Core
{
	/// <summary>
	/// Thread-safe FIFO whose Dequeue waits for an item. Setting WaitRead to false releases the
	/// waiting readers: Dequeue then returns the remaining items and default(T) once empty.
	/// </summary>
	public class BlockingQueue<T>
	{
		private readonly Queue<T> _queue = new Queue<T>();
		private bool _waitRead = true;

		public void Enqueue(T item)
		{
			lock (_queue)
			{
				_queue.Enqueue(item);
				Monitor.PulseAll(_queue);
			}
		}

		/// <summary>
		/// Waits up to timeout milliseconds (-1: no limit) for an item. Returns default(T) on
		/// timeout, or when the queue is empty and WaitRead is false.
		/// </summary>
		public T Dequeue(int timeout)
		{
			lock (_queue)
			{
				int start = Environment.TickCount;
				while (_queue.Count == 0)
				{
					if (!_waitRead) return default(T);
					int wait = Timeout.Infinite;
					if (timeout >= 0)
					{
						wait = timeout - (Environment.TickCount - start);
						if (wait <= 0) return default(T);
					}
					Monitor.Wait(_queue, wait);
				}
				return _queue.Dequeue();
			}
		}

		/// <summary>
		/// True (the default) lets Dequeue wait on an empty queue.
		/// </summary>
		public bool WaitRead
		{
			get { lock (_queue) { return _waitRead; } }
			set
			{
				lock (_queue)
				{
					_waitRead = value;
					Monitor.PulseAll(_queue);
				}
			}
		}
	}
}
