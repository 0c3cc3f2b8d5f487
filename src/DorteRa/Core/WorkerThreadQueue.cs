using System;
using System.Collections.Generic;
using System.Threading;

namespace DorteRa.Core
{
	/// <summary>
	/// Runs named pieces of work one at a time on a background worker thread. Each work waits
	/// its delay before it may start; among the works that are due, the one added first runs
	/// first. Works still waiting can be cancelled by name.
	/// </summary>
	public class WorkerThreadQueue
	{
		public delegate void WorkCompleteEventHandler(object sender, WorkCompleteEventArgs e);

		/// <summary>
		/// Raised on the worker thread after each work has run. Error holds what the work threw.
		/// </summary>
		public event WorkCompleteEventHandler WorkComplete;

		public class WorkCompleteEventArgs : EventArgs
		{
			public WorkCompleteEventArgs(string name, Exception error)
			{
				Name = name;
				Error = error;
			}
			public string Name { get; private set; }
			public Exception Error { get; private set; }
		}

		private class Work
		{
			public ParameterizedThreadStart Method;
			public object Param;
			public string Name;
			public DateTime Due;
		}

		private readonly object _syncObject = new object();
		private readonly List<Work> _waiting = new List<Work>();
		private Work _running;
		private Thread _thread;

		/// <summary>
		/// Lock this to make several calls (e.g. CancelWork then ContainsWork then AddWork) atomic.
		/// </summary>
		public object SyncObject { get { return _syncObject; } }

		/// <summary>
		/// Queues method(param) under name, to start no sooner than delaySeconds from now.
		/// </summary>
		public void AddWork(ParameterizedThreadStart method, object param, string name, int delaySeconds)
		{
			if (method == null) throw new ArgumentNullException("method");
			lock (_syncObject)
			{
				_waiting.Add(new Work { Method = method, Param = param, Name = name, Due = DateTime.Now.AddSeconds(delaySeconds) });
				if (_thread == null)
				{
					_thread = new Thread(WorkerThread) { IsBackground = true, Name = "WorkerThreadQueue" };
					_thread.Start();
				}
				Monitor.PulseAll(_syncObject);
			}
		}

		/// <summary>
		/// Removes the works of that name that have not started. A running one is not stopped.
		/// </summary>
		public void CancelWork(string name)
		{
			lock (_syncObject)
			{
				_waiting.RemoveAll(x => x.Name == name);
				Monitor.PulseAll(_syncObject);
			}
		}

		/// <summary>
		/// True while a work of that name is waiting or running.
		/// </summary>
		public bool ContainsWork(string name)
		{
			lock (_syncObject)
			{
				return (_running != null && _running.Name == name) || _waiting.Exists(x => x.Name == name);
			}
		}

		private void WorkerThread()
		{
			while (true)
			{
				Work work;
				lock (_syncObject)
				{
					while (true)
					{
						if (_waiting.Count == 0)
						{
							Monitor.Wait(_syncObject);
							continue;
						}
						var now = DateTime.Now;
						work = _waiting.Find(x => x.Due <= now);
						if (work != null) break;
						DateTime next = DateTime.MaxValue;
						foreach (var w in _waiting) if (w.Due < next) next = w.Due;
						Monitor.Wait(_syncObject, (int)Math.Min(int.MaxValue, Math.Max(1, (next - now).TotalMilliseconds)));
					}
					_waiting.Remove(work);
					_running = work;
				}
				Exception error = null;
				try
				{
					work.Method(work.Param);
				}
				catch (Exception e)
				{
					error = e;
				}
				lock (_syncObject)
				{
					_running = null;
				}
				var handler = WorkComplete;
				if (handler != null)
				{
					handler(this, new WorkCompleteEventArgs(work.Name, error));
				}
			}
		}
	}
}
