using System;
using System.Threading;
using DorteRa.Core;

namespace radika
{
	/// <summary>
	/// A reader whose subclass produces packets on its own thread (PlayThreadCore) into a queue
	/// that ReadPacket drains. An AMFReaderException thrown by the thread ends the stream and is
	/// rethrown by ReadPacket once the queue is empty. MaxConnectionCancel stops the reader so
	/// that ReadPacket ends with AMFReaderMaxConnectionException.
	/// </summary>
	public abstract class BaseMultiThreadReader : IAMFReader_ConnectionControllable
	{
		private readonly BlockingQueue<AMFPacket> _queue = new BlockingQueue<AMFPacket>();
		private Thread _thread;
		private AMFReaderException _error;
		private PriorityMode? _canceledMode;

		private readonly object _speedSync = new object();
		private int _speedBytes;
		private int _speedTick = Environment.TickCount;
		private int _byteSpeed;

		/// <summary>
		/// Set when the reader is stopped; PlayThreadCore polls it.
		/// </summary>
		protected ManualResetEvent Stop { get; private set; }

		public bool Disposed { get; private set; }

		protected BaseMultiThreadReader()
		{
			Stop = new ManualResetEvent(false);
		}

		protected abstract void PlayThreadCore();

		protected void StartThread()
		{
			_thread = new Thread(ThreadMain);
			_thread.IsBackground = true;
			_thread.Name = GetType().Name;
			_thread.Start();
		}

		private void ThreadMain()
		{
			try
			{
				PlayThreadCore();
			}
			catch (AMFReaderException err)
			{
				if (!Stop.WaitOne(0))
				{
					_error = err;
				}
			}
			catch (Exception err)
			{
				// A socket closed by Dispose surfaces here; only an error of a running reader counts.
				if (!Stop.WaitOne(0))
				{
					_error = new AMFReaderException(err);
				}
			}
			finally
			{
				_queue.WaitRead = false;
			}
		}

		/// <summary>
		/// Counts bytes received for ByteSpeed.
		/// </summary>
		protected void AddReceivedBytes(int count)
		{
			lock (_speedSync)
			{
				_speedBytes += count;
				int now = Environment.TickCount;
				int span = now - _speedTick;
				if (span >= 1000)
				{
					_byteSpeed = (int)((long)_speedBytes * 1000 / span);
					_speedBytes = 0;
					_speedTick = now;
				}
			}
		}

		public int ByteSpeed
		{
			get
			{
				lock (_speedSync)
				{
					return _byteSpeed;
				}
			}
		}

		protected void Enqueue(AMFPacket packet)
		{
			if (packet == null)
			{
				throw new ArgumentNullException("packet");
			}
			if (packet.Body != null)
			{
				AddReceivedBytes(packet.Body.Length);
			}
			_queue.Enqueue(packet);
		}

		/// <summary>
		/// Enqueues an audio packet: the FLV audio flag byte (format, rate, size, channels) then
		/// count bytes of data. timePoint is the milliseconds since the previous packet.
		/// </summary>
		protected void Enqueue(int format, int samplerate, int bit, int channels, byte[] data, int offset, int count, int timePoint, bool initialize)
		{
			Enqueue(CreateAudioPacket(format, samplerate, bit, channels, data, offset, count, timePoint, false, initialize));
		}

		/// <summary>
		/// The FLV audio tag flag byte: SoundFormat(4) SoundRate(2) SoundSize(1) SoundType(1).
		/// </summary>
		public static byte GetAudioFlag(int format, int samplerate, int bit, int channels)
		{
			int rate;
			if (samplerate >= 44100) rate = 3;
			else if (samplerate >= 22050) rate = 2;
			else if (samplerate >= 11025) rate = 1;
			else rate = 0;
			return (byte)(((format & 0x0f) << 4) | (rate << 2) | (bit > 8 ? 2 : 0) | (channels > 1 ? 1 : 0));
		}

		public static AMFPacket CreateAudioPacket(int format, int samplerate, int bit, int channels, byte[] data, int offset, int count, int timeStamp, bool absTimeStamp, bool initialize)
		{
			byte[] body = new byte[count + 1];
			body[0] = GetAudioFlag(format, samplerate, bit, channels);
			Array.Copy(data, offset, body, 1, count);
			AMFHeader header = new AMFHeader(AMFHeader.RTMPHeaderSizeType.LARGE_12, 4)
			{
				TimeStamp = timeStamp,
				BodySize = body.Length,
				PacketType = AMFHeader.RTMPPacketType.Audio,
				EndPoint = 1,
				HasABSTimeStmp = absTimeStamp,
			};
			return new AMFPacket(header, header, body, initialize);
		}

		public AMFPacket ReadPacket()
		{
			AMFPacket p = _queue.Dequeue(-1);
			if (p != null)
			{
				return p;
			}
			if (_canceledMode != null)
			{
				throw new AMFReaderMaxConnectionException("接続数の上限のため切断されました。", _canceledMode.Value);
			}
			if (_error != null)
			{
				throw _error;
			}
			return null;
		}

		public void MaxConnectionCancel(PriorityMode priorityMode)
		{
			_canceledMode = priorityMode;
			Dispose();
		}

		/// <summary>
		/// Stops the thread, waiting up to timeoutMilliSeconds for it to end.
		/// </summary>
		protected void Dispose(int timeoutMilliSeconds)
		{
			Stop.Set();
			if (_thread != null && _thread != Thread.CurrentThread)
			{
				_thread.Join(timeoutMilliSeconds);
			}
		}

		public virtual void Dispose()
		{
			Stop.Set();
			Disposed = true;
			_queue.WaitRead = false;
		}
	}

	/// <summary>
	/// A reader of PCM: EnqueuePCM sends the samples as FLV linear PCM (little endian) packets.
	/// </summary>
	public abstract class BaseMultiThreadPCMReader : BaseMultiThreadReader
	{
		public const int PCMFormat = 3;
		private long _samples;
		private int _lastTime;

		protected void EnqueuePCM(int samplerate, int bit, int channels, byte[] data, int offset, int count)
		{
			// Time stamps are the milliseconds since the previous packet, from the samples sent.
			int blockAlign = Math.Max(1, bit / 8 * channels);
			int time = (int)(_samples * 1000 / Math.Max(1, samplerate));
			int delta = time - _lastTime;
			_lastTime = time;
			_samples += count / blockAlign;
			Enqueue(PCMFormat, samplerate, bit, channels, data, offset, count, delta, false);
		}
	}
}
