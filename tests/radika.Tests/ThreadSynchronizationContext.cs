using System;
using System.Threading;
using System.Windows.Forms;

namespace radika.Tests
{
	/// <summary>
	/// For its using block, runs what a BackgroundWorker reports on the thread that made it, as a window's thread does
	/// in the program. Mono's WindowsFormsSynchronizationContext posts through one control made on the thread that
	/// first used the class, which in a test run may be another test's thread that no longer pumps messages; and each
	/// new control puts Mono's context back unless AutoInstall is off.
	/// </summary>
	sealed class ThreadSynchronizationContext : SynchronizationContext, IDisposable
	{
		readonly SynchronizationContext _previous = Current;
		readonly bool _autoInstall = WindowsFormsSynchronizationContext.AutoInstall;
		readonly Control _marshal;

		public ThreadSynchronizationContext()
		{
			WindowsFormsSynchronizationContext.AutoInstall = false;
			_marshal = new Control();
			var handle = _marshal.Handle;     // the posts go to the thread that made the handle
			SetSynchronizationContext(this);
		}

		public override void Post(SendOrPostCallback d, object state)
		{
			_marshal.BeginInvoke(d, state);
		}

		public override void Send(SendOrPostCallback d, object state)
		{
			_marshal.Invoke(d, state);
		}

		public void Dispose()
		{
			SetSynchronizationContext(_previous);
			WindowsFormsSynchronizationContext.AutoInstall = _autoInstall;
			_marshal.Dispose();
		}
	}
}
