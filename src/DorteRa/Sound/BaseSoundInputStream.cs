using System;
using System.IO;
using System.Threading;

namespace DorteRa.Sound
{
	/// <summary>
	/// 入力ストリーム
	/// </summary>
	/// <remarks>
	/// A worker thread waits for the device (WaitBuffer), takes what it captured (ReadBuffer)
	/// and puts it into the ring buffer. When the reader falls behind, data that does not fit is
	/// dropped and counted in DropSize. Captured data is kept only while the stream is started.
	/// </remarks>
	public abstract class BaseSoundInputStream : BaseSoundBufferStream
	{
		/// <summary>
		/// Set only by Dispose. It ends the worker loop and any waiting reader.
		/// </summary>
		private ManualResetEvent _stop = new ManualResetEvent(false);

		private Thread _captureThread;
		private IOException _workerError;

		/// <summary>
		/// デバイス操作のためのスレッドロック用
		/// </summary>
		protected readonly object Device_Guard = new object();

		public BaseSoundInputStream(int samplesPerSecond, short bit, short channel)
			: base(samplesPerSecond, bit, channel)
		{
			RingBuffer.WaitWrite = false;
		}

		public BaseSoundInputStream(int samplesPerSecond, short bit, short channel, int bufferMilliSecond)
			: base(samplesPerSecond, bit, channel, bufferMilliSecond)
		{
			RingBuffer.WaitWrite = false;
		}

		#region Dispose

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				try
				{
					Stop();
				}
				catch
				{
				}

				_stop.Set();

				// A thread that joins itself would wait forever.
				if (_captureThread != null && _captureThread != Thread.CurrentThread)
				{
					_captureThread.Join();
				}
			}

			base.Dispose(disposing);
		}

		#endregion

		/// <summary>
		/// Starts the capture worker. Repeated calls do nothing.
		/// </summary>
		protected void StartThread()
		{
			if (_captureThread == null)
			{
				_captureThread = new Thread(new ThreadStart(WorkerThread));
				_captureThread.IsBackground = true;
				_captureThread.Start();
			}
		}

		/// <summary>
		/// handleがシグナル状態になるか、timeoutミリ秒(-1なら無制限)経つまで待ちます。
		/// </summary>
		/// <returns>ストリームが破棄されたときはfalse。それ以外はtrue。</returns>
		protected bool Wait(WaitHandle handle, int timeout)
		{
			int index = WaitHandle.WaitAny(new WaitHandle[] { _stop, handle }, timeout);
			return index != 0;
		}

		/// <summary>
		/// デバイスに読み出せるデータができるまで待ちます。
		/// </summary>
		/// <returns>読み出しを行うならtrue。falseならスレッドを終えます。</returns>
		protected abstract bool WaitBuffer();

		/// <summary>
		/// デバイスからデータを読み出します。無ければ空の配列を返します。
		/// </summary>
		protected abstract byte[] ReadBuffer();

		protected abstract void StartCore();
		protected abstract void StopCore();

		public override bool IsStarting { get; protected set; }

		#region StartStop

		public override void Start()
		{
			lock (Device_Guard)
			{
				if (!IsStarting)
				{
					StartCore();
					IsStarting = true;
				}
			}
		}

		public override void Stop()
		{
			lock (Device_Guard)
			{
				if (IsStarting)
				{
					StopCore();
					IsStarting = false;
				}
			}
		}

		#endregion

		#region Read

		/// <summary>
		/// データが読めるまで待ってから読み出します。
		/// </summary>
		/// <param name="cancel">シグナル状態になると待つのをやめます。nullなら使いません。</param>
		/// <returns>読み出したバイト数。cancelがシグナル状態になったか、ストリームが破棄されたときはnull。</returns>
		public int? WaitRead(byte[] buffer, int offset, int count, WaitHandle cancel)
		{
			if (buffer == null)
			{
				throw new ArgumentNullException("buffer");
			}

			if (offset < 0 || count < 0 || offset + count > buffer.Length)
			{
				throw new ArgumentOutOfRangeException("offset");
			}

			// Whole blocks only, so a sample is never split between two reads.
			count = count / BlockAlign * BlockAlign;

			WaitHandle[] handles = cancel != null ?
				new WaitHandle[] { _stop, cancel, RingBuffer.ReadableEvent } :
				new WaitHandle[] { _stop, RingBuffer.ReadableEvent };

			while (true)
			{
				if (_workerError != null)
				{
					throw new IOException("ワーカースレッドでエラーが発生しました。", _workerError);
				}

				int index = WaitHandle.WaitAny(handles, 100);

				if (index == 0 || (cancel != null && index == 1))
				{
					return null;
				}

				if (index == WaitHandle.WaitTimeout)
				{
					continue;
				}

				int read = RingBuffer.Read(buffer, offset, count);
				if (read > 0 || count == 0)
				{
					return read;
				}
			}
		}

		/// <summary>
		/// データが読めるまで待ってから読み出します。破棄された後は0を返します。
		/// </summary>
		public override int Read(byte[] buffer, int offset, int count)
		{
			int? read = WaitRead(buffer, offset, count, null);
			return read.HasValue ? read.Value : 0;
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			throw new NotSupportedException();
		}

		public override bool CanRead { get { return true; } }
		public override bool CanWrite { get { return false; } }

		#endregion

		#region ThreadJob

		private void WorkerThread()
		{
			try
			{
				while (!_stop.WaitOne(0))
				{
					if (!WaitBuffer())
					{
						break;
					}

					byte[] buff;
					lock (Device_Guard)
					{
						if (!IsStarting)
						{
							buff = null;
						}
						else
						{
							buff = ReadBuffer();
						}
					}

					if (buff == null)
					{
						// Not started: nothing is captured, so the loop only waits.
						_stop.WaitOne(10);
						continue;
					}

					if (buff.Length > 0)
					{
						int written = RingBuffer.WriteEx(buff, 0, buff.Length);
						DropSize += buff.Length - written;
					}
				}
			}
			catch (IOException e)
			{
				_workerError = e;
			}
		}

		#endregion
	}
}
