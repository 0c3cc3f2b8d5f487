using System;
using System.Collections.Generic;
using System.Threading;
using DorteRa.Core;

namespace radika
{
	/// <summary>
	/// Reads one connection on its own thread and copies every packet into each installed queue,
	/// so several listeners share one connection. Initialization packets (e.g. the AAC sequence
	/// header) are kept and replayed to a queue installed later.
	/// </summary>
	public class AMFAudioTee : IDisposable
	{
		private readonly object _sync = new object();
		private readonly List<BlockingQueue<AMFPacket>> _queues = new List<BlockingQueue<AMFPacket>>();
		private readonly List<AMFPacket> _initializePackets = new List<AMFPacket>();
		private readonly Thread _thread;
		private bool _finished;

		public IAMFReader_ConnectionControllable Client { get; private set; }

		/// <summary>
		/// The error that ended the connection, or null (ended normally or still running).
		/// </summary>
		public AMFReaderException Error { get; private set; }

		public int ByteSpeed
		{
			get { return Client.ByteSpeed; }
		}

		public int InstallCount
		{
			get
			{
				lock (_sync)
				{
					return _queues.Count;
				}
			}
		}

		public AMFAudioTee(IAMFReader_ConnectionControllable client)
		{
			if (client == null)
			{
				throw new ArgumentNullException("client");
			}
			Client = client;
			_thread = new Thread(ReadThread);
			_thread.IsBackground = true;
			_thread.Name = "AMFAudioTee";
			_thread.Start();
		}

		public void Install(BlockingQueue<AMFPacket> queue)
		{
			if (queue == null)
			{
				throw new ArgumentNullException("queue");
			}
			lock (_sync)
			{
				foreach (var p in _initializePackets)
				{
					queue.Enqueue(p);
				}
				_queues.Add(queue);
				if (_finished)
				{
					queue.WaitRead = false;
				}
			}
		}

		/// <summary>
		/// Removes the queue and releases a ReadPacket blocked on it.
		/// </summary>
		public void Uninstall(BlockingQueue<AMFPacket> queue)
		{
			lock (_sync)
			{
				_queues.Remove(queue);
			}
			if (queue != null)
			{
				queue.WaitRead = false;
			}
		}

		private void ReadThread()
		{
			try
			{
				while (true)
				{
					AMFPacket p = Client.ReadPacket();
					if (p == null)
					{
						break;
					}
					lock (_sync)
					{
						if (p.InitializePacket)
						{
							_initializePackets.Add(p);
						}
						foreach (var q in _queues)
						{
							q.Enqueue(p);
						}
					}
				}
			}
			catch (AMFReaderException err)
			{
				Error = err;
			}
			catch (Exception err)
			{
				Error = new AMFReaderException(err);
			}
			finally
			{
				lock (_sync)
				{
					_finished = true;
					foreach (var q in _queues)
					{
						q.WaitRead = false;
					}
				}
			}
		}

		public void Dispose()
		{
			Client.Dispose();
			if (Thread.CurrentThread != _thread)
			{
				_thread.Join(3000);
			}
		}
	}
}
